namespace LansaLix.EcsEventSystem {
    /// <summary>
    /// What a conditional handler did with an event: Success when it is done, QueueEvent to have
    /// a copy kept and handed to it again on the next HandleEvents call.
    /// </summary>
    public enum HandlerResult {
        Success,
        QueueEvent,
    }
}
