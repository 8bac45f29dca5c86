/*
 * Runs one class-select button. Initialize wires the addressable sprite helper and leaves the
 * button disabled with its icon and lock overlay hidden. Set binds a ClassSelectButtonEntry, picks
 * sprites by selection, shows the lock overlay for classes that are not unlocked, enables the
 * button and requests the class icon. Update hands the icon image and an alpha to the helper every
 * frame. ApplyScreenInput raises OnSelected on a trigger, or OnNavEnter when a NavEnter input
 * targets this button.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class ClassButtonUI : MonoBehaviour
    {
        [SerializeField] private GameUIButton button = default!;
        [SerializeField] private Sprite defaultSprite = default!;
        [SerializeField] private SpriteState defaultSpriteState = default!;
        [SerializeField] private Sprite activeSprite = default!;
        [SerializeField] private SpriteState activeSpriteState = default!;
        [SerializeField] private Image classIcon = default!;
        [SerializeField] private Image lockImage = default!;
        [SerializeField, Range(0f, 1f)] private float lockedIconAlpha = 0.5f;
        
        public CharacterClassData? CharacterClassData { get; private set; }
        
        public System.Action<CharacterClassData>? OnSelected = null;
        public System.Action<CharacterClassData>? OnNavEnter = null;
        
        /// <summary>
        /// Starts true, so before Set the helper is given lockedIconAlpha.
        /// </summary>
        public bool IsLocked { get; private set; } = true;
        
        public GameUIButton Button => button;
        
        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
        
        private void Update()
        {
            // Locked classes pass lockedIconAlpha (0.5 by default) and unlocked ones pass 1.
            addressableSpriteHelper.Update(classIcon, null, IsLocked ? lockedIconAlpha : 1f);
        }
        
        public void Initialize(Ares.EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb, setEntHandle);
            
            lockImage.gameObject.SetActive(false);
            button.SetState(GameUIButton.StateType.Disabled);
            button.Button.interactable = false;
            
            classIcon.gameObject.SetActive(false);
        }
        
        public void Set(ClassSelectButtonEntry classSelectButtonEntry)
        {
            CharacterClassData = classSelectButtonEntry.characterClassData;
            var isSelected = classSelectButtonEntry.IsSelected;
            var isUnlocked = classSelectButtonEntry.IsUnlocked;
            
            button.Button.image.sprite = isSelected ? activeSprite : defaultSprite;
            button.Button.spriteState = isSelected ? activeSpriteState : defaultSpriteState;
            
            IsLocked = !isUnlocked;
            lockImage.gameObject.SetActive(!isUnlocked);
            // The button is enabled even for locked classes. Locking only changes the overlay and
            // the icon alpha, not whether the class can be selected.
            button.SetState(GameUIButton.StateType.Enabled);
            button.Button.interactable = true;

            // The icon is hidden while the new class's sprite is requested through the helper.
            classIcon.gameObject.SetActive(false);
            addressableSpriteHelper.StartSpriteLoad(CharacterClassData.AssetAddressClassSelectIcon);
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (CharacterClassData == null)
            {
                return false;
            }
            
            // The trigger is checked first, so a NavEnter signal that also triggers the button
            // raises only OnSelected.
            if (button.TryTrigger(inputSignal))
            {
                OnSelected?.Invoke(CharacterClassData);
                return true;
            }
            if (button.IsGameUIComponent(inputSignal.GameUI) && inputSignal.InputName == GameInputName.NavEnter)
            {
                OnNavEnter?.Invoke(CharacterClassData);
                return true;
            }
            return false;
        }
    }
}
