/*
 * Empty serializable class; it declares no members or logic.
 */
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PortAbilityListData { }
}
