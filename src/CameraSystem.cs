/*
 * Drives the world's Cinemachine camera rig for the local player. Each frame it first handles the
 * events it subscribed to, such as NPC dialogue cameras, feedback screens and the debug console.
 * While initializing, it waits until the world controller, the local entity and its unit
 * controller exist, then copies the scene's cameras into the shared State and switches to
 * gameplay. In gameplay it moves the local unit's framing transposer screen point toward the
 * pointer or gamepad reticle, and turns the main camera off while a screen covers the world.
 * Leaving the world clears those references and goes idle until the next transition-in resets to
 * initializing.
 */
using UnityEngine;
using Cinemachine;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using System.Collections.Generic;
using Event = LansaLix.EcsEventSystem.Event;
using CoreInterp = LansaLix.Ares.CoreUtils.CoreInterpolator;
namespace LansaLix
{
	public sealed class CameraSystem : EcsSystem<CameraSystem.Components>
	{
		/// <summary>
		/// Filled by Init from the application state. Some fields are read-only views; cameraState,
		/// screenSystem, resources, events, input and gameFsm are writable states.
		/// </summary>
		public sealed class Components : EcsComponents
		{
			public UnitCombatDB.IReadonly unitCombatDB;
			public NetworkSystem.State.IReadonly network;
			public CreateUnityEntitiesSystem.State.IReadonly entities;
			public ScreenSystem.State screenSystem;
			public TargetingSystem.State.IReadonly targeting;
			public RunSimSystem.State.IReadonly runSimSystemRo;
			public WorldBoardDB.IReadonly worldBoardDbRoPredicted;
			public WorldStatePhysics.IReadonly physicsRoPredicted;
			public CameraSystem.State cameraState;
			public ResourceRegistrySystem.State resources;
			public EventSystemState events;
			public InputSystem.State input;
			public GameFsmSystem.State gameFsm;
			public GamepadUIContextSystem.State.IReadonly gamepadUIContext;

			public override void Init(ClientApplicationState appState, GameState gameState)
			{
				WorldState.IReadonly currentState = appState.GetWorldClientRo().GetPredictedWorldStateRo();
				unitCombatDB = appState.GetWorldClientRo().GetPredictedWorldStateRo().GetUnitCombatDBRo();
				network = appState.GetNetworkRo();
				entities = appState.GetUnityEntitiesRo();
				screenSystem = appState.Screens;
				targeting = appState.GetTargetingRo();
				runSimSystemRo = appState.GetRunSimRo();
				worldBoardDbRoPredicted = currentState.GetWorldBoardDBRo();
				physicsRoPredicted = currentState.GetPhysicsRo();
				cameraState = appState.CameraState;
				resources = appState.ResourceRegistry;
				events = appState.EventSystemState;
				input = appState.Input;
				gameFsm = appState.GameFsm;
				gamepadUIContext = appState.GetGamepadUIContextSystemRo();
			}

			public override void Deinit()
			{
				// Only the three references taken from the predicted world state are cleared here;
				// the others keep their values until the next Init overwrites them.
				unitCombatDB = null;
				worldBoardDbRoPredicted = null;
				physicsRoPredicted = null;
			}
		}

		/// <summary>
		/// Cinemachine makes the virtual camera with the highest Priority live. NPC dialogue
		/// cameras at 20 therefore take over from the unit camera at 10. Deactivation drops a
		/// camera to 9, below the unit camera, which hands control back to it.
		/// </summary>
		private const int InactiveCameraPriority = 9;
		private const int ActiveCameraPriority = 10;
		private const int ActiveNpcCameraPriority = 20;
		public const int ActiveCinematicCameraPriority = 30;

		/// <summary>
		/// Zero damping is the target the drag damping spring eases toward when a drag ends or when
		/// the unit moves while not targeting.
		/// </summary>
		private static readonly Vector3 CameraSystemNoDamping = Vector3.zero;
		private static readonly Vector3 CameraSystemFastDamping = new Vector3(0.1f, 0.1f, 0.1f);
		private static readonly Vector3 CameraSystemMediumDamping = new Vector3(3.0f, 3.0f, 3.0f);
		private static readonly Vector3 CameraSystemSlowDamping = new Vector3(5.0f, 5.0f, 5.0f);

		public override void Initialize(CameraSystem.Components comps)
		{
			// All subscriptions use SystemId.CameraSystem, which is the same id Deinitialize
			// passes to UnsubscribeAll, so they must stay in step.
			comps.events.Subscribe<EventActivateUnitCinematicCamera>(SystemId.CameraSystem);
			comps.events.Subscribe<EventDeactivateUnitCinematicCamera>(SystemId.CameraSystem);
			//special npc camera objects in world
			comps.events.Subscribe<EventActivateNpcDialogueCamera>(SystemId.CameraSystem);
			comps.events.Subscribe<EventDeactivateNpcDialogueCamera>(SystemId.CameraSystem);
			//screens - we need to see them to fade out while also performing any ui actions.
			comps.events.Subscribe<EventOpenFeedbackScreen>(SystemId.CameraSystem);
			comps.events.Subscribe<EventCloseFeedbackScreen>(SystemId.CameraSystem);
			comps.events.Subscribe<EventScreenOpen>(SystemId.CameraSystem);
			comps.events.Subscribe<EventScreenClose>(SystemId.CameraSystem);
		}

