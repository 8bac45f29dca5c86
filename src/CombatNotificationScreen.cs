/*
 * Turns gameplay events for HP, currency, MP, status and free text into floating combat numbers on
 * screen. The screen registers itself as the combat notification viewer when it initializes and
 * removes itself when it deinitializes, so these trigger methods are called through that viewer
 * registry. Each trigger takes the next pooled notification widget from the visual in round-robin
 * order and fills it with a screen position and values. Status and raw text notifications also
 * share a per-entity time map, so that several notifications on one unit appear one after another
 * instead of all at once.
 */
using System;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using UnityEngine;

namespace LansaLix
{
    [ScreenName(ScreenName.CombatNotification)]
    public sealed class CombatNotificationScreen : BaseScreen<CombatNotificationScreenVisual, CombatNotificationScreen.Components>, IDataViewerCombatNotification
    {
        /// <summary>
        /// Holds the last scheduled floating-notification time for each entity; only status and raw
        /// text notifications read or write it.
        /// </summary>
        private readonly CombatNotificationMap combatNotificationMap = new CombatNotificationMap();

        /// <summary>
        /// Returns the invalid handle because the screen is not a world entity, yet it still has to
        /// satisfy the viewer interface.
        /// </summary>
        public EntityHandle EntityHandle => EntityHandle.InvalidEntity;
        public string DebugName => "CombatNotificationScreen";
        protected override SystemId EventSystemId => SystemId.CombatNotificationScreen;

        public sealed class Components : BaseScreen<CombatNotificationScreenVisual, Components>.Components
        {
            /// <summary>
            /// Taken from the application state during InitInternal; InitializeInternal and
            /// DeinitializeInternal both rely on it being set first.
            /// </summary>
            public AppViewersDB viewers;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                viewers = appState.AppViewersDB;
            }
        }

        #region BaseScreen
        
