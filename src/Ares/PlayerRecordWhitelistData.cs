/*
 * Holds a serialized list of player record variables and reports whether a given variable is on
 * it; the asset can be created from the editor's asset menu.
 */
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(fileName = "PlayerRecordWhitelistData", menuName = "Artemis/PlayerRecordWhitelistData")]
    public sealed class PlayerRecordWhitelistData : LansaLix.SharedDataLoader.UnityEngine.UnityAsset
    {
        [SerializeField]
        private List<PlayerRecordVariableData> playerRecordVariables = new();

        /// <summary>
        /// Linear membership test over the list, using the list's equality comparison.
        /// </summary>
        public bool IsWhitelisted(PlayerRecordVariableData data)
        {
            return playerRecordVariables.Contains(data);
        }
    }
}
