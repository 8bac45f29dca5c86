/*
 * Drives one trinket tile in a selection grid. Initialize stores the player handle and forwards
 * the select and navigation callbacks into the inner item. It hides the favorite, equipped and
 * selection visuals and remembers the art's original material. Set copies an entry's flags into
 * those visuals and swaps materials by unlock state. SetSelected toggles the highlight by
 * reference identity. Both Set and SetSelected then refresh the button frame, choosing among four
 * sprite states from the equipped and selected flags.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class TrinketSelectionUI : MonoBehaviour
    {
        /// <summary>
        /// Material applied to the art of locked trinkets in place of the art's own material.
        /// </summary>
        [SerializeField] Material uiSpriteAdditiveMaterial;

        [SerializeField] private InventoryItemUI item;
        [SerializeField] private Image favoriteBanner;
        [SerializeField] private Image equippedBg;
        [SerializeField] private Image lockIcon;
        [SerializeField] private Image art;
        [SerializeField] private Image selectionImage;
        [SerializeField] private Sprite frameSpriteDefault;
        [SerializeField] private SpriteState frameSpriteStateDefault;
        [SerializeField] private SpriteState frameSpriteStateDefaultSelected;
        [SerializeField] private Sprite frameSpriteActive;
        [SerializeField] private SpriteState frameSpriteStateActive;
        [SerializeField] private SpriteState frameSpriteStateActiveSelected;

        /// <summary>
        /// Stays invalid until Initialize supplies the player handle that Set passes on to the
        /// item.
        /// </summary>
        EntityHandle playerEntHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// These delegates are copied into the item during Initialize, so they must be assigned
        /// before it. Later reassignments do not reach the item.
        /// </summary>
        public Action<InventoryItemUI> OnSelected;
        public Action<InventoryItemUI> OnNavEnter;
        public Action OnNavExit;

        public InventoryItemUI GetItem()
        {
            return item;
        }

        public TrinketVisualEntry Entry { get; private set; }

        Material defaultMaterial;
        public void Initialize(EntityHandle setEntityHandle, ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            this.playerEntHandle = setEntityHandle;

            item.OnSelfSelected = OnSelected;
            item.OnSelfNavEnter = OnNavEnter;
            item.OnSelfNavExit = OnNavExit;
            // Initialization happens with no inventory location, since the tile shows catalog
            // entries rather than an inventory slot.
            item.Initialize(InventoryLocation.None, setClientAssetDb, setEventDb, 1f, 0.2f);

            this.favoriteBanner.gameObject.SetActive(false);
            this.equippedBg.gameObject.SetActive(false);
            this.selectionImage.gameObject.SetActive(false);

            // Captured once so Set can restore it when an unlocked trinket replaces a locked one
            // on the same tile.
            defaultMaterial = art.material;
        }
        public void Set(TrinketVisualEntry entry)
        {
            this.Entry = entry;
            gameObject.SetActive(true);

            item.SetTrinketData(playerEntHandle, entry.trinketData);
            this.favoriteBanner.gameObject.SetActive(entry.isFavorite);
            this.equippedBg.gameObject.SetActive(entry.isEquipped);
            this.lockIcon.gameObject.SetActive(!entry.isUnlocked);
            // Locked trinkets get the additive material, and unlocked ones get back the material
            // captured in Initialize.
            art.material = entry.isUnlocked ? defaultMaterial : uiSpriteAdditiveMaterial;

            UpdateButtonArt();
        }

        public void SetSelected(TrinketVisualEntry selectedEntry)
        {
            // Matching is by reference to the exact entry object. The null check stops a null
            // selection from highlighting a tile that has not been Set yet.
            selectionImage.gameObject.SetActive(ReferenceEquals(selectedEntry, this.Entry) && this.Entry != null);
            UpdateButtonArt();
        }

        public bool IsSelected()
        {
            // Selection state is not stored separately; it is read back from the highlight image's
            // active flag.
            return selectionImage.gameObject.activeSelf;
        }

        private void UpdateButtonArt()
        {
            var button = item.GetGameUIButton();
            bool isSelected = IsSelected();

            // A tile with no entry yet is drawn as unequipped.
            if (this.Entry != null)
            {
                button.Button.image.sprite = Entry.isEquipped ? frameSpriteActive : frameSpriteDefault;
                // Equipped picks the active frame family and selected picks the selected variant,
                // e.g. equipped and selected uses frameSpriteStateActiveSelected.
                button.Button.spriteState = Entry.isEquipped
                    ? (isSelected ? frameSpriteStateActiveSelected : frameSpriteStateActive)
                    : (isSelected ? frameSpriteStateDefaultSelected : frameSpriteStateDefault);
            }
            else
            {
                button.Button.image.sprite = frameSpriteDefault;
                button.Button.spriteState = isSelected ? frameSpriteStateDefaultSelected : frameSpriteStateDefault;
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // Input is handled by the inner item. The return value is whatever that item reports.
            return item.ApplyScreenInput(inputSignal);
        }

    }
}
