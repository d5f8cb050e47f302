/*
 * Rule flags; 未 is 0 and each other member has its own bit.
 */
using System;

namespace FmTreeView
{
    [Flags]
    enum Enmルール
    {
        未,
        M = 0b_0000000001,
        HSTM = 0b_0000000010,
        HC = 0b_0000000100,
        SM = 0b_0000010000,
        HSSTM = 0b_0000100000,
        RTHM = 0b_0100000000,
        RTHSM = 0b_1000000000,
    }
}
