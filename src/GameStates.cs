/*
 * Encodes game states as integers where each main state sits between its transitions: remainder 0
 * modulo 3 is a transition in, remainder 1 the main state and remainder 2 the transition out, so a
 * main state at 4 has 3 and 5 around it. GameStateAndParams pairs a state with a GameStateParams
 * subclass, and its equality and hashing defer to the params' own overrides. Callers that receive
 * the abstract params recover the concrete type through Cast, which logs and returns null on a
 * mismatch.
 */
using System;
using System.Collections.Generic;

namespace LansaLix
{
    public static class GameStateExtensions
    {
        /// <summary>
        /// The lookups below read this cache by position, so its entries must line up with the
        /// enum's integer values for a neighbour to come back as the matching state.
        /// </summary>
        private static EnumValuesCache<GameState> GameStateValues = new EnumValuesCache<GameState>();

        public static bool IsTransitionIn(this GameState gameState)
        {
            // None is excluded explicitly, so it is never classed as a transition, whatever its
            // numeric value.
            if (gameState == GameState.None)
            {
                return false;
            }

            // Example: 3 % 3 == 0 makes 3 a transition in; 4 % 3 == 1 makes 4 a main state.
            return ((int)gameState % 3) == 0;
        }

        public static bool IsTransitionOut(this GameState gameState)
        {
            if (gameState == GameState.None)
            {
                return false;
            }

            // Example: 5 % 3 == 2 makes 5 a transition out, belonging to the main state at 4.
            return ((int)gameState % 3) == 2;
        }

        public static bool IsTransition(this GameState gameState)
        {
            return gameState.IsTransitionIn() || gameState.IsTransitionOut();
        }

        public static GameState GetMainState(this GameState gameState)
        {
            if (gameState.IsTransitionIn())
            {
                // A transition in comes just before its main state, so 3 maps to 4.
                return GameStateValues[((int)gameState) + 1].value;
            }
            else if (gameState.IsTransitionOut())
            {
                // A transition out comes just after its main state, so 5 maps to 4; main states
                // and None fall through unchanged.
                return GameStateValues[((int)gameState) - 1].value;
            }

            return gameState;
        }

        public static GameState GetTransitionIn(this GameState gameState)
        {
            // Normalizes first, so 3, 4 and 5 all return 3; for None the lookup uses None's own
            // value minus one.
            return GameStateValues[((int)gameState.GetMainState()) - 1].value;
        }

        public static GameState GetTransitionOut(this GameState gameState)
        {
            // Mirror of GetTransitionIn: 3, 4 and 5 all return 5.
            return GameStateValues[((int)gameState.GetMainState()) + 1].value;
        }
    }

    /// <summary>
    /// Immutable pairing of a state with its parameters; two pairs built from separate but equal
    /// params objects compare equal.
    /// </summary>
    public struct GameStateAndParams
    {
        public static readonly GameStateAndParams None = new GameStateAndParams(GameState.None, GameStateParamsNone.ImmutableInst);
        public static readonly GameStateAndParams Init = new GameStateAndParams(GameState.Init, GameStateParamsNone.ImmutableInst);

        public readonly GameState gameState;
        public readonly GameStateParams gameStateParams;

        public GameStateAndParams(GameState gameState, GameStateParams gameStateParams)
        {
            this.gameState = gameState;
            this.gameStateParams = gameStateParams;
        }

        public static bool operator ==(GameStateAndParams lhs, GameStateAndParams rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(GameStateAndParams lhs, GameStateAndParams rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GameStateAndParams))
            {
                return false;
            }

            GameStateAndParams other = (GameStateAndParams)obj;
            // The default comparer treats two null params as equal and otherwise calls the params
            // type's Equals override.
            return this.gameState == other.gameState && EqualityComparer<GameStateParams>.Default.Equals(this.gameStateParams, other.gameStateParams);
        }

