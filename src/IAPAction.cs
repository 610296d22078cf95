/*
 * Purchase-related actions. PurchasePick is pinned to 6, so the value 5 is unused.
 */
using System;

[Serializable]
public enum IAPAction
{
    None,
    Close,
    Restore,
    Purchase,
    PurchaseFull,
    PurchasePick=6,
}
