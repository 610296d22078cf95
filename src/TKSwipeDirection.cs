/*
 * Flag directions in which Down is 1<<4 = 16, so All is 1|2|4|16 = 23.
 */
#region namespaces

using System;

#endregion

[Flags]
public enum TKSwipeDirection
{
    Left = 1 << 0,
    Right = 1 << 1,
    Up = 1 << 2,
    Down = 1 << 4,
    Horizontal = Left | Right,
    Vertical = Up | Down,
    All = Horizontal | Vertical
}
