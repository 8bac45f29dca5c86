/*
 * Empty serializable class holding no data or methods at all.
 */
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PortTotemAuraDataId { }
}