        public override int GetHashCode()
        {
            // Multiply-and-add hash combination; the int arithmetic wraps on overflow in the
            // default unchecked context.
            int hashCode = -727442042;
            hashCode = hashCode * -1521134295 + this.gameState.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<GameStateParams>.Default.GetHashCode(this.gameStateParams);
            return hashCode;
        }

        public override string ToString()
        {
            // GameStateParamsNone prints as just the state name; any other params' ToString is
            // appended in parentheses after a space.
            string paramsDesc = this.gameStateParams is GameStateParamsNone ? string.Empty : string.Format(" ({0})", this.gameStateParams);
            return string.Format("{0}{1}", this.gameState, paramsDesc);
        }
    }

    public abstract class GameStateParams
    {
        /// <summary>
        /// The protected constructor means only subclasses can be instantiated.
        /// </summary>
        protected GameStateParams() { }
    }

    public sealed class GameStateParamsNone : GameStateParams
    {
        /// <summary>
        /// Equals accepts any GameStateParamsNone and the hash is constant, so separate instances
        /// still compare equal to this one.
        /// </summary>
        public static readonly GameStateParamsNone ImmutableInst = new GameStateParamsNone();

        public override bool Equals(object obj)
        {
            return obj is GameStateParamsNone;
        }

        public override int GetHashCode()
        {
            return -1546741892;
        }

        public override string ToString()
        {
            return "None";
        }
    }

    public sealed class GameStateParamsPlacement : GameStateParams
    {
        public readonly string ipAddress;
        public readonly int port;
        public readonly string playerSessionId;
        public readonly string gameSessionId;
        public readonly bool isOfflineSoloRun;

        public GameStateParamsPlacement(string ipAddress, int port, string playerSessionId, string gameSessionId, bool isOfflineSoloRun)
        {
            this.ipAddress = ipAddress;
            this.port = port;
            this.playerSessionId = playerSessionId;
            this.gameSessionId = gameSessionId;
            this.isOfflineSoloRun = isOfflineSoloRun;
        }

        /// <summary>
        /// Value equality over all five fields, with strings compared by content; the hash combines
        /// the same fields, so equal instances hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var param = obj as GameStateParamsPlacement;
            return param != null &&
                   ipAddress == param.ipAddress &&
                   port == param.port &&
                   playerSessionId == param.playerSessionId &&
                   gameSessionId == param.gameSessionId &&
                   isOfflineSoloRun == param.isOfflineSoloRun;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ipAddress, port, playerSessionId, gameSessionId, isOfflineSoloRun);
        }

        public override string ToString()
        {
            // The region comes from the game session id; a null or empty result becomes
            // "unknown-region", giving text shaped region:address:port.
            var regionCode = LoadWorldSystemHelper.GetRegionCodeFromGameSessionId(this.gameSessionId);
            if (string.IsNullOrEmpty(regionCode))
            {
                regionCode = "unknown-region";
            }

            return $"{regionCode}:{ipAddress}:{port}";
        }
    }

    public sealed class GameStateParamsLoginQueue : GameStateParams
    {
        public readonly LansaLix.Ares.Networking.GameParameter[] gameParameters;

        /// <summary>
        /// This field and isFirstRun stay writable after construction; changing them changes this
        /// object's equality and hash, even while it sits inside a GameStateAndParams.
        /// </summary>
        public string[] partyMemberPlayerIds;

        public bool isFirstRun;

        public GameStateParamsLoginQueue(LansaLix.Ares.Networking.GameParameter[] gameParameters, string[] partyMemberPlayerIds, bool isFirstRun)
        {
            this.gameParameters = gameParameters;
            this.partyMemberPlayerIds = partyMemberPlayerIds;
            this.isFirstRun = isFirstRun;
        }

        public override bool Equals(object obj)
        {
            var param = obj as GameStateParamsLoginQueue;
            // Arrays are compared and hashed by reference, not content, so instances built from
            // different arrays with identical contents are unequal.
            return param != null &&
                   EqualityComparer<LansaLix.Ares.Networking.GameParameter[]>.Default.Equals(gameParameters, param.gameParameters) &&
                   EqualityComparer<string[]>.Default.Equals(partyMemberPlayerIds, param.partyMemberPlayerIds) &&
                   isFirstRun == param.isFirstRun;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(gameParameters, partyMemberPlayerIds, isFirstRun);
        }

        public override string ToString()
        {
            // World shows as "NONE" when the parameter lookup or its value is null; a null party
            // list prints as "null".
            var worldString = LansaLix.Ares.Networking.GameParametersExtensions.GetParameter(this.gameParameters, Ares.Networking.GameParameterKey.World)?.value ?? "NONE";
            return $"World: {worldString}, first run: {this.isFirstRun}, partyMemberPlayerIds: {(this.partyMemberPlayerIds != null ? string.Join(',', this.partyMemberPlayerIds) : "null")}";
        }
    }

    public sealed class GameStateParamsError : GameStateParams
    {
        public readonly DialogType dialogType;
        public readonly bool shouldExit;
        public readonly bool allowGoingDirectlyBackToGame;
        /// <summary>
        /// Compared in Equals by delegate equality, which matches on target and method.
        /// </summary>
        public readonly System.Action<ErrorScreen.Components> button1Callback;
        public readonly (string placeholderId, int value)? intParam;
        public readonly (string placeholderId, string value)? stringParam;
        public readonly SimpleDialogScreenVisual.OpenParams optionalDialogParamsOverride;

        public GameStateParamsError(DialogType dialogType, bool shouldExit = false, bool allowGoingDirectlyBackToGame = false, System.Action<ErrorScreen.Components> button1Callback = null, (string placeholderId, int value)? intParam = null, (string placeholderId, string value)? stringParam = null, SimpleDialogScreenVisual.OpenParams setOptionalDialogParamsOverride = null)
        {
            this.dialogType = dialogType;
            this.shouldExit = shouldExit;
            this.allowGoingDirectlyBackToGame = allowGoingDirectlyBackToGame;
            this.button1Callback = button1Callback;
            this.intParam = intParam;
            this.stringParam = stringParam;
            this.optionalDialogParamsOverride = setOptionalDialogParamsOverride;
        }

        public override bool Equals(object obj)
        {
            var param = obj as GameStateParamsError;
            // Nullable tuples compare by presence and then by component; the dialog override
            // compares through its own Equals.
            return param != null &&
                   dialogType == param.dialogType &&
                   shouldExit == param.shouldExit &&
                   allowGoingDirectlyBackToGame == param.allowGoingDirectlyBackToGame &&
                   EqualityComparer<System.Action<ErrorScreen.Components>>.Default.Equals(button1Callback, param.button1Callback) &&
                   EqualityComparer<(string placeholderId, int value)?>.Default.Equals(intParam, param.intParam) &&
                   EqualityComparer<(string placeholderId, string value)?>.Default.Equals(stringParam, param.stringParam) &&
                   EqualityComparer<SimpleDialogScreenVisual.OpenParams>.Default.Equals(optionalDialogParamsOverride, param.optionalDialogParamsOverride);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(dialogType, shouldExit, allowGoingDirectlyBackToGame, button1Callback, intParam, stringParam, optionalDialogParamsOverride);
        }

        public override string ToString()
        {
            // Only the dialog type is printed, so errors differing in other fields produce the
            // same text.
            return $"GameStateParamsError:{dialogType.ToString()}";
        }
    }

    public static class GameStateParamsExtensions
    {
        public static T Cast<T>(this GameStateParams gameStateParams) where T : GameStateParams
        {
            T result = gameStateParams as T;

            // A failed as-cast, null input included, is logged under the UI flow group and null is
            // still returned, so callers must check the result.
            if (result == null)
            {
                Log.Error(LogGroups.UIFlow, $"Can't cast GameStateParams {gameStateParams?.GetType().Name ?? "null"} to {typeof(T).Name}");
            }

            return result;
        }
    }
}
