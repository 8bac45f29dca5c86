/*
 * None, offline mode or an offline solo run, stored in a byte and marked Serializable.
 */
using System;

namespace LansaLix
{
    [Serializable]
    public enum OfflineType : byte
    {
        None,
        OfflineMode,
        OfflineSoloRun
    }
}
