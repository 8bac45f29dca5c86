/*
 * An empty inspector attribute with no usage limits, so the C# defaults apply.
 */
using UnityEngine;

namespace LansaLix.Ares {
    public class ReadOnlyAttribute : PropertyAttribute {
    }
}
