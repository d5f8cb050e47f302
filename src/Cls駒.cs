/*
 * Describes a shogi piece or a board marker: its display face, its attribute flags, and the two
 * strings written for it to a position file, one per side. A static constructor fills the shared
 * piece list, the marker list and the promote and unpromote tables before first use. Each instance
 * works out its file strings from its face and attributes when it is constructed.
 */
using System.Collections.Generic;
using System.Linq;

namespace FmTreeView
{
    class Cls駒
    {
        /// <summary>
        /// Holds fifteen entries: seven unpromoted kinds, the two kings 王 and 玉, and six promoted
        /// kinds.
        /// </summary>
        public static List<Cls駒> 駒連 { get; set; } = new List<Cls駒>();
        public static List<Cls駒> 特殊連 { get; set; } = new List<Cls駒>();
        /// <summary>
        /// 駒成辞書 maps each promotable face to its promoted face, and 駒生辞書 is its exact inverse.
        /// </summary>
        public static Dictionary<string, string> 駒成辞書 { get; set; } = new Dictionary<string, string>();
        public static Dictionary<string, string> 駒生辞書 { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 表示用の駒文字列
        /// </summary>
        public string 駒面 { get; set; }

        /// <summary>
        /// 局面のファイルに記載する攻方駒
        /// </summary>
        public string 攻駒面 { get; set; }
        /// <summary>
        /// 局面のファイルに記載する受方駒
        /// </summary>
        public string 受駒面 { get; set; }
        /// <summary>
        /// 駒の属性
        /// </summary>
        public Enm属性 属性 { get; set; }


        static Cls駒()
        {
            駒連作成();
            駒辞書作成();
        }

        private static void 駒連作成()
        {
            駒連.Add(new Cls駒("歩", Enm属性.平生残));
            駒連.Add(new Cls駒("香", Enm属性.平生残));
            駒連.Add(new Cls駒("桂", Enm属性.平生残));
            駒連.Add(new Cls駒("銀", Enm属性.平生残));
            駒連.Add(new Cls駒("金", Enm属性.平生残));
            駒連.Add(new Cls駒("角", Enm属性.平生残));
            駒連.Add(new Cls駒("飛", Enm属性.平生残));
            駒連.Add(new Cls駒("王", Enm属性.攻 | Enm属性.生 | Enm属性.王));
            駒連.Add(new Cls駒("玉", Enm属性.受 | Enm属性.生 | Enm属性.王));
            
            駒連.Add(new Cls駒("と", Enm属性.平成残));
            駒連.Add(new Cls駒("杏", Enm属性.平成残));
            駒連.Add(new Cls駒("圭", Enm属性.平成残));
            駒連.Add(new Cls駒("全", Enm属性.平成残));
            駒連.Add(new Cls駒("馬", Enm属性.平成残));
            駒連.Add(new Cls駒("龍", Enm属性.平成残));

            特殊連.Add(new Cls駒("・", Enm属性.特));
            特殊連.Add(new Cls駒("◆", Enm属性.特));
            特殊連.Add(new Cls駒("●", Enm属性.特));
            特殊連.Add(new Cls駒("○", Enm属性.特));
        }

        private static void 駒辞書作成()
        {
            駒成辞書.Add("歩", "と");
            駒成辞書.Add("香", "杏");
            駒成辞書.Add("桂", "圭");
            駒成辞書.Add("銀", "全");
            駒成辞書.Add("角", "馬");
            駒成辞書.Add("飛", "龍");

            駒生辞書.Add("と", "歩");
            駒生辞書.Add("杏", "香");
            駒生辞書.Add("圭", "桂");
            駒生辞書.Add("全", "銀");
            駒生辞書.Add("馬", "角");
            駒生辞書.Add("龍", "飛");
        }

        /// <summary>
        /// Selects the entries whose attributes equal 平生残 exactly, which leaves out kings and
        /// promoted pieces, then reverses them to give 飛, 角, 金, 銀, 桂, 香, 歩. A new list is built on
        /// every access.
        /// </summary>
        public static List<string> 持駒連 => 駒連.Where(x => x.属性 == Enm属性.平生残).Select(x => x.駒面).Reverse().ToList();

        public Cls駒(string a駒面, Enm属性 a属性)
        {
            Cls駒設定(a駒面, a属性);
        }

        public Cls駒(Cls駒 a駒, Enm属性 a属性 = Enm属性.未)
        {
            // Copies the face and attributes of a駒 and adds any flags in a属性 by OR.
            Cls駒設定(a駒.駒面, a駒.属性 | a属性);
        }

        private void Cls駒設定(string a駒面, Enm属性 a属性)
        {
            駒面 = a駒面;
            属性 = a属性;

            // The king test comes first; inside it, 中 takes precedence over 攻, and 攻 over 受.
            if (属性.HasFlag(Enm属性.王))
            {
                if (属性.HasFlag(Enm属性.中))
                {
                    攻駒面 = "";
                    // Substring(1) drops the first character of 駒面, so only the rest of the face
                    // follows the prefix.
                    受駒面 = "+" + 駒面.Substring(1);
                }
                else if (属性.HasFlag(Enm属性.攻))
                {
                    攻駒面 = "_" + 駒面;
                    // For example, 王 from 駒連 carries 攻 and gives "_王" and "~？", while 玉 carries 受
                    // and gives "_？" and "~玉".
                    受駒面 = "~？";
                }
                else if (属性.HasFlag(Enm属性.受))
                {
                    攻駒面 = "_？";
                    受駒面 = "~" + 駒面;
                }
                else
                {
                    攻駒面 = "_" + 駒面;
                    受駒面 = "~" + 駒面;
                }
                return;
            }

            if (属性.HasFlag(Enm属性.平))
            {
                if (属性.HasFlag(Enm属性.中))
                {
                    攻駒面 = "";
                    受駒面 = "n" + 駒面.Substring(1);
                }
                else
                {
                    // For example, 歩 with 平生残 gives " 歩" for the attacker and "v歩" for the
                    // defender.
                    攻駒面 = " " + 駒面;
                    受駒面 = "v" + 駒面;
                }
                return;
            }

            // Markers get an empty attacker string, and an instance that matches none of 王, 平 or 特
            // keeps both strings null.
            if (属性.HasFlag(Enm属性.特))
            {
                攻駒面 = "";
                受駒面 = " " + 駒面;
            }
        }

    }
}