		public override void Deinitialize(CameraSystem.Components comps)
		{
			comps.events.UnsubscribeAll(SystemId.CameraSystem);
		}

		/// <summary>
		/// Holds the init transition-out until a fallback camera exists. Update calls
		/// InitFallbackCamera on each InitTransitionOut frame, so the wait ends once the
		/// "FallbackCamera" resource can be found.
		/// </summary>
		public override void OnEnterState_InitTransitionOut(CameraSystem.Components comps, bool transitionInFailed)
		{
			// Make sure we have this loaded so that views can access this
			comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate(
				"InitFallbackCamera",
				(a) => a.appState.GetCameraStateRo().HasFallbackCamera()));
		}

		public override void OnEnterState_WorldTransitionIn(CameraSystem.Components comps)
		{
			// Going back to Initializing makes Update retry InitializeCameras each frame until the
			// world's cameras and local unit are ready.
			comps.cameraState.updateMode = CameraSystem.State.UpdateMode.Initializing;
		}

		public override void Update(CameraSystem.Components comps, GameState gameState)
		{
			// Events are handled before the mode switch, so dialogue camera and debug control
			// changes from this frame apply before the drag logic runs.
			UpdateEventHandler(comps);

			if (gameState == GameState.InitTransitionOut)
			{
				InitFallbackCamera(comps);
			}

			switch (comps.cameraState.updateMode)
			{
				case CameraSystem.State.UpdateMode.Initializing:
					// InitializeCameras returns false while any prerequisite is missing, so this
					// branch retries every frame. The mode changes to Gameplay only on a
					// successful capture.
					if (!comps.cameraState.GetAreCamerasInitialized() && InitializeCameras(comps))
					{
						comps.cameraState.updateMode = CameraSystem.State.UpdateMode.Gameplay;
					}
					break;

				case CameraSystem.State.UpdateMode.Gameplay:
					UpdateDebugFreeCameraControls(comps);
					UpdatePlayerCameraDragControls(comps);

					if (comps.cameraState.mainCamera != null)
					{
						// Some screens should draw over the world and shouldn't show the world in background like the results screen
						bool shouldEnable = !comps.cameraState.IsAScreenCoveringWorld();

						// The main camera is toggled only when the wanted state differs, so the
						// fallback refresh runs only on a change and not every frame.
						if (shouldEnable != comps.cameraState.mainCamera.enabled)
						{
							comps.cameraState.mainCamera.enabled = shouldEnable;
							RefreshFallbackCamera(comps);
						}
					}
					break;

				case CameraSystem.State.UpdateMode.Idle:
					break;
			}
		}

		public override void OnEnterState_WorldTransitionOut(CameraSystem.Components comps, bool transitionInFailed)
		{
			// Cameras are released before the mode becomes Idle. RefreshFallbackCamera inside
			// DeinitializeCameras then sees no main camera and turns the fallback on.
			DeinitializeCameras(comps);

			comps.cameraState.updateMode = CameraSystem.State.UpdateMode.Idle;
		}

		private void UpdateEventHandler(CameraSystem.Components comps)
		{
			EventDB eventDb = comps.events.GetEventDB();

			// The list comes from Unity's ListPool and goes back to the pool when the using block
			// ends.
			using (UnityEngine.Rendering.ListPool<Event>.Get(out var handledEvents))
			{
				foreach (Event evt in eventDb.CollectUnhandledEventsForSystem(SystemId.CameraSystem, comps.events, handledEvents))
				{
					// Each collected event is marked as handled by this system before it is
					// dispatched by type.
					evt.SetHandledBy(SystemId.CameraSystem);
					switch (evt)
					{
						case EventActivateUnitCinematicCamera _:
							break;
						case EventDeactivateUnitCinematicCamera _:
							break;
						case EventActivateNpcDialogueCamera dialogEvt:
						{
							var npcController = comps.entities.GetWorldInteractableControllerRo(dialogEvt.FollowEntityHandle);
							// If the followed entity has no interactable controller, the event is
							// dropped and no dialogue camera is raised.
							if (npcController != null)
							{
								comps.cameraState.ActivateNpcDialogCamera(
									npcController,
									dialogEvt.TargetRotation,
									dialogEvt.UseShoulderOffsetCam);
							}
							break;
						}
						case EventDeactivateNpcDialogueCamera _:
							comps.cameraState.DeactivateNpcDialogueCamera();
							break;
						case EventOpenFeedbackScreen _:
							// Feedback screens and the debug console lock the free camera on open
							// and unlock it on close. This only takes effect while the debug
							// camera is Enabled.
							SetControlsLockedIfDebugCamEnabled(comps, true);
							break;
						case EventCloseFeedbackScreen _:
							SetControlsLockedIfDebugCamEnabled(comps, false);
							break;
						case EventScreenOpen screenOpen:
						{
							if (screenOpen.ScreenName == ScreenName.DebugConsole)
							{
								SetControlsLockedIfDebugCamEnabled(comps, true);
							}
							break;
						}
						case EventScreenClose screenClose:
						{
							if (screenClose.ScreenName == ScreenName.DebugConsole)
							{
								SetControlsLockedIfDebugCamEnabled(comps, false);
							}
							break;
						}
					}
				}
			}
		}

