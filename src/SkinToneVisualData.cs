/*
 * Asset holding two editor-filled color lists, natural and unnatural skin tones, exposed
 * read-only; their order and count come entirely from the asset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "SkinToneVisualData", menuName = "Artemis/SkinToneVisualData")]
    public sealed class SkinToneVisualData : ScriptableObject
    {
        [SerializeField] List<Color> naturalSkinTones = new List<Color>();
        [SerializeField] List<Color> unnaturalSkinTones = new List<Color>();

        public IReadOnlyList<Color> NaturalSkinTones => naturalSkinTones;
        public IReadOnlyList<Color> UnnaturalSkinTones => unnaturalSkinTones;
    }
}
