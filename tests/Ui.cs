using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FmTreeView.Tests
{
	/// <summary>
	/// Test helper: runs every WinForms step on one STA thread, answers modal windows, and reaches
	/// the program's private members by name.
	/// </summary>
	static class Ui
	{
		private const BindingFlags 全 = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		private static readonly BlockingCollection<Action> 待ち行列 = new BlockingCollection<Action>();

		/// <summary>A small trace: title, rule line, defender's hand, board, attacker's hand, moves in both notations.</summary>
		public const string 例題 = @"例題
協力詰 3手
持駒：なし
  ９ ８ ７ ６ ５ ４ ３ ２ １
+---------------------------+
| ・ ・ ・ ・ ・ ・ ・ ・v玉|一
| ・ ・ ・ ・ ・ ・ ・ ・ ・|二
| ・ ・ ・ ・ ・ ・ ・ 歩 ・|三
| ・ ・ ・ ・ ・ ・ ・ ・ ・|四
| ・ ・ ・ ・ ・ ・ ・ ・ ・|五
| ・ ・ ・ ・ ・ ・ ・ ・ ・|六
| ・ ・ ・ ・ ・ ・ ・ ・ ・|七
| ・ ・ ・ ・ ・ ・ ・ ・ ・|八
| ・ ・ ・ ・ ・ ・ ・ ・ ・|九
+---------------------------+
持駒：金2
1: 21金打
 2: 同玉(11)
  3: 22金打
   4: ** 詰 **
 2: 12玉(11)
1: 12金打
 2: 21玉<11
  3: 22金<12
   4: ** 詰 **";

		static Ui()
		{
			Thread w糸 = new Thread(() => {
				foreach (Action w作業 in 待ち行列.GetConsumingEnumerable()) {
					w作業();
				}
			});
			w糸.IsBackground = true;
			w糸.SetApartmentState(ApartmentState.STA);
			w糸.Start();
		}

		/// <summary>Runs a作業 on the UI thread and rethrows what it throws.</summary>
		public static void 実行(Action a作業)
		{
			Exception w例外 = null;
			using (ManualResetEventSlim w済 = new ManualResetEventSlim()) {
				待ち行列.Add(() => {
					try {
						a作業();
					} catch (Exception e) {
						w例外 = e;
					} finally {
						w済.Set();
					}
				});
				w済.Wait();
			}
			if (w例外 != null) {
				ExceptionDispatchInfo.Capture(w例外).Throw();
			}
		}

		/// <summary>
		/// Runs a作業 while a timer answers each modal window it opens: its default button when
		/// a承認Q, else it is closed. Returns each window's message (or title).
		/// </summary>
		public static List<string> 応答(Action a作業, bool a承認Q = true)
		{
			List<string> w文連 = new List<string>();
			HashSet<Form> w済連 = new HashSet<Form>();
			using (System.Windows.Forms.Timer w計時 = new System.Windows.Forms.Timer()) {
				w計時.Interval = 100;
				w計時.Tick += (s, e) => {
					foreach (Form w窓 in Application.OpenForms.Cast<Form>().Where(x => x.Modal && x.Visible).ToList()) {
						if (!w済連.Add(w窓)) {
							continue;
						}
						w文連.Add((string) w窓.GetType().GetField("msgbox_text", 全)?.GetValue(w窓) ?? w窓.Text);
						if (a承認Q && w窓.AcceptButton != null) {
							w窓.AcceptButton.PerformClick();
						} else {
							w窓.Close();
						}
					}
				};
				w計時.Start();
				a作業();
			}
			return w文連;
		}

		/// <summary>Writes a本文 to a new temporary file in the given encoding (UTF-8 by default).</summary>
		public static string 一時ファイル(string a本文, Encoding aEncoding = null)
		{
			string wパス = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(wパス, a本文.Replace("\r\n", "\n").Replace("\n", Environment.NewLine), aEncoding ?? new UTF8Encoding(false));
			return wパス;
		}

		/// <summary>The main window as Main creates it, shown, with a trace file holding a本文 (none for null).</summary>
		public static Cls主画面 主画面(string a本文 = null)
		{
			Cls主画面 w画面 = new Cls主画面(a本文 == null ? "" : 一時ファイル(a本文));
			w画面.Show();
			return w画面;
		}

		public static object 値(object a対象, string a名前)
		{
			FieldInfo w欄 = a対象.GetType().GetField(a名前, 全);
			return w欄 != null ? w欄.GetValue(a対象) : a対象.GetType().GetProperty(a名前, 全).GetValue(a対象);
		}

		public static void 設定(object a対象, string a名前, object a値)
		{
			FieldInfo w欄 = a対象.GetType().GetField(a名前, 全);
			if (w欄 != null) {
				w欄.SetValue(a対象, a値);
			} else {
				a対象.GetType().GetProperty(a名前, 全).SetValue(a対象, a値);
			}
		}

		public static object 呼出(object a対象, string a名前, params object[] a引数)
		{
			return a対象.GetType().GetMethod(a名前, 全).Invoke(a対象, a引数);
		}

		public static TreeView 木域(Cls主画面 a画面)
		{
			return (TreeView) 値(a画面, "木域");
		}

		/// <summary>The node reached from the roots by the given texts.</summary>
		public static TreeNode 節(Cls主画面 a画面, params string[] a道)
		{
			TreeNodeCollection w集合 = 木域(a画面).Nodes;
			TreeNode w節 = null;
			foreach (string w文 in a道) {
				w節 = w集合.Cast<TreeNode>().First(x => x.Text == w文);
				w集合 = w節.Nodes;
			}
			return w節;
		}

		/// <summary>Every node below a集合 as indented text, one space per level, as the save writes it.</summary>
		public static List<string> 行連(TreeNodeCollection a集合)
		{
			List<string> w行連 = new List<string>();
			foreach (TreeNode w節 in a集合) {
				w行連.Add(new string(' ', w節.Level) + w節.Text);
				w行連.AddRange(行連(w節.Nodes));
			}
			return w行連;
		}
	}
}