		private void UpdateDebugFreeCameraControls(CameraSystem.Components comps)
		{
			// Both debug free camera inputs are consumed each gameplay frame.
			comps.input.ConsumeInput(GameInputName.DebugFreeCamera);
			comps.input.ConsumeInput(GameInputName.DebugFreeCameraBackwards);
		}

		private void UpdatePlayerCameraDragControls(CameraSystem.Components comps)
		{
			// This needs the options flag, the transposer and the options, all of which
			// InitializeCameras sets. Without any of them the drag is skipped and the transposer
			// is left unchanged.
			if (comps.cameraState.playerCameraOptionsEnabled == false)
			{
				return;
			}

			if (comps.cameraState.unitVCamFramingTransposer == null)
			{
				return;
			}

			if (comps.cameraState.playerCameraOptions == null)
			{
				return;
			}

			CameraSystem.State cameraState = comps.cameraState;
			PlayerFollowCameraOptions options = cameraState.playerCameraOptions;

			var worldController = comps.resources.GetResource<WorldController>("WorldController");
			// If there is no world controller, the pointer counts as not over UI.
			var overUIElement = worldController != null
				&& comps.physicsRoPredicted.IsPointerOverUI(comps.input, worldController.GetEventSystem(), IgnorePointerOverUI.None);

			bool isTargeting = comps.targeting.GetIsTargeting();
			TargetInfo.IReadonly targetInfo = comps.targeting.GetTargetInfo();

			bool totemDragActivated = false;
			// Casting from a totem counts only while targeting with a gamepad and when the target
			// info reports a totem type.
			bool usingCastFromTotem = isTargeting 
				&& comps.input.IsUsingGamepad 
				&& targetInfo.TryGetCastFromTotemType(out var totemData);

			// Over UI, activation can't start or change, but a drag that is already active keeps
			// being evaluated, so it continues when the pointer moves onto UI.
			if (!overUIElement || cameraState.dragInputActive)
			{
				switch (options.DragActivationStyle)
				{
					case PlayerFollowCameraOptions.ActivateStyle.Disabled:
						break;
					case PlayerFollowCameraOptions.ActivateStyle.ClickAndHold:
						if (isTargeting && comps.input.IsUsingGamepad)
						{
							//if the ability uses thumb stick for aiming keep camera dragging active if it was already active;

							var rangeMode = targetInfo.GetRangeMode();
							// Only range modes that aim with the stick keep the drag going. Other
							// targeting would also fire while the player is just moving.
							if (rangeMode == RangeMode.RadialDistance
							   || rangeMode == RangeMode.StraightLine
							   || rangeMode == RangeMode.SkillShot) // need to check because this triggers on movement also
							{
								cameraState.dragInputActive = true;
								totemDragActivated = true;
							}
						}

						//for quick cast from totem we need to keep it active while its going on
						if (usingCastFromTotem)
						{
							totemDragActivated = true;
						}

						// This assignment decides the result: the drag is active while the drag
						// button is held, while gamepad world pinging is on, or while the totem
						// flag is set.
						cameraState.dragInputActive = (
							comps.input.HasInput(GameInputName.CameraDragHeld)
							|| comps.targeting.GetIsGamepadWorldPinging()) || totemDragActivated;
						break;
					case PlayerFollowCameraOptions.ActivateStyle.ClickToToggle:
					{
						if (comps.input.HasInput(GameInputName.CameraDragClick))
						{
							// Each frame the click input is present toggles the drag, so one click
							// starts it and the next click ends it.
							cameraState.dragInputActive = !cameraState.dragInputActive;
						}
						break;
					}
				}
			}

			if (cameraState.dragInputActive)
			{
				// On the first frame of a drag, dragIsUpdating latches and the starting damping is
				// chosen from targeting or normal. It stays latched until the release spring
				// finishes.
				if (!cameraState.dragIsUpdating)
				{
					cameraState.dragIsUpdating = true;
					cameraState.dragDampingCurrent = isTargeting ? cameraState.dragDampingTargeting : cameraState.dragDampingNormal;
				}

				// flip X placement
				var desiredScreenPosition = new Vector2(1.0F - comps.input.MousePos.x / Screen.width, comps.input.MousePos.y / Screen.height);

				// The position above maps the pointer to the 0..1 range with X mirrored. A pointer
				// at 25% width and 80% height gives (0.75, 0.8), which places the unit right of
				// center so the view pans toward the pointer. On a gamepad, during a totem drag or
				// world ping, the reticle's ground point (y = 0) is projected through the main
				// camera and mirrored the same way.
				if (cameraState.mainCamera != null)
				{
					//change target desired screen position if needed
					if(comps.input.IsUsingGamepad)
					{
						if(totemDragActivated || comps.targeting.GetIsGamepadWorldPinging())
						{
							var virtualReticlePos = comps.targeting.GetGamepadVirtualReticleWorldPosition();
							var targetPosition = new Vector3(virtualReticlePos.x, 0, virtualReticlePos.y);
							var targetScreenPosition = cameraState.mainCamera.WorldToScreenPoint(targetPosition);
							//flip X
							desiredScreenPosition = new Vector2(1.0F - targetScreenPosition.x / Screen.width, targetScreenPosition.y / Screen.height);
						}
					}
				}

				// This only applies when the local entity is on the board and moving. While
				// targeting, it sets targeting damping. Otherwise it springs the damping toward
				// zero and recenters the target, so a moving unit isn't left off center.
				if (comps.worldBoardDbRoPredicted.GetHasEntity(comps.network.LocalEntityHandleInWorld) && comps.worldBoardDbRoPredicted.GetEntityIsMoving(comps.network.LocalEntityHandleInWorld)) // For the animation to look better, will be lesser damp  when I'm moving, and higher damp when being still
				{
					// get back to default damp after exiting aiming mode if our character is moving
					if (isTargeting)
					{
						cameraState.dragDampingCurrent = isTargeting ? cameraState.dragDampingTargeting : cameraState.dragDampingNormal;
					}
					else // if not aiming by mouse and is moving, interp the damping back to normal and lerp stick towards middle
					{
						cameraState.dragDampingInterp.AsVector(cameraState.dragDampingCurrent, CameraSystemNoDamping, ReplaySystem.UnityTime.Time.deltaTime, out cameraState.dragDampingCurrent);
						desiredScreenPosition.Set(0.5f, 0.5f);
					}
				}
				else // reset damping if our character is not moving
				{
					// A still unit, or one missing from the board, snaps straight back to the
					// targeting or normal damping.
					cameraState.dragDampingCurrent = isTargeting ? cameraState.dragDampingTargeting : cameraState.dragDampingNormal;
				}

				// The deadzone has hysteresis. The position must leave the outer rect to start
				// offsetting and return inside the inner rect to recenter. With inner 0.1 and
				// outer 0.2, the rects span 0.4..0.6 and 0.3..0.7. A point at x 0.65 stays
				// centered, 0.75 starts offsetting, and offsetting continues until x is back
				// within 0.4..0.6.
				if (options.UseDeadzoneWhileTargeting)
				{
					if (cameraState.dragIsOutsideDeadzone)
					{
						//If we move into the center of the deadzone rect
						if (cameraState.rectInnerDeadzone.Contains(desiredScreenPosition))
						{
							cameraState.dragIsOutsideDeadzone = false;
						}
					}
					else
					{
						//if we move past the outer deadzone rect
						if (cameraState.rectOuterDeadzone.Contains(desiredScreenPosition) == false)
						{
							cameraState.dragIsOutsideDeadzone = true;
						}
					}

					if (cameraState.dragIsOutsideDeadzone == false)
					{
						// when camera is inside the deadzone we lerp back to normal to make the transition smoother
						desiredScreenPosition.Set(0.5f, 0.5f);
					}
				}

				// Damping is written every drag frame, because dragDampingCurrent may have changed
				// through the spring or the target switch above.
				cameraState.unitVCamFramingTransposer.m_XDamping = cameraState.dragDampingCurrent.x;
				cameraState.unitVCamFramingTransposer.m_YDamping = cameraState.dragDampingCurrent.y;
				cameraState.unitVCamFramingTransposer.m_ZDamping = cameraState.dragDampingCurrent.z;

				//use totem percent values if casting from a totem with the gamepad
				var horzDragPercentMax = usingCastFromTotem
						? options.TotemHorzOffsetPercentMax
						: options.HorzOffsetPercentMax;

				var vertDragPercentMax = usingCastFromTotem
					? options.TotemVertOffsetPercentMax
						: options.VertOffsetPercentMax;

				// The offset is clamped around center. With a max of 0.2, x is limited to
				// 0.3..0.7, so 0.85 becomes 0.7.
				desiredScreenPosition.x = Mathf.Clamp(desiredScreenPosition.x,
													  0.5f - horzDragPercentMax,
													  0.5f + horzDragPercentMax);

				desiredScreenPosition.y = Mathf.Clamp(desiredScreenPosition.y,
													  0.5f - vertDragPercentMax,
													  0.5f + vertDragPercentMax );

				cameraState.unitVCamFramingTransposer.m_ScreenX = desiredScreenPosition.x;
				cameraState.unitVCamFramingTransposer.m_ScreenY = desiredScreenPosition.y;
			}
			else
			{
				// On release, the framing recenters at once while the damping springs toward zero.
				// When the spring reports it is done, the drag flags clear and the default damping
				// comes back, with Z using the horizontal default as in InitializeCameras.
				if (cameraState.dragIsUpdating)
				{
					cameraState.unitVCamFramingTransposer.m_ScreenX = 0.5f;
					cameraState.unitVCamFramingTransposer.m_ScreenY = 0.5f;

					var isFinished = cameraState.dragDampingInterp.AsVector(cameraState.dragDampingCurrent, CameraSystemNoDamping, ReplaySystem.UnityTime.Time.deltaTime, out cameraState.dragDampingCurrent);
					if (isFinished)
					{
						cameraState.dragIsUpdating = false;
						cameraState.dragIsOutsideDeadzone = false;

						cameraState.unitVCamFramingTransposer.m_XDamping = options.HorzDampingDefault;
						cameraState.unitVCamFramingTransposer.m_ZDamping = options.HorzDampingDefault;
						cameraState.unitVCamFramingTransposer.m_YDamping = options.VertDampingDefault;
					}
					else
					{
						cameraState.unitVCamFramingTransposer.m_XDamping = cameraState.dragDampingCurrent.x;
						cameraState.unitVCamFramingTransposer.m_YDamping = cameraState.dragDampingCurrent.y;
						cameraState.unitVCamFramingTransposer.m_ZDamping = cameraState.dragDampingCurrent.z;
					}
				}
			}
		}

