/*
 * Drives the drag icon each frame by advancing an addressable sprite load into the icon image and,
 * while the icon is active, moving it to the mouse position. Initialize must run first: it hands
 * the sprite helper its asset and event databases and hides the icon. StartDrag only starts a
 * sprite load, while CancelDrag and EndDrag both hide the icon.
 */
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class DragDropScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "DragDropScreenVisual";

        [SerializeField]
        private Image icon;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        public override string GetResourceName()
        {
            return ResourceName;
        }

        private void Update()
        {
            this.UpdateAssetLoading();
            this.UpdateIconPosition();
        }

        private void UpdateAssetLoading()
        {
            this.addressableSpriteHelper.Update(this.icon);
        }

        private void UpdateIconPosition()
        {
            if (this.icon.gameObject.activeSelf == false)
            {
                return;
            }

            // With no valid mouse device, the icon snaps to the screen origin.
            this.icon.transform.position = Mouse.current.IsValid() ? Mouse.current.position.ReadValue() : Vector2.zero;
        }

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            this.addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            this.icon.gameObject.SetActive(false);
        }

        public void StartDrag(string assetAddress, Ares.EntityHandle ownerEntHandle)
        {
            this.addressableSpriteHelper.StartSpriteLoad(ownerEntHandle, assetAddress);
        }

        public void CancelDrag()
        {
            this.EndDrag();
        }

        public void EndDrag()
        {
            this.icon.gameObject.SetActive(false);
        }
    }
}
