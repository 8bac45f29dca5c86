/*
 * Empty serializable class with nothing inside beyond its type.
 */
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PortLootTableData { }
}