		/// <summary>
		/// The Frozen and Disabled debug states are left alone, so screens can't unfreeze or
		/// reactivate the free camera. The posted event reports the free camera as active only when
		/// it is unlocked.
		/// </summary>
		private void SetControlsLockedIfDebugCamEnabled(CameraSystem.Components comps, bool locked)
		{
			// we don't want StartGameFeedbackScreen to disable the debug camera control
			if (comps.cameraState.debugCameraState == CameraSystem.State.DebugCameraState.Enabled)
			{
				if (comps.cameraState.debugFreeCamera != null)
				{
					comps.cameraState.debugFreeCamera.DisableUpdate = locked;
				}

				comps.events.AddEvent(EventOnActivateFreeCamera.Create(!locked));
			}
		}

		/// <summary>
		/// Each prerequisite check returns false before any state is written, so a failed attempt
		/// can be retried next frame. The checks run in this order: world controller, valid local
		/// handle, combat DB entry, unit controller.
		/// </summary>
		private bool InitializeCameras(Components comps)
		{
			var worldController = comps.resources.GetResource<WorldController>("WorldController");

			if (worldController == null)
			{
				return false;
			}

			EntityHandle localEntityHandle = comps.network.LocalEntityHandleInWorld;

			if (!localEntityHandle.IsValid)
			{
				return false;
			}

			if(!comps.unitCombatDB.GetHasEntity(localEntityHandle))
			{
				return false;
			}
			var localUnitController = comps.entities.GetWorldUnitControllerRo(localEntityHandle);

			if(localUnitController == null)
			{
				return false;
			}

			State cameraState = comps.cameraState;

			cameraState.mainCamera = worldController.GetCamera();
			cameraState.cameraBrain = worldController.GetCameraBrain();
			cameraState.npcDialogueCamera = worldController.GetNpcDialogueCamera();
			cameraState.npcShoulderCamera = worldController.GetNpcShoulderOffsetCamera();

			cameraState.unitVirtualCamera = worldController.GetLocalUnitCamera();

			// The unit camera is attached to the local unit and raised to the active priority,
			// above the inactive 9 and below the NPC cameras.
			if (cameraState.unitVirtualCamera != null)
			{
				localUnitController.SetCameraToFollowTransform(cameraState.unitVirtualCamera);
				cameraState.unitVirtualCamera.Priority = ActiveCameraPriority;
			}

			cameraState.debugFreeCamera = worldController.GetDebugFreeCamera();
			cameraState.unitVCamFramingTransposer = worldController.GetLocalUnitCameraFramingTransposer();
			cameraState.playerCameraOptions = worldController.GetPlayerCameraOptions();

			//Setup the player camera options if its assigned
			if(cameraState.unitVCamFramingTransposer != null && comps.cameraState.playerCameraOptions != null)
			{
				PlayerFollowCameraOptions cameraOptions = comps.cameraState.playerCameraOptions;

				//usr playerCameraOptions from the worldview if enabled
				cameraState.playerCameraOptionsEnabled = cameraOptions.DragActivationStyle != PlayerFollowCameraOptions.ActivateStyle.Disabled;

				if (cameraState.playerCameraOptionsEnabled)
				{
					cameraState.unitVCamFramingTransposer.m_XDamping = cameraOptions.HorzDampingDefault;
					cameraState.unitVCamFramingTransposer.m_ZDamping = cameraOptions.HorzDampingDefault;
					cameraState.unitVCamFramingTransposer.m_YDamping = cameraOptions.VertDampingDefault;
					// X and Z share the horizontal value, because screen-horizontal drag affects
					// both ground axes.
					cameraState.dragDampingNormal.Set(cameraOptions.HorzDampingDragMode, cameraOptions.VertDampingDragMode, cameraOptions.HorzDampingDragMode);

					cameraState.dragDampingTargeting.Set(
						cameraOptions.HorzDampingDragModeTargeting,
						cameraOptions.VertDampingDragModeTargeting,
						cameraOptions.HorzDampingDragModeTargeting);

					// Both deadzone rects are centered on 0.5 in viewport units. An inner value of
					// 0.1 gives the rect (0.4, 0.4)–(0.6, 0.6).
					cameraState.rectInnerDeadzone = Rect.MinMaxRect(
						0.5f - cameraOptions.HorzDeadzonePercentInner,
						0.5f - cameraOptions.VertDeadzonePercentInner,
						0.5f + cameraOptions.HorzDeadzonePercentInner,
						0.5f + cameraOptions.VertDeadzonePercentInner
					);
					cameraState.rectOuterDeadzone = Rect.MinMaxRect(
						0.5f - cameraOptions.HorzDeadzonePercentOuter,
						0.5f - cameraOptions.VertDeadzonePercentOuter,
						0.5f + cameraOptions.HorzDeadzonePercentOuter,
						0.5f + cameraOptions.VertDeadzonePercentOuter
					);
				}
			}

			// Now that mainCamera is set, this hides the fallback camera if one is loaded.
			RefreshFallbackCamera( comps );
			return true;
		}

