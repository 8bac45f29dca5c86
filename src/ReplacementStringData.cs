/*
 * A serialized entry for one replacement string: a keyword used as its lookup name, a default text
 * key, and per-gamepad text keys that are used only when the gamepad flag is set.
 */
using System;
using UnityEngine;

namespace LansaLix
{
    [Serializable]
    public sealed class ReplacementStringData
    {
        public string Keyword => _keyword;
        public string ReplacementTextKey => _replacement;
        public bool UseGamepadVariants => _useGamepadVariants;
        public string SteamDeckReplacementTextKey => _steamDeckReplacement;
        public string XboxReplacementTextKey => _xboxReplacement;
        public string DualShockReplacementTextKey => _dualshockReplacement;
        public string SwitchProReplacementTextKey => _switchProReplacement;
        
        [SerializeField] private string _keyword = string.Empty;
        // Normal version must always be kept as fallback
        [Localize] [SerializeField] private string _replacement = string.Empty;
        /// <summary>
        /// When false, LocSourceReplacementString ignores all four gamepad keys and always uses the
        /// default key.
        /// </summary>
        [SerializeField] private bool _useGamepadVariants;
        [Localize] [SerializeField] private string _steamDeckReplacement = string.Empty;
        [Localize] [SerializeField] private string _xboxReplacement = string.Empty;
        [Localize] [SerializeField] private string _dualshockReplacement = string.Empty;
        [Localize] [SerializeField] private string _switchProReplacement = string.Empty;
    }
}
