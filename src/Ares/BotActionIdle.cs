/*
 * Declares an idle bot action asset that keeps BotAction's base behaviour unchanged.
 */
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionIdle")]
    public class BotActionIdle : BotAction
    {
        
    }
}