        public override ScreenName GetScreenName() => ScreenName.CombatNotification;
        public override string GetVisualResourceName() => CombatNotificationScreenVisual.ResourceName;
        public override bool DoesBlockInteractions() => false;
        
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            // From here on, the viewer registry can route combat notification calls into the
            // Trigger methods below.
            comps.viewers.RegisterViewer<IDataViewerCombatNotification>(this);
        }
        

        protected override void DeinitializeInternal(Components comps)
        {
            // Must pair with the registration above, so the registry stops calling into a screen
            // that is being torn down.
            comps.viewers.UnRegisterViewer<IDataViewerCombatNotification>(this);
        }

        #endregion
        #region WorldScreen


        /// <summary>
        /// Every trigger returns early when no visual is attached, so calls that arrive before the
        /// visual exists or after it is gone are dropped.
        /// </summary>
        public void ToggleDebugVisibility(WorldScreen.VisualToggleType setToggleType, bool setIsEnabled)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            visual.ToggleDebugVisibility(setToggleType, setIsEnabled);
        }


        /// <summary>
        /// Schedules the next notification for an entity at the later of two times: the previous
        /// one plus the minimum gap, or now. Example: last at 10.0, gap 0.5, now 9.0 gives 10.5; if
        /// now is 12.0 it gives 12.0. The stored value is then updated, so each call pushes the
        /// next one further back.
        /// </summary>
        float GetAndSetNextFloatingNotificationTime(EntityHandle entHandle, float minTimeBetweenNotifs)
        {
            float nextFloatingNotificationTime = Mathf.Max(combatNotificationMap.GetNotificationTime(entHandle) + minTimeBetweenNotifs, ReplaySystem.UnityTime.Time.time);
            combatNotificationMap.SetNotificationTime(entHandle, nextFloatingNotificationTime);
            return nextFloatingNotificationTime;
        }

        public void TriggerHpChange(EntityHandle entHandle, FixVec3 position, int hpDelta, HpEnergyShield previousHpEnergyShield, HpEnergyShield hpEnergyShield, bool isCritical, bool wasDodged, HpAnimationType hpAnimationType)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            Log.Info(LogGroups.Animation, $"Unit triggering HP change notification-{entHandle}-hpDelta:{hpDelta}-isCritical:{isCritical}-wasDodged:{wasDodged}-type:{Enum.GetName(typeof(HpAnimationType), hpAnimationType)}");

            if (hpAnimationType == HpAnimationType.DamageEnemy)
            {
                // The critical style is used only for a positive delta that was not dodged, so a
                // zero or dodged hit never shows as critical.
                visual.GetNextCombatNotificationUI().SetHp(FixedPointyUnityExtensions.ToVector3(position), hpDelta, isCritical && hpDelta > 0 && !wasDodged, wasDodged, hpAnimationType);
            }
            else if (hpAnimationType == HpAnimationType.DamagePlayer)
            {
                // For player damage, the passed hpDelta is replaced by the drop computed from the
                // two snapshots. Example: hp 50 to 45 and shield 20 to 0 gives hpDelta 5 and
                // energyShieldDelta 20.
                hpDelta = previousHpEnergyShield.hp - hpEnergyShield.hp;
                int energyShieldDelta = previousHpEnergyShield.energyShield - hpEnergyShield.energyShield;
                // A dodge is still shown even when no HP was lost, so the player sees the miss.
                if (hpDelta > 0 || wasDodged)
                {
                    visual.GetNextCombatNotificationUI().SetHp(FixedPointyUnityExtensions.ToVector3(position), hpDelta, isCritical && hpDelta > 0 && !wasDodged, wasDodged, hpAnimationType);
                }

                if (energyShieldDelta > 0)
                {
                    // Shield loss gets its own widget with the RemoveArmor type, so one hit can
                    // produce two notifications at the same position.
                    visual.GetNextCombatNotificationUI().SetHp(FixedPointyUnityExtensions.ToVector3(position), energyShieldDelta, isCritical && energyShieldDelta > 0 && !wasDodged, wasDodged, HpAnimationType.RemoveArmor);
                }
            }
            else if (hpAnimationType == HpAnimationType.Heal)
            {
                // Heals are never styled as critical or dodged.
                visual.GetNextCombatNotificationUI().SetHp(FixedPointyUnityExtensions.ToVector3(position), hpDelta, false, false, hpAnimationType);
            }
        }

        public void TriggerCurrencyAdded(EntityHandle entHandle, FixVec3 position, CurrencyType currencyType, long amount)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            Log.Info(LogGroups.Animation, $"Unit triggering currency added notification-{entHandle}-currencyType:{Enum.GetName(typeof(CurrencyType), currencyType)}-amount:{amount}");
            
            visual.GetNextCombatNotificationUI().SetCurrency(FixedPointyUnityExtensions.ToVector3(position), currencyType, amount);
        }

        public void TriggerMpAdded(EntityHandle entHandle, FixVec3 position, ResourceType resourceType, int mpAdded, GameplayChangeContext resourceChangeContext)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            // MP changes made at the start or end of a combat turn are not announced.
            if (resourceChangeContext == GameplayChangeContext.StartOfCombatTurn || resourceChangeContext == GameplayChangeContext.EndOfCombatTurn)
                return;
            
            Log.Info(LogGroups.Animation, $"Unit triggering MP added notification-{entHandle}-resourceType:{resourceType}-mpAdded:{mpAdded}");
            
            visual.GetNextCombatNotificationUI().SetMp(FixedPointyUnityExtensions.ToVector3(position), resourceType, mpAdded);
        }

        public void TriggerStatusChange(EntityHandle entHandle, FixVec3 position, String statusName, int delta)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            Log.Info(LogGroups.Animation, $"Unit triggering status change notification-{entHandle}-statusName:{statusName}-delta:{delta}");
            var combatNotificationUI = visual.GetNextCombatNotificationUI();
            
            // Taken from the widget just obtained, so the gap can differ between widgets in the
            // pool.
            var overrideTime = GetAndSetNextFloatingNotificationTime(entHandle, combatNotificationUI.MinTimeBetweenFloatingNotifs);
            combatNotificationUI.SetStatus(FixedPointyUnityExtensions.ToVector3(position), overrideTime, statusName, delta);
        }

        public void TriggerRawNotification(EntityHandle entHandle, FixVec3 position, String rawText, bool useErrorColor)
        {
            var visual = GetVisualSpecific();
            if (visual == null)
                return;
            
            var combatNotificationUI = visual.GetNextCombatNotificationUI();
            var overrideTime = GetAndSetNextFloatingNotificationTime(entHandle, combatNotificationUI.MinTimeBetweenFloatingNotifs);
            combatNotificationUI.SetRaw(FixedPointyUnityExtensions.ToVector3(position), overrideTime, rawText, useErrorColor);
        }
        #endregion
    }
}
