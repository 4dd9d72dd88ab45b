/*
 * [Flags] allows OR-ing values, e.g. SMTO_BLOCK | SMTO_ABORTIFHUNG gives 0x3.
 */
using System;

namespace dalveMex
{
    [Flags]
    public enum SendMessageTimeoutFlags : uint
    {
        SMTO_NORMAL = 0x0,
        SMTO_BLOCK = 0x1,
        SMTO_ABORTIFHUNG = 0x2,
        SMTO_NOTIMEOUTIFNOTHUNG = 0x8
    }
}
