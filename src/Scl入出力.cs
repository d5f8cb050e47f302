/*
 * Reads and writes the text files and clipboard text the application works with. Both file readers
 * first guess the encoding from the raw bytes through ファイルコード取得 and コード取得, falling back to
 * Encoding.Default when no guess is made. They then return the lines right-trimmed with empty ones
 * dropped, and the clipboard reader filters its lines the same way. The readers swallow every
 * exception and return the lines collected so far, which for ファイル読込み is always an empty list. The
 * writer lets exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FmTreeView
{
    static class Scl入出力
    {
        /// <summary>
        /// Splitting uses only Environment.NewLine, so any other line ending, such as a bare "\n"
        /// where NewLine is "\r\n", stays inside a line.
        /// </summary>
        private static string[] 改行 { get; } = new string[] { Environment.NewLine };

        public static List<string> ファイル読込み(String aファイル名) // アプリ使用の棋譜やパスの読み込み
        {
            List<string> w行連 = new List<string>();
            try
            {
                // The file is opened once here for detection and again by the StreamReader; a
                // missing file throws here and ends in the catch below.
                Encoding ec = ファイルコード取得(aファイル名);
                if (ec == null)
                {
                    ec = Encoding.Default;
                }
                using (var sr = new StreamReader(aファイル名, ec))
                {
                    // Blank and whitespace-only lines disappear because TrimEnd turns them into
                    // empty strings before the filter runs.
                    w行連 = sr.ReadToEnd().Split(改行, StringSplitOptions.None).Select(x => x.TrimEnd()).Where(x=>x!="").ToList();
                }

            }
            catch
            {
            }
            return w行連;
        }

        public static List<string> 専用ファイル読込み(String aファイル名) // 専用ファイル（局面-1.txt）
        {
            List<string> w行連 = new List<string>();
            try
            {
                Encoding ec = ファイルコード取得(aファイル名);
                if (ec == null)
                {
                    ec = Encoding.Default;
                }
                using (var sr = new StreamReader(aファイル名, ec))
                {
                    string w;
                    // ReadLine splits on "\r", "\n" and "\r\n" alike, unlike the Split used in
                    // ファイル読込み.
                    while ((w = sr.ReadLine()) != null)
                    {
                        w = w.TrimEnd(); // 末尾の空白を除く
                        if (w != "")
                        {
                            // Only lines matching Cls主画面.Re深度_手 lose their leading whitespace; all
                            // other lines keep their indentation.
                            if (Regex.IsMatch(w, Cls主画面.Re深度_手))
                            {
                                w行連.Add(w.TrimStart()); // 行頭の空白を除く
                            }
                            else
                            {
                                w行連.Add(w);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return w行連;
        }

        public static List<string> クリップボード読込み() // 専用ファイル用
        {
            List<string> w行連 = new List<string>();
            // Returns an empty list when the clipboard holds no text. Clipboard calls need the STA
            // thread that Main sets up.
            if (Clipboard.ContainsText())
            {
                var w入力行連 = Clipboard.GetText().Split(改行, StringSplitOptions.None).Select(x => x.TrimEnd()).Where(x => x != "");
                foreach (var item in w入力行連)
                {
                    if (Regex.IsMatch(item, Cls主画面.Re深度_手))
                    {
                        w行連.Add(item.TrimStart());
                    }
                    else
                    {
                        w行連.Add(item);
                    }
                }
                
            }
            return w行連;
        }

        public static void ファイル書込み(string aファイル名, bool a追加書きQ, List<string> a文書, Encoding aEncoding = null)
        {
            Encoding ec = aEncoding == null ? Encoding.Default : aEncoding;

            // When a追加書きQ is true the text is appended, and when false the file is overwritten.
            // Each item is followed by a line break, including the last one.
            using (var sw = new StreamWriter(aファイル名, a追加書きQ, ec))
            {
                foreach (var item in a文書)
                {
                    sw.WriteLine(item);
                }
            }
        }

        // ファイルのパスを受け取り、文字コードを調べる
        private static Encoding ファイルコード取得(String pパス)
        {
            byte[] data = null; // 定義付割当

            using (System.IO.FileStream fs = new System.IO.FileStream(pパス, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // The whole file is held in memory for the byte scans.
                data = new byte[fs.Length];
                fs.Read(data, 0, data.Length); // dataに、ファイルの中身をすべてコピー
            }

            return コード取得(data);
        }

        private static Encoding コード取得(byte[] aバイト列)
        {
            // An empty array is not null; it passes every scan below and is reported as ASCII.
            if(aバイト列 == null) return null; // 無い場合

            int xlen = aバイト列.Length;
            bool isBinary = false;

            //文字コードを取得する
            byte b;
            for (int i = 0; i < xlen; i++)
            {
                b = aバイト列[i];

                //0x00～0x06、0x7F、0xFFのコードがあるか調べる
                if (b <= 0x06 || b == 0x7F || b == 0xFF)
                {
                    isBinary = true;

                    //0x00があるか調べる
                    if (b == 0x00 && i < xlen - 1 && aバイト列[i + 1] <= 0x7F)
                    {
                        //0x00以降のバイトが0x7F以下の時はUnicode
                        return Encoding.Unicode;
                    }
                }
            }

            // A null result here makes the callers fall back to Encoding.Default.
            if (isBinary == true)
            {
                //0x00～0x06、0x7F、0xFFのコードがある時
                return null;
            }

            //ISO-2022-JPか調べる
            //ESC ( B 	ASCII
            //ESC ( J 	JIS X 0201 
            //ESC $ @ 	JIS X 0208-1978 
            //ESC $ B 	JIS X 0208-1983 
            //ESC $ ( D 	JIS X 0212-1990 
            //ESC $ ( O 	JIS X 0213:2000 1面 
            //ESC $ ( Q 	JIS X 0213:2000 1面 
            //ESC $ ( P 	JIS X 0213:2000 2面 
            bool flag = true;
            for (int i = 0; i < xlen; i++)
            {
                b = aバイト列[i];
                if (b == 0x1B || b >= 0x80)
                {
                    flag = false;
                    break;
                }
            }
            // With no ESC byte and no byte from 0x80 up, the text is plain ASCII.
            if (flag == true)
            {
                return Encoding.ASCII;
            }

            //0x1B 0x24 ( @ or 0x1B 0x24 ( B
            for (int i = 0; i < xlen - 2; i++)
            {
                byte b1 = aバイト列[i];
                byte b2 = aバイト列[i + 1];
                byte b3 = aバイト列[i + 2];

                // Any of ESC $ @, ESC $ B, ESC ( J, ESC ( B, ESC ( I, ESC $ ( D or ESC & @ ESC $ B
                // selects code page 50220, which is ISO-2022-JP. This test runs even when high
                // bytes are present, and the index checks keep the four- and six-byte reads inside
                // the array.
                if (b1 == 0x1B)
                {
                    if (b2 == 0x24 && b3 == 0x40)
                    {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (b2 == 0x24 && b3 == 0x42)
                    {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (b2 == 0x28)
                    {
                        if (b3 == 0x4A || b3 == 0x42)
                        {
                            return Encoding.GetEncoding(50220);
                        }
                    }
                    if (b2 == 0x28 && b3 == 0x49)
                    {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (i < xlen - 3)
                    {
                        byte b4 = aバイト列[i + 3];
                        if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44)
                        {
                            return Encoding.GetEncoding(50220);
                        }
                        else if (i < xlen - 5 &&
                                b2 == 0x26 && b3 == 0x40 && b4 == 0x1B &&
                                aバイト列[i + 4] == 0x24 && aバイト列[i + 5] == 0x42)
                        {
                            return Encoding.GetEncoding(50220);
                        }
                    }
                }
            }

            //Shift_JISかUTF-8かEUC-JPかを調べる

            //Shift_JISは0x8E、0xA0、0xFD～0xFFを含まない
            //EUC-JPは0x80、0x8F、0xA0、0xFF
            //UTF-8は0xC0、0xC1、0xF5～0xFF

            int count_sjis = 0, count_euc = 0, count_utf8 = 0;
            // Each of the three scans counts the bytes that form a plausible multi-byte character
            // in one encoding. Each scan skips past a matched sequence, so no byte is counted
            // twice within one scan, though a byte can still count in several scans.
            for (int i = 0; i < xlen - 1; i++)
            {
                byte b1 = aバイト列[i];
                byte b2 = aバイト列[i + 1];

                if (((b1 >= 0x81 && b1 <= 0x9F) || (b1 >= 0xE0 && b1 <= 0xFC)) &&
                    ((b2 >= 0x40 && b2 <= 0x7E) || (b2 >= 0x80 && b2 <= 0xFC)))
                {
                    //Shift_JISである可能性が高い時
                    count_sjis += 2;
                    i++;
                }
            }
            for (int i = 0; i < xlen - 1; i++)
            {
                byte b1 = aバイト列[i];
                byte b2 = aバイト列[i + 1];

                if (((b1 >= 0xA1 && b1 <= 0xFE) && (b2 >= 0xA1 && b2 <= 0xFE)) ||
                    (b1 == 0x8E && (b2 >= 0xA1 && b2 <= 0xDF)))
                {
                    //EUC-JPである可能性が高い時
                    count_euc += 2;
                    i++;
                }
                else if (i < xlen - 2)
                {
                    byte b3 = aバイト列[i + 2];
                    // A 0x8F lead starts a three-byte sequence, which is worth 3.
                    if (b1 == 0x8F && (b2 >= 0xA1 && b2 <= 0xFE) &&
                        (b3 >= 0xA1 && b3 <= 0xFE))
                    {
                        //EUC-JPである可能性が高い時
                        count_euc += 3;
                        i += 2;
                    }
                }
            }
            // Only two- and three-byte sequences are counted; four-byte sequences add nothing.
            for (int i = 0; i < xlen - 1; i++)
            {
                byte b1 = aバイト列[i];
                byte b2 = aバイト列[i + 1];

                if ((b1 >= 0xC0 && b1 <= 0xDF) && (b2 >= 0x80 && b2 <= 0xBF))
                {
                    //UTF-8である可能性が高い時
                    count_utf8 += 2;
                    i++;
                }
                else if (i < xlen - 2)
                {
                    byte b3 = aバイト列[i + 2];
                    if ((b1 >= 0xE0 && b1 <= 0xEF) && (b2 >= 0x80 && b2 <= 0xBF) &&
                        (b3 >= 0x80 && b3 <= 0xBF))
                    {
                        //UTF-8である可能性が高い時
                        count_utf8 += 3;
                        i += 2;
                    }
                }
            }

            //EUC > SJIS > UTF8の順に、
            //最も出現回数の多い文字コードの種類を調べる
            if (count_euc > count_sjis && count_euc > count_utf8)
            {
                // 51932 is EUC-JP and 932 is Shift_JIS.
                return Encoding.GetEncoding(51932);
            }
            else if (count_sjis > count_euc && count_sjis > count_utf8)
            {
                return Encoding.GetEncoding(932);
            }
            else if (count_utf8 > count_euc && count_utf8 > count_sjis)
            {
                return Encoding.UTF8;
            }

            return null; // 判定できない
        }

    }
}
