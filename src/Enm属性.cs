/*
 * Piece attribute flags: a side (攻, 受, 中), 生 or 成, 残, a kind (平, 王, 特), and named unions of these.
 */
using System;

namespace FmTreeView
{
    [Flags]
    enum Enm属性
    {
        未 = 0,
        攻 = 0b00_00001,
        受 = 0b00_00010,
        中 = 0b00_00100,
        生 = 0b00_10000,
        成 = 0b00_100000,
        残 = 0b1_00000000,
        平 = 0b0001_0000_0000_0000,
        王 = 0b0010_0000_0000_0000,
        特 = 0b0100_0000_0000_0000,
        攻平 = 攻 | 平,
        攻王 = 攻 | 王,
        受平 = 受 | 平,
        受王 = 受 | 王,
        中平 = 中 | 平,
        中王 = 中 | 王,
        平生 = 平 | 生,
        /// <summary>
        /// Cls駒.持駒連 compares against this value exactly.
        /// </summary>
        平生残 = 平 | 生 | 残,
        平成 = 平 | 成,
        平成残 = 平 | 成 | 残,
        王生 = 王 | 生,
        王成 = 王 | 成,
    }
}
