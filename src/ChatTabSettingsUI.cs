/*
 * Drives the settings panel for one chat tab. Set loads a tab index, a name and two flag masks
 * into the name field and the checkboxes. Update polls the trimmed field text every frame and
 * raises OnTabNameChanged when it differs from the last name seen. ApplyScreenInput sends an input
 * signal to the close button or to one filter checkbox and raises the matching toggle callback
 * with the tab index. This class changes checkbox states only inside Set. Callbacks carry just the
 * single flag that was toggled, not the resulting mask.
 */
using System;
using UnityEngine;

namespace LansaLix
{
    public sealed class ChatTabSettingsUI : MonoBehaviour
    {
        [SerializeField] private GameUIGeneric backingGeneric;
        [SerializeField] private GameUIInputField labelInputField;
        [SerializeField] private GameUIButton xButton;

        [Header("Community Filters")]
        [SerializeField] private CheckboxUI communityLocalButton;
        [SerializeField] private CheckboxUI communityPartyButton;

        [Header("System Filters")]
        [SerializeField] private CheckboxUI systemPingsButton;
        
        [SerializeField] private CheckboxUI systemCombatSelfButton;
        [SerializeField] private CheckboxUI systemCombatPartyButton;
        [SerializeField] private CheckboxUI systemCombatEnemyButton;
        [SerializeField] private CheckboxUI systemDraftPicksButton;
        
        [SerializeField] private CheckboxUI systemStatusSelfButton;
        [SerializeField] private CheckboxUI systemStatusPartyButton;
        [SerializeField] private CheckboxUI systemStatusEnemyButton;
        [SerializeField] private CheckboxUI systemNpcChatButton;

        /// <summary>
        /// Stays -1 until Set is called, so any callback raised before Set reports tab index -1.
        /// </summary>
        public int TabIndex { get; private set; } = -1;
        
        /// <summary>
        /// Each callback receives the tab index and one flag value, such as Party, rather than the
        /// whole filter mask. Listeners are the ones that combine it with their stored state.
        /// </summary>
        public Action<int, ChatCommunityFilterType> OnToggleCommunityFilter = null;
        public Action<int, ChatSystemFilterType> OnToggleSystemFilter = null;
        public Action<int, string> OnTabNameChanged = null;
        
        /// <summary>
        /// The last name Update has compared against. A change event fires only when the trimmed
        /// field text differs from this value.
        /// </summary>
        private string lastTabName = string.Empty;
        
        private void Update()
        {
            // Trimming means whitespace-only edits raise nothing: typing "Party " after "Party"
            // compares equal. Polling runs only while the GameObject is active.
            var inputText = labelInputField.InputField.text.Trim();
            if (inputText == lastTabName)
            {
                return;
            }
            
            lastTabName = inputText;
            OnTabNameChanged?.Invoke(TabIndex, inputText);
        }
        
        public void Set(int setTabIndex, string tabName, ChatCommunityFilterType communityFilters, ChatSystemFilterType systemFilters)
        {
            TabIndex = setTabIndex;
            // Stored before the field text is written, so the next Update sees a matching name and
            // does not echo the loaded name back as a change. If tabName has leading or trailing
            // spaces, the trimmed form still differs, and one change fires with the trimmed name.
            lastTabName = tabName;
            labelInputField.InputField.text = tabName;
            
            // A checkbox is checked when its flag bit is present in the passed mask. A mask with
            // no bits set unchecks every box in that group.
            SetCheckboxActive(communityLocalButton, communityFilters.HasFlag(ChatCommunityFilterType.Local));
            SetCheckboxActive(communityPartyButton, communityFilters.HasFlag(ChatCommunityFilterType.Party));
            
            SetCheckboxActive(systemPingsButton, systemFilters.HasFlag(ChatSystemFilterType.Pings));
            
            SetCheckboxActive(systemCombatSelfButton, systemFilters.HasFlag(ChatSystemFilterType.CombatSelf));
            SetCheckboxActive(systemCombatPartyButton, systemFilters.HasFlag(ChatSystemFilterType.CombatParty));
            SetCheckboxActive(systemCombatEnemyButton, systemFilters.HasFlag(ChatSystemFilterType.CombatEnemy));
            SetCheckboxActive(systemDraftPicksButton, systemFilters.HasFlag(ChatSystemFilterType.DraftPicks));
            
            SetCheckboxActive(systemStatusSelfButton, systemFilters.HasFlag(ChatSystemFilterType.StatusSelf));
            SetCheckboxActive(systemStatusPartyButton, systemFilters.HasFlag(ChatSystemFilterType.StatusParty));
            SetCheckboxActive(systemStatusEnemyButton, systemFilters.HasFlag(ChatSystemFilterType.StatusEnemy));
            
            SetCheckboxActive(systemNpcChatButton, systemFilters.HasFlag(ChatSystemFilterType.NpcChat));
        }
        
        private void SetCheckboxActive(CheckboxUI checkbox, bool isChecked)
        {
            checkbox.Set(isChecked);
        }
        
        /// <summary>
        /// Checks controls in a fixed order and stops at the first one whose TryTrigger accepts the
        /// signal, returning true to mark it consumed. The close button deactivates the whole
        /// panel, which also stops Update from polling the name.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (xButton.TryTrigger(inputSignal))
            {
                gameObject.SetActive(false);
                return true;
            }
            
            if (communityLocalButton.TryTrigger(inputSignal))
            {
                OnToggleCommunityFilter?.Invoke(TabIndex, ChatCommunityFilterType.Local);
                return true;
            }

            if (communityPartyButton.TryTrigger(inputSignal))
            {
                OnToggleCommunityFilter?.Invoke(TabIndex, ChatCommunityFilterType.Party);
                return true;
            }
            
            if (systemPingsButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.Pings);
                return true;
            }

            if (systemCombatSelfButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.CombatSelf);
                return true;
            }

            if (systemCombatPartyButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.CombatParty);
                return true;
            }

            if (systemCombatEnemyButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.CombatEnemy);
                return true;
            }

            if (systemDraftPicksButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.DraftPicks);
                return true;
            }

            if (systemStatusSelfButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.StatusSelf);
                return true;
            }

            if (systemStatusPartyButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.StatusParty);
                return true;
            }

            if (systemStatusEnemyButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.StatusEnemy);
                return true;
            }

            if (systemNpcChatButton.TryTrigger(inputSignal))
            {
                OnToggleSystemFilter?.Invoke(TabIndex, ChatSystemFilterType.NpcChat);
                return true;
            }

            // Nothing matched a control, so the signal counts as consumed only if it targeted some
            // component of the panel's backing generic. Clicks on the panel background are then
            // swallowed without any action.
            return backingGeneric.IsGameUIComponent(inputSignal.GameUI);
        }
    }
}
