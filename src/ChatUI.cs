/*
 * Shows one line of a fading chat log. Set fills the line from a ChatUIEntry, colours it by chat
 * mode and channel, and schedules a fade. Update keeps the label opaque for holdTime seconds, then
 * lowers its alpha linearly to zero over tweenTime seconds. SetForceVisible pins the line opaque,
 * and releasing it restarts the hold. ApplyScreenInput reports selection only when the line is
 * visible, and Set enables the button only for entries with a sender. Time is the replay system's
 * clock, not Unity's.
 */
using LansaLix.Ares.Networking;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using TMPro;
using UnityEngine.UI;
using ChatMode = LansaLix.Ares.Networking.WebSocketMessage.ChatMode;
using Time = LansaLix.ReplaySystem.UnityTime.Time;

#nullable enable

namespace LansaLix
{
    /// <summary>
    /// Payload for one chat line. allowPlayerInteract only permits interaction; Set also requires a
    /// non-empty sender id and display name.
    /// </summary>
    public sealed class ChatUIEntry
    {
        public MsgLocalizedText locText = default!;
        public bool allowPlayerInteract = true;
        public string channel = string.Empty;
        public string fromDisplayName = string.Empty;
        public string fromPlayerId = string.Empty;
    }
    
    public sealed class ChatUI : MonoBehaviour
    {
        /// <summary>
        /// Sentinel for "no fade scheduled". Update compares against it approximately because it is
        /// a float.
        /// </summary>
        private const float UnsetTime = -1f;
        
        [SerializeField] private RectTransform rt = default!;
        [SerializeField] private TextMeshProUGUI label = default!;
        [SerializeField] private LocalizeStringEvent labelLocEvent = default!;
        [SerializeField] private GameUIButton button = default!;
        [SerializeField] private Image raycaster = default!;
        [SerializeField, Range(0f, 1000f)] private float tweenTime = 1f;
        [SerializeField, Range(0f, 1000f)] private float holdTime = 4f;

        private bool _initialized;
        private float startFadeTime = UnsetTime;
        
        private bool isForcedVisible = false;
        
        public ChatMode ChatMode { get; private set; }
        public ChatSystemFilterType ChatSystemFilterType { get; private set; }
        public ChatUIEntry? ChatUiEntry { get; private set; }
        
        /// <summary>
        /// A cleared line reports zero height, so empty entries take no layout space.
        /// </summary>
        public float PreferredHeight => string.IsNullOrEmpty(label.text) ? 0f : label.preferredHeight;
        
        public System.Action<ChatUIEntry>? OnSelected = null;

        public RectTransform GetRectTransform()
        {
            return rt;
        }

        /// <summary>
        /// Requires both a non-zero alpha and an active GameObject. A faded or hidden line
        /// therefore cannot be clicked.
        /// </summary>
        public bool IsVisible => label.alpha > 0f && gameObject.activeSelf;
        public float Timestamp { get; private set; } = 0f;
        
        private void Update()
        {
            if (isForcedVisible)
            {
                return;
            }
            
            if (Mathf.Approximately(startFadeTime, UnsetTime))
            {
                startFadeTime = UnsetTime;
                return;
            }
            
            // Worked example: Set at time 10 with holdTime 4 and tweenTime 1 gives startFadeTime
            // 14. At 14.5 the alpha is Lerp(1, 0, 0.5) = 0.5. From 15 on, Lerp clamps to 0, the
            // sentinel is restored, and the fade stops.
            if (Time.time > startFadeTime)
            {
                label.alpha = Mathf.Lerp(1f, 0f, (Time.time - startFadeTime) / tweenTime);
                if (Mathf.Approximately(label.alpha, 0f))
                {
                    startFadeTime = UnsetTime;
                }
            }
        }

        /// <summary>
        /// Guarded so it runs only once per instance. It leaves the line empty, transparent and
        /// inactive.
        /// </summary>
        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            
            _initialized = true;
            Clear();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets content, mode, filter and entry, but leaves the button state and the GameObject's
        /// active flag as they are.
        /// </summary>
        public void Clear()
        {
            label.SetText(string.Empty);
            label.alpha = 0f;
            startFadeTime = UnsetTime;
            ChatMode = ChatMode.None;
            ChatSystemFilterType = default;
            ChatUiEntry = null;
        }

        /// <summary>
        /// Keeps ChatUiEntry and the text. Selection is still blocked, because alpha 0 makes
        /// IsVisible false.
        /// </summary>
        public void Hide()
        {
            startFadeTime = UnsetTime;
            label.alpha = 0f;
        }

        public void Set(ChatUIEntry chatUiEntry, ChatMode chatMode, ChatSystemFilterType chatSystemFilterType, ChatConfigurationData chatConfigurationData, LocalizationSystem.State.IReadonly localizationRo)
        {
            ChatUiEntry = chatUiEntry;
            
            LocalizationHelper.SetLocalization(labelLocEvent, chatUiEntry.locText, localizationRo);
            label.alpha = 1f;
            label.color = chatConfigurationData.GetColor(chatMode, chatUiEntry.channel);

            // Timestamp records when the line arrived. startFadeTime is that moment plus the hold,
            // so every Set restarts the full display period.
            startFadeTime = Time.time + holdTime;
            Timestamp = Time.time;
            
            ChatMode = chatMode;
            ChatSystemFilterType = chatSystemFilterType;

            // Interaction needs all three conditions. Disabling the raycast target as well keeps
            // non-interactive lines from catching pointer input.
            var allowInteract = chatUiEntry.allowPlayerInteract && !string.IsNullOrEmpty(chatUiEntry.fromPlayerId) && !string.IsNullOrEmpty(chatUiEntry.fromDisplayName);
            button.SetState(allowInteract ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
            button.Button.interactable = allowInteract;
            raycaster.raycastTarget = allowInteract;
        }

        public void SetForceVisible(bool setForceVisible)
        {
            isForcedVisible = setForceVisible;
            if (setForceVisible)
            {
                label.alpha = 1f;
            }
            else
            {
                // Releasing does not resume an earlier countdown. The line gets a fresh holdTime
                // from now and then fades.
                startFadeTime = Time.time + holdTime;
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (ChatUiEntry == null)
            {
                return false;
            }
            
            if (IsVisible && button.TryTrigger(inputSignal))
            {
                OnSelected?.Invoke(ChatUiEntry);
                return true;
            }
            
            return false;
        }
    }
}
