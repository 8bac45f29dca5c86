/*
 * Asset that maps each stage type to a sprite and sprite state for the four combinations of
 * complete and active, plus one bookmark sprite per completion state. Both lookups scan the entry
 * list in order and use the first entry whose stage type matches, so any later duplicate is
 * ignored. GetSpriteInformation reports a missing stage type through its return value. GetBookmark
 * returns null, which is also what it returns for a matching entry with no sprite assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LansaLix.Ares;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "StageTypeVisualData", menuName = "Artemis/AllGameData/StageTypeVisualData")]
    public sealed class StageTypeVisualData : ScriptableObject
    {
        [SerializeField] List<StageTypeVisualEntry> stageTypeVisualEntries = new List<StageTypeVisualEntry>();

        public bool GetSpriteInformation(StageType stageType, bool isComplete, bool isActive, out Sprite outSprite, out SpriteState outSpriteState)
        {
            // Outputs are reset first, so callers get a null sprite and a default state when no
            // entry matches.
            outSprite = null;
            outSpriteState = new SpriteState();

            foreach (StageTypeVisualEntry visualEntry in stageTypeVisualEntries)
            {
                if (visualEntry.StageType == stageType)
                {
                    // Example: complete and inactive picks CompleteInactiveSprite together with
                    // CompleteInactiveState.
                    if (isComplete)
                    {
                        outSprite = isActive ? visualEntry.CompleteActiveSprite : visualEntry.CompleteInactiveSprite;
                        outSpriteState = isActive ? visualEntry.CompleteActiveState : visualEntry.CompleteInactiveState;
                    }
                    else
                    {
                        outSprite = isActive ? visualEntry.IncompleteActiveSprite : visualEntry.IncompleteInactiveSprite;
                        outSpriteState = isActive ? visualEntry.IncompleteActiveState : visualEntry.IncompleteInactiveState;
                    }
                    // True means a matching entry was found, not that its sprite is assigned, so
                    // the sprite can still be null.
                    return true;
                }
            }
            return false;
        }

        public Sprite GetBookmark(StageType stageType, bool isComplete)
        {
            foreach (StageTypeVisualEntry visualEntry in stageTypeVisualEntries)
            {
                if (visualEntry.StageType == stageType)
                {
                    return isComplete ? visualEntry.CompleteBookmarkSprite : visualEntry.IncompleteBookmarkSprite;
                }
            }
            return null;
        }

        [Serializable]
        public sealed class StageTypeVisualEntry
        {
            [SerializeField] StageType stageType;
            [SerializeField] Sprite incompleteInactiveSprite;
            [SerializeField] SpriteState incompleteInactiveSpriteState;
            [SerializeField] Sprite completeInactiveSprite;
            [SerializeField] SpriteState completeInactiveSpriteState;
            [SerializeField] Sprite incompleteActiveSprite;
            [SerializeField] SpriteState incompleteActiveSpriteState;
            [SerializeField] Sprite completeActiveSprite;
            [SerializeField] SpriteState completeActiveSpriteState;
            [SerializeField] Sprite incompleteBookmarkSprite;
            [SerializeField] Sprite completeBookmarkSprite;

            public StageType StageType => stageType;
            public Sprite IncompleteInactiveSprite => incompleteInactiveSprite;
            public SpriteState IncompleteInactiveState => incompleteInactiveSpriteState;
            public Sprite CompleteInactiveSprite => completeInactiveSprite;
            public SpriteState CompleteInactiveState => completeInactiveSpriteState;
            public Sprite IncompleteActiveSprite => incompleteActiveSprite;
            public SpriteState IncompleteActiveState => incompleteActiveSpriteState;
            public Sprite CompleteActiveSprite => completeActiveSprite;
            public SpriteState CompleteActiveState => completeActiveSpriteState;
            public Sprite IncompleteBookmarkSprite => incompleteBookmarkSprite;
            public Sprite CompleteBookmarkSprite => completeBookmarkSprite;
        }
    }
}
