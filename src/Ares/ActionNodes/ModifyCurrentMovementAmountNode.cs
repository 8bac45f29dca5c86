/*
 * Changes the remaining movement stat of a target unit by a signed delta, but only during real,
 * non-preview resolution. Resolve reads the delta and the target from its ports and clamps a
 * negative delta so the stat cannot drop below zero. While a second functional stat is at least 1,
 * it zeroes any positive delta. It then applies the result through StatHelper.ModifyStatDelta with
 * the Movement context, recording it in worldStateChanges. Control always continues to the exit
 * node.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class ModifyCurrentMovementAmountNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Applies amount current movement stat to a target unitId";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode(); //Preview doesn't support games state changes
            }

            // Non-preview resolution needs a writable world state. Without one, the node logs a
            // warning and passes control on with nothing changed.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int delta = GetPortInteger(nameof(delta), methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);

            UnitCombatDB.IReadonly unitCombatRo = methodParams.worldStateRo.GetUnitCombatDBRo();

            // Don't set to to less than 0
            int movementLeft = unitCombatRo.GetFunctionalStat(targetEntityHandle, "kvrYgaKv");
            // Limit a decrease to the movement left. With 3 left and a delta of -5, delta becomes
            // Math.Max(-5, -3) = -3, leaving 0. Increases are not clamped here.
            if (delta < 0)
            {
                delta = Math.Max(delta, -movementLeft);
            }


            // Targets with no unit combat entry are skipped entirely, so no stat change is
            // recorded for them.
            if (unitCombatRo.GetHasEntity(targetEntityHandle))
            {
                // A value of 1 or more in this stat blocks gains only. A negative delta is still
                // applied.
                var movementCancelled = unitCombatRo.GetFunctionalStat(targetEntityHandle, "9Y1m63MR") >= 1;
                if (movementCancelled && delta > 0)
                    delta = 0;

                // The stat id passed here is the same one read above for movement left, so the
                // clamp and the change act on the same stat.
                StatHelper.ModifyStatDelta(targetEntityHandle, "kvrYgaKv", delta,
                    GameplayChangeContext.Movement, methodParams.worldEngine,
                    methodParams.worldState, methodParams.assetLibrary,
                    worldStateChanges);
            }



            return GetExitNode();
        }

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl enter = new PortControl();

        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortInteger delta = new PortInteger();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();
    }
}
