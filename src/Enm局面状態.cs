/*
 * Turn flags with implicit values: 未 is 0, 受番 is 1 and 攻番 is 2.
 */
using System;

namespace FmTreeView
{
    [Flags]
    enum Enm局面状態
    {
        未,
        受番,
        攻番
    }
}
