/*
 * Empty serializable class with no fields or behavior of its own.
 */
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PortPickupData { }
}
