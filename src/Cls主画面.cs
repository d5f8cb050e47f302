/*
 * Main window of a viewer that turns a solver trace into a collapsible tree and shows the board
 * for any move. A trace comes from a file, a drag-drop or the clipboard, and 木図作成 handles all
 * three the same way. 入力データ加工 splits the lines into sections and parses the rule line, the piece
 * definitions, the hands and the board into per-file state. 根階層生成 and 子階層生成 then nest the move
 * lines by their depth numbers. A mouse selection calls 局面表示, which replays the moves from 初局面
 * using that state and shows the result as text in the owned 局面小窓. Saving and searching walk the
 * finished tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace FmTreeView
{
	/// <summary>
	/// The private properties hold the piece set, rule flags, move counts and initial position
	/// parsed from the current trace. 木図作成 reinitialises them before each load, and the replay
	/// methods read them afterwards.
	/// </summary>
	public class Cls主画面 : Form
	{
		#region 変数群

		//-------------------- プロパティ相当 ---------------------

		/// <summary>局面小窓のオブジェクト</summary>
		private Cls局面小窓 局面小窓 { get; set; }

		/// <summary>開くファイルパス</summary>
		private string 開くファイルパス {get; set;} = "";

		/// <summary>保存ファイルパス</summary>
		private string 保存ファイルパス {get; set;} = "";

		/// <summary>表示操作時のマウス押下位置</summary>
		private Point マウス押下位置 { get; set; } = Point.Empty;

		/// <summary>ルールと条件と手数の文字列</summary>
		private string ルール条件手数 {get; set;} = "";
		
		/// <summary>ルール</summary>
		private Enmルール ルールBits { get; set; }
		
		/// <summary>条件</summary>
		private Enm条件 条件Bits { get; set; }

		/// <summary>指定手数</summary>
		private int 指定手数 { get; set; }

		/// <summary>逆算手数</summary>
		private int 逆算手数 { get; set; }

		/// <summary>フェアリー駒説明連</summary>
		private List<string> フェアリー駒説明連 {get; set;} = new List<string>();

		/// <summary>初局面</summary>
		private Cls局面 初局面 { get; set; }

		/// <summary>駒連</summary>
		private List<Cls駒> 駒連 {get; set;} = new List<Cls駒>();

		/// <summary>特定の駒を返す</summary>
		/// <param name="a駒面">駒面</param>
		/// <returns>Cls駒</returns>
		private Cls駒 駒(string a駒面) {
			// NOTE: 系列がない駒もあるのでシングルかっこはNG
			return 駒連.FirstOrDefault(x => x.駒面 == a駒面);
		}
		
		/// <summary>特定の特殊駒を返す</summary>
		/// <param name="a駒面">駒面</param>
		/// <returns>Cls駒</returns>
		private Cls駒 特殊(string a駒面) {
			// Looks in the shared special-piece list, not in this trace's 駒連. The replay code
			// fills every vacated square with 特殊("・"), so that entry must exist or null is stored
			// on the board.
			return Cls駒.特殊連.FirstOrDefault(x => x.駒面 == a駒面);
		}

		/// <summary>駒成辞書</summary>
		private Dictionary<string, string> 駒成辞書 {get; set;} = new Dictionary<string, string>();

		/// <summary>駒生辞書</summary>
		private Dictionary<string, string> 駒生辞書 {get; set;} = new Dictionary<string, string>();

		/// <summary>基準レベル（階層冒頭の深度）</summary>
		private int 基準レベル { get; set; }

		/// <summary>ループ中の経過時間チェックの間隔</summary>
		private int RefreshInterval { get; set; }
		
		/// <summary>ループ中の経過時間チェックのタイミング</summary>
		private int RefreshTiming { get; set; }
		
		/// <summary>ループ開始時刻</summary>
		private DateTime 起点時刻 { get; set; }
		
		/// <summary>保存様</summary>
		private Enm保存様 保存様 { get; set; }

		/// <summary>手順ノード</summary>
		private TreeNode 手順ノード { get; set; }

		/// <summary>最終検索文字列</summary>
		private string 最終検索文字列 { get; set; } = "";

		/// <summary>検出回数</summary>
		private int 検出回数 { get; set; }

		/// <summary>最終検出回数</summary>
		private int 最終検出回数 { get; set; }

		//-------------------- 自由に使える型 ---------------------

		/// <summary>木域の最終ノード</summary>
		private TreeNode 木域_LastNode { get { return 木域.Nodes[木域.Nodes.Count - 1]; } }

		//-------------------- 定数 ---------------------

		private static readonly string Reルール_条件_手数 = @"^.*(詰|ステイルメイト|千日手).*\s+-?(\d+)(?:\+(\d+))?手$";
		
		/// <summary>駒定義行</summary>
		private static readonly string Re駒定義行 = @"^(?:(n?\S[A-Z]?)[:：]([^>[]+)(?:>>\s*(n?\w[A-Z]?)[:：]([^[]+))?)(?:\[\d+(?:\+\d+)?\])?(?:,?\s*(取捨て|不滅))?";

		/// <summary>深度手行</summary>
		public static readonly string Re深度_手 = @"^\s*(\d+)[:.]\s*(?:\*\*?\*?\s*(詰|ステイルメイト|千日手)\s*\*\*?\*?|((?:R])?\s*\S+))";

		/// <summary>盤行</summary>
		private static readonly string Re盤行 = @"^\|(.*)\|([一二三四五六七八九])$";

		/// <summary>成立</summary>
		private static readonly string Re成立 = @"\*\*?\*?\s*(詰|ステイルメイト|千日手)\s*\*\*?\*?";

		/// <summary>
		/// Matches a depth-numbered line whose body is only a result marker. 局面表示 uses it to start
		/// replay from the move above such a line.
		/// </summary>
		private static readonly string Re成立Fmza = @"^\s*(\d+)[:.]\s*\*\*?\*?\s*(詰|ステイルメイト|千日手)\s*\*\*?\*?";

		/// <summary>
		/// Fmza move notation. Groups in the order 局面進行Fmza reads them: R] prefix, destination or
		/// 同, a second square after "-", v, the piece and a piece after "&gt;". Then 打, a swap
		/// square after "/", 居, 成 or 生, 転, an origin after "&lt;", a piece in "(+..)" put on the
		/// origin, and a capture square and piece. Then an [I..] square, a "(+dd piece)" to place,
		/// and the alternative "piece持&lt;dd" (groups 19 and 20).
		/// </summary>
		private static readonly string Re手Fmza = @"^(R])?\s*(?:(\d\d同?|同)(?:-(\d\d))?(v)?(\$?n?\w[A-Z]?)(?:>(\$?n?\w[A-Z]?))?(?:(打)|/(\d\d)(?:\$?n?\w[A-Z]?)?|(居)?([成生])?(転)?(?:<(\d\d)(?:\(\+(\w[A-Z]?)\))?(?:/(\d\d)?(\$?n?\w[A-Z]?)?)?)?)(?:\[I(\d\d)])?(?:\(\+(\d\d)(\w[A-Z]?)\))?)|(?:(n?\w[A-Z]?)持<(\d\d))$";

		/// <summary>手 Fm</summary>
		private static readonly string Re手Fm = @"^(\d\d同?|同)(?:-(\d\d))?(\$?n?\w[A-Z]?)(?:(打)|([成生])?(転)?\((\d\d)\)(?:/(\d\d)(\$?n?\w[A-Z]?))?)(?:\[I(\d\d)])?$";

		#endregion

		#region コンストラクタ
		//==================== コンストラクタ ====================
		
		/// <summary>
		/// １．変数等の初期化およびイベントハンドラ登録
		/// ２．入力ファイルの読み込みが指示されていれば木図作成
		/// </summary>
		/// <param name="a入力ファイル名">入力ファイル名</param>
		public Cls主画面(string a入力ファイル名)
		{
			// The designer controls must exist before the lines below set their text and
			// visibility.
			InitializeComponent();

			//------------------- 初期化 --------------------
			
			Text = Program.名前 + " " + Program.版数 + " " + Program.版権;
			
			// Status labels start empty; 処理説明 is only filled while a long load or tree build is in
			// progress.
			処理中ファイル名.Text = "";
			
			処理説明.Text = "";

			進捗率.Visible = false;
			
			// This creates 局面小窓, which the close, click and key handlers call into, so it must run
			// before any event can fire.
			小窓初期化();

			// 直近の開くファイルパス
			if ((ConfigurationManager.AppSettings["OPEN_FILE_PATH"] != null) && (ConfigurationManager.AppSettings["OPEN_FILE_PATH"] != "")) {
				開くファイルパス = ConfigurationManager.AppSettings["OPEN_FILE_PATH"];
			}

			// 直近の保存ファイルパス
			if ((ConfigurationManager.AppSettings["SAVE_FILE_PATH"] != null) && (ConfigurationManager.AppSettings["SAVE_FILE_PATH"] != "")) {
				保存ファイルパス = ConfigurationManager.AppSettings["SAVE_FILE_PATH"];
			}

			// 引数
			if (a入力ファイル名 != "") {
				// The path is remembered even if the file yields no lines, so it is still written
				// to the config on close.
				開くファイルパス = a入力ファイル名;
				処理中ファイル名.Text = a入力ファイル名;
				List<string> w行連 = Scl入出力.専用ファイル読込み(a入力ファイル名);
				if (w行連.Count == 0) {
					MessageBox.Show(a入力ファイル名 + "ファイルに有効なトレースデータがありません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				} else {
					木図作成(w行連);
				}
			}

		}
		
		/// <summary>
		/// 小窓の初期化
		/// </summary>
		private void 小窓初期化() {
			// CheckFileExists is off and only the directory is checked, so a typed name that does
			// not exist reaches the reader.
			開く小窓.AddExtension = false;
			開く小窓.CheckFileExists = false;
			開く小窓.CheckPathExists = true;
			// The filter order here fixes the FilterIndex values 1 (.fmo), 2 (.txt) and 3 (all)
			// chosen in 釦開く_Click.
			開く小窓.Filter = @"ｆｍ出力ファイル (*.fmo)|*.fmo|テキストファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*";
			開く小窓.RestoreDirectory = true;
			開く小窓.Title = @"トレースデータファイルを開く";

			保存小窓.AddExtension = false;
			保存小窓.CheckPathExists = true;
			保存小窓.Filter = @"テキストファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*";
			// No overwrite prompt is shown; the chosen name is passed straight to Scl入出力.ファイル書込み.
			保存小窓.OverwritePrompt = false;
			保存小窓.RestoreDirectory = true;
			保存小窓.Title = @"名前を付けて保存";
			
			// The pop-up is an owned form, so it stays above this window and is minimised and
			// closed with it.
			局面小窓 = Cls局面小窓.GetInstance();
			// Kept hidden until the first board is shown; 局面表示 uses Visible to decide whether to
			// place it at its default spot.
			局面小窓.Visible = false;
			AddOwnedForm(局面小窓);
		} // 小窓初期化
				
		#endregion

		#region イベントハンドラ
		//==================== イベントハンドラ ====================

		private void Cls主画面_FormClosing(object sender, FormClosingEventArgs e) {
			// The pop-up is closed before the paths are persisted.
			局面小窓.Close();

			// 直近の開くファイルパス
			if (開くファイルパス != "") {
				// The exe-level config file is rewritten. A missing key is added first, because
				// the indexer returns null for an absent key and setting Value on it would throw.
				Configuration wCon = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				if (wCon.AppSettings.Settings["OPEN_FILE_PATH"] == null) {
					wCon.AppSettings.Settings.Add("OPEN_FILE_PATH", "");
				}
				wCon.AppSettings.Settings["OPEN_FILE_PATH"].Value = 開くファイルパス;
				wCon.Save();
			}

			// 直近の保存ファイルパス
			if (保存ファイルパス != "") {
				Configuration wCon = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				if (wCon.AppSettings.Settings["SAVE_FILE_PATH"] == null) {
					wCon.AppSettings.Settings.Add("SAVE_FILE_PATH", "");
				}
				wCon.AppSettings.Settings["SAVE_FILE_PATH"].Value = 保存ファイルパス;
				wCon.Save();
			}
		} // Cls主画面_FormClosing

		private void Cls主画面_DragEnter(object sender, DragEventArgs e) {
			// Only file drops are accepted; any other drag payload shows the no-drop cursor.
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				e.Effect = DragDropEffects.Copy;
			} else {
				e.Effect = DragDropEffects.None;
			}
		} // Cls主画面_DragEnter
		
		private void Cls主画面_DragDrop(object sender, DragEventArgs e) {
			// FileDrop data is a string array, and only the first dropped file is loaded.
			string[] wArg = (string[]) e.Data.GetData(DataFormats.FileDrop, false);
			局面小窓.局面消去();
			処理中ファイル名.Text = wArg[0];
			List<string> w行連 = Scl入出力.専用ファイル読込み(wArg[0]);
			if (w行連.Count == 0) {
				MessageBox.Show(wArg[0] + "ファイルに有効なトレースデータがありません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// Unlike the command-line path, a dropped path is remembered only after the file
			// produced at least one line.
			開くファイルパス = wArg[0];
			木図作成(w行連);
		} // Cls主画面_DragDrop

		private void 釦開く_Click(object sender, EventArgs e) {
			// Ctrl+O on the tree also routes here through 木域_KeyDown.
			局面小窓.局面消去();
			if (開くファイルパス != "") {
				// Reopens the dialog at the last file's folder and name, and picks the filter that
				// matches its extension.
				開く小窓.InitialDirectory = Path.GetDirectoryName(開くファイルパス);
				開く小窓.FileName = Path.GetFileName(開くファイルパス);
				switch (Path.GetExtension(開くファイルパス).ToLower()) {
					case ".fmo": 開く小窓.FilterIndex = 1; break;
					case ".txt": 開く小窓.FilterIndex = 2; break;
					default: 開く小窓.FilterIndex = 3; break;
				}
			}
			// A cancelled dialog leaves the current tree and remembered path unchanged.
			if (開く小窓.ShowDialog() != DialogResult.OK) {
				return;
			}
			処理中ファイル名.Text = 開く小窓.FileName;
			List<string> w行連 = Scl入出力.専用ファイル読込み(開く小窓.FileName);
			if (w行連.Count == 0) {
				MessageBox.Show(開く小窓.FileName + "ファイルに有効なトレースデータがありません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			開くファイルパス = 開く小窓.FileName;
			木図作成(w行連);
		} // 釦開く_Click

		private void 釦貼付け_Click(object sender, EventArgs e) {
			局面小窓.局面消去();
			// Text on the clipboard is checked first; text that yields no lines gets the same
			// warning.
			if (!Clipboard.ContainsText()) {
				MessageBox.Show("クリップボードに有効なトレースデータがありません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			処理中ファイル名.Text = "クリップボード";
			// Pasting does not change 開くファイルパス, so the open dialog still starts at the last file.
			List<string> w行連 = Scl入出力.クリップボード読込み();
			if (w行連.Count == 0) {
				MessageBox.Show("クリップボードに有効なトレースデータがありません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			木図作成(w行連);
		} // 釦貼付け_Click

		private void 表示分_Click(object sender, EventArgs e) {
			// 保存様 must be set before 木図保存, because 木図保存下請 reads it to decide whether collapsed
			// branches are written.
			保存様 = Enm保存様.表示分;
			木図保存();			
		} // 表示分_Click

		private void 全部_Click(object sender, EventArgs e) {
			保存様 = Enm保存様.全部;
			木図保存();			
		} // 全部_Click

		/// <summary>
		/// 木域内を指定文字列が含まれているノードを上から下へ検索する
		/// </summary>
		private void 釦検索_Click(object sender, EventArgs e) {
			// Search needs text and a moves root; 手順ノード is set only when a trace has at least one
			// move line.
			if (検索文字列.Text == "" || 手順ノード == null) {
				return;
			}

			// A new search text restarts from the first match; the same text continues after the
			// last match found.
			if (最終検索文字列 != 検索文字列.Text) {
				最終検出回数 = 0;
			}
			// ノードテキスト検索 counts every match in 検出回数 and returns the first whose count exceeds
			// 最終検出回数. With three matches, successive clicks select the 1st, 2nd and 3rd.
			検出回数 = 0;

			木域.SelectedNode = ノードテキスト検索(手順ノード.Nodes, 検索文字列.Text);

			// Wrap-around: when no match lies beyond the last one and there was a previous match,
			// the counts are reset and the search runs again from the top. A fourth click in the
			// three-match example selects the 1st again.
			if ((木域.SelectedNode == null) && (最終検出回数 > 0))
			{
				最終検出回数 = 0;
				検出回数 = 0;
				木域.SelectedNode = ノードテキスト検索(手順ノード.Nodes, 検索文字列.Text);
			}

			if (木域.SelectedNode != null)
			{
				木域.SelectedNode.EnsureVisible();
				最終検索文字列 = 検索文字列.Text;
				// Storing the returned match's count makes the next click step one match further.
				最終検出回数 = 検出回数;
			}
		} // 釦検索_Click

		private void 木域_KeyDown(object sender, KeyEventArgs e) {
			// Escape hides the board. KeyData includes modifiers, so only exactly Ctrl+O opens a
			// file.
			if (e.KeyCode == Keys.Escape) {
				局面小窓.局面消去();
			} else if (e.KeyData == (Keys.Control | Keys.O)) {
				釦開く_Click(sender, e);
			}
		} // 木域_KeyDown

		// MouseClickイベントはMouseDownやMouseUpに比べて下記が省略されるケースがある
		// ・マウスが押された位置
		// ・どこからドラッグしたのか
		private void 木域_MouseClick(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				// The left-click position is kept only until the next mouse selection, which
				// resets it to Point.Empty.
				マウス押下位置 = e.Location;
			} else if (e.Button == MouseButtons.Right) {
				局面小窓.局面消去();
			}
		} // 木域_MouseClick

		private void 木域_AfterSelect(object sender, TreeViewEventArgs e) {
			// Only a selection made by a mouse click shows a board; the tree selects on the button
			// press, before MouseClick is raised.
			if (e.Action == TreeViewAction.ByMouse) {
				// Title, option and initial-position nodes fail the depth pattern and show no
				// board; depth 0 is also excluded.
				Match w手_Match = Regex.Match(木域.SelectedNode.Text, Re深度_手);
				if ((w手_Match.Success == true) && (int.Parse(w手_Match.Groups[1].Value) >= 1)) {
					局面表示();
				}
				マウス押下位置 = Point.Empty;
			}
		} // 木域_AfterSelect
		
		#endregion

		#region 木図
		//==================== 木図 ====================

		/// <summary>
		/// 入力行連から木図を作成する
		/// </summary>
		/// <param name="a行連">入力行連</param>
		private void 木図作成(List<String> a行連) {
			
			// Clearing the search counts here keeps matches from a previous tree from offsetting
			// the first search in the new one.
			木域.Nodes.Clear();

			検索文字列.Text = "";
			最終検索文字列 = "";
			最終検出回数 = 0;

			// ToList gives this trace its own list, so piece definitions can remove and add
			// entries without touching Cls駒.駒連.
			駒連 = Cls駒.駒連.ToList();
			駒成辞書.Clear();

			ルール条件手数 = "";
			// Reset to 未 because ルール条件Bits設定 only ORs flags in and would otherwise keep flags from
			// the previous trace.
			ルールBits = Enmルール.未;
			条件Bits = Enm条件.未;

			フェアリー駒説明連.Clear();
			
			指定手数 = 0;
			逆算手数 = 0;
			
			初局面 = new Cls局面(1, "", "初形");

			// Both dictionaries are refilled from the shared defaults for the same reason as 駒連:
			// fairy definitions edit them per trace.
			foreach (KeyValuePair<string, string> w駒成部 in Cls駒.駒成辞書) {
				駒成辞書.Add(w駒成部.Key, w駒成部.Value);
			}
			
			駒生辞書.Clear();
			foreach (KeyValuePair<string, string> w駒生部 in Cls駒.駒生辞書) {
				駒生辞書.Add(w駒生部.Key, w駒生部.Value);
			}
			
			// Parsing fills 初局面, the piece tables and the counts as a side effect, and this must
			// finish before the tree is built or any board is replayed.
			List<string> w加工データ連 = 入力データ加工(a行連);
			
			根階層生成(w加工データ連);

			// Scrolls the tree back to the first root node after a load.
			木域.Nodes[0].EnsureVisible();
		} // 木図作成
		
		//-------------------- 木図作成用関数群 ---------------------

		/// <summary>
		/// 入力データ -> 木構造用データ
		/// </summary>
		/// 
		/// <param name="a行連">入力データ</param>
		/// 
		/// <returns>木構造用データ</returns>
		private List<string> 入力データ加工(List<string> a行連) {

			// The result interleaves the marker strings タイトル, オプション, 初形 and 手順 with the raw lines;
			// 根階層生成 splits on those markers to build the root nodes.
			List<string> w加工データ連 = new List<string>();

			// タイトル
			w加工データ連.Add("タイトル");
			// Title lines are everything before the first "/" option line or the rule-and-length
			// line.
			int w行位置 = 0;
			while (w行位置 < a行連.Count) {
				if (a行連[w行位置].StartsWith("/") || Regex.IsMatch(a行連[w行位置], Reルール_条件_手数)) {
					break;
				}
				w加工データ連.Add(a行連[w行位置++]);
			}
			// With no title lines, the marker just added at index 0 is removed, so the output
			// starts with オプション or 初形.
			if (w行位置 == 0) {
				w加工データ連.Remove("タイトル");
			}

			// オプション
			if (a行連[w行位置].StartsWith("/")) {
				// Options are the consecutive lines beginning with "/".
				w加工データ連.Add("オプション");
				while ((w行位置 < a行連.Count) && a行連[w行位置].StartsWith("/")) {
					w加工データ連.Add(a行連[w行位置++]);
				}
			}

			// 初形
			w加工データ連.Add("初形");
			// A hand line seen before any board line is the defender's hand (w最終持駒行は先方). A hand
			// line after the board, or a second hand line, is the attacker's hand. After that
			// line, w最終駒定義行 makes every remaining line of the section skipped, and those lines are
			// not added to the output.
			bool w最終持駒行は先方 = false;
			bool w最終盤行は先方 = false;
			bool w最終駒定義行 = false;
			// The initial-position section ends at the first depth-numbered move line.
			while ((w行位置 < a行連.Count) && (!Regex.IsMatch(a行連[w行位置], Re深度_手))) {
				if (w最終駒定義行) {
					// 最終駒定義行は何もしない
					w行位置++;
					continue;
				}
				if (Regex.IsMatch(a行連[w行位置], Reルール_条件_手数)) {
					ルール条件手数 = a行連[w行位置];
					Match w要素_Match = Regex.Match(ルール条件手数, Reルール_条件_手数);
					ルール条件Bits設定(ルール条件手数);
					// Group 2 is the length and an optional "+n" group 3 adds more moves. For "…
					// 5+3手", 逆算手数 becomes 5 and 指定手数 becomes 8.
					指定手数 = int.Parse(w要素_Match.Groups[2].Value);
					if (w要素_Match.Groups[3].Value != "") {
						逆算手数 = 指定手数;
						指定手数 += int.Parse(w要素_Match.Groups[3].Value);
					}
					// Side to move at the start: with no retro part, Y1 means the defender moves
					// first. With a retro part, an even count without RY1 or an odd count with RY1
					// gives 受番. For example, 逆算手数 3 without RY1 gives 攻番.
					if (逆算手数 == 0) {
						if ((条件Bits).HasFlag(Enm条件.Y1)) {
							初局面.局面状態 = Enm局面状態.受番;
						} else {
							初局面.局面状態 = Enm局面状態.攻番;
						}
					} else {
						if ((逆算手数 % 2 == 0 && !(条件Bits).HasFlag(Enm条件.RY1)) || (逆算手数 % 2 != 0 && (条件Bits).HasFlag(Enm条件.RY1))) {
							初局面.局面状態 = Enm局面状態.受番;
						} else {
							初局面.局面状態 = Enm局面状態.攻番;
						}
					}
				} else if (Regex.IsMatch(a行連[w行位置], Re駒定義行)) {
					フェアリー駒説明連.Add(a行連[w行位置]);
					// Group 1 is the piece face, group 2 its description, groups 3 and 4 the
					// promoted face and its description, and group 5 the 取捨て or 不滅 keyword.
					Match w要素_Match = Regex.Match(a行連[w行位置],Re駒定義行);
					string w生面    = w要素_Match.Groups[1].Value;
					// 龍王 and 奔王 are stripped from the descriptions so that their 王 does not make
					// the piece royal in the 王|太子 check below.
					string w生解説部 = Regex.Replace(w要素_Match.Groups[2].Value, @"龍王|奔王", "");
					string w成面     = w要素_Match.Groups[3].Value;
					string w成解説部 = Regex.Replace(w要素_Match.Groups[4].Value, @"龍王|奔王", "");
					string w捨駒     = (w要素_Match.Groups[5].Value == "取捨て") ? "捨" : "";
					// Definitions whose face is one of ◆●○ change no piece table; the line is
					// still kept for display.
					if (!"◆●○".Contains(w生面)) {
						Cls駒 w生駒;
						// Redefining a face that already exists removes the old piece from 駒連, its
						// hand entries (if it was a promotable 残 piece), and its links in both
						// dictionaries.
						w生駒 = 駒(w生面);
						if (w生駒 != null) {
							if (w生駒.属性.HasFlag(Enm属性.生) && w生駒.属性.HasFlag(Enm属性.残)) {
								初局面.攻方持駒.Remove(w生面);
								初局面.受方持駒.Remove(w生面);
							}
							駒連.RemoveAll(x => x.駒面 == w生面);
							if (駒成辞書.ContainsKey(w生面)) {
								駒生辞書.Remove(駒成辞書[w生面]);
								駒成辞書.Remove(w生面);
							}
							// If the redefined face was itself the promoted form of another face,
							// that other piece and its dictionary entries are removed too, so no
							// stale promotion pair survives.
							if (駒成辞書.ContainsValue(w生面)) {
								string w生面B = 駒成辞書_GetKey(駒成辞書, w生面);
								駒成辞書.Remove(w生面B);
								駒生辞書.Remove(w生面);
								駒連.RemoveAll(x => x.駒面 == w生面B);
							}
						}

						// The new promoted face gets the same cleanup when it already names a
						// piece.
						if (w成面 != "") {
							if (駒連.Select(x => x.駒面).Contains(w成面)) {
								駒連.RemoveAll(x => x.駒面 == w成面);
								if (駒成辞書.ContainsKey(w成面)) {
									駒生辞書.Remove(駒成辞書[w成面]);
									駒成辞書.Remove(w成面);
								}
								if (駒成辞書.ContainsValue(w成面)) {
									string w生面C = 駒成辞書_GetKey(駒成辞書, w成面);
									駒成辞書.Remove(w生面C);
									駒生辞書.Remove(w成面);
									駒連.RemoveAll(x => x.駒面 == w生面C);
								}
							}
						}
						
						// Attributes come from the definition: an "n" prefix gives 中, 王 or 太子 in
						// the description gives 王 (otherwise 平), the lack of 取捨て gives 残, and
						// having a promoted face gives 生.
						Enm属性 w属性 = Enm属性.未;
						if (w生面.StartsWith("n")) {
							w属性 |= Enm属性.中;
						}
						if (Regex.IsMatch(w生解説部, "王|太子")) {
							w属性 |= Enm属性.王;
						} else {
							w属性 |= Enm属性.平;
						}
						if (w捨駒 == "") {
							w属性 |= Enm属性.残;
						}
						if (w成面 != "") {
							w属性 |= Enm属性.生;
						}
						w生駒 = new Cls駒(w生面, w属性);
						駒連.Add(w生駒);
						
						if (w成面 != "") {
							w属性 = Enm属性.未;
							if (w成面.StartsWith("n")) {
								w属性 |= Enm属性.中;
							}
							if (Regex.IsMatch(w成解説部, "王|太子")) {
								w属性 |= Enm属性.王;
							} else {
								w属性 |= Enm属性.平;
							}
							if (w捨駒 == "") {
								w属性 |= Enm属性.残;
							}
							// The promoted piece gets 成 instead of 生; 駒生辞書 later uses 成 to turn a
							// captured promoted piece back into its unpromoted hand face.
							w属性 |= Enm属性.成;
							Cls駒 w成駒 = new Cls駒(w成面, w属性);
							駒連.Add(w成駒);
							
							駒成辞書.Add(w生面, w成面);

							駒生辞書.Add(w成面, w生面);
						}
						
						// Zero hand entries keyed by the unpromoted face are created for 残 pieces,
						// because the replay does dictionary[face]++ on captures, which throws for
						// a missing key. テキスト持駒作成 skips zero counts.
						if (w属性.HasFlag(Enm属性.残)) {
							初局面.攻方持駒[w生面] = 0;
							初局面.受方持駒[w生面] = 0;
						}
					}
				} else if (Regex.IsMatch(a行連[w行位置], @"^持駒：")) {
					if ((!w最終持駒行は先方 && !w最終盤行は先方)) {
						// 入力持駒行が後手番の持駒かつ先行行が無し
						// 入力持駒行の前に初形を付けた場合と同様に受方持駒を設定する
						w最終持駒行は先方 = true;
						// The first hand line is read into the defender's hand, as if a board
						// header had come before it.
						持駒設定(a行連[w行位置], 初局面.受方持駒);
					} else {
						持駒設定(a行連[w行位置], 初局面.攻方持駒);
						w最終駒定義行 = true;
					}
				} else if (Regex.IsMatch(a行連[w行位置], Re盤行)) {
					if (!w最終盤行は先方) {
						w最終盤行は先方 = true;
					}
					// Each board line fills one rank of 初局面; the ranks can come in any order
					// because the rank number is read from the line.
					盤駒設定(a行連[w行位置], 初局面);
				}			
				
				// Every line of the section except the skipped ones is passed on, including the
				// rule and definition lines, so they appear as children of the 初形 node.
				w加工データ連.Add(a行連[w行位置]);
				
				w行位置++;

			} // while
			
			if (!w最終持駒行は先方) {
				// With no defender hand line, the defender is given every standard piece not held
				// by the attacker or on the board.
				残持駒設定();
			}

			// 手順
			w加工データ連.Add("手順");
			
			// 配列添字が10万を超えると一定間隔で経過時間チェックを行う
			RefreshInterval = 100000;
			// The elapsed time is checked only once every 100000 lines to keep the copy loop
			// cheap.
			RefreshTiming = RefreshInterval;
			起点時刻 = DateTime.Now;

			while (w行位置 < a行連.Count) {
				// The moves section ends at the first line that is not a depth-numbered move;
				// nothing after it reaches the tree.
				if (!Regex.IsMatch(a行連[w行位置], Re深度_手)) {
					break;
				}
				w加工データ連.Add(a行連[w行位置++]);
				
				if (w行位置 > RefreshTiming) {
					RefreshTiming += RefreshInterval;
					int w現在時 = 秒(DateTime.Now);
					int w起点時 = 秒(起点時刻);
					// After 2 seconds the status text is shown once, and RefreshTiming is set to
					// int.MaxValue so no further checks are made.
					if (w現在時 - w起点時 >= 2) {
						if (処理説明.Text == "") {
							処理説明.Text = "トレースデータ加工中...";
							状態帯.Update();
						}
						RefreshTiming = int.MaxValue;
					}
				}
			}
			
			処理説明.Text = "";
			
			return w加工データ連;
			
		} // 入力データ加工

		private void ルール条件Bits設定(string a引数_ルール条件) {
			// Order matters: "レトロ協力詰" also matches the plain 協力詰 pattern further down, so the
			// retro and self-mate forms are tested first and only the first match sets a rule
			// flag.
			if (Regex.IsMatch(a引数_ルール条件, "レトロ(?:協力|ばか)(?:自玉|自殺)詰")) {
				ルールBits |= Enmルール.RTHSM;
			} else if (Regex.IsMatch(a引数_ルール条件, "レトロ(?:協力|ばか)詰")) {
				ルールBits |= Enmルール.RTHM;
			} else if (Regex.IsMatch(a引数_ルール条件, "(?:協力|ばか|最善)(?:自玉|自殺)詰")) {
				ルールBits |= Enmルール.SM;
			} else if (Regex.IsMatch(a引数_ルール条件, "(?:協力|ばか|最善)詰")) {
				ルールBits |= Enmルール.M;
			} else if (Regex.IsMatch(a引数_ルール条件, "(?:協力|ばか)(?:自玉|自殺)ステイルメイト")) {
				ルールBits |= Enmルール.HSSTM;
			} else if (Regex.IsMatch(a引数_ルール条件, "(?:協力|ばか)ステイルメイト")) {
				ルールBits |= Enmルール.HSTM;
			} else if (Regex.IsMatch(a引数_ルール条件, "(?:協力|ばか)千日手")) {
				ルールBits |= Enmルール.HC;
			}
			
			// アンチキルケ is tested before キルケ because its text contains キルケ.
			if (Regex.IsMatch(a引数_ルール条件, "アンチキルケ")) {
				条件Bits |= Enm条件.AC;
			} else if (Regex.IsMatch(a引数_ルール条件, "キルケ")) {
				条件Bits |= Enm条件.CR;
			} else if (Regex.IsMatch(a引数_ルール条件, "PWC")) {
				条件Bits |= Enm条件.CX;
			}
			
			if (Regex.IsMatch(a引数_ルール条件, "ライフル")) {
				条件Bits |= Enm条件.RF;
			}

			if (Regex.IsMatch(a引数_ルール条件, "リパブリカン")) {
				条件Bits |= Enm条件.RP;
			}
			
			// The full-width bracketed form is tested first since it also contains 受先. A bare 受先
			// means RY1 under the retro rules and Y1 otherwise.
			if (Regex.IsMatch(a引数_ルール条件, "（受先）")) {
				条件Bits |= Enm条件.Y1;
			} else if (Regex.IsMatch(a引数_ルール条件, "受先")) {
				if ((ルールBits & (Enmルール.RTHM | Enmルール.RTHSM)) != 0) {
					条件Bits |= Enm条件.RY1;
				} else {
					条件Bits |= Enm条件.Y1;
				}
			}

		} // ルール条件Bits設定

		private void 持駒設定(string a持駒行, Dictionary<string,int> a持駒) {
			// An empty hand is written as なし. Otherwise each step takes an optional "n", one word
			// character, an optional capital letter and an optional count. "飛角2歩3" gives 飛=1, 角=2,
			// 歩=3.
			string w持駒Str = Regex.Replace(a持駒行, "持駒：", "");
			if (w持駒Str == "なし") {
				return;
			}

			while (w持駒Str != "") {
				Match w持駒_Match = Regex.Match(w持駒Str, @"^\s*(n?\w[A-Z]?)(\d*)");
				if (w持駒_Match.Success) {
					string wキー = w持駒_Match.Groups[1].Value;
					int w値 = 1;
					if (w持駒_Match.Groups[2].Value != "") {
						w値 = int.Parse(w持駒_Match.Groups[2].Value);
					}
					// A face listed twice keeps only its last count, and parsing stops at the
					// first text that does not fit the pattern.
					a持駒[wキー] = w値;
					w持駒Str = w持駒Str.Substring(w持駒_Match.Value.Length);
				} else {
					break;
				}
			}
		} // 持駒設定

		private void 残持駒設定() {
			// Each entry is the standard total (2, 2, 4, 4, 4, 4, 18) minus the attacker's hand,
			// and it needs those seven faces to be present in 攻方持駒.
			初局面.受方持駒["飛"] = 2 - 初局面.攻方持駒["飛"];
			初局面.受方持駒["角"] = 2 - 初局面.攻方持駒["角"];
			初局面.受方持駒["金"] = 4 - 初局面.攻方持駒["金"];
			初局面.受方持駒["銀"] = 4 - 初局面.攻方持駒["銀"];
			初局面.受方持駒["桂"] = 4 - 初局面.攻方持駒["桂"];
			初局面.受方持駒["香"] = 4 - 初局面.攻方持駒["香"];
			初局面.受方持駒["歩"] = 18 - 初局面.攻方持駒["歩"];
			// Then one is taken off for every non-special board piece with the same face. If the
			// attacker holds one 金 and two 金 are on the board, the defender gets 4-1-2 = 1.
			foreach (string w駒面 in 初局面.盤面.Where(x => !x.属性.HasFlag(Enm属性.特)).Select(x => x.駒面)) {
				if (初局面.受方持駒.ContainsKey(w駒面)) {
					初局面.受方持駒[w駒面]--;
				}
			}
		} // 残持駒設定
		
		private void 盤駒設定(string a盤駒行, Cls局面 a局面) {
			Match w盤_Match = Regex.Match(a盤駒行, Re盤行);

			string w盤Str = w盤_Match.Groups[1].Value;

			// The rank comes from the kanji after the closing bar: 一 gives 1 and 九 gives 9.
			int w数値段 = 数値段(w盤_Match.Groups[2].Value);

			// Cells are read left to right, which is file 9 down to file 1. Each cell is a
			// one-character prefix and a face, and the consumed text is cut off before the next
			// file.
			for (int w筋 = 9; w筋 >= 1; w筋--) {
				Match w盤駒_Match = Regex.Match(w盤Str,@"^([ vn_~+])(\S[A-Z]?)");
				string w属性用文字 = w盤駒_Match.Groups[1].Value;
				string w駒面   = w盤駒_Match.Groups[2].Value;
				int w位置 = 位置(w筋, w数値段);
				// A space or "_" prefix is an attacker piece, and special-flagged pieces get no
				// side. A face in neither piece list throws and aborts the load.
				if (w属性用文字 == " " || w属性用文字 == "_") {
					Cls駒 w盤攻用駒 = 駒(w駒面);
					if (w盤攻用駒 != null) {
						if (w盤攻用駒.属性.HasFlag(Enm属性.特)) {
							a局面.盤面[w位置] = new Cls駒(w盤攻用駒, Enm属性.未);
						} else {
							a局面.盤面[w位置] = new Cls駒(w盤攻用駒, Enm属性.攻);
						}
					} else {
						w盤攻用駒 = 特殊(w駒面);
						if (w盤攻用駒 != null) {
							a局面.盤面[w位置] = new Cls駒(w盤攻用駒, Enm属性.未);
						} else {
							throw new Exception("★盤面解析失敗...");
						}
					}
				} else if (w属性用文字 == "v" || w属性用文字 == "~") {
					Cls駒 w盤受用駒 = 駒(w駒面);
					if (w盤受用駒 != null) {
						a局面.盤面[w位置] = new Cls駒(w盤受用駒, Enm属性.受);
					}
				} else if (w属性用文字 == "n" || w属性用文字 == "+") {
					// "n" or "+" marks a neutral piece, stored under its "n"-prefixed face without
					// a side.
					Cls駒 w盤中用駒 = 駒("n" + w駒面);
					if (w盤中用駒 != null) {
						a局面.盤面[w位置] = new Cls駒(w盤中用駒, Enm属性.未);
					}
				}
				w盤Str = w盤Str.Substring(w盤駒_Match.Value.Length);
			}
		} // 盤駒設定

		private void 根階層生成(List<string> a加工データ連) {
			//----------------- タイトル ----------------
			int w加工位置 = 0;
			// The title node is collapsed only when its sole child starts with "fm " or "fmza ";
			// otherwise it is expanded.
			if (a加工データ連[w加工位置] == "タイトル") {
				木域.Nodes.Add(a加工データ連[w加工位置++]);
				while ((w加工位置 < a加工データ連.Count) && 
					(a加工データ連[w加工位置] != "オプション" && a加工データ連[w加工位置] != "初形")) {
					木域_LastNode.Nodes.Add(a加工データ連[w加工位置++]);
				}
				if (Regex.IsMatch(木域_LastNode.Nodes[0].Text, @"^(?:fmza|fm)\s") == false || 木域_LastNode.Nodes.Count >= 2) {
					木域_LastNode.Expand();
				}
			}
			//----------------- オプション ----------------
			if (a加工データ連[w加工位置] == "オプション") {
				木域.Nodes.Add(a加工データ連[w加工位置++]);
				// Option children are the following lines that start with "/".
				while (w加工位置 < a加工データ連.Count && a加工データ連[w加工位置].StartsWith("/")) {
					木域_LastNode.Nodes.Add(a加工データ連[w加工位置++]);
				}
			}
			//----------------- 初形 ----------------
			if (a加工データ連[w加工位置] == "初形") {
				木域.Nodes.Add(a加工データ連[w加工位置++]);
				// All lines up to the 手順 marker go under the initial-position node, which is
				// always expanded.
				while ((w加工位置 < a加工データ連.Count) && 
					(a加工データ連[w加工位置] != "手順")) {
					木域_LastNode.Nodes.Add(a加工データ連[w加工位置++]);
				}
				木域_LastNode.Expand();
			}
			//----------------- 手順 ----------------
			if (a加工データ連[w加工位置] == "手順" && w加工位置 < a加工データ連.Count - 1) {
				木域.Nodes.Add(a加工データ連[w加工位置++]);
				手順ノード = 木域_LastNode;
				Match w階層_Match = Regex.Match(a加工データ連[w加工位置], Re深度_手);
				// 基準レベル is the depth number of the first move line; 子階層生成 adds it to a node's
				// Level to get the depth its children must carry.
				基準レベル = int.Parse(w階層_Match.Groups[1].Value);
				
				// During the tree build, progress is checked every 10000 lines instead of every
				// 100000.
				RefreshInterval = 10000;
				RefreshTiming = RefreshInterval;
				起点時刻 = DateTime.Now;
				
				// w加工位置 is shared by reference, so each recursive level continues where the deeper
				// one stopped.
				子階層生成(木域_LastNode, a加工データ連, ref w加工位置);
				処理説明.Text = "";
				進捗率.Visible = false;
			}
		} // 根階層生成

		// aの構造　深度:[コメント]手*** 詰(ステイルメイト/千日手)
		// 　trim		([ ]	)
		private void 子階層生成(TreeNode a親, List<string> a加工データ連, ref int i) {
			// Checked on each recursive call. Once a second has passed since the last update, the
			// progress bar is shown (sized to the whole list) and the tree and status bar are
			// repainted.
			if (i > RefreshTiming) {
				DateTime w時刻 = DateTime.Now;
				int w現在時 = 秒(w時刻);
				int w起点時 = 秒(起点時刻);
				if ((w現在時 - w起点時) >= 1) {
					if (進捗率.Visible == false) {
						処理説明.Text = "木構造生成中...";
						進捗率.Visible = true;
						進捗率.Maximum = a加工データ連.Count;
					}
					進捗率.Value = i;
					木域.Update();
					状態帯.Update();
					起点時刻 = w時刻;
				}
				RefreshTiming += RefreshInterval;
			}
			while (i < a加工データ連.Count) {
				// Children must carry depth a親.Level + 基準レベル. With 基準レベル 1, the 手順 root (Level 0)
				// takes depth-1 lines and a depth-1 node (Level 1) takes depth-2 lines.
				int w深度 = a親.Level + 1 + (基準レベル - 1);
				int w深度次 = w深度 + 1;

				// The ":" or "." right after the number keeps a depth-1 search from matching a
				// "10:" line.
				if (Regex.IsMatch(a加工データ連[i], string.Format(@"^\s*{0}[:.]", w深度))) {
					a親.Nodes.Add(a加工データ連[i]);
					a親.LastNode.Tag = false;
					// A result line at or beyond the required length marks itself true. It also
					// marks its parent, unless the parent's Tag is not a bool (as on the 手順 root),
					// and expands the parent, so solution lines open up.
					if (Regex.IsMatch(a加工データ連[i], Re成立) && w深度 >= 指定手数) {
						a親.LastNode.Tag = true;
						if (a親.Tag is bool) {
							a親.Tag = true;
						}
						a親.Expand();
					}
					i++;
				} else if (Regex.IsMatch(a加工データ連[i], string.Format(@"^\s*{0}[:.]", w深度次))) {
					// A line one level deeper belongs to the last child just added. When that
					// child's subtree reached a solution, the mark and the expansion move up one
					// more level.
					子階層生成(a親.LastNode, a加工データ連, ref i);
					if (a親.LastNode.Tag is bool && (bool)a親.LastNode.Tag) {
						if (a親.Tag is bool) {
							a親.Tag = true;
						}
						a親.Expand();
					}
				} else {
					// A shallower line returns control to the caller's loop. A line that skips a
					// level also stops here, and at the top level the rest of the list is then
					// left out of the tree.
					break;
				}
			}
		} // 子階層生成

		private void 局面表示() {
			List<string> w手_連 = new List<string>();
			
			TreeNode w着手ノード = 木域.SelectedNode;

			// 手ノードが成立ノードの場合は親ノードに変更
			if (Regex.IsMatch(w着手ノード.Text, Re成立Fmza)) {
				w着手ノード = 木域.SelectedNode.Parent;
			} 
				
			string w手ノードStr = "";
			
			// 根階層までの手ノードをリストへ
			// ・リストの先頭を根側として配置する
			while (true) {
				Match w手部_Match = Regex.Match(w着手ノード.Text, Re深度_手);
				if (!w手部_Match.Success) {
					MessageBox.Show("手の取得に失敗しました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				
				if (w手ノードStr == "") {
					// The text of the first node visited (the selected move, or its parent for a
					// result node) becomes the last line of the board text.
					w手ノードStr = w着手ノード.Text;
				}

				if (w手部_Match.Groups[2].Value == "") {
					// Group 3 holds the move; group 2 is filled only when the line is a result
					// marker. Inserting at 0 orders the list from the first move to the selected
					// one.
					w手_連.Insert(0, w手部_Match.Groups[3].Value);
				} else {
					w手_連.Insert(0, w手部_Match.Groups[2].Value);
				}

				// The walk stops at the node whose depth text is "1"; a node that fails the
				// pattern on the way up ends it with a message.
				if (w手部_Match.Groups[1].Value == "1") {
					break;
				} else {
					w着手ノード = w着手ノード.Parent;
				}
			}
			
			// 初局面から局面進行
			var w表示局面 = new Cls局面(初局面);
			
			foreach (string w手 in w手_連) {
				// One move that cannot be applied stops the replay, and no board is shown.
				if (局面進行(w表示局面, w手) == false) {
					return;
				}
			}
			
			// テキスト局面を取得
			string w局面テキスト = テキスト局面作成(w表示局面, w手ノードStr);
			
			// 小窓表示位置
			if (局面小窓.IsDisposed) {
				// A pop-up that the user closed is disposed, so a new one is fetched and owned
				// again.
				局面小窓 = Cls局面小窓.GetInstance();
				AddOwnedForm(局面小窓);
			}
			Point 表示位置 = 局面小窓.Location;
			
			// 初回表示時のみ
			if (!局面小窓.Visible) {
				
				// On first display it is placed at the main window's top right. With the form at
				// X=100, a width of 878 and a pop-up width of 300, its left edge is 100+878-300-20
				// = 658.
				int w小窓左端位置 = Location.X + Size.Width - 局面小窓.Size.Width - 20;
				int w小窓上端位置 = Location.Y + 58;
				表示位置 = new Point(w小窓左端位置, w小窓上端位置);
			}

			// A text of 16 lines fits the pop-up's base height; each line beyond that adds one line
			// to its height.
			int w追加行数 = w局面テキスト.Count(x => x == '\n') - 16;

			局面小窓.局面設定(w局面テキスト, w追加行数, 表示位置);
			局面小窓.Show();
		} // 局面表示

		//-------------------- 局面表示用 ---------------------
		
		/// <summary>
		/// 局面進行
		/// 
		/// <param name="a局面">局面</param>
		/// <param name="a手">手(Fm手/Fmza手)</param>
		/// </summary>
		private bool 局面進行(Cls局面 a局面, string a手) {
			// Fm notation is tried first, then Fmza; a move that matches neither returns false and
			// ends the replay.
			Match w要素_Match;
			
			w要素_Match = Regex.Match(a手, Re手Fm);
			if (w要素_Match.Success) {
				return 局面進行Fm(a局面, w要素_Match);
			}
			
			w要素_Match = Regex.Match(a手, Re手Fmza);
			if (w要素_Match.Success) {
				return 局面進行Fmza(a局面, w要素_Match);
			}
			
			return false;
		} // 局面進行

		private bool 局面進行Fmza(Cls局面 a局面, Match m) {
			//-------------🔯 ✴ 🔥-------------
			string w王用部   = m.Groups[ 1].Value;
			string w先部     = m.Groups[ 2].Value;
			string w駒部     = m.Groups[ 3].Value;
			string w用部     = m.Groups[ 4].Value.ToLower();
			string w用駒部   = m.Groups[ 5].Value;
			string w変駒部   = m.Groups[ 6].Value;
			string w打部     = m.Groups[ 7].Value;
			string w筋部     = m.Groups[ 8].Value;
			string w居部     = m.Groups[ 9].Value;
			string w成部     = m.Groups[10].Value;
			string w転部     = m.Groups[11].Value;
			string w移部     = m.Groups[12].Value;
			string w置駒部   = m.Groups[13].Value;
			string w取元部   = m.Groups[14].Value;
			string w取駒部   = m.Groups[15].Value;
			string w入部     = m.Groups[16].Value;
			string w元部     = m.Groups[17].Value;
			string w元駒部   = m.Groups[18].Value;
			string w持駒部   = m.Groups[19].Value;
			string w持先部   = m.Groups[20].Value;

			// The previous destination is kept so that a 同 move can reuse it.
			a局面.前先 = a局面.現先;
			
			// 先
			if (w先部.StartsWith("同")) {
				if (a局面.深度 == 0) {
					MessageBox.Show("「同」が処理できません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
				// 同 turns the stored board index back into a two-digit square. Index 72 gives
				// (72/9+1)*10 + (72%9+1) = 91, and 位置(91) gives 72 again.
				w先部 = $"{位置19(a局面.前先)}";
			}
			
			int w先添 = -1;
			if (w先部 != "") {
				// TrimEnd drops a trailing 同 on forms such as "24同". With no destination, as in
				// the 持< form, the index stays -1.
				w先添 = 位置(int.Parse(w先部.TrimEnd('同')));
			}
			
			a局面.現先 = w先添;

			// 駒等
			int w駒添 = -1;		// 移駒_対象駒添字
			if (w駒部 != "") {
				// With "-dd", the first square is a piece that is removed and taken into hand
				// after the move, and the second square is where the moving piece lands.
				w駒添 = w先添;
				w先添 = 位置(int.Parse(w駒部));
			}

			// 移
			int w移添 = -1;		// 移先添字
			if (w移部 != "") {
				w移添 = 位置(int.Parse(w移部));
			} else if (w居部 != "") {
				// 居 means the piece stays on its own square, so origin equals destination.
				w移添 = w先添;
			}

			// 取
			int w取元添 = -1;	// 取元添字
			if (w取元部 != "") {
				w取元添 = 位置(int.Parse(w取元部));
			}
			
			int w筋添 = -1;		// 入替添字
			if (w筋部 != "") {
				w筋添 = 位置(int.Parse(w筋部));
			}
			
			int w元添 = -1;		// 元添字
			if (w元部 != "") {
				w元添 = 位置(int.Parse(w元部));
			}

			int w入添 = -1;		// 入添字
			if (w入部 != "") {
				w入添 = 位置(int.Parse(w入部));
			}
			
			// 持
			int w持先添 = -1;	// 持先添字
			if (w持先部 != "") {
				w持先添 = 位置(int.Parse(w持先部));
			}

			// "piece持<dd" lifts the piece on that square into the hand of the side to move and
			// leaves the square empty.
			if (w持先添 != -1) {
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番)) {
					a局面.攻方持駒[w持駒部]++;
				} else {
					a局面.受方持駒[w持駒部]++;
				}
				a局面.盤面[w持先添] = 特殊("・");
			} else if (w移添 == -1 && w筋添 == -1) {
				// 駒打ち
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番)) {
					if (a局面.攻方持駒.ContainsKey(w用駒部) == false || a局面.攻方持駒[w用駒部] <= 0) {
						MessageBox.Show("攻方持駒["+w用駒部+"]がマイナスになりました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return false;
					}
					a局面.攻方持駒[w用駒部]--;
					
					Cls駒 w生駒 = 駒(w用駒部);
					// Neutral pieces are dropped without a side; others take the mover's side.
					if (w生駒.属性.HasFlag(Enm属性.中)) {
						a局面.盤面[w先添] = new Cls駒(w生駒, Enm属性.未);
					} else {
						a局面.盤面[w先添] = new Cls駒(w生駒, Enm属性.攻);
					}
				} else {
					if (a局面.受方持駒.ContainsKey(w用駒部) == false || a局面.受方持駒[w用駒部] <= 0) {
						MessageBox.Show("受方持駒["+w用駒部+"]がマイナスになりました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return false;
					}
					a局面.受方持駒[w用駒部]--;

					Cls駒 w生駒 = 駒(w用駒部);
					if (w生駒.属性.HasFlag(Enm属性.中)) {
						a局面.盤面[w先添] = new Cls駒(w生駒, Enm属性.未);
					} else {
						a局面.盤面[w先添] = new Cls駒(w生駒, Enm属性.受);
					}
				}
			} else if (w筋添 != -1) {
				// 入替え
				Cls駒 w盤面駒 = a局面.盤面[w先添];
				a局面.盤面[w先添] = a局面.盤面[w筋添];
				a局面.盤面[w筋添] = w盤面駒;
			} else if (w移添 == w先添) {
				// 成り/不成り
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番) && w用部 == "") {
					if (w成部 == "成") {
						if (a局面.盤面[w移添].属性.HasFlag(Enm属性.中)) {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.未);
						} else {
							if (w転部 == "") {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.攻);
							} else {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.受);
							}
						}
					} else {
						if (w転部 != "") {
							// XOR with 攻|受 swaps the side of a piece that has exactly one of the
							// two flags; a piece with neither flag would get both.
							a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
						}
					}
				} else {
					// 成り(攻番後攻以外)/不成り
					if (w成部 == "成") {
						if (a局面.盤面[w移添].属性.HasFlag(Enm属性.中)) {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.未);
						} else {
							if (w転部 == "") {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.受);
							} else {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.攻);
							}
						}
					} else {
						if (w転部 != "") {
							a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
						}
					}
				}
			} else {
				// 移動先は空きマス
				Cls駒 w盤面駒 = a局面.盤面[w先添];
				// w盤面駒 is what stood on the destination before the move and is the capture
				// candidate.
				Enm属性 w盤面属性 = w盤面駒.属性;
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番) && w用部 == "") {
					// CHANG!条件
					if ((w取駒部 == "") || ((条件Bits).HasFlag(Enm条件.CX) == false)) {
						if ((w取元添 == -1 ||  w取駒部 == "") || ((条件Bits).HasFlag(Enm条件.AC) == true) || ((条件Bits).HasFlag(Enm条件.RF) == true) || ((条件Bits).HasFlag(Enm条件.CR) == false)) {
							string w取用駒文字 = w盤面駒.駒面;
							if (w盤面属性.HasFlag(Enm属性.受) || w盤面属性.HasFlag(Enm属性.中)) {
								if (w盤面属性.HasFlag(Enm属性.成)) {
									a局面.攻方持駒[駒生辞書[w取用駒文字]]++;
								} else {
									a局面.攻方持駒[w取用駒文字]++;
								}
							}
						}
					}
					// 成り/不成り
					if (w成部 == "成") {
						if (a局面.盤面[w移添].属性.HasFlag(Enm属性.中)) {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.未);
						} else {
							if (w転部 == "") {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.攻);
							} else {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.受);
							}
						}
					} else if (w成部 == "生" && w用駒部 != a局面.盤面[w移添].駒面) {
						// 珍駒転成
						if (a局面.盤面[w移添].属性.HasFlag(Enm属性.中)) {
							a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.未);
						} else {
							a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.攻);
						}
					} else {
						// 逆算手数チェック
						if (a局面.深度 <= 逆算手数) {
							a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.攻);
						} else {
							a局面.盤面[w先添] = a局面.盤面[w移添];
						}
						if (w転部 != "") {
							a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
						}
					}
				} else {
					// 後手の手
					// CHANG!条件
					if ((w取駒部 == "") || ((条件Bits).HasFlag(Enm条件.CX) == false)) {
						if ((w取元添 == -1 ||  w取駒部 == "") || ((条件Bits).HasFlag(Enm条件.AC) == true) || ((条件Bits).HasFlag(Enm条件.RF) == true) || ((条件Bits).HasFlag(Enm条件.CR) == false)) {
							if (w盤面属性.HasFlag(Enm属性.攻) || w盤面属性.HasFlag(Enm属性.中)) {
								string w取用駒文字 = w盤面駒.駒面;
								if (w盤面属性.HasFlag(Enm属性.成)) {
									a局面.受方持駒[駒生辞書[w取用駒文字]]++;
								} else {
									a局面.受方持駒[w取用駒文字]++;
								}
							}
						}
					}
					// 成り/不成り
					if (w成部 == "成") {
						if (a局面.盤面[w移添].属性.HasFlag(Enm属性.中)) {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.未);
						} else {
							if (w転部 == "") {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.受);
							} else {
								a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.攻);
							}
						}
					} else if (w成部 == "生" && w用駒部 != a局面.盤面[w移添].駒面) {
						// 珍駒転成
						if (a局面.盤面[w移添].属性.HasFlag(Enm属性.中)) {
							a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.未);
						} else {
							a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.受);
						}
					} else {
						// 逆算手数チェック
						if (a局面.深度 <= 逆算手数) {
							a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.受);
						} else {
							a局面.盤面[w先添] = a局面.盤面[w移添];
						}
						if (w転部 != "") {
							a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
						}
					}
				}
				
				// 空取(３釦移)の場合はそのまま
				// CHANG!条件
				if (w取駒部 != "" && (条件Bits).HasFlag(Enm条件.CX)) {
					a局面.盤面[w移添] = w盤面駒;
				} else {
					if (w置駒部 != "") {
						// 移動元へ持駒から駒を置く
						string w持駒面 = w置駒部;
						if (駒(w置駒部).属性.HasFlag(Enm属性.成)) {
							w持駒面 = 駒生辞書[w置駒部];
						}
						if (a局面.局面状態.HasFlag(Enm局面状態.攻番)) {
							if (a局面.攻方持駒.ContainsKey(w持駒面) == false || a局面.攻方持駒[w持駒面] <= 0) {
								MessageBox.Show("攻方持駒["+w持駒面+"]がマイナスになりました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return false;
							}
							a局面.攻方持駒[w持駒面]--;
							Cls駒 w置駒 = 駒(w置駒部);
							if (w置駒.属性.HasFlag(Enm属性.中)) {
								a局面.盤面[w移添] = new Cls駒(w置駒, Enm属性.未);
							} else {
								a局面.盤面[w移添] = new Cls駒(w置駒, Enm属性.受);
							}
						} else {
							if (a局面.受方持駒.ContainsKey(w持駒面) == false || a局面.受方持駒[w持駒面] <= 0) {
								MessageBox.Show("受方持駒["+w持駒面+"]がマイナスになりました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return false;
							}
							a局面.受方持駒[w持駒面]--;
							Cls駒 w置駒 = 駒(w置駒部);
							if (w置駒.属性.HasFlag(Enm属性.中)) {
								a局面.盤面[w移添] = new Cls駒(w置駒, Enm属性.未);
							} else {
								a局面.盤面[w移添] = new Cls駒(w置駒, Enm属性.攻);
							}
						}
					} else {
						a局面.盤面[w移添] = 特殊("・");
					}
					// 移動元≠移動先、且つ取先添字あり、且つ取駒部Strあり
					if (w取元添 != -1 && w取駒部 != "") {
						// With AC or RF, the moving piece is sent to the named capture square and
						// the destination is emptied; in the retro part only that square is
						// cleared. Under キルケ, the captured piece reappears on that square.
						if ((w取元添 != -1 && w取駒部 != "") && (((条件Bits).HasFlag(Enm条件.AC) == true) || ((条件Bits).HasFlag(Enm条件.RF) == true))) {
							if (a局面.深度 <= 逆算手数) {
								a局面.盤面[w取元添] = 特殊("・");
							} else {
								a局面.盤面[w取元添] = a局面.盤面[w先添];
								a局面.盤面[w先添] = 特殊("・");
							}
						} else if ((条件Bits).HasFlag(Enm条件.CR) == true) {
							// ライブ局面差し替え
							a局面.盤面[w取元添] = w盤面駒;
						}
					}
				}
			}

			// 盤面正規化
			if (w入添 != -1) {
				// The piece at 入 + (origin − destination) is moved onto 入. Origin 72, destination
				// 74 and 入 75 copy square 73 to 75 and empty 73.
				a局面.盤面[w入添] = a局面.盤面[w入添 + (w移添 - w先添)];
				a局面.盤面[w入添 + (w移添 - w先添)] = 特殊("・");
			}
			
			if (w駒添 != -1) {
				// The piece removed by the "-dd" form goes to hand by the same side rules as a
				// normal capture, then its square is emptied.
				Cls駒 w取駒 = a局面.盤面[w駒添];
				string w取駒文字 = w取駒.駒面;
				Enm属性 w取駒属性 = w取駒.属性;
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番) && w用部 == "") {
					if (w取駒属性.HasFlag(Enm属性.受) || w取駒属性.HasFlag(Enm属性.中)) {
						if (w取駒属性.HasFlag(Enm属性.成)) {
							a局面.攻方持駒[駒生辞書[w取駒文字]]++;
						} else {
							a局面.攻方持駒[w取駒文字]++;
						}
					}
				} else {
					if (w取駒属性.HasFlag(Enm属性.攻) || w取駒属性.HasFlag(Enm属性.中)) {
						if (w取駒属性.HasFlag(Enm属性.成)) {
							a局面.受方持駒[駒生辞書[w取駒文字]]++;
						} else {
							a局面.受方持駒[w取駒文字]++;
						}
					}
				}
				a局面.盤面[w駒添] = 特殊("・");
			}
			
			// 元
			if (w元添 != -1) {
				// The square gets the piece object from 駒連 as it is, with no side attribute added.
				a局面.盤面[w元添] = 駒(w元駒部);
			}
			
			// The move made at depth 逆算手数 sets the next side from Y1; every other move flips 攻番
			// and 受番 with XOR. 深度 counts the moves applied so far.
			if (a局面.深度 == 逆算手数) {
				if ((条件Bits).HasFlag(Enm条件.Y1)) {
					a局面.局面状態 = Enm局面状態.受番;
				} else {
					a局面.局面状態 = Enm局面状態.攻番;
				}
			} else {
				a局面.局面状態 ^= Enm局面状態.受番 | Enm局面状態.攻番;
			}
			a局面.深度++;
			
			return true;
		} // 局面進行Fmza

		/// <summary>
		/// Fm notation has only a destination (or 同), an optional "-dd", the piece, 打, 成 or 生, 転,
		/// the origin in "(dd)" and an optional capture part; any [I..] group is not used here.
		/// </summary>
		private bool 局面進行Fm(Cls局面 a局面, Match m) {
			//-------------🔯 ✴ 🔥-------------
			string w先部 = m.Groups[1].Value;
			string w駒部 = m.Groups[2].Value;
			string w用駒部 = m.Groups[3].Value;
			string w打部 = m.Groups[4].Value;
			string w成部 = m.Groups[5].Value;
			string w転部 = m.Groups[6].Value;
			string w移部 = m.Groups[7].Value;
			string w取元部 = m.Groups[8].Value;
			string w取駒部 = m.Groups[9].Value;

			a局面.前先 = a局面.現先;
			
			// 先
			if (w先部.StartsWith("同")) {
				if (a局面.深度 == 0) {
					MessageBox.Show("「同」が処理できません...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return false;
				}
				w先部 = $"{位置19(a局面.前先)}";
			}
			
			int w先添 = 位置(int.Parse(w先部.TrimEnd('同')));
			
			a局面.現先 = w先添;

			// 駒等
			int w駒添 = -1;		// 移駒_対象駒添字
			if (w駒部 != "") {
				w駒添 = w先添;
				w先添 = 位置(int.Parse(w駒部));
			}

			// 移
			int w移添 = -1;		// 移先添字
			if (w移部 != "") {
				w移添 = 位置(int.Parse(w移部));
			}

			// 取
			int w取元添 = -1;	// 取元添字
			if (w取元部 != "") {
				w取元添 = 位置(int.Parse(w取元部));
			}
			
			// No origin means a drop, with the same hand check as in Fmza but without neutral
			// handling.
			if (w移添 == -1) {
				// 駒打ち
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番)) {
					if (a局面.攻方持駒.ContainsKey(w用駒部) == false || a局面.攻方持駒[w用駒部] <= 0) {
						MessageBox.Show("攻方持駒["+w用駒部+"]がマイナスになりました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return false;
					}
					a局面.攻方持駒[w用駒部]--;
					a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.攻);
				} else {
					if (a局面.受方持駒.ContainsKey(w用駒部) == false || a局面.受方持駒[w用駒部] <= 0) {
						MessageBox.Show("受方持駒["+w用駒部+"]がマイナスになりました...", "FmTreeView", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return false;
					}
					a局面.受方持駒[w用駒部]--;
					a局面.盤面[w先添] = new Cls駒(駒(w用駒部), Enm属性.受);
				}
			} else if (w移添 == w先添) {
				// 転
				if (w転部 != "") {
					a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
				}
			} else {
				// 移動先は空きマス
				Cls駒 w盤面駒 = a局面.盤面[w先添];
				Enm属性 w盤面属性 = w盤面駒.属性;
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番)) {
					// Capture rules match the Fmza path, except that only the opponent's pieces
					// are taken, never neutral ones.
					if (w取駒部 == "" || ((条件Bits).HasFlag(Enm条件.CX) == false)) {
						if (w取元添 == -1 || w取駒部 == "" || ((条件Bits).HasFlag(Enm条件.AC) == true) || ((条件Bits).HasFlag(Enm条件.RF) == true) || ((条件Bits).HasFlag(Enm条件.CR) == false)) {
							string w取用駒文字 = w盤面駒.駒面;
							if (w盤面属性.HasFlag(Enm属性.受)) {
								if (w盤面属性.HasFlag(Enm属性.成)) {
									a局面.攻方持駒[駒生辞書[w取用駒文字]]++;
								} else {
									a局面.攻方持駒[w取用駒文字]++;
								}
							}
						}
					}
					// 成り/不成り
					if (w成部 == "成") {
						if (w転部 == "") {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.攻);
						} else {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.受);
						}
					} else {
						a局面.盤面[w先添] = a局面.盤面[w移添];
						if (w転部 != "") {
							a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
						}
					}
				} else {
					if (w取駒部 == "" || ((条件Bits).HasFlag(Enm条件.CX) == false)) {
						if (w取元添 == -1 || w取駒部 == "" || ((条件Bits).HasFlag(Enm条件.AC) == true) || ((条件Bits).HasFlag(Enm条件.RF) == true) || ((条件Bits).HasFlag(Enm条件.CR) == false)) {
							string w取用駒文字 = w盤面駒.駒面;
							if (w盤面属性.HasFlag(Enm属性.攻)) {
								if (w盤面属性.HasFlag(Enm属性.成)) {
									a局面.受方持駒[駒生辞書[w取用駒文字]]++;
								} else {
									a局面.受方持駒[w取用駒文字]++;
								}
							}
						}
					}
					// 成り/不成り
					if (w成部 == "成") {
						if (w転部 == "") {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.受);
						} else {
							a局面.盤面[w先添] = new Cls駒(駒(駒成辞書[w用駒部]), Enm属性.攻);
						}
					} else {
						a局面.盤面[w先添] = a局面.盤面[w移添];
						if (w転部 != "") {
							a局面.盤面[w先添].属性 ^= Enm属性.攻 | Enm属性.受;
						}
					}
				}
				
				// 空取の場合はそのまま
				// CHANG!条件
				if (w取駒部 != "" && (条件Bits).HasFlag(Enm条件.CX)) {
					a局面.盤面[w移添] = w盤面駒;
				} else {
					// There is no "(+..)" placement in this notation, so the origin is always
					// emptied unless CX swaps the pieces.
					a局面.盤面[w移添] = 特殊("・");
					// 移動元≠移動先、且つ取先添字あり、且つ取駒部Strあり
					if (w取元添 != -1 && w取駒部 != "") {
						if ((w取元添 != -1 && w取駒部 != "") && (((条件Bits).HasFlag(Enm条件.AC) == true) || ((条件Bits).HasFlag(Enm条件.RF) == true))) {
							a局面.盤面[w取元添] = a局面.盤面[w先添];
							a局面.盤面[w先添] = 特殊("・");
						} else if ((条件Bits).HasFlag(Enm条件.CR) == true) {
							// ライブ局面差し替え
							a局面.盤面[w取元添] = w盤面駒;
						}
					}
				}
			}
			
			// The "-dd" removal mirrors the Fmza path, and here neutral pieces are taken as well.
			if (w駒添 != -1) {
				Cls駒 w捕駒 = a局面.盤面[w駒添];
				string w捕駒文字 = w捕駒.駒面;
				Enm属性 w捕駒属性 = w捕駒.属性;
				if (a局面.局面状態.HasFlag(Enm局面状態.攻番)) {
					if (w捕駒属性.HasFlag(Enm属性.受) || w捕駒属性.HasFlag(Enm属性.中)) {
						if (w捕駒属性.HasFlag(Enm属性.成)) {
							a局面.攻方持駒[駒生辞書[w捕駒文字]]++;
						} else {
							a局面.攻方持駒[w捕駒文字]++;
						}
					}
				} else {
					if (w捕駒属性.HasFlag(Enm属性.攻) || w捕駒属性.HasFlag(Enm属性.中)) {
						if (w捕駒属性.HasFlag(Enm属性.成)) {
							a局面.受方持駒[駒生辞書[w捕駒文字]]++;
						} else {
							a局面.受方持駒[w捕駒文字]++;
						}
					}
				}
				a局面.盤面[w駒添] = 特殊("・");
			}
			
			// Fm moves always alternate sides; there is no retro switch.
			a局面.局面状態 ^= Enm局面状態.受番 | Enm局面状態.攻番;
			a局面.深度++;
			
			return true;
		} // 局面進行Fm

		/// <summary>
		/// テキスト局面
		/// </summary>
		/// 
		/// <param name="a局面">局面</param>
		/// <param name="aにょろ手">にょろ手</param>
		/// 
		/// <returns>テキスト局面</returns>
		private string テキスト局面作成(Cls局面 a局面, string aにょろ手) {
			// Board text lines: the rule line, the fairy definitions not starting with ◆●○■, the
			// defender's hand, the board, the attacker's hand and the node text. 局面表示 counts these
			// lines to size the pop-up.
			string w文 = ルール条件手数 + "\n";
			
			foreach (string w駒 in フェアリー駒説明連) {
				if (!Regex.IsMatch(w駒, @"^[◆●○■]")) {
					w文 += w駒 + "\n";
				}
			}

			w文 += テキスト持駒作成(a局面.受方持駒);
			w文 += テキスト盤面作成(a局面);
			w文 += テキスト持駒作成(a局面.攻方持駒);
			w文 += aにょろ手 + "\n";
			
			return w文;
		} // テキスト局面
		
		private string テキスト持駒作成(Dictionary<string, int> a持駒) {
			string w文 = "持駒：";
			// Faces follow the dictionary's enumeration order, and a count is written only from 2
			// up. {飛:1, 歩:3, 金:0} gives "持駒：飛歩3".
			foreach (string w駒 in a持駒.Keys) {
				if (a持駒[w駒] > 0) {
					w文 += w駒;
					if (a持駒[w駒] >= 2) {
						w文 = string.Format(@"{0}{1}", w文, a持駒[w駒]);
					}
				}
			}
			if (w文 == "持駒：") {
				w文 += "なし";
			}

			return w文 + "\n";
		} // テキスト持駒作成
		
		private string テキスト盤面作成(Cls局面 a局面) {
			// Ranks 1 to 9 top to bottom and files 9 to 1 left to right, matching the order 盤駒設定
			// reads them.
			string w文 = "  ９ ８ ７ ６ ５ ４ ３ ２ １\n" + "+---------------------------+\n";
			for (int w段 = 1; w段 <= 9; w段++) {
				string w一 = "|";
				for (int w筋 = 9; w筋 >= 1; w筋--) {
					int w位置 = 位置(w筋, w段);
					Cls駒 w盤面駒 = a局面.盤面[w位置];
					Enm属性 w盤面属性 = w盤面駒.属性;
					// Attacker pieces use their attacker face; every other square, including empty
					// and neutral ones, uses the defender face.
					if (w盤面属性.HasFlag(Enm属性.攻)) {
						w一 += w盤面駒.攻駒面;
					} else {
						w一 += w盤面駒.受駒面;
					}
				}
				w文 += w一 + "|" + 漢数字段(w段) + "\n";
			}
			return w文 + "+---------------------------+\n";
		} // テキスト盤面作成

		//-------------------- 保存用 ---------------------
		
		private void 木図保存() {
			if (保存ファイルパス != "") {
				保存小窓.InitialDirectory = Path.GetDirectoryName(保存ファイルパス);
				保存小窓.FileName = Path.GetFileName(保存ファイルパス);
				// FilterIndex 1 is .txt and 2 is all files, following the save dialog's filter
				// order.
				if (Path.GetExtension(保存ファイルパス).ToLower() == ".txt") {
					保存小窓.FilterIndex = 1;
				} else {
					保存小窓.FilterIndex = 2;
				}
			}
			if (保存小窓.ShowDialog() != DialogResult.OK) {
				return;
			}
			保存ファイルパス = 保存小窓.FileName;
			List<string> w行連 = new List<string>();
			// Every root section is written, in display order.
			for (int w数 = 0; w数 < 木域.Nodes.Count; w数++) {
				木図保存下請(木域.Nodes[w数], w行連);
			}
			Scl入出力.ファイル書込み(保存小窓.FileName,false,w行連);
		} // 木図保存
		
		private void 木図保存下請(TreeNode aNode, List<string> a行連) {
			// Indentation is one space per tree level, so a move node at Level 2 is written with
			// two leading spaces.
			a行連.Add(new string(' ', aNode.Level) + aNode.Text);
			// 表示分 writes only what is expanded on screen, and 全部 writes the whole subtree.
			if (保存様 == Enm保存様.全部 || aNode.IsExpanded) {
				for (int w数 = 0; w数 < aNode.Nodes.Count; w数++) {
					木図保存下請(aNode.Nodes[w数], a行連);
				}
			}
		} // 木図保存下請
		
		private TreeNode ノードテキスト検索(TreeNodeCollection aノード集合, string a検索文字列) {
			// Depth-first search in display order: a node is tested before its children.
			foreach (TreeNode w親ノード in aノード集合) {
				if (w親ノード.Text.Contains(a検索文字列)) {
					// 検出回数 counts every match met so far, so the first match beyond 最終検出回数 is
					// returned and the search ends there.
					if (++検出回数 > 最終検出回数) {
						return w親ノード;
					}
				}
				
				TreeNode w子ノード = ノードテキスト検索(w親ノード.Nodes, a検索文字列);
				if (w子ノード != null) {
					return w子ノード;
				}
			}
			
			return null;
		} // ノードテキスト検索

		#endregion
		
		#region ライブラリ
		//==================== ライブラリ ====================

		/// <summary>
		/// 「生面: 成面」から「成面: 生面」を取得する
		/// </summary>
		/// <param name="a辞書">「生面: 成面」辞書</param>
		/// <param name="aValue">検索文字列</param>
		/// <returns>体面</returns>
		/// <remarks>
		/// ◆辞書の例
		///   驢: 龍
		///   驢: 祥鳳
		///   祥鳳: 霊亀
		/// ◆本ライブラリに達した時点のaValue
		///   龍
		///   霊亀
		/// ◆結果
		///   驢
		///   祥鳳
		/// </remarks>
		private static string 駒成辞書_GetKey(Dictionary<string, string> a辞書, string aValue) {
			// Returns the first key whose value is aValue, or "" when no entry has it.
			if (a辞書.ContainsValue(aValue)) {
				foreach (KeyValuePair<string, string> w駒部 in a辞書) {
					if (w駒部.Value == aValue) {
						return w駒部.Key;
					}
				}
			}
			return "";
		} // 駒成辞書_GetKey
		
		/// <summary>
		/// 漢数字段 ー＞ 数値段
		/// </summary>
		/// <param name="a段">段</param>
		/// <returns>数値段</returns>
		private static int 数値段(string a段) {
			// 一 to 九 map to 1 to 9; any other text gives 0.
			return "一二三四五六七八九".IndexOf(a段) + 1;
		} // 数値段

		/// <summary>
		/// 数値段 ー＞ 漢数字段
		/// </summary>
		/// <param name="a段">段</param>
		/// <returns>'漢数字段'を表す文字列</returns> 
		private static string 漢数字段(int a段) {
			// Accepts only 1 to 9; other values make Substring throw.
			return "一二三四五六七八九".Substring(a段 - 1, 1);
		} // 漢数字段

		private static int 位置(int a位置) {
			// Splits a two-digit square into file and rank: 34 becomes 位置(3, 4) = 21.
			return 位置(a位置 / 10, a位置 % 10);
		} // 位置
		
		private static int 位置19(int a位置) {
			// Inverse of 位置(int): board index back to file×10+rank.
			return (a位置 / 9 + 1) * 10 + (a位置 % 9 + 1);
		} // 位置19
		
		/// <summary>
		/// 位置
		/// </summary>
		/// <param name="a筋">数値筋</param>
		/// <param name="a段">数値段</param>
		/// <returns></returns>
		private static int 位置(int a筋, int a段) {
			// Column-major index 0 to 80, with nine entries per file. File 1 rank 1 gives 0, and
			// file 9 rank 9 gives 80.
			return (a筋 - 1) * 9 + (a段 - 1);
		} // 位置

		private static int 秒(DateTime a時刻) {
			// Seconds since midnight; callers compare two of these values to measure whole seconds
			// elapsed.
			return a時刻.Hour * 3600 + a時刻.Minute * 60 + a時刻.Second;
		} // 秒
		
		/// <summary>
		/// Returns the negation of its argument.
		/// </summary>
		private static bool Not(bool a) {
			if (a == true) {
				return false;
			} else {
				return true;
			}
		} // Not

		#endregion

		#region 雑

        private IContainer components;

		private ToolStrip 釦帯;
		private StatusStrip 状態帯;
		/// <summary>
		/// Roots are the sections; move nodes carry a bool Tag that 子階層生成 sets to true on paths to
		/// a solution of the required length.
		/// </summary>
		private TreeView 木域;
		private OpenFileDialog 開く小窓;
		private SaveFileDialog 保存小窓;
		private ToolStripButton 釦開く;
		private ToolStripButton 釦貼付け;
		private ToolStripDropDownButton 釦保存;
		private ToolStripStatusLabel 処理中ファイル名;
		/// <summary>
		/// Shown only when building the tree takes longer than a second; 根階層生成 hides it again at
		/// the end.
		/// </summary>
		private ToolStripProgressBar 進捗率;
		private ToolStripStatusLabel 処理説明;
		private ToolStripMenuItem 表示分;
		private ToolStripMenuItem 全部;
		private ToolStripTextBox 検索文字列;
		private ToolStripButton 釦検索;

		protected override void Dispose(bool disposing)
		{
			// Components are disposed only on an explicit Dispose, not from a finalizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the toolbar, status bar and tree. The drag-drop, key and mouse handlers are
		/// attached to the tree, which is the control with AllowDrop set, not to the form.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Cls主画面));
			this.釦帯 = new System.Windows.Forms.ToolStrip();
			this.釦開く = new System.Windows.Forms.ToolStripButton();
			this.釦貼付け = new System.Windows.Forms.ToolStripButton();
			this.釦保存 = new System.Windows.Forms.ToolStripDropDownButton();
			this.表示分 = new System.Windows.Forms.ToolStripMenuItem();
			this.全部 = new System.Windows.Forms.ToolStripMenuItem();
			this.状態帯 = new System.Windows.Forms.StatusStrip();
			this.処理中ファイル名 = new System.Windows.Forms.ToolStripStatusLabel();
			this.処理説明 = new System.Windows.Forms.ToolStripStatusLabel();
			this.進捗率 = new System.Windows.Forms.ToolStripProgressBar();
			this.木域 = new System.Windows.Forms.TreeView();
			this.開く小窓 = new System.Windows.Forms.OpenFileDialog();
			this.保存小窓 = new System.Windows.Forms.SaveFileDialog();
			this.検索文字列 = new System.Windows.Forms.ToolStripTextBox();
			this.釦検索 = new System.Windows.Forms.ToolStripButton();
			this.釦帯.SuspendLayout();
			this.状態帯.SuspendLayout();
			this.SuspendLayout();
			
			//this.釦帯
			this.釦帯.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.釦開く,
						this.釦貼付け,
						this.釦保存,
						this.検索文字列,
						this.釦検索});
			this.釦帯.Location = new System.Drawing.Point(0, 0);
			this.釦帯.Name = "釦帯";
			this.釦帯.Size = new System.Drawing.Size(878, 25);
			this.釦帯.TabIndex = 0;
			
			//this.釦開く
			this.釦開く.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.釦開く.Image = ((System.Drawing.Image)(resources.GetObject("釦開く.Image")));
			this.釦開く.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.釦開く.Name = "釦開く";
			this.釦開く.Size = new System.Drawing.Size(23, 22);
			this.釦開く.Text = "開";
			this.釦開く.ToolTipText = "トレースデータファイルを開く (Ctrl-O)";
			this.釦開く.Click += new System.EventHandler(this.釦開く_Click);
			
			//this.釦貼付け
			this.釦貼付け.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.釦貼付け.Image = ((System.Drawing.Image)(resources.GetObject("釦貼付け.Image")));
			this.釦貼付け.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.釦貼付け.Name = "釦貼付け";
			this.釦貼付け.Size = new System.Drawing.Size(23, 22);
			this.釦貼付け.Text = "貼";
			this.釦貼付け.Click += new System.EventHandler(this.釦貼付け_Click);
			
			//this.釦保存
			this.釦保存.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.釦保存.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.表示分,
						this.全部});
			this.釦保存.Image = ((System.Drawing.Image)(resources.GetObject("釦保存.Image")));
			this.釦保存.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.釦保存.Name = "釦保存";
			this.釦保存.Size = new System.Drawing.Size(29, 22);
			this.釦保存.Text = "保";
			
			
			//this.表示分
			this.表示分.Name = "表示分";
			this.表示分.Size = new System.Drawing.Size(110, 22);
			this.表示分.Text = "表示分";
			this.表示分.Click += new System.EventHandler(this.表示分_Click);
			
			//this.全部
			this.全部.Name = "全部";
			this.全部.Size = new System.Drawing.Size(110, 22);
			this.全部.Text = "全部";
			this.全部.Click += new System.EventHandler(this.全部_Click);


			//this.状態帯
			this.状態帯.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.処理中ファイル名,
						this.処理説明,
						this.進捗率});
			this.状態帯.Location = new System.Drawing.Point(0, 797);
			this.状態帯.Name = "状態帯";
			this.状態帯.Size = new System.Drawing.Size(878, 22);
			this.状態帯.TabIndex = 1;
			
			//this.処理中ファイル名
			this.処理中ファイル名.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F);
			this.処理中ファイル名.Margin = new System.Windows.Forms.Padding(0, 3, 10, 2);
			this.処理中ファイル名.Name = "処理中ファイル名";
			this.処理中ファイル名.Size = new System.Drawing.Size(0, 17);

			//this.処理説明
			this.処理説明.Font = new System.Drawing.Font("游ゴシック", 12F);
			this.処理説明.Margin = new System.Windows.Forms.Padding(0, 3, 10, 2);
			this.処理説明.Name = "処理説明";
			this.処理説明.Size = new System.Drawing.Size(0, 17);

			//this.進捗率
			this.進捗率.Name = "進捗率";
			this.進捗率.Size = new System.Drawing.Size(100, 16);
			this.進捗率.Visible = false;
			
			//this.木域
			this.木域.AllowDrop = true;
			this.木域.Dock = System.Windows.Forms.DockStyle.Fill;
			this.木域.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F);
			this.木域.Location = new System.Drawing.Point(0, 25);
			this.木域.Name = "木域";
			this.木域.Size = new System.Drawing.Size(878, 772);
			this.木域.TabIndex = 2;
			this.木域.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.木域_AfterSelect);
			this.木域.DragDrop += new System.Windows.Forms.DragEventHandler(this.Cls主画面_DragDrop);
			this.木域.DragEnter += new System.Windows.Forms.DragEventHandler(this.Cls主画面_DragEnter);
			this.木域.KeyDown += new System.Windows.Forms.KeyEventHandler(this.木域_KeyDown);
			this.木域.MouseClick += new System.Windows.Forms.MouseEventHandler(this.木域_MouseClick);
			
			// 検索文字列
			this.検索文字列.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.検索文字列.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
			this.検索文字列.Name = "検索文字列";
			this.検索文字列.Size = new System.Drawing.Size(80, 25);
			this.検索文字列.TextBox.MinimumSize = new System.Drawing.Size(80, 0);
			
			// 釦検索
			this.釦検索.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.釦検索.Image = ((System.Drawing.Image)(resources.GetObject("釦検索.Image")));
			this.釦検索.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.釦検索.Name = "釦検索";
			this.釦検索.Size = new System.Drawing.Size(23, 22);
			this.釦検索.Text = "探";
			this.釦検索.Click += new System.EventHandler(this.釦検索_Click);

			//this.Cls主画面
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(878, 819);
			this.Controls.Add(this.木域);
			this.Controls.Add(this.状態帯);
			this.Controls.Add(this.釦帯);
			this.Name = "Cls主画面";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Cls主画面_FormClosing);
			this.釦帯.ResumeLayout(false);
			this.釦帯.PerformLayout();
			this.状態帯.ResumeLayout(false);
			this.状態帯.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		
	} // Cls主画面
	
} // FmTreeView
