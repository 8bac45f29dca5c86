/*
 * An empty YieldInstruction subclass that carries no data.
 */
using UnityEngine;

namespace LansaLix
{
    public sealed class BreakZeroFrame : YieldInstruction
    {
    }
}