		private void DeinitializeCameras(CameraSystem.Components comps)
		{
			// The state clears mainCamera, among other things, so the refresh that follows turns
			// the fallback camera back on.
			comps.cameraState.DeinitializeCameras();

			RefreshFallbackCamera( comps );
		}

		private void InitFallbackCamera( Components comps )
		{
			// The resource lookup runs only until a fallback camera is found. After that the
			// cached reference is kept.
			if (comps.cameraState.fallbackCamera == null)
			{
				comps.cameraState.fallbackCamera = comps.resources.GetResource<FallbackCamera>("FallbackCamera");
			}
		}

		private void RefreshFallbackCamera( Components comps )
		{
			if(comps.cameraState.fallbackCamera != null)
			{
				// The fallback GameObject is active exactly when no main camera is held. The
				// enabled flag of the main camera is not considered here.
				comps.cameraState.fallbackCamera.gameObject.SetActive(comps.cameraState.mainCamera == null);
			}
		}

		/// <summary>
		/// Calls to this method are compiled away unless LANSALIX_CHEATS is defined.
		/// </summary>
		[System.Diagnostics.Conditional("LANSALIX_CHEATS")]
		private void CycleDebugFreeCameraMode(Components comps, bool forwardCycle)
		{
			// Forward cycling goes Disabled → Enabled → Frozen → Disabled, and backward cycling is
			// the reverse. Without a debug free camera nothing changes, including
			// debugCameraState.
			if (comps.cameraState.debugFreeCamera != null)
			{
				CinemachineBrain realWorldCameraBrain = comps.cameraState.debugFreeCamera.GetComponent<CinemachineBrain>();
				CameraSystem.State.DebugCameraState desiredState = CameraSystem.State.DebugCameraState.Disabled;

				switch (comps.cameraState.debugCameraState)
				{
					case CameraSystem.State.DebugCameraState.Disabled:
					{
						desiredState = forwardCycle ? CameraSystem.State.DebugCameraState.Enabled : CameraSystem.State.DebugCameraState.Frozen;
						break;
					}
					case CameraSystem.State.DebugCameraState.Enabled:
					{
						desiredState = forwardCycle ? CameraSystem.State.DebugCameraState.Frozen : CameraSystem.State.DebugCameraState.Disabled;
						break;
					}
					case CameraSystem.State.DebugCameraState.Frozen:
					{
						desiredState = forwardCycle ? CameraSystem.State.DebugCameraState.Disabled : CameraSystem.State.DebugCameraState.Enabled;
						break;
					}
				}

				switch (desiredState)
				{
					case CameraSystem.State.DebugCameraState.Disabled:
					{
						// Disabled hands rendering back to the world camera brain and posts that
						// the free camera is inactive.
						comps.cameraState.debugFreeCamera.enabled = false;
						realWorldCameraBrain.enabled = true;

						comps.events.AddEvent(EventOnActivateFreeCamera.Create(false));

						// disable updateWhenOffscreen again now that the free camera is off
						foreach (var skinnedMeshRenderer in GameObject.FindObjectsOfType<SkinnedMeshRenderer>())
						{
							skinnedMeshRenderer.updateWhenOffscreen = false;
						}
						break;
					}
					case CameraSystem.State.DebugCameraState.Enabled:
					{
						// Enabled lets the free camera move and turns off the world camera brain,
						// so the brain doesn't fight the free camera for the transform.
						comps.cameraState.debugFreeCamera.DisableUpdate = false;
						comps.cameraState.debugFreeCamera.enabled = true;
						realWorldCameraBrain.enabled = false;

						comps.events.AddEvent(EventOnActivateFreeCamera.Create(true));

						// enable updateWhenOffscreen so skinned mesh bone pivot update each frame needed for world cursor ground collisions
						foreach (var skinnedMeshRenderer in GameObject.FindObjectsOfType<SkinnedMeshRenderer>())
						{
							skinnedMeshRenderer.updateWhenOffscreen = true;
						}
						break;
					}
					case CameraSystem.State.DebugCameraState.Frozen:
					{
						// Frozen keeps the free camera in charge but stops its updates, so the
						// view holds still. It is reported as inactive.
						comps.cameraState.debugFreeCamera.DisableUpdate = true;
						comps.cameraState.debugFreeCamera.enabled = true;
						realWorldCameraBrain.enabled = false;

						comps.events.AddEvent(EventOnActivateFreeCamera.Create(false));
						break;
					}
				}

				comps.cameraState.debugCameraState = desiredState;
			}
		}

