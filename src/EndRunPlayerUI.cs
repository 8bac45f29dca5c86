/*
 * Wraps one player's character preview on the end-of-run screen. Set passes the player handle,
 * local-player flag, effect requests and world state straight to the preview, and UpdateUI
 * forwards updates only once the preview reports it is initialized.
 */
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
    public sealed class EndRunPlayerUI : MonoBehaviour
    {
        [SerializeField] private CharacterPreviewUI characterPreview;
        public CharacterPreviewUI CharacterPreview => characterPreview;

        public void Set(EntityHandle playerHandle, bool isLocalPlayer, VisualEffectsSystem.State.IFxRequest vfxState, WorldState.IReadonly worldStateRo)
        {
            characterPreview.Set(playerHandle, isLocalPlayer, vfxState, worldStateRo);
        }

        public void UpdateUI(VisualEffectsSystem.State.IFxRequest vfxState, WorldState.IReadonly worldStateRo)
        {
            if (characterPreview.IsInitialized())
            {
                characterPreview.UpdateUI(vfxState, worldStateRo);
            }
        }
    }
}
