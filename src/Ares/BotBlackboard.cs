/*
 * Holds the per-bot state that a BotBrain and its actions read and write between updates. It
 * records the current action and when it was switched in, references to the bot's FX controllers,
 * interaction data and animation service, and four string-keyed parameter tables. The tables are
 * seeded with common keys, so TryGet on those keys succeeds before any Set, while other keys exist
 * only after their first Set. It also owns a reusable path list, an interpolator that can be reset
 * to stored defaults, and a lazily created random generator.
 */
using UnityEngine;
using CoreInterp = LansaLix.Ares.CoreUtils.CoreInterpolator;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	using Playables;

	public class BotBlackboard
	{
		/// <summary>
		/// Action that ran on the last update; BotBrain compares the new winner against it to
		/// decide whether Exit and Enter must run, and null means no action is active.
		/// </summary>
		public BotAction LastAction { get; set; }
		public float LastActionPriorityScore { get; set; }
		/// <summary>
		/// BotBrain treats 0 here as never switched, which lets the next change of action skip the
		/// inertia delay.
		/// </summary>
		public float LastActionSwitchTimeSecs { get; set; }
		/// <summary>
		/// BotBrain skips any update whose predicted sim frame is not greater than this value.
		/// </summary>
		public int LastSimFrameUpdate { get; set; }

		// Common Params IDs
		public static readonly string WAIT_FOR_INTERACTION_TRANSITION = "WaitIactTrans"; 
		public static readonly string WAIT_SERVER_POS_ACK = "WaitServerPosAck";
		public static readonly string HAS_APPEARED = "HasAppeared";
		public static readonly string HAS_POS_GOAL = "HasPosGoal";
		/// <summary>
		/// This key and the three below it are not seeded in boolParams, so TryGetBool on them
		/// returns false until SetBool has been called with them.
		/// </summary>
		public static readonly string HAS_ROT_DEG_GOAL = "HasRotGoal";
		public static readonly string HAS_POS_UPDATE_SERVER = "HasPosUpdateServer";
		public static readonly string IS_NPC_DIALOGUE_ACTIVE = "NpcDialogueActive";
		public static readonly string HAS_NEW_NPC_DIALOGUE = "NpcDialogueNew";

		public static readonly string TRACKING_HANDLE = "TrackingHandle";
		public static readonly string NEXT_POS_UPDATE_TIME_SERVER = "NextPosTimeServer";
		public static readonly string POS_OFFSET_UP_DEFAULT = "PosOffsetUpDefault";
		public static readonly string POS_OFFSET_UP = "PosOffsetUp";
		public static readonly string ROT_DEG_DEFAULT = "RotDefault";
		public static readonly string ROT_DEG_CURRENT = "RotCurrent";
		public static readonly string ROT_DEG_GOAL = "RotGoal";
		/// <summary>
		/// Not seeded in floatParams, so TryGetFloat on it returns false until SetFloat stores it.
		/// </summary>
		public static readonly string DURATION = "Duration";
		public static readonly string POS_CURRENT = "PosCurrent";
		public static readonly string POS_GOAL = "PosGoal";

		public EntityType BotEntityType { get; set; }
		public IFxStateController iBotFxStateController { get; set; }
		public IDataViewerFxStateController iBotViewerFxStateController { get; set; }
		public IDataViewerEntityTransform iBotViewerXForm { get; set; }
		public InteractableData IactData { get; set; }
		public NpcDialogueAnimData NpcDialogueAnims { get; set; }

		public InteractionStateHandle CurrentInteractionState { get; set; }
		public FxState currentFxState { get; set; }
		public AnimationClip currentAnimClip { get; set; }
		/// <summary>
		/// Updated together with currentAnimClip when the animation service changes state; the NPC
		/// animation helpers compare anim data against either value.
		/// </summary>
		public int currentAnimFullPathHash { get; set; }
		public AnimationClipStateService AnimationService { get; set; }
		public CoreInterp Interpolator { get { return interp; } }
		/// <summary>
		/// Created with a random seed on first access and then reused, so every tie-break for this
		/// bot draws from one sequence.
		/// </summary>
		public RNG Rng { get { rng = rng ?? new RNG(RNG.GetRandomSeed()); return rng; } }
		public List<FixedPointy.FixVec2> PathResult { get { return pathResult; } }
		/// <summary>
		/// Prefers the viewer controller's name and falls back to a concrete FxStateController's
		/// name; trace logging filters on the result.
		/// </summary>
		public string DebugName {
			get {
				if(!iBotViewerFxStateController.IsNullOrDestroyed())
					return iBotViewerFxStateController.DebugName;
				if(iBotFxStateController is FxStateController)
					return (iBotFxStateController as FxStateController).DebugName;

				return string.Empty;
			}
		}
		public ExpirationTimer expirationTimer = new ExpirationTimer(false, -1f);

		// Custom Param Containers
		Dictionary<string, bool> boolParams = new Dictionary<string, bool>
		{
			{ WAIT_FOR_INTERACTION_TRANSITION, false },
			{ WAIT_SERVER_POS_ACK, false },
			{ HAS_APPEARED, false },
			{ HAS_POS_GOAL, false },
		};
		/// <summary>
		/// Like boolParams above, each table starts with its common keys present; Set replaces
		/// values but nothing removes keys, and Clear leaves the tables untouched.
		/// </summary>
		Dictionary<string, int> intParams = new Dictionary<string, int>
		{
			{ TRACKING_HANDLE, 0 },
		};
		Dictionary<string, float> floatParams = new Dictionary<string, float>
		{
			{ NEXT_POS_UPDATE_TIME_SERVER, 0 },
			{ POS_OFFSET_UP_DEFAULT, 0 },
			{ POS_OFFSET_UP, 0 },
			{ ROT_DEG_DEFAULT, 0 },
			{ ROT_DEG_CURRENT, 0 },
			{ ROT_DEG_GOAL, 0 },
		};

		Dictionary<string, Vector3> vectorParams = new Dictionary<string, Vector3>
		{
			{ POS_CURRENT, Vector3.zero },
			{ POS_GOAL, Vector3.zero },
		};

		public const float INTERP_DEFAULT_EPSILON = 0.1f;
		public const float INTERP_ANGLE_EPSILON = 5.0f;
		public const float POS_UPDATE_TIMEDELTA_MIN = 0.25f;
		List<FixedPointy.FixVec2> pathResult = new List<FixedPointy.FixVec2>(16);
		/// <summary>
		/// Starts with the same method and constant as the two default fields below, so calling
		/// ResetInterpolator before SetInterpolatorDefaults re-applies matching values.
		/// </summary>
		CoreInterp interp = new CoreInterp(CoreInterp.Method.Linear, 1, INTERP_DEFAULT_EPSILON);
		CoreInterp.Method defaultInterpMethod = CoreInterp.Method.Linear;
		float defaultInterpConstantValue = 1.0f;
		RNG rng; 
		/// <summary>
		/// Drops references and empties the path list in place; the parameter tables, last-action
		/// fields, interpolator and random generator keep their values.
		/// </summary>
		public void Clear() {
			BotEntityType = EntityType.None;
			iBotFxStateController = null;
			iBotViewerFxStateController = null;
			iBotViewerXForm = null;
			IactData = null;
			NpcDialogueAnims = null;
			currentAnimClip = null;
			currentAnimFullPathHash = 0;
			AnimationService = null;
			PathResult.Clear();
		}

		public void SetInterpolatorDefaults(CoreInterp.Method interpMethod, float interpConstant) {
			this.defaultInterpMethod = interpMethod;
			this.defaultInterpConstantValue = interpConstant;
		}

		public void ResetInterpolator() {
			Interpolator.Set(defaultInterpMethod, defaultInterpConstantValue);
		}

		public void SetInterpolator(CoreInterp.Method interpMethod, float interpConstant) {
			Interpolator.Set(interpMethod, interpConstant);
		}

		/// <summary>
		/// The indexer adds an unknown id instead of rejecting it, and TryGet returns false only
		/// for ids that were never seeded or set.
		/// </summary>
		public void SetBool(string id, bool value) { boolParams[id] = value; }
		public bool TryGetBool(string id, out bool value) { return boolParams.TryGetValue(id, out value); }

		public void SetInt(string id, int value) { intParams[id] = value; }
		public bool TryGetInt(string id, out int value) { return intParams.TryGetValue(id, out value); }

		public void SetFloat(string id, float value) { floatParams[id] = value; }
		public bool TryGetFloat(string id, out float value) { return floatParams.TryGetValue(id, out value); }

		public void SetVector(string id, Vector3 value) { vectorParams[id] = value; }
		public bool TryGetVector(string id, out Vector3 value) { return vectorParams.TryGetValue(id, out value); }
	}
}