		/// <summary>
		/// Shared camera state that CameraSystem fills and updates. Other systems reach it through
		/// ICameraRequest and IReadonly.
		/// </summary>
		public class State : State.ICameraRequest, State.IReadonly
		{
			public enum UpdateMode
			{
				Initializing,
				Gameplay,
				Idle
			}

			public enum DebugCameraState
			{
				Disabled,
				Enabled,
				Frozen
			}

			/// <summary>
			/// These references come from the world controller in InitializeCameras, and
			/// State.DeinitializeCameras sets them back to null.
			/// </summary>
			public Camera mainCamera;
			public CinemachineBrain cameraBrain;
			public CinemachineVirtualCamera unitVirtualCamera;
			public CinemachineVirtualCamera npcDialogueCamera;
			public CinemachineClearShot npcShoulderCamera;
			public CinemachineVirtualCamera unitCinematicCamera;
			public UnityEngine.Rendering.FreeCameraArtemis debugFreeCamera;
			public GameObject followTargetProxy;
			public FallbackCamera fallbackCamera;
			public CinemachineFramingTransposer unitVCamFramingTransposer;

			//Camera special drag settings
			public PlayerFollowCameraOptions playerCameraOptions;
			public bool playerCameraOptionsEnabled = false;
			public ExpirationTimer dragActivationCooldownTimer = new ExpirationTimer();
			public ExpirationTimer dragMoveCooldownTimer = new ExpirationTimer();
			/// <summary>
			/// Spring interpolator that both drag paths use to ease dragDampingCurrent toward zero.
			/// Its result is read as a finished flag.
			/// </summary>
			public CoreInterp dragDampingInterp = new CoreInterp(CoreInterp.Method.Spring, 0.7f, 0.1f);
			/// <summary>
			/// Each screen name is held once, however many times it is reported. The main camera
			/// stays disabled while the set is not empty.
			/// </summary>
			private HashSet<ScreenName> fullScreensCoveringWorld = new HashSet<ScreenName>( 8 );
			public bool dragInputActive = false;
			public bool dragIsUpdating = false;
			public bool dragIsOutsideDeadzone = false;
			public Rect rectInnerDeadzone;
			public Rect rectOuterDeadzone;
			public Vector3 dragDampingDesired;
			public Vector3 dragDampingCurrent;
			public Vector3 dragDampingNormal;
			public Vector3 dragDampingTargeting;

