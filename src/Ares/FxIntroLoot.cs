/*
 * Loot intro effect that, once its intro timeline stops, reveals the loot. The reveal turns on the
 * loot visuals and plays the marker effect that matches the item's rarity. isRevealed limits the
 * reveal to once per spawn, and Spawn clears it. Despawn marks the loot's intro state completed,
 * unhooks the director callback and hides the visuals root and all five markers. Play turns on the
 * visuals root and starts whichever director GetValidDirector returns, but only when nothing is
 * already playing.
 */
using UnityEngine;
using UnityEngine.Playables;
using LansaLix.Ares.SharedSOs;
using static LansaLix.VisualEffectsSystem;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxIntro Loot")]
    public class FxIntroLoot : FxIntro
    {
        #region INSPECTOR

        [Space]
        [SerializeField]
        private FxController lootFxMarkerCommon;

        [SerializeField]
        private FxController lootFxMarkerEpic;

        [SerializeField]
        private FxController lootFxMarkerLegendary;

        [SerializeField]
        private FxController lootFxMarkerRare;

        [SerializeField]
        private FxController lootFxMarkerUncommon;

        #endregion // INSPECTOR

        #region PUBLIC INTERFACE

        /// <summary>
        /// Guards PlayLootRevealFx so the reveal runs at most once between Spawn calls.
        /// </summary>
        protected bool isRevealed;

        /// <summary>
        /// Does nothing without a bound loot controller. Currency and RunCurrency loot only get
        /// their visuals enabled. Item loot also plays one marker chosen by rarity, and a null
        /// marker field is skipped.
        /// </summary>
        public virtual void PlayLootRevealFx()
        {
            if (BoundLootController != null && !isRevealed)
            {
                isRevealed = true;
                if (BoundLootController.Visuals != null)
                {
                    BoundLootController.Visuals.SetActive(true);
                }

                // Example: ItemWithRarity with Rarity Epic plays lootFxMarkerEpic only; a rarity
                // outside the five listed cases plays no marker.
                switch (GetFxType())
                {
                    case LootFxType.ItemWithRarity:
                        switch (BoundLootController.Rarity)
                        {
                            case RarityType.Common:
                                lootFxMarkerCommon?.Play();
                                break;
                            case RarityType.Uncommon:
                                lootFxMarkerUncommon?.Play();
                                break;
                            case RarityType.Rare:
                                lootFxMarkerRare?.Play();
                                break;
                            case RarityType.Epic:
                                lootFxMarkerEpic?.Play();
                                break;
                            case RarityType.Legendary:
                                lootFxMarkerLegendary?.Play();
                                break;
                        }

                        break;
                    case LootFxType.Currency:
                    case LootFxType.RunCurrency:
                        break;
                }
            }
        }

        #endregion // PUBLIC INTERFACE

        #region INTERNALS

        #region LOOT HELPER METHODS

        /// <summary>
        /// Falls back to ItemWithRarity when no loot is bound, though the only caller already
        /// checks for a bound controller.
        /// </summary>
        private LootFxType GetFxType()
        {
            if (BoundLootController != null) 
                return BoundLootController.FxType;
            return LootFxType.ItemWithRarity;
        }

        #endregion
        
        #region PLAYABLEDIRECTOR DELEGATE

        /// <summary>
        /// Subscribed to the director's stopped event in Spawn, so the reveal follows the end of
        /// the intro timeline.
        /// </summary>
        private void OnPlayableDirectorStopped(PlayableDirector aDirector)
        {
            PlayLootRevealFx();
        }

        #endregion

        #region INTERNAL OVERRIDES

        /// <summary>
        /// True while either the default or the override director runs, so Play does nothing until
        /// both have stopped.
        /// </summary>
        public override bool IsPlaying => IsDirectorPlaying() || IsOverrideDirectorPlaying();

        // VfxSystemController INTERFACE

        public override void VfxSystemInitController(State.IFxRequest fxRequest = null, Components comps = null)
        {
            // Initializes once; later calls while IsVfxInitialized is true are ignored.
            if (!IsVfxInitialized)
            {
                OnVfxSystemInitInternal(fxRequest, comps, FxController.OnCreateBehavior.None);
            }
        }

        public override void VfxSystemDeinitController()
        {
            OnVfxSystemDeinitInternal();
        }

        public override void Spawn(bool isVisible = true)
        {
            // Subscribing only inside this guard keeps a repeated Spawn from adding the stopped
            // handler twice.
            if (!IsSpawned)
            {
                SpawnInternal(isVisible);
                // playableDirector may not be assigned til Spawn has finished
                if (Director != null)
                {
                    Director.stopped += OnPlayableDirectorStopped;
                }

                isRevealed = false;
            }
        }

        public override void Despawn(bool isVisible = true)
        {
            if (IsSpawned)
            {
                // Tells the loot's FxState controller that its intro is done before the effect is
                // torn down; skipped when no loot is bound.
                if (BoundLootController != null)
                {
                    BoundLootController.LootFxStateController?.SetIntroStateCompleted();
                }

                if (Director != null)
                {
                    // Removes the handler added in Spawn so the stopped callback no longer reveals
                    // loot after despawn.
                    Director.stopped -= OnPlayableDirectorStopped;
                }

                if (VisualsRoot != null)
                {
                    VisualsRoot.gameObject.SetActive(false);
                }

                // Hides every marker, whichever one the reveal played.
                lootFxMarkerCommon?.SetVisible(false);
                lootFxMarkerEpic?.SetVisible(false);
                lootFxMarkerLegendary?.SetVisible(false);
                lootFxMarkerRare?.SetVisible(false);
                lootFxMarkerUncommon?.SetVisible(false);

                DespawnInternal(isVisible);
            }
        }

        public override void Play()
        {
            if (!IsPlaying)
            {
                if (VisualsRoot != null)
                {
                    VisualsRoot.gameObject.SetActive(true);
                }

                PlayInternal();

                // PlayInternal runs after the visuals root is on, and only then is the selected
                // director started; a null director is skipped.
                PlayableDirector director = GetValidDirector();

                if (director != null)
                {
                    director.Play();
                }
            }
        }

        #endregion

        #endregion
    }
}
