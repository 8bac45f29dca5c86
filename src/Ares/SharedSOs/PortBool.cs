/*
 * Empty serializable class, used by ConditionalNodeBase as its result output's field type.
 */
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class PortBool { }
}
