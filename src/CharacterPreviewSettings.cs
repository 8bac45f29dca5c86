/*
 * Holds per-class tuning for a character preview. A component keeps a serialized list of per-class
 * entries, and a lookup by class returns the matching entry or a shared empty default. Each entry
 * carries two facing angles, a vertical emote offset and two camera placements. Each camera
 * placement is a position, a rotation and a projection size.
 */
namespace LansaLix
{
    using System;
    using System.Collections.Generic;
    using Ares;
    using UnityEngine;

    public sealed class CharacterPreviewSettings : MonoBehaviour
    {
        public IReadOnlyList<CharacterPreviewSettingsPerClass> PerClassSettings => this.perClassSettings;
        
        [SerializeField] private List<CharacterPreviewSettingsPerClass> perClassSettings = new List<CharacterPreviewSettingsPerClass>();

        /// <summary>
        /// Scans the list linearly, so if one class has duplicate entries the earliest one wins. A
        /// miss returns the shared Default instance instead of null, so callers need no null check
        /// but receive zero floats and default camera placements.
        /// </summary>
        public CharacterPreviewSettingsPerClass GetPerClassSettings(CharacterClassType characterClass)
        {
            for (var i = 0; i < this.perClassSettings.Count; i++)
            {
                if (this.perClassSettings[i].CharacterClass == characterClass)
                {
                    return this.perClassSettings[i];
                }
            }

            return CharacterPreviewSettingsPerClass.Default;
        }
    }
    
    [Serializable]
    public sealed class CharacterPreviewSettingsPerClass
    {
        /// <summary>
        /// One instance is returned for every lookup miss. Its values are the field initializers:
        /// zero floats, the default class value and freshly constructed camera placements.
        /// </summary>
        public static readonly CharacterPreviewSettingsPerClass Default = new CharacterPreviewSettingsPerClass();

        public CharacterClassType CharacterClass => characterClass;
        public float InitialFacingDir => this.initialFacingDir;
        public float FocusOnWeaponFacingDir => this.focusOnWeaponFacingDir;
        public float EmoteOffsetY => this.emoteOffsetY;
        public CharacterPreviewCameraPositioning DefaultCameraPosition => this.defaultCameraPosition;
        public CharacterPreviewCameraPositioning FootstepVfxCameraPosition => this.footstepVfxCameraPosition;
        
        [SerializeField] private CharacterClassType characterClass;
        [SerializeField] private float initialFacingDir;
        [SerializeField] private float focusOnWeaponFacingDir;
        [SerializeField] private float emoteOffsetY;
        /// <summary>
        /// These are initialized so that an entry built in code, such as Default, never exposes a
        /// null camera placement.
        /// </summary>
        [SerializeField] private CharacterPreviewCameraPositioning defaultCameraPosition = new CharacterPreviewCameraPositioning();
        [SerializeField] private CharacterPreviewCameraPositioning footstepVfxCameraPosition = new CharacterPreviewCameraPositioning();
    }

    [Serializable]
    public sealed class CharacterPreviewCameraPositioning
    {
        public Vector3 Position => this.position;
        public Vector3 Rotation => this.rotation;
        public float CameraProjectionSize => this.cameraProjectionSize;
        
        [SerializeField] private Vector3 position;
        [SerializeField] private Vector3 rotation;
        [SerializeField] private float cameraProjectionSize;
    }
}
