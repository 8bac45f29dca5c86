/*
 * Empty serializable class; only its type carries any meaning.
 */
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PortInventoryHandle { }
}
