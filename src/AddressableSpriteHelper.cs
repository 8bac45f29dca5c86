using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
	/// <summary>
	/// Default Unity impementation does not support addressables for sprite references.
	/// Inspired by https://forum.unity.com/threads/addressables-and-ui-images.657171/, we can
	/// create a helper that supports using strings as game object ids for addressable sprite lookups,
	/// using instantiation via ClientAssetDB.
	/// </summary>
	public sealed class AddressableSpriteHelper
	{
		private const string FallbackSpriteIcon = "Assets/Art/UI/AddressableFallback.png";
		private const float FadeTimeSeconds = .1f;
		private const float UnsetTime = -1;

		private ClientAssetDB clientAssetDb;
		private EventDB eventDb;

		private float fadeTimeStart = UnsetTime;
		private string assetReferenceSprite = string.Empty;

		private IClientAssetOwnerId clientAssetOwnerId = EntityHandle.InvalidEntity;
		private Sprite preloadedSprite = null;

		/// <summary>
		/// Call every frame; this overload activates the image's own GameObject.
		/// </summary>
		public void Update(Image img, Sprite fallback = null, float maxOpacity = 1f,
			bool alwaysFade = false, float fadeTimeMultiplier = 1f, bool setDimensions = false)
		{
			Update(img, img.gameObject, fallback, maxOpacity, alwaysFade, fadeTimeMultiplier, setDimensions);
		}

		// Not all prefabs we're using addressable image helper on have the image component on the same object
		// as the gameobject we'll activate when we load the image.
		public void Update(Image img, GameObject obj, Sprite fallback = null, float maxOpacity = 1f,
			bool alwaysFade = false, float fadeTimeMultiplier = 1f, bool setDimensions = false)
		{
			// maxOpacity is clamped to 0 to 1 before it is used as the final alpha.
			Color colorMax = new Color(1f, 1f, 1f, Mathf.Clamp01(maxOpacity));
			// A sprite already found when the load started is applied at once. It fades in only
			// when alwaysFade is set; otherwise it is shown at full opacity straight away.
			if (preloadedSprite != null)
			{
				img.sprite = preloadedSprite;
				// Clear also resets the fade timer, so alwaysFade must set fadeTimeStart again
				// after this call.
				Clear();
				obj.SetActive(true);
				// Allow UI to set their own dimensions for dynamically created text items like keyboard icons
				// and the like.
				if (setDimensions && img.sprite != null)
				{
					img.rectTransform.sizeDelta =
						new Vector2(img.sprite.rect.width, img.sprite.rect.height);
				}

				if (alwaysFade)
				{
					fadeTimeStart = UnityTime.Time.time;
					img.color = Color.clear;
				}
				else
				{
					img.color = colorMax;
					return;
				}
			}

			// A fade is in progress. It takes FadeTimeSeconds times fadeTimeMultiplier, so a
			// multiplier of 3 gives 0.3 s. Color.Lerp clamps progress, so overshoot stays at
			// colorMax.
			if (fadeTimeStart > 0f)
			{
				float progress =
					(UnityTime.Time.time - fadeTimeStart) / (FadeTimeSeconds * fadeTimeMultiplier);
				img.color = Color.Lerp(Color.clear, colorMax, progress);

				if (progress >= 1f)
				{
					Clear();
				}

				return;
			}

			// A pending load that has now finished is shown, starting from clear, and the next
			// frames fade it in.
			if (TryGetSprite(out Sprite sprite))
			{
				// A load that succeeded but produced no sprite falls back to the caller's sprite,
				// which may also be null.
				if (sprite == null)
				{
					sprite = fallback;
				}

				img.color = Color.clear;
				img.sprite = sprite;
				obj.SetActive(true);

				fadeTimeStart = UnityTime.Time.time;
				// Allow UI to set their own dimensions for dynamically created text items like keyboard icons
				// and the like.
				if (setDimensions && sprite != null)
				{
					img.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
				}
			}
		}

		public bool GetIsLoading()
		{
			// True from StartSpriteLoad until the sprite is found or Clear runs.
			return !string.IsNullOrEmpty(assetReferenceSprite);
		}

		private bool TryGetSprite(out Sprite sprite)
		{
			sprite = null;
			if (clientAssetDb == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(assetReferenceSprite))
			{
				return false;
			}

			// Success clears the pending name, so each load yields its sprite only once.
			if (clientAssetDb.TryInstantiate(clientAssetOwnerId, assetReferenceSprite, out sprite))
			{
				Clear();
				return true;
			}

			return false;
		}

		public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
		{
			this.clientAssetDb = setClientAssetDb;
			this.eventDb = setEventDb;
		}

		// Sprites can be shared across owners with their own ownership.
		public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, IClientAssetOwnerId setClientAssetOwnerId)
		{
			this.clientAssetDb = setClientAssetDb;
			this.eventDb = setEventDb;
			this.clientAssetOwnerId = setClientAssetOwnerId;
		}
		
		public void Clear()
		{
			fadeTimeStart = UnsetTime;
			assetReferenceSprite = string.Empty;
			preloadedSprite = null;
		}

		// Sprites can be shared across owners with their own ownership.
		public void StartSpriteLoad(string setAssetReferenceSprite)
		{
			StartSpriteLoad(clientAssetOwnerId, setAssetReferenceSprite);
		}
		/// <summary>
		/// Does nothing until Initialize has supplied both databases.
		/// </summary>
		public void StartSpriteLoad(IClientAssetOwnerId clientAssetOwnerId, string setAssetReferenceSprite)
		{	
			if (clientAssetDb is not { } || eventDb is not { })
			{
				// too early to do anything?
				return;
			}

			// Clearing first drops any earlier load, preload or fade.
			Clear();

			// A null or empty name loads the fallback icon instead.
			if (string.IsNullOrEmpty(setAssetReferenceSprite))
			{
				setAssetReferenceSprite = FallbackSpriteIcon;
			}

			// A load without an owner of its own is owned by the Feedback screen.
			if (!clientAssetOwnerId.IsValid)
			{
				ScreenName screenName = ScreenName.Feedback;
				clientAssetOwnerId = new ScreenAssetOwnerId(screenName);
			}

			this.clientAssetOwnerId = clientAssetOwnerId;
			this.assetReferenceSprite = setAssetReferenceSprite;

			
			// An asset that is already available is kept as preloadedSprite for the next Update;
			// otherwise an async load is started and TryGetSprite polls for it.
			if (clientAssetDb.TryInstantiate(this.clientAssetOwnerId, assetReferenceSprite, out Sprite preloadedSprite))
			{
				this.preloadedSprite = preloadedSprite;
				return;
			}

			clientAssetDb.LoadSprite(this.clientAssetOwnerId, eventDb, assetReferenceSprite, assetReferenceSprite);
		}
	}
}
