/*
 * Holds one board position: 81 squares of Cls駒, a piece-name-to-count hand for each side, and the
 * depth, move text, state and note that go with it. One constructor builds an empty position at a
 * given depth. The other copies an existing position, clearing its move text and note.
 */
using System.Collections.Generic;
using System.Linq;

namespace FmTreeView
{
    class Cls局面
    {

        /// <summary>
        /// 局面の手からの深さ
        /// </summary>
        public int 深度 { get; set; }
        /// <summary>
        /// 局面の一手前から局面にきた手（棋譜ファイルに記載する手の表示）
        /// </summary>
        public string 手Fm { get; set; }
        /// <summary>
        /// 81升
        /// </summary>
        public Cls駒[] 盤面 { get; set; } = new Cls駒[81];
        /// <summary>
        /// 攻方持駒の情報
        /// </summary>
        public Dictionary<string, int> 攻方持駒 { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// 受方持駒の情報
        /// </summary>
        public Dictionary<string, int> 受方持駒 { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Both start at -1, and the copy constructor carries them over unchanged.
        /// </summary>
        public int 現先 { get; set; } = -1;
        public int 前先 { get; set; } = -1;
        /// <summary>
        /// 指し手に由来しない局面情報
        /// </summary>
        public Enm局面状態 局面状態 { get; set; }
        /// <summary>
        /// 注釈
        /// </summary>
        public string 注釈 { get; set; }

        /// <summary>
        /// 局面の一手前から局面にきた手
        /// </summary>
        public string 手伝統 { get; set; } = "";

        public Cls局面(int a深度, string a手fm = "", string a注釈 = "")
        {
            深度 = a深度;
            手Fm = a手fm;
            var w空駒 = Cls駒.特殊連.FirstOrDefault(x => x.駒面 == "・"); // 書式用、初期値
            for (var i = 0; i < 81; i++)
            {
                // Every square receives this one shared object, so a square must be replaced,
                // never modified in place.
                盤面[i] = w空駒;
            }
            foreach (var item in Cls駒.持駒連)
            {
                // The keys come from 持駒連, so each hand starts with all seven unpromoted non-king
                // kinds at count 0.
                攻方持駒[item] = 0;
                受方持駒[item] = 0;
            }
            注釈 = a注釈;
        }

        public Cls局面(Cls局面 a元局面)
        {
            深度 = a元局面.深度;
            // The move text and note are reset, and 手伝統 is not copied, so it keeps its default
            // empty string.
            手Fm = "";

            for (var i = 0; i < 81; i++)
            {
                // Each square gets a new Cls駒, so the copy shares no square objects with the
                // source. OR-ing in 未, which is zero, leaves the attributes unchanged.
                盤面[i] = new Cls駒(a元局面.盤面[i], Enm属性.未);
            }
            foreach (var item in a元局面.攻方持駒.Keys)
            {
                攻方持駒[item] = a元局面.攻方持駒[item];
            }
            foreach (var item in a元局面.受方持駒.Keys)
            {
                受方持駒[item] = a元局面.受方持駒[item];
            }
            局面状態 = a元局面.局面状態;
            注釈 = "";
            現先 = a元局面.現先;
            前先 = a元局面.前先;
        }

    }
}
