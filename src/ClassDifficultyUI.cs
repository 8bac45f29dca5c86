/*
 * Shows a class's difficulty rating as a row of pips, activating as many pips as the rating.
 */
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace LansaLix
{
    public sealed class ClassDifficultyUI : MonoBehaviour
    {
        [SerializeField] private List<Image> upgradePips = new List<Image>();

        private CharacterClassData? characterClassData;

        public void Set(CharacterClassData setCharacterClassData)
        {
            characterClassData = setCharacterClassData;

            // Example: rating 3 with five pips shows pips 0 to 2 and hides 3 and 4. Any rating at
            // or above the pip count shows all pips; zero or less shows none.
            for (int i = 0; i < upgradePips.Count; i++)
            {
                // fully enable or fully disable each pip
                upgradePips[i].gameObject.SetActive(i < setCharacterClassData.ClassDifficultyRating);
            }
        }
    }
}
