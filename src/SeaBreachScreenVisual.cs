/*
 * Shows a sea breach event screen with a header, description, icon, background prefab, one button
 * per event choice and a leave button. Set copies the choice states onto the buttons, wires
 * horizontal navigation and starts the icon and background loads. Update then advances those loads
 * each frame and fades the background in, while LateUpdate keeps the floating feedback texts
 * placed. While the screen is locked, input is ignored. Otherwise the first available choice
 * button that triggers raises OnEventSelected, and the leave button, escape or B raise
 * OnLeaveSelected. Initialize must run first so that the asset and event databases used for
 * loading are set.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using LansaLix.ReplaySystem;
using Object = UnityEngine.Object;

namespace LansaLix {
public sealed class SeaBreachScreenVisual : BaseScreenVisual {
	public const string ResourceName = "SeaBreachScreenVisual";
	/// <summary>
	/// Buttons pair with choice states by index: surplus buttons are cleared, and surplus states
	/// get no button.
	/// </summary>
	[SerializeField] private List<GameUISeaBreachChoiceButton> eventButtons = new List<GameUISeaBreachChoiceButton>();
	[SerializeField] private LocalizeStringEvent screenHeaderLabelLocEvent;
	[SerializeField] private TextMeshProUGUI screenDescription;
	[SerializeField] private LocalizeStringEvent screenDescriptionLocEvent;
	[SerializeField] private Image screenIcon;
	[SerializeField] private GameObject backgroundContainer;
	[SerializeField] private GameUIButton leaveButton;
	[SerializeField] private EventReference onOpenScreenSfx;
	[SerializeField] private EventReference ambientSound;
	[SerializeField] private InputIconContainerUI selectHudInputIconContainer;
	/// <summary>
	/// Seconds for the background alpha to rise from 0 to 1; at 0.1 with frames of about 0.0167 s,
	/// each frame adds about 0.167, so the fade takes roughly six frames.
	/// </summary>
	[Range(0.0f, 2.0f)]
	[SerializeField] private float backgroundFadeTimeSeconds = 0.1f;
	/// <summary>
	/// Pool of feedback texts, used in rotation by ShowNotificationOverButton.
	/// </summary>
	[SerializeField] private List<CombatNotificationUI> seaBreachFeedbackUIs = new List<CombatNotificationUI>();
	/// <summary>
	/// Upward offset added to each active feedback text's position in LateUpdate.
	/// </summary>
	[SerializeField] private float feedbackYOffset;

	public Action<EntityHandle, EntityHandle, SeaBreachEventChoice> OnEventSelected;
	public Action OnLeaveSelected;

	public override string GetResourceName() => ResourceName;

	public override Selectable FirstGamepadSelectable {
		get {
			// A locked screen offers no gamepad start; otherwise the target is the first available
			// choice, or the leave button when no choice is available.
			if (isLocked) {
				return null;
			}
			for (var i = 0; i < eventChoiceStates.Count; ++i) {
				var eventChoiceState = eventChoiceStates[i];
				if (eventChoiceState.IsAvailableInCurrentState) {
					return eventButtons[i].GetSelectable();
				}
			}
			return leaveButton.GetSelectable();
		}
	}

	public EventReference OnOpenScreenSfx => onOpenScreenSfx;
	public EventReference AmbientSound => ambientSound;

	private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
	private EntityHandle seaBreachInteractableHandle = EntityHandle.InvalidEntity;
	private InteractableData seaBreachInteractableData;
	private readonly List<SeaBreachEventChoiceState> eventChoiceStates = new List<SeaBreachEventChoiceState>();
	private readonly AddressableSpriteHelper iconSpriteHelper = new AddressableSpriteHelper();
	private ClientAssetDB clientAssetDb;
	private LansaLix.EcsEventSystem.EventDB eventDb;
	/// <summary>
	/// Address of the background being shown or loaded; while it is empty,
	/// ContinueLoadingBackground does nothing.
	/// </summary>
	private string assetReferenceBackground = string.Empty;
	private GameObject loadedBackground;
	private CanvasGroup loadedBackgroundCanvasGroup;
	/// <summary>
	/// Starts at -1 so that the first notification uses pool index 0.
	/// </summary>
	private int lastCombatNotificationIndex = -1;
	/// <summary>
	/// Start time of the newest notification, used to space out the next one.
	/// </summary>
	private float lastNotificationTime;
	private bool isLocked;

	private void Update() {
		// Advances the icon load that Set started, with screenIcon as the target.
		iconSpriteHelper.Update(screenIcon, null, 1.0f, false, 1.0f, false);
		ContinueLoadingBackground();
	}

	public void Initialize(EntityHandle playerHandle, ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb) {
		playerUnitHandle = playerHandle;
		clientAssetDb = setClientAssetDb;
		eventDb = setEventDb;
		iconSpriteHelper.Initialize(clientAssetDb, eventDb, playerHandle);
		selectHudInputIconContainer.SetState(InputIconContainerUI.State.HudInspect);
	}

	public void SetContainerActive(bool setActive) => SetVisible(setActive);

	public void Set(EntityHandle setPlayerUnitHandle, EntityHandle setSeaBreachInteractableHandle, InteractableData setSeaBreachInteractableData,
		SeaBreachEventData seaBreachEventData, IReadOnlyCollection<SeaBreachEventChoiceState> setEventChoiceStates, bool isFirstTimeOpened, LocalizationSystem.State.IReadonly localizationRo,
		InteractableDB.IReadonly interactableDBRo) {
		playerUnitHandle = setPlayerUnitHandle;
		seaBreachInteractableHandle = setSeaBreachInteractableHandle;
		seaBreachInteractableData = setSeaBreachInteractableData;
		LocalizationHelper.SetLocalization(screenHeaderLabelLocEvent, seaBreachEventData.NameKey, seaBreachEventData.GetType(), true);
		// The description is reset only on first open or when it is empty, so text set through
		// UpdateDescription survives later Set calls.
		if (isFirstTimeOpened || string.IsNullOrEmpty(screenDescription.text)) {
			LocalizationHelper.SetLocalization(screenDescriptionLocEvent, seaBreachEventData.DescriptionKey, seaBreachEventData.GetType(), true);
			LocalizationHelper.AddArgument(screenDescriptionLocEvent, localizationRo, true);
		}
		eventChoiceStates.Clear();
		eventChoiceStates.AddRange(setEventChoiceStates);
		// Each button gets the interactable's modifier plus the event's base chance, so a modifier
		// of 10 and a base of 50 give 60.
		var modifier = interactableDBRo.GetChanceModifier(seaBreachInteractableHandle, setPlayerUnitHandle);
		modifier += seaBreachEventData.BaseChance;
		for (var i = 0; i < eventChoiceStates.Count; i++) {
			if (eventButtons.Count > i) {
				var eventChoiceState = eventChoiceStates[i];
				eventButtons[i].Set(eventChoiceState, localizationRo, modifier);
			}
		}
		// Navigation is rebuilt on every Set over all event buttons, including the cleared ones,
		// with the leave button last.
		UpdateNavigation();
		for (var i = eventChoiceStates.Count; i < eventButtons.Count; i++) {
			eventButtons[i].Clear();
		}
		if (!string.IsNullOrEmpty(seaBreachEventData.AssetAddressIcon)) {
			iconSpriteHelper.StartSpriteLoad(seaBreachEventData.AssetAddressIcon);
		}
		StartLoadingBackgroundIfNecessary(seaBreachEventData, clientAssetDb, eventDb);
	}

	public void UpdateDescription(string newDescriptionKey, LocalizationSystem.State.IReadonly localizationRo) {
		LocalizationHelper.SetLocalization(screenDescriptionLocEvent, newDescriptionKey, typeof(SeaBreachEventData), true);
		LocalizationHelper.AddArgument(screenDescriptionLocEvent, localizationRo, true);
	}

	private void StartLoadingBackgroundIfNecessary(SeaBreachEventData eventData, ClientAssetDB clientAssetDb, LansaLix.EcsEventSystem.EventDB eventDb) {
		if (string.IsNullOrEmpty(eventData.AssetAddressBackgroundPrefab)) {
			return;
		}
		// Skips reloading when this same background is already instantiated.
		if (loadedBackground != null && assetReferenceBackground == eventData.AssetAddressBackgroundPrefab) {
			return;
		}
		assetReferenceBackground = eventData.AssetAddressBackgroundPrefab;
		// The previous background is deactivated, not destroyed, before a different one is loaded.
		if (loadedBackground != null) {
			loadedBackground.SetActive(false);
			loadedBackground = null;
		}
		// If instantiation fails, a resource load is requested and ContinueLoadingBackground
		// retries each frame, because assetReferenceBackground is already set.
		if (!clientAssetDb.TryInstantiate(playerUnitHandle, eventData.AssetAddressBackgroundPrefab, out var loadedPrefab, backgroundContainer.transform)) {
			clientAssetDb.LoadResource(playerUnitHandle, eventDb, eventData.AssetAddressBackgroundPrefab, eventData.AssetAddressBackgroundPrefab);
			return;
		}
		loadedBackground = loadedPrefab;
		// Backgrounds with a CanvasGroup start transparent and fade in, while those without one
		// appear at once.
		if (loadedBackground.TryGetComponent(out loadedBackgroundCanvasGroup)) {
			loadedBackgroundCanvasGroup.alpha = 0.0f;
		}
	}

	private void ContinueLoadingBackground() {
		// Does nothing until Initialize has set the asset database.
		if (clientAssetDb == null) {
			return;
		}
		if (string.IsNullOrEmpty(assetReferenceBackground)) {
			return;
		}
		if (loadedBackground == null && clientAssetDb.TryInstantiate(playerUnitHandle, assetReferenceBackground, out var loadedPrefab, backgroundContainer.transform)) {
			loadedBackground = loadedPrefab;
			if (loadedBackground.TryGetComponent(out loadedBackgroundCanvasGroup)) {
				loadedBackgroundCanvasGroup.alpha = 0.0f;
			}
		}
		// Alpha grows by the frame time divided by backgroundFadeTimeSeconds each frame until it
		// reaches 1.
		if (loadedBackgroundCanvasGroup != null && loadedBackgroundCanvasGroup.alpha < 1.0f) {
			loadedBackgroundCanvasGroup.alpha += UnityTime.Time.deltaTime / backgroundFadeTimeSeconds;
		}
	}

	public void ShowFeedback(EntityHandle interactableHandle, string message) {
		foreach (var button in eventButtons) {
			// Every button whose choice belongs to the given interactable gets the message, and
			// buttons without a choice state are skipped.
			if (button.EventChoiceState != null && button.EventChoiceState.EventChoiceInteractableHandle == interactableHandle) {
				ShowNotificationOverButton(button, message);
			}
		}
	}

	private void ShowNotificationOverButton(GameUISeaBreachChoiceButton button, string text) {
		// Rotates through the pool, so with 3 UIs the indices go 0, 1, 2, 0.
		lastCombatNotificationIndex = (lastCombatNotificationIndex + 1) % seaBreachFeedbackUIs.Count;
		var notificationUI = seaBreachFeedbackUIs[lastCombatNotificationIndex];
		// The start is pushed back to keep the UI's minimum gap after the previous notification: a
		// last start of 5.0, a gap of 0.3 and a current time of 5.1 give 5.3.
		var startTime = Mathf.Max(lastNotificationTime + notificationUI.MinTimeBetweenFloatingNotifs, Time.time);
		notificationUI.SetRaw(button.FeedbackPosition, startTime, text, false);
		lastNotificationTime = startTime;
	}

	private void LateUpdate() {
		LateUpdateCombatNotifications();
	}

	private void LateUpdateCombatNotifications() {
		for (var i = 0; i < seaBreachFeedbackUIs.Count; i++) {
			var ui = seaBreachFeedbackUIs[i];
			if (ui.gameObject.activeSelf) {
				// The position comes from combining the world transform with the text's local
				// transform, and the offset then raises it.
				var pos = (ui.WorldTransform.ToMatrix() * ui.TextLocalTransform.ToMatrix()).GetPosition();
				ui.transform.position = pos + Vector3.up * feedbackYOffset;
				ui.transform.localScale = ui.WorldTransform.scale;
			}
		}
	}

	private void UpdateNavigation() {
		using var _ = GenericPools.GetList<GameUIButton>(out var buttons);
		buttons.AddRange(eventButtons);
		buttons.Add(leaveButton);
		NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, buttons, true);
	}

	public override void SetLocked(bool setLocked) {
		isLocked = setLocked;
	}

	public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps) {
		if (isLocked) {
			return false;
		}
		// Bounded by both lists, so a state without a button can never be chosen; an unavailable
		// choice ignores its button's trigger.
		for (var i = 0; i < eventChoiceStates.Count && i < eventButtons.Count; ++i) {
			var eventChoiceState = eventChoiceStates[i];
			var seaBreachEventChoiceButton = eventButtons[i];
			if (eventChoiceState.IsAvailableInCurrentState && seaBreachEventChoiceButton.TryTrigger(inputSignal)) {
				OnEventSelected?.Invoke(seaBreachInteractableHandle, eventChoiceState.EventChoiceInteractableHandle, eventChoiceState.EventChoice);
				return true;
			}
		}
		// Escape and B leave on the input name alone, without the leave button being triggered.
		if (leaveButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric) {
			OnLeaveSelected?.Invoke();
			return true;
		}
		return false;
	}
}
}
