/*
 * Stores a serialized list of LootData entries that is private and has no accessor in this class.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable()]
    public sealed class LootDataDefinition
    {
        [ SerializeField ] private List< LootData > lootItems = new List< LootData >();
    }
}
