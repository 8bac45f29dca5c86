/*
 * Holds tint strings for kinds of action nodes, written as six-digit hex color codes; being const,
 * each value is compiled into the code that reads it.
 */
namespace LansaLix.Ares
{
    public static class ActionNodeHelper
    {
        public const string ActionNodeTint = "#00A0A0";
        public const string EntryNodeTint = "#00A000";
        public const string SetupNodeTint = "#A0A000";
        /// <summary>
        /// Unit, totem and pickup nodes share one tint string, so these three kinds get the same
        /// tint.
        /// </summary>
        public const string UnitNodeTint = "#A000A0";
        public const string TotemNodeTint = "#A000A0";
        public const string PickupNodeTint = "#A000A0";

        public const string FlowNodeTint = "#200020";
        public const string ConstantNodeTint = "#0000A0";
        public const string ConditionalNodeTint = "#0030A0";
        public const string ConversionNodeTint = "#3300A0";
    }
}
