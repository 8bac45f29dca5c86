/*
 * Turns the status effect context carried in the method parameters into output ports for an action
 * graph: stack count, turn added, a proc-contextual integer, the effect id, source, attached and
 * context-target entity handles, and a handle to the live effect instance. Each getter switches on
 * the requested port name and mostly reads the matching field of methodParams.statusEffectParams.
 * The attached-entity port instead chooses between caster and target. The handle getters check
 * validity with Log.Assert, relaxing the check for ports or preview runs where an invalid handle
 * is accepted.
 */
#define LANSALIX_LOGGING_ENABLED

using UnityEngine;
using XNode;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares.SharedSOs.SetupNodes
{
    [Node.DisallowMultipleNodes]
    [Node.NodeTint("#A0A000")]
    public sealed class ActionNodeStatusEffectParams : ActionNodeBase,
        IActionNodeInteger,
        IActionNodeStatusEffectId,
        IActionNodeEntityHandle,
        IActionNodeWorldHandle<StatusEffect>
    {
        [SerializeField][Node.Output] private PortStatusEffectId statusEffectId = new PortStatusEffectId();
        [SerializeField][Node.Output] private PortInteger statusEffectStacks = new PortInteger();
        [SerializeField][Node.Output] private PortInteger statusEffectTurnIndexAdded = new PortInteger();
        [SerializeField][Node.Output][Tooltip("This is a handle to the actual status effect that is attached to the unit")] private PortStatusEffectHandle statusEffectInstanceHandle = new PortStatusEffectHandle();
        [SerializeField][Node.Output][Tooltip("This is the entity where the status effect is applied")] private PortEntityHandle statusAttachedEntityHandle = new PortEntityHandle();
        [SerializeField][Node.Output][Tooltip("This is the entity that applied the status effect")] private PortEntityHandle statusSourceEntityHandle = new PortEntityHandle();
        [SerializeField][Node.Output][Tooltip("This entity is contextual to the ProcType")] private PortEntityHandle contextTargetEntityHandle = new PortEntityHandle();
        [SerializeField][Node.Output][Tooltip("This value is contextual to the ProcType")] private PortInteger contextInteger = new PortInteger();

        public override string GetDescription()
        {
            return "Provides access to passed-in status effect state";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // Port names not listed here, including statusEffectId and the handle ports, return 0.
            switch (portName)
            {
                case "statusEffectStacks":
                {
                    return methodParams.statusEffectParams.stacks;
                }
                case "statusEffectTurnIndexAdded":
                {
                    return methodParams.statusEffectParams.turnIndexAdded;
                }
                case "contextInteger":
                {
                    return methodParams.statusEffectParams.contextInteger;
                }
                default: return 0;
            }
        }

        public string GetStatusEffectId(string portName, ActionNodeMethodParameters methodParams)
        {
            // Any other port name returns an empty string.
            if (portName == "statusEffectId")
            {
                return methodParams.statusEffectParams.statusEffectId;
            }
            return string.Empty;
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            // Starts invalid with assertOnFail true, so only ports that opt out below may return
            // an invalid handle without tripping the assert.
            EntityHandle entityHandle = EntityHandle.InvalidEntity;
            bool assertOnFail = true;
            
            switch (portName)
            {
                case "statusSourceEntityHandle":
                {
                    entityHandle = methodParams.statusEffectParams.sourceUnitEntityHandle;
                    // An invalid source handle is accepted here without an assert.
                    assertOnFail = false;
                    break;
                }
                case "statusAttachedEntityHandle":
                { 
                    // With statusEffectData null the attached entity is taken to be the caster;
                    // otherwise it is the target unit.
                    entityHandle = methodParams.statusEffectData == null ? methodParams.casterEntityHandle : methodParams.targetUnitHandle;
                    
                    // For damage preview types AbilityState, AbilityData and HelperData the target
                    // handle replaces the choice above, even when statusEffectData is null.
                    if (methodParams.damagePreviewType == DamagePreviewType.AbilityState || 
                       methodParams.damagePreviewType == DamagePreviewType.AbilityData ||
                       methodParams.damagePreviewType == DamagePreviewType.HelperData)
                    {
                        entityHandle = methodParams.targetUnitHandle;
                    }

                    // Preview runs tolerate an invalid attached handle; outside preview it is
                    // expected to be valid.
                    if (methodParams.isPreview)
                    {
                        assertOnFail = false;
                    }
                    break;
                }
                case "contextTargetEntityHandle":
                {
                    entityHandle = methodParams.statusEffectParams.contextTargetUnitEntityHandle;
                    // As with the source, an invalid context target is not asserted.
                    assertOnFail = false;
                    break;
                }
                // Unknown ports return before the assert, so they never log.
                default : return EntityHandle.InvalidEntity;
            }

            {
                // Fires only when the handle is invalid and the port did not opt out; the handle
                // is returned either way, so callers still need to check IsValid.
                Log.Assert(LogGroups.Gameplay,
                     entityHandle.IsValid || !assertOnFail,
                     $"Expected valid handle for port {portName}. Params: {methodParams}",
                     LogOptions.None);
            }
            
            return entityHandle;
        }

        public Handle<StatusEffect> GetHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == "statusEffectInstanceHandle")
            {
                // Validity here depends only on isPreview: an invalid instance handle asserts
                // outside preview but is returned regardless.
                Handle<StatusEffect> handle = methodParams.statusEffectParams.instanceHandle;
                
                {
                    Log.Assert(LogGroups.Gameplay,
                        handle.IsValid || methodParams.isPreview,
                        $"Expected valid handle for port {portName} when in non-preview mode. Params: {methodParams}",
                        LogOptions.None);
                }
                
                return handle;
            }

            // Any other port name yields Handle<StatusEffect>.Invalid with no assert.
            return Handle<StatusEffect>.Invalid;
        }
    }
}
