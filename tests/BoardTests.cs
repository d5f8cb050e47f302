/*
 * Tests what the position pop-up shows when a move node is clicked. Each test builds a main window
 * from Ui.例題 or from a trace laid out by 棋譜, then clicks a path under 手順 through 盤 and reads the
 * pop-up's text back. 盤 sets the selection, raises OnAfterSelect as a mouse action and then a left
 * OnMouseClick. 升 and 持駒 then pick single squares and the two hand lines out of that text. Every
 * test runs inside Ui.実行 on its one UI thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FmTreeView.Tests
{
	public class BoardTests
	{
		/// <summary>
		/// Indexed by rank minus one. 棋譜 ends each board row with it, and 升 finds a row by it.
		/// </summary>
		private const string 段字 = "一二三四五六七八九";

		/// <summary>A trace: rule line, definition lines, defender's hand, a board with the given squares (file*10+rank), attacker's hand, moves.</summary>
		private static string 棋譜(string aルール, string a受方持駒, Dictionary<int, string> a駒, string a攻方持駒, string a手順)
		{
			List<string> w行連 = new List<string> { aルール, "持駒：" + a受方持駒 };
			// Rows run from rank 1 to 9, and each row runs from file 9 to file 1 at two characters
			// per square. So key 21 (file 2, rank 1) is the eighth square of the row ending in 一,
			// and any absent key gives " ・".
			for (int w段 = 1; w段 <= 9; w段++) {
				string w行 = "|";
				for (int w筋 = 9; w筋 >= 1; w筋--) {
					w行 += a駒.TryGetValue(w筋 * 10 + w段, out string w駒) ? w駒 : " ・";
				}
				w行連.Add(w行 + "|" + 段字[w段 - 1]);
			}
			w行連.Add("持駒：" + a攻方持駒);
			w行連.Add(a手順);
			// Ui.一時ファイル turns these "\n" into the platform's line ending when it writes the file.
			return string.Join("\n", w行連);
		}

		private static string 小窓文()
		{
			return ((Label) Ui.値(Cls局面小窓.GetInstance(), "局面")).Text;
		}

		/// <summary>
		/// Left-clicks the node reached by a道 under 手順 as Windows raises it: the selection on the
		/// button press, then MouseClick. Returns the pop-up's text.
		/// </summary>
		private static string 盤(Cls主画面 a画面, params string[] a道)
		{
			TreeView w木域 = Ui.木域(a画面);
			w木域.SelectedNode = Ui.節(a画面, new[] { "手順" }.Concat(a道).ToArray());
			Ui.呼出(w木域, "OnAfterSelect", new TreeViewEventArgs(w木域.SelectedNode, TreeViewAction.ByMouse));
			Ui.呼出(w木域, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
			return 小窓文();
		}

		/// <summary>The square NN of the pop-up's board, as written there.</summary>
		private static string 升(string a文, int a升)
		{
			// Example: for 升(文, 22), 22 % 10 = 2 selects the row ending in "|二", and 22 / 10 = 2
			// gives Substring(1 + 7 * 2, 2), the characters at 15 and 16 after the leading "|". A
			// rank digit of 0 would index 段字 at -1 and throw.
			string w行 = a文.Split('\n').First(x => x.EndsWith("|" + 段字[a升 % 10 - 1]));
			return w行.Substring(1 + (9 - a升 / 10) * 2, 2);
		}

		/// <summary>The defender's and the attacker's hand lines of the pop-up.</summary>
		private static string[] 持駒(string a文)
		{
			// The defender's line comes before the board and the attacker's after it, so First and
			// Last give that order. With a single hand line, both entries are that line.
			List<string> w行連 = a文.Split('\n').Where(x => x.StartsWith("持駒：")).ToList();
			return new[] { w行連.First(), w行連.Last() };
		}

		[Fact]
		public void ClickOnAnFmMoveShowsItsBoard()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				// Both golds of 金2 are dropped, so the attacker's hand is なし and the defender
				// holds the captured gold. The king shows with ~ instead of the v it had in the
				// trace. The text ends with the clicked move and a line break.
				string w文 = 盤(w画面, "1: 21金打", "2: 同玉(11)", "3: 22金打");
				Assert.True(Cls局面小窓.GetInstance().Visible);
				Assert.Equal(string.Join("\n",
					"協力詰 3手",
					"持駒：金",
					"  ９ ８ ７ ６ ５ ４ ３ ２ １",
					"+---------------------------+",
					"| ・ ・ ・ ・ ・ ・ ・~玉 ・|一",
					"| ・ ・ ・ ・ ・ ・ ・ 金 ・|二",
					"| ・ ・ ・ ・ ・ ・ ・ 歩 ・|三",
					"| ・ ・ ・ ・ ・ ・ ・ ・ ・|四",
					"| ・ ・ ・ ・ ・ ・ ・ ・ ・|五",
					"| ・ ・ ・ ・ ・ ・ ・ ・ ・|六",
					"| ・ ・ ・ ・ ・ ・ ・ ・ ・|七",
					"| ・ ・ ・ ・ ・ ・ ・ ・ ・|八",
					"| ・ ・ ・ ・ ・ ・ ・ ・ ・|九",
					"+---------------------------+",
					"持駒：なし",
					"3: 22金打", ""), w文);
				// A later selection by keyboard or code shows no board.
				Ui.呼出(Ui.木域(w画面), "OnKeyDown", new KeyEventArgs(Keys.Escape));
				Ui.木域(w画面).SelectedNode = Ui.節(w画面, "手順", "1: 12金打");
				Assert.False(Cls局面小窓.GetInstance().Visible);
			});
		}

		[Fact]
		public void ClickOnAnFmzaMoveShowsItsBoard()
		{
			Ui.実行(() => {
				string w文 = 盤(Ui.主画面(Ui.例題), "1: 12金打", "2: 21玉<11", "3: 22金<12");
				Assert.Equal(new[] { "~玉", " 金", " ・", " ・" }, new[] { 升(w文, 21), 升(w文, 22), 升(w文, 11), 升(w文, 12) });
				Assert.Equal(new[] { "持駒：なし", "持駒：金" }, 持駒(w文));
				Assert.EndsWith("3: 22金<12\n", w文);
			});
		}

		[Fact]
		public void EscapeARightClickOrACloseHidesThePopupUntilTheNextClick()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				盤(w画面, "1: 21金打");
				Ui.呼出(Ui.木域(w画面), "OnKeyDown", new KeyEventArgs(Keys.Escape));
				Assert.False(Cls局面小窓.GetInstance().Visible);
				盤(w画面, "1: 12金打");
				Assert.True(Cls局面小窓.GetInstance().Visible);
				Ui.呼出(Ui.木域(w画面), "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 20, 20, 0));
				Assert.False(Cls局面小窓.GetInstance().Visible);
				// Closed as Alt+F4 does, the pop-up comes back on the next click.
				Cls局面小窓.GetInstance().Close();
				Assert.EndsWith("1: 21金打\n", 盤(w画面, "1: 21金打"));
				Assert.True(Cls局面小窓.GetInstance().Visible);
			});
		}

		[Fact]
		public void CapturesGoToTheCapturersHandAsTheUnpromotedFaceInBothNotations()
		{
			Ui.実行(() => {
				// The gold from 32 takes the と on 22, and the king from 11 takes the 馬 on 12. So
				// the expected hands are 角 for the defender and 歩 for the attacker, in both the
				// (from) and <from notations.
				Cls主画面 w画面 = Ui.主画面(棋譜("協力詰 3手", "なし",
					new Dictionary<int, string> { { 11, "v玉" }, { 22, "vと" }, { 32, " 金" }, { 12, " 馬" } }, "なし",
					"1: 22金(32)\n 2: 12玉(11)\n1: 22金<32\n 2: 12玉<11"));
				foreach (string[] w道 in new[] { new[] { "1: 22金(32)", "2: 12玉(11)" }, new[] { "1: 22金<32", "2: 12玉<11" } }) {
					string w文 = 盤(w画面, w道);
					Assert.Equal(new[] { "持駒：角", "持駒：歩" }, 持駒(w文));
					Assert.Equal(new[] { " 金", "~玉", " ・", " ・" }, new[] { 升(w文, 22), 升(w文, 12), 升(w文, 32), 升(w文, 11) });
				}
			});
		}

		[Fact]
		public void PromotionOnAMoveAndInPlace()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(棋譜("協力詰 1手", "なし",
					new Dictionary<int, string> { { 11, "v玉" }, { 24, " 銀" }, { 35, " 銀" } }, "なし",
					"1: 13銀成(24)\n1: 13銀成<24\n1: 35銀居成"));
				foreach (string w手 in new[] { "1: 13銀成(24)", "1: 13銀成<24" }) {
					string w文 = 盤(w画面, w手);
					Assert.Equal(new[] { " 全", " ・" }, new[] { 升(w文, 13), 升(w文, 24) });
				}
				Assert.Equal(" 全", 升(盤(w画面, "1: 35銀居成"), 35));
			});
		}

		[Fact]
		public void SameSquareMarkWithOrWithoutTheSquareReplaysAsTheSquare()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(棋譜("協力詰 3手", "なし", new Dictionary<int, string> { { 11, "v玉" } }, "金",
					"1: 21金打\n 2: 同玉(11)\n 2: 21同玉(11)\n 2: 21同玉<11\n 2: 21玉(11)"));
				var w盤連 = new[] { "2: 同玉(11)", "2: 21同玉(11)", "2: 21同玉<11", "2: 21玉(11)" }
					.Select(x => string.Join("\n", 盤(w画面, "1: 21金打", x).Split('\n').Take(15))).ToList();
				Assert.Equal("~玉", 升(w盤連[0], 21));
				Assert.Equal("持駒：金", w盤連[0].Split('\n')[1]);
				Assert.All(w盤連, x => Assert.Equal(w盤連[0], x));
			});
		}

		[Fact]
		public void SidesAlternateAndARetroRuleStartsWithTheSideThat受先Gives()
		{
			Ui.実行(() => {
				Dictionary<int, string> w駒 = new Dictionary<int, string> { { 12, "v玉" }, { 23, " 歩" } };
				string w手順 = "1: 24歩<23\n 2: 11玉<12\n  3: 21金打";

				// Under the plain rule, move 1 is the attacker's drop (" 金" on 21) and move 2 the
				// defender's (v金 on 31). Each drop empties one hand.
				string w文 = 盤(Ui.主画面(棋譜("協力詰 3手", "金", w駒, "金", "1: 21金打\n 2: 31金打")), "1: 21金打", "2: 31金打");
				Assert.Equal(new[] { " 金", "v金" }, new[] { 升(w文, 21), 升(w文, 31) });
				Assert.Equal(new[] { "持駒：なし", "持駒：なし" }, 持駒(w文));

				// With 受先, the pawn moved back from 23 to 24 keeps its attacker's face. Without 受先
				// it shows as v歩, as the last assertion checks.
				Cls主画面 w受先 = Ui.主画面(棋譜("レトロ協力詰 受先 2+1手", "なし", w駒, "金", w手順));
				Assert.Equal(" 歩", 升(盤(w受先, "1: 24歩<23"), 24));
				List<string> w警告 = Ui.応答(() => w文 = 盤(w受先, "1: 24歩<23", "2: 11玉<12", "3: 21金打"));
				Assert.Empty(w警告);
				Assert.Equal(new[] { " 金", "~玉", " 歩" }, new[] { 升(w文, 21), 升(w文, 11), 升(w文, 24) });

				Cls主画面 w攻先 = Ui.主画面(棋譜("レトロ協力詰 2+1手", "なし", w駒, "金", w手順));
				Assert.Equal("v歩", 升(盤(w攻先, "1: 24歩<23"), 24));
			});
		}

		[Fact]
		public void CirceRebirthsTheCapturedPieceAndAntiCirceTheCapturer()
		{
			Ui.実行(() => {
				// The rook from 28 takes the defender's gold on 22. Under キルケ the gold returns as
				// v金 on 61 and the attacker's hand stays empty. Under アンチキルケ the rook goes to 29,
				// 22 is left empty, and the gold goes to hand.
				Dictionary<int, string> w駒 = new Dictionary<int, string> { { 11, "v玉" }, { 22, "v金" }, { 28, " 飛" } };

				string w文 = 盤(Ui.主画面(棋譜("キルケ協力詰 1手", "なし", w駒, "なし", "1: 22飛(28)/61金")), "1: 22飛(28)/61金");
				Assert.Equal(new[] { " 飛", "v金", " ・" }, new[] { 升(w文, 22), 升(w文, 61), 升(w文, 28) });
				Assert.Equal("持駒：なし", 持駒(w文)[1]);

				w文 = 盤(Ui.主画面(棋譜("アンチキルケ協力詰 1手", "なし", w駒, "なし", "1: 22飛<28/29飛")), "1: 22飛<28/29飛");
				Assert.Equal(new[] { " ・", " 飛", " ・" }, new[] { 升(w文, 22), 升(w文, 29), 升(w文, 28) });
				Assert.Equal("持駒：金", 持駒(w文)[1]);
			});
		}

		[Fact]
		public void AUserDefinedPieceIsCapturedInBothFacesAsItsUnpromotedFace()
		{
			Ui.実行(() => {
				// The rule string's second line declares the two user-defined pieces. 祥 captured
				// on 22 goes to hand as 驢, so the two captures give 驢2.
				string w棋譜 = 棋譜("協力詰 3手\n驢：ロバ >> 祥：祥鳳", "なし",
					new Dictionary<int, string> { { 11, "v玉" }, { 21, "v驢" }, { 22, "v祥" }, { 31, " 金" } }, "なし",
					"1: 21金(31)\n 2: 12玉(11)\n  3: 22金(21)\n1: 22金<31");
				Cls主画面 w画面 = Ui.主画面(w棋譜);
				Assert.Equal("持駒：驢", 持駒(盤(w画面, "1: 21金(31)"))[1]);
				Assert.Equal("持駒：驢", 持駒(盤(w画面, "1: 22金<31"))[1]);
				string w文 = 盤(w画面, "1: 21金(31)", "2: 12玉(11)", "3: 22金(21)");
				Assert.Equal("持駒：驢2", 持駒(w文)[1]);
				Assert.Equal(" 金", 升(w文, 22));
			});
		}

		[Fact]
		public void AResultNodeShowsItsParentsBoard()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				string w親 = 盤(w画面, "1: 21金打", "2: 同玉(11)", "3: 22金打");
				Assert.Equal(w親, 盤(w画面, "1: 21金打", "2: 同玉(11)", "3: 22金打", "4: ** 詰 **"));
			});
		}

		[Fact]
		public void ADropFromAnEmptyHandWarnsAndLeavesThePopupAsItWas()
		{
			Ui.実行(() => {
				// The added top-level move drops a 角 the attacker never holds. Ui.応答 answers the
				// one warning window, and the pop-up keeps the previous click's text.
				Cls主画面 w画面 = Ui.主画面(Ui.例題 + "\n1: 31角打");
				string w前 = 盤(w画面, "1: 21金打");
				List<string> w警告 = Ui.応答(() => 盤(w画面, "1: 31角打"));
				Assert.Equal(new[] { "攻方持駒[角]がマイナスになりました..." }, w警告);
				Assert.Equal(w前, 小窓文());
			});
		}
	}
}
