/*
 * Stages a 3D character preview that UI screens find by a resource name built from its screen
 * location. Awake caches child components and the starting camera size and running position. Start
 * registers the component with the application binding once the app is bound, and OnDestroy
 * unregisters it under the same name. Callers then show or hide the preview, move the camera and
 * lights, and offset emotes. The reset methods return each transform to zero or identity, and the
 * camera to the size cached in Awake. Deinit hides the preview and tears down the spawned
 * character content.
 */
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Preloaded data assets that need to be available for additional use cases of the character visual info.
	///
	/// Primarily, this should be used for meta game data, that which is flavor, independent of the backing
	/// game data, that mode and animations and other such things.
	/// </summary>
	public sealed class CharacterPreviewStaging : MonoBehaviour
	{
		/// <summary>
		/// Passing true to GetComponentsInChildren also finds inactive children, so the lookup
		/// works while the preview is hidden. The camera size and running position are cached here
		/// so later resets can restore them.
		/// </summary>
		private void Awake()
		{
			this.playerUnitController = this.gameObject.GetComponentInChildren<WorldLocalPlayerUnitController>(true);
			this.renderTexture = this.gameObject.GetComponentInChildren<RenderTextureUi3d>(true);
			this.initialCameraSize = this.previewCamera.orthographicSize;
			this.initialRunningMovementPos = this.runningMovementTransform.position;
		}

		private void Start()
		{
			this.appBinding = this.gameObject.FindApplicationBinding();
			if (this.appBinding != null)
			{
				// The registration waits until the app is bound. The name comes from
				// GetResourceName, so it must match the name OnDestroy unregisters.
				this.appBinding.NotifyWhenAppBound(() =>
				{
					this.appBinding.RegisterResource(GetResourceName(screenLoc), this);
				});
			}
		}

		private void Update()
		{

			// The render texture is refreshed every frame, even while the preview is hidden.
			this.renderTexture.UpdateRenderTexture();
		}

		private void OnDestroy()
		{
			if (this.appBinding != null)
			{
				this.appBinding.UnRegisterResource(GetResourceName(screenLoc), this);
			}
		}

		public void SetVisible(bool visible)
		{
			// The list is pooled and is returned when the using scope ends. Inactive children are
			// included, so hidden objects can be switched back on.
			using var _ = GenericPools.GetList<UnityEngine.Component>(out var components);
			this.transform.GetComponentsInChildren<Component>(true, components);
			foreach (var component in components)
			{
				// Only objects that carry a Light, Camera or SkinnedMeshRenderer are toggled. The
				// whole GameObject is switched, not just the component.
				if (component is Light light || component is Camera camera || component is SkinnedMeshRenderer smr)
				{
					// The bright, badly colored square on arrival at the character choose screen came from here,
					// with the disable being called at the same frame as the enable.
					component.gameObject.SetActive(visible);
				}
			}

			// Hiding also clears cosmetic effects, special positioning, light rotation and the
			// emote offset, so the next showing starts from defaults.
			if (!visible)
			{
				this.playerUnitController.KillAllCosmeticFx();
				this.ClearSpecialCameraPositioning();
				this.ClearEmoteOffset();
			}
		}

		public void Deinit()
		{
			this.SetVisible(false);
			var playerController =
				this.playerUnitController.GetComponentInChildren<WorldUnitControllerContent>(true);
			// Teardown runs only if spawned character content exists. The controller is
			// deinitialized before its content object is destroyed.
			if (playerController != null)
			{
				this.playerUnitController.DeinitializeController();
				playerController.gameObject.Destroy();
			}

			this.renderTexture.ClearImageDest();
		}

		public void SetSpecialCameraPositioning(CharacterPreviewCameraPositioning positioning)
		{
			// A projection size of zero or less keeps the current camera size, so a positioning
			// can move the view without zooming.
			if (positioning.CameraProjectionSize > 0f)
			{
				this.SetCameraSize(positioning.CameraProjectionSize);
			}

			this.specialPositioningTransform.localPosition = positioning.Position;
			this.specialPositioningTransform.localRotation = Quaternion.Euler(positioning.Rotation);
		}

		public void ClearSpecialCameraPositioning()
		{
			this.ResetCameraSize();
			this.specialPositioningTransform.localPosition = Vector3.zero;
			this.specialPositioningTransform.localRotation = Quaternion.identity;
			this.ClearLightsRotation();
			this.runningMovementTransform.localPosition = Vector3.zero;
			this.runningMovementTransform.localRotation = Quaternion.identity;
		}

		public void SetCameraSize(float cameraSize)
		{
			this.previewCamera.orthographicSize = cameraSize;
		}

		public void ResetCameraSize()
		{
			this.SetCameraSize(this.initialCameraSize);
		}

		public void SetLightsRotation(float rotYDeg)
		{
			this.lightsRotationTransform.localRotation = Quaternion.Euler(0f, rotYDeg, 0f);
		}

		public void ClearLightsRotation()
		{
			this.lightsRotationTransform.localRotation = Quaternion.identity;
		}

		public float GetEmoteOffset()
		{
			return this.emotePositioningTransform.localPosition.y;
		}

		public void SetEmoteOffset(float emoteOffsetY)
		{
			// The x and z values are set to zero, not kept.
			this.emotePositioningTransform.localPosition = new Vector3(0f, emoteOffsetY);
		}
		public void ClearEmoteOffset()
		{
			this.emotePositioningTransform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Appends the enum member's name to "CharacterPreviewStaging", so each screen location
		/// gets its own registration key.
		/// </summary>
		public static string GetResourceName(CharacterPreviewUI.ScreenLoc screenLoc)
		{
			return $"CharacterPreviewStaging{screenLoc.ToString()}";
		}

		public Transform KwillLocation => this.kwillLocation;
		public Transform RunningMovementTransform => this.runningMovementTransform;
		public Transform SpecialPositioningTransform => this.specialPositioningTransform;
		public Camera PreviewCamera => this.previewCamera;
		public WorldLocalPlayerUnitController PlayerUnitController => this.playerUnitController;
		public RenderTextureUi3d RenderTexture => this.renderTexture;
		public Vector3 InitialRunningMovementPos => this.initialRunningMovementPos;
		public CharacterPreviewSettings Settings => this.settings;

		public const string SceneName = "CharacterPreviews";

		[SerializeField]
		private CharacterPreviewUI.ScreenLoc screenLoc;


		[SerializeField]
		private Transform kwillLocation;

		[SerializeField]
		private Transform runningMovementTransform;

		[SerializeField]
		private Transform specialPositioningTransform;

		[SerializeField]
		private Transform emotePositioningTransform;

		[SerializeField]
		private Transform lightsRotationTransform;

		[SerializeField]
		private Camera previewCamera;

		[SerializeField]
		private CharacterPreviewSettings settings;

		private ApplicationBinding appBinding;
		private WorldLocalPlayerUnitController playerUnitController;
		private RenderTextureUi3d renderTexture;
		private float initialCameraSize;
		private Vector3 initialRunningMovementPos;
	}
}
