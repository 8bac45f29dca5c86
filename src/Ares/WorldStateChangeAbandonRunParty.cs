namespace LansaLix.Ares {
    /// <summary>
    /// WorldStateChange containing information about when a party should be abandoned.
    /// Gameplay events that this can be.
    /// * When a player's unit is defeated (i.e. When all included ally units are completely out of HP and energy shields).
    /// * When the player issues AbandonRun to the server.
    /// </summary>
    public sealed class WorldStateChangeAbandonRunParty : WorldStateChange {
    }
}
