/*
 * Describes a unit being added to the world with everything needed to set it up: its unit data,
 * combat zone handle, class, team, positions, rotation, collision radii, starting AI state, HP,
 * energy and shield values, tints, face decals and spawn flags. The unit handle and world position
 * go to the base entity-added constructor, and every other value is stored here read-only. The
 * face decals are copied into a fresh list. ToString lists most of these values for logging.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeUnitAdded : WorldStateChangeEntityAdded
    {
        /// <summary>
        /// Only hpEnergyShield is asserted. The combat zone handle, the unit data and the AI state
        /// string are stored without checks.
        /// </summary>
        public WorldStateChangeUnitAdded(UnitData setUnitData, EntityHandle unitHandle, EntityHandle combatZoneHandle, CharacterClassType characterClassType, Team team, FixVec2 worldPosition, FixVec2 worldPositionOrigin, Fix rotation, Fix hitboxRadius, Fix moveCollisionRadius, string initialAIState, HpEnergyShield hpEnergyShield, FixColor3 initialBodyTint, HairTints initialHairTints, IEnumerable<CharacterFaceDecalPlacement> initialFaceDecalPlacement, bool isInitialWave, bool isPreSpawning, bool isDead, bool isResumingRun)
        : base(unitHandle, worldPosition)
        {
            Log.Assert(LogGroups.Gameplay, hpEnergyShield.IsValid, "");

            UnitData = setUnitData;
            CombatZoneHandle = combatZoneHandle;
            CharacterClassType = characterClassType;
            Team = team;
            WorldPositionOrigin = worldPositionOrigin;
            Rotation = rotation;
            HitboxRadius = hitboxRadius;
            MoveCollisionRadius = moveCollisionRadius;
            InitialAIState = initialAIState;
            HpEnergyShield = hpEnergyShield;
            InitialBodyTint = initialBodyTint;
            InitialHairTints = initialHairTints;
            // AddRange appends into the list created by the property initializer, which has
            // already run before the constructor body; without that initializer this line would
            // hit a null list. A null sequence throws an ArgumentNullException.
            InitialFaceDecals.AddRange(initialFaceDecalPlacement);
            IsInitialWave = isInitialWave;
            IsPreSpawning = isPreSpawning;
            IsDead = isDead;
            IsResumingRun = isResumingRun;
        }

        public UnitData UnitData { get; private set; } 
        /// <summary>
        /// UnitHandle has no backing value of its own. It returns the inherited EntityHandle, and
        /// unitHandle reaches this object only through the base constructor call.
        /// </summary>
        public EntityHandle UnitHandle => EntityHandle;
        public EntityHandle CombatZoneHandle { get; private set; } = EntityHandle.InvalidEntity;
        public CharacterClassType CharacterClassType { get; private set; } 
        public Team Team { get; private set; }  
        public FixVec2 WorldPositionOrigin { get; private set; } = FixVec2.Zero;
        public Fix Rotation { get; private set; } = Fix.Zero;
        public Fix HitboxRadius { get; private set; } = Fix.Zero;
        public Fix MoveCollisionRadius { get; private set; } = Fix.Zero;
        public string InitialAIState { get; private set; } = string.Empty;
        public HpEnergyShield HpEnergyShield { get; private set; }
        public FixColor3 InitialBodyTint { get; private set; } = FixColor3.Black;
        public HairTints InitialHairTints {get; private set;}
        /// <summary>
        /// The list is exposed through a public getter, so anyone holding this change can alter the
        /// decals after construction; the private setter only stops the list itself from being
        /// replaced.
        /// </summary>
        public List<CharacterFaceDecalPlacement> InitialFaceDecals { get; private set; } = new List<CharacterFaceDecalPlacement>();
        public bool IsInitialWave {get; private set;}

        public bool IsPreSpawning {get; private set;}

        public bool IsDead {get; private set;}

        public bool IsResumingRun {get; private set; }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeUnitAdded)}" +
                $"-UnitHandle:{UnitHandle}" +
                $"-UnitData:{UnitData.DebugName}" +
                $"-CombatZoneHandle:{CombatZoneHandle}" +
                $"-CharacterClassType:{CharacterClassType}" +
                $"-Team:{Team}" +
                $"-WorldPosition:{WorldPosition}" +
                $"-Rotation:{Rotation}" +
                $"-HitboxRadius:{HitboxRadius}" +
                $"-MoveCollisionRadius:{MoveCollisionRadius}" +
                $"-InitialAIState:{InitialAIState}" +
                $"-{HpEnergyShield}" +
                $"-InitialBodyTint:{InitialBodyTint}" +
                $"-InitialFaceDecals.Count:{InitialFaceDecals.Count}" +
                $"-IsInitialWave:{IsInitialWave}" +
                $"-PreSpawning:{IsPreSpawning}" +
                $"-IsDead:{IsDead}" +
                $"-IsResumingRun:{IsResumingRun}";
        }
    }
}
