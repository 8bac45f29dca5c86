/*
 * Fills a fixed, serialized set of HUD stat rows from the first stat category flagged for the HUD,
 * pairing stats with rows by index, and updates a row's value by stat guid when the HUD screen
 * pushes changes.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix {
    public sealed class StatHudScreenVisual : BaseScreenVisual {
        public const string ResourceName = "StatHudScreenVisual";

        [SerializeField] private StatCategoryVisualData statCategoryVisualData;
        [SerializeField] private List<StatEntryUI> statEntryUIs = new List<StatEntryUI>();

        public override string GetResourceName() {
            return ResourceName;
        }

        public void Initialize(
            EntityHandle playerEntityHandle,
            UnitCombatDB.IReadonly unitCombatDbRo,
            ClientAssetDB clientAssetDb,
            EcsEventSystem.EventDB eventDb,
            LocalizationSystem.State.IReadonly localizationRo
        ) {
            var hudStats = this.statCategoryVisualData
                .GetStatCategories()
                .FirstOrDefault(c => c.OnlyShowInHud)
                .GetStatDatas();
                
            // Pairs by index up to the shorter list: four HUD stats and three rows fill all three
            // rows and drop the fourth stat, while any extra rows stay uninitialized with an empty
            // guid.
            for (var i = 0; i < hudStats.Count && i < statEntryUIs.Count; i++) {
                var entryUI = statEntryUIs[i];
                    
                var stat = hudStats[i];
                var val = unitCombatDbRo.GetFunctionalStat(playerEntityHandle, stat.Guid);
                entryUI.Initialize(stat, playerEntityHandle, clientAssetDb, eventDb, localizationRo);
                entryUI.SetValue(val);
            }

        }

        public void SetStat(string guid, int value) {
            foreach (var entry in statEntryUIs) {
                // Only the first row with the guid gets the value, and unknown guids change
                // nothing.
                if (entry.StatGuid == guid) {
                    entry.SetValue(value);
                    break;
                }
            }
        }
    }
}
