/*
 * Tests the main window right after construction: the toolbar and empty tree without a file, the
 * sections for Ui.例題, and the warning for a missing or empty file.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FmTreeView.Tests
{
	public class StartTests
	{
		[Fact]
		public void WithoutFileTheWindowOpensWithItsToolbarAndAnEmptyTree()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面();
				ToolStrip w釦帯 = (ToolStrip) Ui.値(w画面, "釦帯");
				Assert.Equal(new[] { "開", "貼", "保", "", "探" }, w釦帯.Items.Cast<ToolStripItem>().Select(x => x.Text));
				Assert.Empty(Ui.木域(w画面).Nodes);
			});
		}

		[Fact]
		public void WithTraceFileTheTreeHoldsItsSections()
		{
			Ui.実行(() => {
				Cls主画面 w画面 = Ui.主画面(Ui.例題);
				Assert.Equal(new[] { "タイトル", "初形", "手順" }, Ui.木域(w画面).Nodes.Cast<TreeNode>().Select(x => x.Text));
				Assert.Equal("例題", Ui.節(w画面, "タイトル").Nodes[0].Text);
				Assert.Equal(2, Ui.節(w画面, "手順").Nodes.Count);
			});
		}

		[Fact]
		public void MissingOrEmptyFileWarnsAndOpensEmpty()
		{
			Ui.実行(() => {
				// A path that does not exist and an empty file both make the constructor warn with
				// the path followed by the same message.
				foreach (string wパス in new[] { "/nonexistent/none.txt", Ui.一時ファイル("") }) {
					Cls主画面 w画面 = null;
					var w文連 = Ui.応答(() => w画面 = new Cls主画面(wパス));
					Assert.Equal(new[] { wパス + "ファイルに有効なトレースデータがありません..." }, w文連);
					Assert.Empty(Ui.木域(w画面).Nodes);
				}
			});
		}
	}
}
