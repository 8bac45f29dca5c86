using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Items through InventoryDBHelper on a fresh WorldState: stackable loot fills the lowest
    /// partly filled slot first and shares one entity, a full bag refuses or partly takes a pickup,
    /// removal clips the highest slots first, and currency changes report the delta they made.
    /// </summary>
    [Collection("EngineLoop")]
    public class InventoryTests
    {
        private const long MainFileID = 11400000;
        private const string StackableGuid = "000000000000000000000000000000a1";
        private const string GlobalGameDataGuid = "000000000000000000000000000000a2";
        private const string PlayerRecordUpdatesGuid = "000000000000000000000000000000a3";

        /// <summary>
        /// A stackable plain item of at most 3 a slot, and the global data that currency changes
        /// read their player record updates from, read from YAML by the product's asset library.
        /// </summary>
        private sealed class ItemAssetLibrary : AssetLibrary
        {
            private readonly AssetLibraryManifest manifest = new AssetLibraryManifest();
            private readonly Dictionary<AssetLibraryManifest.Entry, string> yamlTexts = new Dictionary<AssetLibraryManifest.Entry, string>();

            public ItemAssetLibrary() : base(false)
            {
                Add("StackableItem", "LansaLix.Ares.SharedSOs.PlainItemData", StackableGuid, "  itemName: Stackable\n  isStackable: 1\n  maxStackSize: 3\n");
                Add("GlobalTuning/GlobalGameData", "LansaLix.Ares.SharedSOs.GlobalGameData", GlobalGameDataGuid,
                    "  filteredPlayerRecordUpdates: {fileID: " + MainFileID + ", guid: " + PlayerRecordUpdatesGuid + ", type: 2}\n");
                Add("PlayerRecordUpdates", "LansaLix.Ares.SharedSOs.GlobalPlayerRecordUpdateListData", PlayerRecordUpdatesGuid, "");
                AssetLibraryServerDesktop.SetManifestClassTypes(manifest, "Assembly-CSharp");
            }

            private void Add(string name, string className, string guid, string yaml)
            {
                var entry = new AssetLibraryManifest.Entry { assetID = new AssetID(MainFileID, guid), name = name, className = className, dataId = guid };
                manifest.entries.Add(entry);
                yamlTexts[entry] = "--- !u!114 &" + MainFileID + "\nMonoBehaviour:\n  m_Name: " + name + "\n  id: " + guid + "\n" + yaml;
            }

            protected override AssetLibraryManifest CreateManifest() => manifest;

            protected override YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry) => new YamlTextResult(yamlTexts[entry], 1);
        }

        private sealed class World
        {
            public readonly AssetLibrary AssetLibrary = new ItemAssetLibrary();
            public readonly WorldEngine WorldEngine = new WorldEngine(OfflineType.OfflineSoloRun, null);
            public readonly WorldState WorldState = new WorldState();
            public readonly WorldStateChanges Changes = new WorldStateChanges();
            public readonly EntityHandle Owner;

            public World()
            {
                AssetLibrary.Initialize();
                WorldEngine.BindAssetLibrary(AssetLibrary);
                Owner = WorldState.GetEntityDB().AddEntity(EntityType.Unit);
                WorldState.GetInventoryDB().RegisterEntity(Owner);
            }

            public bool Pickup(int stackCount) => InventoryDBHelper.CreateItemAndAddToInventory(Owner, EntityHandle.InvalidEntity, StackableGuid, stackCount, 1,
                WorldEngine, WorldState, AssetLibrary, Changes);

            public bool Remove(int stackCount, bool allowPartialRemove) => InventoryDBHelper.TryToRemoveItemFromLocationType(Owner, StackableGuid, stackCount,
                allowPartialRemove, InventoryLocationType.Bag, WorldEngine, WorldState, AssetLibrary, Changes);

            // The bag's stack counts, lowest slot index first.
            public int[] BagStacks()
            {
                InventoryDB inventoryDB = WorldState.GetInventoryDB();
                return inventoryDB.GetInventoryStates(Owner, InventoryLocationType.Bag)
                    .OrderBy(handle => inventoryDB.GetInventoryLocation(Owner, handle).Index)
                    .Select(handle => inventoryDB.GetStackCount(Owner, handle))
                    .ToArray();
            }

            public EntityHandle[] BagEntities()
            {
                InventoryDB inventoryDB = WorldState.GetInventoryDB();
                return inventoryDB.GetInventoryStates(Owner, InventoryLocationType.Bag)
                    .Select(handle => inventoryDB.GetItemEntityHandle(Owner, handle)).Distinct().ToArray();
            }
        }

        [Fact]
        public void StackableLootFillsTheLowestPartlyFilledSlotFirstAndSharesOneEntity()
        {
            var world = new World();

            Assert.True(world.Pickup(7));
            Assert.Equal(new[] { 3, 3, 1 }, world.BagStacks());

            // The slot holding 1 is topped off before a new slot opens.
            Assert.True(world.Pickup(3));
            Assert.Equal(new[] { 3, 3, 3, 1 }, world.BagStacks());

            // Every stack of a stateless item is the one entity of that item for its owner.
            Assert.Single(world.BagEntities());
        }

        [Fact]
        public void AFullBagTakesOnlyWhatFitsAndThenRefuses()
        {
            var world = new World();
            int capacity = InventoryLocationType.Bag.GetMaxNumSlots() * 3;

            // More than fits: the part that fits is added, the rest is left.
            Assert.True(world.Pickup(capacity + 2));
            Assert.Equal(capacity, world.BagStacks().Sum());

            // No room at all: nothing is added, even a partial add.
            Assert.False(world.Pickup(1));
            Assert.Equal(capacity, world.BagStacks().Sum());
        }

        [Fact]
        public void RemovalClipsTheHighestSlotsFirstAndRefusesAShortfallUnlessPartial()
        {
            var world = new World();
            Assert.True(world.Pickup(7));

            // 2 to remove: the last slot (1) goes, the slot before it is clipped to 2.
            Assert.True(world.Remove(2, false));
            Assert.Equal(new[] { 3, 2 }, world.BagStacks());

            // More than is held: refused, nothing removed.
            Assert.False(world.Remove(6, false));
            Assert.Equal(new[] { 3, 2 }, world.BagStacks());

            // With partial removal allowed, what is held goes.
            Assert.True(world.Remove(6, true));
            Assert.Empty(world.BagStacks());
            Assert.False(world.Remove(1, true));
        }

        [Fact]
        public void CurrencyChangesByDeltaOrToAnAbsoluteBalanceAndReportsTheChangeMade()
        {
            var world = new World();
            InventoryDB inventoryDB = world.WorldState.GetInventoryDB();

            InventoryDBHelper.ModifyInventoryCurrency(world.Owner, CurrencyType.Gold, 40, false, world.WorldEngine, world.WorldState, world.AssetLibrary, world.Changes);
            InventoryDBHelper.ModifyInventoryCurrency(world.Owner, CurrencyType.Gold, 15, false, world.WorldEngine, world.WorldState, world.AssetLibrary, world.Changes);
            Assert.Equal(55, inventoryDB.GetCurrencyAmount(world.Owner, CurrencyType.Gold));

            // Absolute: the value is the new balance, and the change reported is from the old one.
            InventoryDBHelper.ModifyInventoryCurrency(world.Owner, CurrencyType.Gold, 30, true, world.WorldEngine, world.WorldState, world.AssetLibrary, world.Changes);
            Assert.Equal(30, inventoryDB.GetCurrencyAmount(world.Owner, CurrencyType.Gold));
            var added = world.Changes.WorldStateChangesListRo.OfType<WorldStateChangeAddCurrencyToUnit>().ToList();
            Assert.Equal(3, added.Count);
            Assert.Equal(-25, added[2].AmountAdded);
            Assert.Equal(30, added[2].NewCurrencyAmount);

            // A unit without an inventory is left alone and nothing is reported.
            EntityHandle noInventory = world.WorldState.GetEntityDB().AddEntity(EntityType.Unit);
            InventoryDBHelper.ModifyInventoryCurrency(noInventory, CurrencyType.Gold, 10, false, world.WorldEngine, world.WorldState, world.AssetLibrary, world.Changes);
            Assert.Equal(3, world.Changes.WorldStateChangesListRo.OfType<WorldStateChangeAddCurrencyToUnit>().Count());
        }
    }
}
