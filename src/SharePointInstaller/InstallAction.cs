/*
 * Bit flags for install actions, so several allowed actions can be combined into one value.
 */
using System;

namespace ElriFen.SharePointInstaller
{
    [Flags]
    public enum InstallAction
    {
        Nothing = 0,
        Install = 1,
        Upgrade = 2,
        Repair = 4,
        Remove = 8,
        All = 0xFFFF
    }
}