			/// <summary>
			/// A new State starts Initializing, so the first gameplay frames try to capture
			/// cameras.
			/// </summary>
			public UpdateMode updateMode = UpdateMode.Initializing;
			public DebugCameraState debugCameraState;

			public bool GetAreCamerasInitialized()
			{
				// Initialization is judged only by the unit virtual camera being captured.
				return unitVirtualCamera != null;
			}

			public CinemachineBrain CameraBrain => cameraBrain;
			public CinemachineVirtualCamera UnitCinematicCamera => unitCinematicCamera;

			public bool HasFallbackCamera() => fallbackCamera != null;

			/// <summary>
			/// Follow and LookAt are detached from every captured virtual camera before the
			/// references are dropped, so the cameras stop tracking objects from the world being
			/// left. Priorities are not changed here.
			/// </summary>
			public void DeinitializeCameras()
			{
				if (followTargetProxy != null)
				{
					followTargetProxy.Destroy();
					followTargetProxy = null;
				}

				if (unitVirtualCamera != null)
				{
					unitVirtualCamera.Follow = null;
					unitVirtualCamera.LookAt = null;
					unitVirtualCamera = null;
				}

				if (unitCinematicCamera != null)
				{
					unitCinematicCamera.Follow = null;
					unitCinematicCamera.LookAt = null;
					unitCinematicCamera = null;
				}

				if (npcShoulderCamera != null)
				{
					npcShoulderCamera.Follow = null;
					npcShoulderCamera.LookAt = null;
					npcShoulderCamera = null;
				}

				if (npcDialogueCamera != null)
				{
					npcDialogueCamera.Follow = null;
					npcDialogueCamera.LookAt = null;
					npcDialogueCamera = null;
				}

				cameraBrain = null;
				mainCamera = null;

				//Destroying cameras removes them from camera options
				unitVCamFramingTransposer = null;
				// Clearing the options also turns the drag off, because
				// UpdatePlayerCameraDragControls returns early while the options are null.
				playerCameraOptions = null;
				playerCameraOptionsEnabled = false;
				dragMoveCooldownTimer.StopTimer();
			}

