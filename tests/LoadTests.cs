/*
 * Tests each way a trace reaches the tree: the open button, Ctrl+O, a file drop and a paste. It
 * also tests how the loaded text is laid out: sections, nesting, result tags with expansion,
 * encodings, and an empty file. Ui.応答 answers the dialogs and warnings that loading opens, and
 * returns their texts for checking. The Ctrl+O and paste tests also check the status label
 * 処理中ファイル名.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace FmTreeView.Tests
{
	public class LoadTests
	{
		private static readonly string[] 節名連 = { "タイトル", "初形", "手順" };

		private static string[] 根(Cls主画面 a画面)
		{
			return Ui.木域(a画面).Nodes.Cast<TreeNode>().Select(x => x.Text).ToArray();
		}

		[Fact]
		public void OpenButtonBuildsTheTree()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面();
				// Presetting 開くファイルパス lets the open dialog, accepted by Ui.応答 through its default
				// button, return this file.
				Ui.設定(w画面, "開くファイルパス", Ui.一時ファイル(Ui.例題));
				Ui.応答(() => ((ToolStripButton) Ui.値(w画面, "釦開く")).PerformClick());
				Assert.Equal(節名連, 根(w画面));
			});
		}

		[Fact]
		public void CtrlOOnTheTreeOpensAsTheOpenButton()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面();
				string wパス = Ui.一時ファイル(Ui.例題);
				Ui.設定(w画面, "開くファイルパス", wパス);
				var w文連 = Ui.応答(() => Ui.呼出(Ui.木域(w画面), "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.O)));
				Assert.Equal(new[] { "トレースデータファイルを開く" }, w文連);
				Assert.Equal(節名連, 根(w画面));
				Assert.Equal(wパス, ((ToolStripStatusLabel) Ui.値(w画面, "処理中ファイル名")).Text);
			});
		}

		[Fact]
		public void DropOnTheTreeBuildsTheTree()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面();
				DataObject wデータ = new DataObject(DataFormats.FileDrop, new[] { Ui.一時ファイル(Ui.例題) });
				Ui.呼出(Ui.木域(w画面), "OnDragDrop", new DragEventArgs(wデータ, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
				Assert.Equal(節名連, 根(w画面));
			});
		}

		[Fact]
		public void PasteBuildsTheTreeAndAnEmptyClipboardWarnsOnce()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面();
				ToolStripButton w釦 = (ToolStripButton) Ui.値(w画面, "釦貼付け");
				// The clipboard gets "\n" line endings. A later Clear makes the same button warn
				// once and keep the tree.
				Clipboard.SetText(Ui.例題.Replace("\r\n", "\n"));
				Assert.Empty(Ui.応答(w釦.PerformClick));
				Assert.Equal(節名連, 根(w画面));
				Assert.Equal("クリップボード", ((ToolStripStatusLabel) Ui.値(w画面, "処理中ファイル名")).Text);

				Clipboard.Clear();
				Assert.Equal(new[] { "クリップボードに有効なトレースデータがありません..." }, Ui.応答(w釦.PerformClick));
				Assert.Equal(節名連, 根(w画面));
			});
		}

		[Fact]
		public void SectionsSplitAndTheTitleStaysClosedOnlyForASolverLine()
		{
			Ui.実行(() => {
				// A first line "fm 1.0" makes a タイトル section, and lines starting with "/" make
				// オプション. The title stays collapsed only in this layout: a second title line or
				// another first line leaves it expanded.
				Cls主画面 w画面 = Ui.主画面("fm 1.0\n/opt1\n/opt2\n協力詰 1手\n1: 21金打");
				Assert.Equal(new[] { "タイトル", "オプション", "初形", "手順" }, 根(w画面));
				Assert.Equal(new[] { "/opt1", "/opt2" }, Ui.節(w画面, "オプション").Nodes.Cast<TreeNode>().Select(x => x.Text));
				Assert.False(Ui.節(w画面, "タイトル").IsExpanded);
				Assert.True(Ui.節(w画面, "初形").IsExpanded);

				Assert.True(Ui.節(Ui.主画面("fm 1.0\n二行目\n協力詰 1手\n1: 21金打"), "タイトル").IsExpanded);
				Assert.True(Ui.節(Ui.主画面("作品\n協力詰 1手\n1: 21金打"), "タイトル").IsExpanded);
			});
		}

		[Fact]
		public void MovesNestByTheirDepthCountedFromTheFirstMove()
		{
			Ui.実行(() => {
				// The first move is 3:, yet it sits at level 1 under 手順, and each later depth goes
				// one level deeper. With no title line, no タイトル section is made.
				Cls主画面 w画面 = Ui.主画面("協力詰 5手\n3: 21金打\n 4: 同玉(11)\n  5: 22金打\n 4: 12玉(11)\n3: 12金打");
				Assert.Equal(new[] { "初形", "手順" }, 根(w画面));
				Assert.Equal(new[] { " 3: 21金打", "  4: 同玉(11)", "   5: 22金打", "  4: 12玉(11)", " 3: 12金打" },
					Ui.行連(Ui.節(w画面, "手順").Nodes));
			});
		}

		[Fact]
		public void ResultsAreTaggedAndExpandedOnlyAtOrBeyondTheRuleCount()
		{
			Ui.実行(() => {
				// 指定手数 is 3 (1 + 2). The result at move 2 falls short, so it stays false and
				// collapsed. The result at move 4 is tagged true, with every ancestor down to
				// level 1 expanded.
				Cls主画面 w画面 = Ui.主画面("レトロ協力詰 1+2手\n1: 21金打\n 2: ** 詰 **\n1: 12金打\n 2: 21玉<11\n  3: 22金<12\n   4: ** 詰 **");
				Assert.Equal(3, Ui.値(w画面, "指定手数"));
				Assert.Equal(1, Ui.値(w画面, "逆算手数"));

				TreeNode w短 = Ui.節(w画面, "手順", "1: 21金打");
				Assert.False(w短.IsExpanded);
				Assert.Equal(false, w短.Tag);
				Assert.Equal(false, w短.Nodes[0].Tag);

				TreeNode w長 = Ui.節(w画面, "手順", "1: 12金打", "2: 21玉<11", "3: 22金<12");
				for (TreeNode w節 = w長; w節.Level >= 1; w節 = w節.Parent) {
					Assert.True(w節.IsExpanded, w節.Text);
					Assert.Equal(true, w節.Tag);
				}
				Assert.Equal(true, w長.Nodes[0].Tag);
				Assert.Null(Ui.節(w画面, "手順").Tag);
			});
		}

		[Fact]
		public void ShiftJisAndEucJpFilesGiveTheTreeOfTheUtf8File()
		{
			Ui.実行(() => {
				var w正 = Ui.行連(Ui.木域(Ui.主画面(Ui.例題)).Nodes);
				// Code pages 932 and 51932 hold the same text as the UTF-8 file.
				foreach (int wコード in new[] { 932, 51932 }) {
					Cls主画面 w画面 = new Cls主画面(Ui.一時ファイル(Ui.例題, Encoding.GetEncoding(wコード)));
					Assert.Equal(w正, Ui.行連(Ui.木域(w画面).Nodes));
				}
			});
		}

		[Fact]
		public void AnEmptyFileWarnsAndLeavesTheTreeAsItWas()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				var w前 = Ui.行連(Ui.木域(w画面).Nodes);
				string wパス = Ui.一時ファイル("");
				DataObject wデータ = new DataObject(DataFormats.FileDrop, new[] { wパス });
				var w文連 = Ui.応答(() => Ui.呼出(Ui.木域(w画面), "OnDragDrop", new DragEventArgs(wデータ, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)));
				Assert.Equal(new[] { wパス + "ファイルに有効なトレースデータがありません..." }, w文連);
				Assert.Equal(w前, Ui.行連(Ui.木域(w画面).Nodes));
			});
		}
	}
}
