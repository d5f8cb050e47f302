/*
 * Tests toolbar search and saving, plus the open and save paths that the application config keeps
 * between runs. 検索 types into the search box and clicks 釦検索. 保存 presets 保存ファイルパス with a new empty
 * file, so the dialog answered by Ui.応答 writes there, and then reads the file back.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FmTreeView.Tests
{
	public class SearchSaveTests
	{
		/// <summary>Builds a main window in another application domain and returns the paths it read from the config.</summary>
		public class 次回 : MarshalByRefObject
		{
			/// <summary>
			/// Runs in the new domain, so the window built without a trace file reads the config
			/// afresh. Only the two path strings come back.
			/// </summary>
			public string[] パス連()
			{
				Cls主画面 w画面 = new Cls主画面("");
				return new[] { (string) Ui.値(w画面, "開くファイルパス"), (string) Ui.値(w画面, "保存ファイルパス") };
			}
		}

		/// <summary>
		/// Only the second line reaches a result. So 表示分 writes 1: 21金打 without its child, and
		/// writes the collapsed title without fm 1.0.
		/// </summary>
		private const string 折畳棋譜 = "fm 1.0\n協力詰 3手\n1: 21金打\n 2: 12玉(11)\n1: 12金打\n 2: 21玉<11\n  3: 22金<12\n   4: ** 詰 **";

		private static void 検索(Cls主画面 a画面, string a文字列)
		{
			((ToolStripTextBox) Ui.値(a画面, "検索文字列")).Text = a文字列;
			((ToolStripButton) Ui.値(a画面, "釦検索")).PerformClick();
		}

		/// <summary>Saves through the 保 drop-down's item a項目, answering the save dialog with a file; returns its lines.</summary>
		private static string[] 保存(Cls主画面 a画面, string a項目)
		{
			string wパス = Ui.一時ファイル("");
			Ui.設定(a画面, "保存ファイルパス", wパス);
			Ui.応答(((ToolStripMenuItem) Ui.値(a画面, a項目)).PerformClick);
			return File.ReadAllLines(wパス);
		}

		[Fact]
		public void SearchSelectsEachMatchUnderTheMovesInTurnThenWraps()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				Application.DoEvents();
				Assert.Equal(80, ((ToolStripTextBox) Ui.値(w画面, "検索文字列")).Width);
				TreeView w木域 = Ui.木域(w画面);
				// Each click selects the next node containing 22 after the current one: 3: 22金打,
				// then 3: 22金<12, then back to the first.
				foreach (string w期待 in new[] { "3: 22金打", "3: 22金<12", "3: 22金打" }) {
					検索(w画面, "22");
					Assert.Equal(w期待, w木域.SelectedNode.Text);
				}
				// A new text selects 1: 21金打, the first move containing 金, not 1: 12金打, the next
				// match after the selection.
				検索(w画面, "金");
				Assert.Equal("1: 21金打", w木域.SelectedNode.Text);
			});
		}

		[Fact]
		public void SearchWithEmptyTextOrNoTreeDoesNothing()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				TreeNode w前 = Ui.木域(w画面).SelectedNode;
				検索(w画面, "");
				Assert.Same(w前, Ui.木域(w画面).SelectedNode);

				Cls主画面 w空 = Ui.主画面();
				検索(w空, "金");
				Assert.Null(Ui.木域(w空).SelectedNode);
			});
		}

		[Fact]
		public void SavingShownWritesOnlyWhatIsExpandedAndAllWritesEveryNode()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(折畳棋譜);
				Assert.Equal(new[] { "タイトル", "初形", " 協力詰 3手", "手順", " 1: 21金打", " 1: 12金打", "  2: 21玉<11", "   3: 22金<12", "    4: ** 詰 **" },
					保存(w画面, "表示分"));
				Assert.Equal(new[] { "タイトル", " fm 1.0", "初形", " 協力詰 3手", "手順", " 1: 21金打", "  2: 12玉(11)", " 1: 12金打", "  2: 21玉<11", "   3: 22金<12", "    4: ** 詰 **" },
					保存(w画面, "全部"));
			});
		}

		[Fact]
		public void ClosingWritesBothPathsToTheConfigAndANewWindowReadsThemBack()
		{
			Ui.実行(() => {
				string w開くパス = Ui.一時ファイル(Ui.例題);
				Cls主画面 w画面 = new Cls主画面(w開くパス);
				w画面.Show();
				保存(w画面, "全部");
				string w保存パス = (string) Ui.値(w画面, "保存ファイルパス");
				try {
					w画面.Close();
					// A new start reads the config afresh: a new application domain over the same config file.
					AppDomain w域 = AppDomain.CreateDomain("次回起動", null, AppDomain.CurrentDomain.SetupInformation);
					try {
						次回 w次回 = (次回) w域.CreateInstanceAndUnwrap(typeof(次回).Assembly.FullName, typeof(次回).FullName);
						Assert.Equal(new[] { w開くパス, w保存パス }, w次回.パス連());
					} finally {
						AppDomain.Unload(w域);
					}
				} finally {
					// Empties both settings in the config file whether the asserts passed or
					// failed.
					Configuration wCon = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
					wCon.AppSettings.Settings["OPEN_FILE_PATH"].Value = "";
					wCon.AppSettings.Settings["SAVE_FILE_PATH"].Value = "";
					wCon.Save();
				}
			});
		}
	}
}
