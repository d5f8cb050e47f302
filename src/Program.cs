/*
 * Starts the application: enables visual styles and runs the main window. The window is handed the
 * first command-line argument, or an empty string when there is none.
 */
using System;
using System.Windows.Forms;

namespace FmTreeView
{
    static class Program
    {
        public const string 名前 = "FmTreeView";
        public const string 版数 = "1.0.3";
        /// <summary>
        /// Recomputed on each read, using the current year.
        /// </summary>
        public static string 版権 => "Copyright OBVONO, Evlevio " + DateTime.Today.Year;

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string w起動引数 = "";
            if(args.Length >= 1)
            {
                w起動引数 = args[0]; // ファイル名
            }
            Application.Run(new Cls主画面(w起動引数));
        }

    }
}
