namespace LansaLix.Ares
{
    /// <summary>
    /// Every time our generated code for serializing/deserializing messages calls a protected method, it will check first if the
    /// message handler has these values set. This MalciousBytesHandler is set to do this check. Setting either value is enough
    /// to trigger a kick/ban.
    /// </summary>
    public sealed class MaliciousBytesHandlerClientToBlame
    {
        /// <summary>
        /// -1 and an invalid handle both mean nobody is blamed.
        /// </summary>
        public int ClientIdToBlame { get; private set; } = -1;
        public EntityHandle ClientEntHandleToBlame { get; private set; } = EntityHandle.InvalidEntity;

        public void SetClientToBlame(uint setClientId)
        {
            // Only one blame may be set at a time. ClearClientToBlame must run before blaming
            // again.
            Log.Assert(LogGroups.Engine, !HasClientToBlame());
            ClientIdToBlame = (int)setClientId;
            // The cast to int goes negative for ids above int.MaxValue. This assert catches that,
            // because a negative id would read as "no one to blame".
            Log.Assert(LogGroups.Networking, ClientIdToBlame == setClientId);
            ClientEntHandleToBlame = EntityHandle.InvalidEntity;
        }

        public void SetClientToBlame(EntityHandle setClientEntHandle)
        {
            Log.Assert(LogGroups.Engine, !HasClientToBlame());
            ClientIdToBlame = -1;
            ClientEntHandleToBlame = setClientEntHandle;
        }

        public void ClearClientToBlame()
        {
            ClientIdToBlame = -1;
            ClientEntHandleToBlame = EntityHandle.InvalidEntity;
        }

        public bool HasClientToBlame()
        {
            return ClientIdToBlame >= 0 || ClientEntHandleToBlame.IsValid;
        }
    }
}
