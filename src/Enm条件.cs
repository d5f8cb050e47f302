/*
 * Condition flags; 未 is 0, the value 1 is unused, and each other member holds one bit.
 */
using System;

namespace FmTreeView
{
    [Flags]
    enum Enm条件
    {
        未,
        CR = 0b10,
        AC = 0b100,
        CX = 0b1000,
        RF = 0b1_0000,
        RP = 0b10_0000,
        RY1 = 0b100_0000_0000_0000,
        Y1 = 0b1000_0000_0000_0000,
    }
}
