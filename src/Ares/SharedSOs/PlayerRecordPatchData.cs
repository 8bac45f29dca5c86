/*
 * Lists player record patch entries with a current patch version, and selects the patches newer
 * than a stored version.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

[CreateAssetMenu(fileName = "PlayerRecordPatchData", menuName = "Artemis/PlayerRecordPatchData")]
public class PlayerRecordPatchData : BaseData
{
    [SerializeField]
    private List<PlayerRecordPatchEntry> entries = new List<PlayerRecordPatchEntry>();

    [SerializeField]
    private int currentPatchVersion;

    public int CurrentPatchVersion => currentPatchVersion;
    public IReadOnlyList<PlayerRecordPatchEntry> Entries => entries;

    /// <summary>
    /// Appends without clearing results, in list order, each entry whose version exceeds the
    /// previous one; from version 3, entries 3, 4 and 5 add only 4 and 5.
    /// </summary>
    public void GetAllPatchesNecessary(int previousPatchVersion, List<PlayerRecordPatchEntry> results)
    {
        foreach (PlayerRecordPatchEntry entry in entries)
        {
            if (previousPatchVersion < entry.PatchVersion)
            {
                results.Add(entry);
            }
        }
    }
}