			public void ActivateNpcDialogCamera(WorldInteractableController.IReadonly followNpcController, float targetRotation, bool useShoulderOffsetCam)
			{
				// The shoulder path makes one proxy GameObject and reuses it. The proxy is placed
				// at the NPC and turned by targetRotation degrees around the vertical axis, and
				// the clear shot camera follows and looks at it. If the requested camera wasn't
				// captured, the call does nothing.
				if (useShoulderOffsetCam)
				{
					if (npcShoulderCamera != null)
					{
						if( followTargetProxy == null )
						{
							followTargetProxy = new GameObject( "CameraFollowTargetProxy" );
						}

						if( followTargetProxy != null )
						{
							followTargetProxy.transform.position = followNpcController.GetEntityWorldPosition().ToVector3();
							followTargetProxy.transform.localRotation = Quaternion.Euler( 0f, targetRotation, 0f );

							npcShoulderCamera.Follow = followTargetProxy.transform;
							npcShoulderCamera.LookAt = followTargetProxy.transform;
						}
						else
						{
							followNpcController.SetCameraToFollowTransform( npcShoulderCamera, setLookAt: true );
						}

						npcShoulderCamera.Priority = ActiveNpcCameraPriority;
					}
				}
				else
				{
					if (npcDialogueCamera != null)
					{
						// SetCameraToFollowTransform false Indicates that we will NOT use the follow objects rotation
						followNpcController.SetCameraToFollowTransform(npcDialogueCamera, false);

						// Raising the priority to 20 makes this camera take over from the unit
						// camera.
						npcDialogueCamera.Priority = ActiveNpcCameraPriority;
					}
				}
			}

			public bool IsNpcDialogueCameraActive()
			{
				// Any priority above the inactive 9 counts as active. This covers both the
				// activated 20 and the unit level 10.
				return npcDialogueCamera != null
					&& npcDialogueCamera.Priority > InactiveCameraPriority;
			}

			public void DeactivateNpcDialogueCamera()
			{
				// Each NPC camera is reset only if it was raised. It is dropped below the unit
				// camera and detached, and a repeated call does nothing.
				if (npcShoulderCamera != null && npcShoulderCamera.Priority > InactiveCameraPriority)
				{
					npcShoulderCamera.Priority = InactiveCameraPriority;
					npcShoulderCamera.Follow = null;
					npcShoulderCamera.LookAt = null;
				}

				if (npcDialogueCamera != null && npcDialogueCamera.Priority > InactiveCameraPriority)
				{
					npcDialogueCamera.Priority = InactiveCameraPriority;
					npcDialogueCamera.Follow = null;
					npcDialogueCamera.LookAt = null;
				}
			}

			public void ActivateUnitCinematicCamera(WorldUnitController.IReadonly followUnitController)
			{
			}

			public void DeactivateUnitCinematicCamera()
			{
				// Follows the same rule as NPC deactivation: the cinematic camera is lowered to 9
				// and detached only if it is above the inactive priority.
				if (unitCinematicCamera != null && unitCinematicCamera.Priority > InactiveCameraPriority)
				{
					unitCinematicCamera.Priority = InactiveCameraPriority;
					unitCinematicCamera.Follow = null;
					unitCinematicCamera.LookAt = null;
				}
			}

			public void SetScreenIsCoveringWorld(ScreenName screenName, bool isCovering)
			{
				// Adding a screen twice keeps one entry, and removing a screen that isn't listed
				// does nothing. One close therefore undoes any number of opens for the same
				// screen.
				if (isCovering)
				{
					fullScreensCoveringWorld.Add(screenName);
				}
				else
				{
					fullScreensCoveringWorld.Remove(screenName);
				}
			}

			public bool IsAScreenCoveringWorld()
			{
				return fullScreensCoveringWorld.Count > 0;
			}

			/// <summary>
			/// The operations other systems may request on the camera state.
			/// </summary>
			public interface ICameraRequest
			{
				CinemachineBrain CameraBrain { get; }
				CinemachineVirtualCamera UnitCinematicCamera { get; }
				void ActivateNpcDialogCamera(
					WorldInteractableController.IReadonly followNpcController,
					float targetRotation,
					bool useShoulderOffsetCam);
				void DeactivateNpcDialogueCamera();
				void ActivateUnitCinematicCamera(WorldUnitController.IReadonly followUnitController);
				void DeactivateUnitCinematicCamera();
			}

			/// <summary>
			/// Read-only view. The init transition wait uses it to check that a fallback camera is
			/// loaded.
			/// </summary>
			public interface IReadonly
			{
				bool HasFallbackCamera();
			}
		}
	}
}
