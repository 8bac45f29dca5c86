namespace LansaLix
{
    public static class GamepadUIContextSystemModeHelper
    {
        /// <summary>
        /// Check to see if this is one of the modes that belong to the default layer of gameplay (None or Gameplay).
        /// You may want to check if blocksWorldInputs is true instead.
        /// </summary>
        public static bool IsDefaultLayer(this GamepadUIContextSystem.Mode mode)
        {
            // NoGamepad and Gameplay both count as the default layer. Every other mode is an overlay.
            return mode == GamepadUIContextSystem.Mode.NoGamepad || mode == GamepadUIContextSystem.Mode.Gameplay;
        }

        /// <summary>
        /// Some modes, like the UI mode or WorldPing, imply that the world is no longer being manually controlled.
        ///
        /// Useful for inferring whether the player has lost 'visual priority' over the world.
        /// </summary>
        public static bool BlocksWorldInputs(this GamepadUIContextSystem.Mode mode)
        {
            // Only UI and WorldPing block world input. Other non-default modes do not.
            return mode == GamepadUIContextSystem.Mode.UI || mode == GamepadUIContextSystem.Mode.WorldPing;
        }
    }
}
