/*
 * Wraps the backend's party endpoints. Each public method builds a route under "party" from fields
 * of its request object and packs it into RequestParams with the core flag, an optional body and a
 * completion lambda. It then hands the request to the shared IHttpRequest with a chosen verb.
 * Methods that return a party deserialize the JSON into PartyWrapper only when the result
 * succeeded, and otherwise pass null. CreateParty, RemovePartyMember, KickPartyMember and
 * ChangeParty also report the affected player's party id through the delegate given at
 * construction, before the caller's callback runs.
 */
using System;
using JetBrains.Annotations;
using LansaLix.Logging;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// Gives interface for communicating with server
	/// </summary>
	public sealed class BackendPartyService : BackendServiceBase
	{
		/// <summary>
		/// First segment of every route built in this class, so all calls here land under "party".
		/// </summary>
		protected override string BaseResource => "party";
		/// <summary>
		/// Copied into the isCore flag of each request this class builds.
		/// </summary>
		protected override	 bool IsCore     => true;

		/// <summary>
		/// Receives the player id taken from the request and the party id taken from the
		/// deserialized response.
		/// </summary>
		public delegate void OnSetPartyId( string playerId, string partyId );
		
		/// <summary>
		/// Set once by the constructor. Every call uses ?.Invoke, so passing null simply turns off
		/// party id notifications.
		/// </summary>
		readonly	 OnSetPartyId onSetPartyId;
		
		public BackendPartyService( IHttpRequest httpRequest, OnSetPartyId setOnSetPartyId ) : base( httpRequest )
		{
			onSetPartyId = setOnSetPartyId;
		}
		
		#region CreateParty

		/// <summary>
		/// Shared request shape for several calls. Which fields matter depends on the method:
		/// partyId, playerId and characterId feed routes, and the whole object is sent as the body
		/// by CreateParty, ChangeParty, the active run calls and ModifyPartyMetadata. Unset fields
		/// default to empty strings, zero and false.
		/// </summary>
		[Serializable]
		public sealed class PartyRequestData
		{
			public string  partyId  		 = "";
			public string  newPartyId        = "";
			public string  playerId          = "";
			public string  characterId       = "";
			public string  characterDisplayName       = "";
			public int     maxPlayerCount    = 0;
			public string  gameSessionIdCapacityCheck       = "";
			public string  gameSessionId       = "";
			public bool    dueToInactivity      = false;
			public int     rankedModeDifficultyLevel = 0;
		}
		
		/// <summary>
		/// Body for ModifyRankedModeDifficultyLevelOverride. Its partyId also forms the route.
		/// </summary>
		[Serializable]
		public sealed class PartyDifficultyLevelOverrideRequestData
		{
			public string partyId = "";
			public string optionalChallengeRunDataGuid = "";
			public int rankedModeDifficultyLevelOverride = 0;
		}

		[Serializable]
		public sealed class PartyNameRequestData
		{
			public string partyId = "";
			public string name   = "";
		}
		
		/// <summary>
		/// partyId and playerId form the kick route. The whole object is also posted, so the leader
		/// id and character id reach the server only in the body.
		/// </summary>
		[Serializable]
		public sealed class KickPartyMemberRequestData
		{
			public string partyId          = "";
			public string partyLeaderPlayerId     = "";
			public string playerId         = "";
			public string characterId      = "";
		}
		
		[Serializable]
		public sealed class AssignNewPartyLeaderRequestData
		{
			public string   partyId          = "";
			/// <summary>
			/// Defaults to an empty array, so an unfilled request still sends a list rather than
			/// null.
			/// </summary>
			public string[] excludePlayerIds = Array.Empty<string>();
		}

		[Serializable]
		public sealed class MatchmakingCriteria
		{
			public string                        playerId               = "";
			/// <summary>
			/// Has no initializer, so an unset pool is the enum's default value. The party size
			/// below defaults to Two.
			/// </summary>
			public PartySystem.State.MatchmakingPool matchmakingPools;
			public PartySystem.State.MatchmakingPartySize matchmakingPartySizes = PartySystem.State.MatchmakingPartySize.Two;
			public int                           multiplayerRank        = 0;
		}

		[Serializable]
		public sealed class AddToMatchmakingPoolsRequestData
		{
			/// <summary>
			/// Created up front so AddToMatchmakingPools can read matchmakingCriteria.playerId for
			/// its route on a freshly made request.
			/// </summary>
			public MatchmakingCriteria matchmakingCriteria = new MatchmakingCriteria();
		}

		[Serializable]
		public sealed class PingMatchmakingRequestData
		{
			public string playerId = "";	
		}

		/// <summary>
		/// Body for RespondToMatchmakingMatchFound. Its playerId also forms the route.
		/// </summary>
		[Serializable]
		public sealed class MatchmakingResponseRequestData
		{
			public string                     playerId = "";
			public string                     partyId = "";
			public bool                       isJoining;
			public string                     matchId = "";
			public PartySystem.State.MatchmakingPool matchmakingPool;
		}
		
		public void CreateParty(PartyRequestData requestData, Action<RequestResult, PartyWrapper> onComplete)
		{
			// BaseResource is the constant "party" here, so a new party is posted to the bare
			// collection route "party".
			string route = BaseResource ?? "";
			
			RequestParams requestParams = new RequestParams()
			{
				isCore   = this.IsCore,
				route    = route,
				body     = requestData,
				onComplete = (result, json ) =>
				{
					PartyWrapper wrapper = null;
					if ( result.Success )
					{
						wrapper = JsonSerializerShared.Deserialize<PartyWrapper>( json );
						// Runs before onComplete, so whatever the delegate updates is already in
						// place when the caller's callback sees the new party.
						onSetPartyId?.Invoke( requestData.playerId, wrapper.partyId );
					}
					// On failure the wrapper stays null, but the callback still runs with the
					// failed result.
					onComplete?.Invoke( result, wrapper );
				}
			};
			this.HttpRequest.Post(requestParams);
		}

		#endregion
		
		#region RemovePartyMember
		/// <summary>
		/// Sends a DELETE with no body. With partyId "p1", playerId "u1" and characterId "c1", the
		/// route is "party/p1/members/u1/c1". An empty characterId leaves a trailing slash:
		/// "party/p1/members/u1/".
		/// </summary>
		public void RemovePartyMember( PartyRequestData requestData, Action<RequestResult, PartyWrapper> onComplete )
		{
			string route = $"{BaseResource}/{requestData.partyId}/members/{requestData.playerId}/{requestData.characterId}";
			
			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				onComplete = (result, json ) =>
				{
					PartyWrapper wrapper = null;
					if ( result.Success )
					{
						wrapper = JsonSerializerShared.Deserialize<PartyWrapper>( json );
						
						// Reports the removed player's party id exactly as the server returns it.
						onSetPartyId?.Invoke( requestData.playerId, wrapper.partyId );
					}
					
					onComplete?.Invoke( result, wrapper );
				}
			};
			this.HttpRequest.Delete(requestParams);
		}
		#endregion

		#region KickPartyMember
		public void KickPartyMember( KickPartyMemberRequestData requestData, Action<RequestResult, PartyWrapper> onComplete )
		{
			// With partyId "p1" and playerId "u2", the route is "party/p1/members/u2/kick".
			string route = BaseResource + "/" + requestData.partyId + "/members/" + requestData.playerId + "/kick";
			
			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				body      = requestData,
				onComplete = (result, json ) =>
				{
					PartyWrapper wrapper = null;
					if ( result.Success )
					{
						wrapper = JsonSerializerShared.Deserialize<PartyWrapper>( json );
						
						// The id reported is requestData.playerId, which is the kicked member, not
						// partyLeaderPlayerId.
						onSetPartyId?.Invoke( requestData.playerId, wrapper.partyId );
					}
					onComplete?.Invoke( result, wrapper );
				}
			};
			this.HttpRequest.Post(requestParams);
		}
		#endregion
		
		
		#region AssignNewPartyLeader
		/// <summary>
		/// Posts the exclusion list to "party/{partyId}/leader". The response JSON is ignored and
		/// only the result is forwarded.
		/// </summary>
		public void AssignNewPartyLeader( AssignNewPartyLeaderRequestData requestData, Action<RequestResult> onComplete )
		{
			string route = BaseResource + "/" + requestData.partyId + "/leader";
			
			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				body      = requestData,
				onComplete = (result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post(requestParams);
		}
		#endregion
		
		#region ChangePartyMembers
		public void ChangeParty( PartyRequestData requestData, Action<RequestResult, PartyWrapper> onComplete )
		{
			// PUT to "party/{partyId}/change/{playerId}". Other fields, such as newPartyId, travel
			// only in the body.
			string route = BaseResource + "/" + requestData.partyId + "/change/" + requestData.playerId;
			
			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				body      = requestData,
				onComplete = (result, json ) =>
				{
					PartyWrapper wrapper = null;
					if ( result.Success )
					{
						wrapper = JsonSerializerShared.Deserialize<PartyWrapper>( json );
						onSetPartyId?.Invoke( requestData.playerId, wrapper.partyId );
					}
					onComplete?.Invoke( result, wrapper );
				}
			};
			this.HttpRequest.Put(requestParams);
		}
		#endregion
		
		#region GetParty
		/// <summary>
		/// Reads a party by id with a GET and no body. Unlike the calls that change membership, it
		/// does not invoke the party id delegate.
		/// </summary>
		public void GetParty( PartyRequestData requestData, Action<RequestResult, PartyWrapper> onComplete )
		{
			string route = BaseResource + "/" + requestData.partyId;

			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				onComplete = (result, json ) => 
				{
					PartyWrapper wrapper = null;
					if ( result.Success )
					{
						wrapper = JsonSerializerShared.Deserialize<PartyWrapper>( json );
					}
					onComplete?.Invoke( result, wrapper );
				}
			};
			this.HttpRequest.Get(requestParams);
		}
		#endregion

		#region ActiveRuns
		/// <summary>
		/// maxAttempts is passed through to the request and defaults to 1. Calls without this
		/// parameter leave RequestParams at its own default.
		/// </summary>
		public void SetPartyActiveRun( PartyRequestData requestData, int maxAttempts = 1, Action<RequestResult> onComplete = null )
		{
			string route = BaseResource + "/" + requestData.partyId + "/activerun";

			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				maxAttempts = maxAttempts,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Put( requestParams );
		}			

		/// <summary>
		/// Targets the same "/activerun" route as SetPartyActiveRun, but uses POST instead of PUT,
		/// so the verb alone distinguishes setting from deleting.
		/// </summary>
		public void DeletePartyActiveRun( PartyRequestData requestData, int maxAttempts = 1, Action<RequestResult> onComplete = null )
		{
			string route = BaseResource + "/" + requestData.partyId + "/activerun";

			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				maxAttempts = maxAttempts,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post( requestParams );
		}
		#endregion
		
		#region Ranks
		/// <summary>
		/// Posts the override to "party/{partyId}/rank" and forwards only the result.
		/// </summary>
		public void ModifyRankedModeDifficultyLevelOverride( PartyDifficultyLevelOverrideRequestData requestData, Action<RequestResult> onComplete = null )
		{
			string route = BaseResource + "/" + requestData.partyId + "/rank";

			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post( requestParams );
		}		
		#endregion

		#region Metadata
		/// <summary>
		/// Posts to "party/{partyId}", the same route GetParty reads with GET.
		/// </summary>
		public void ModifyPartyMetadata( PartyRequestData requestData, Action<RequestResult> onComplete = null )
		{
			string route = BaseResource + "/" + requestData.partyId;

			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post( requestParams );		
		}

		/// <summary>
		/// Posts the name to "party/{partyId}/name". The party id appears both in the route and in
		/// the body.
		/// </summary>
		public void SetPartyName( PartyNameRequestData requestData, Action<RequestResult> onComplete = null )
		{
			string route = BaseResource + "/" + requestData.partyId + "/name";

			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post( requestParams );		
		}
		#endregion
		
		#region Matchmaking
		public void AddToMatchmakingPools( AddToMatchmakingPoolsRequestData requestData, Action<RequestResult> onComplete = null )
		{
			// The player id comes from the nested criteria, not from a top-level field.
			string route = BaseResource + "/matchmaking/" + requestData.matchmakingCriteria.playerId;
			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post( requestParams );
		}

		public void PingMatchmaking( PingMatchmakingRequestData requestData, Action<RequestResult> onComplete = null )
		{
			// The route is fixed, so the player is identified only by the body.
			string route = BaseResource + "/matchmaking/ping";
			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Post( requestParams );
		}

		public void RespondToMatchmakingMatchFound( MatchmakingResponseRequestData requestData, Action<RequestResult> onComplete = null )
		{
			// Uses the same "party/matchmaking/{playerId}" route shape as AddToMatchmakingPools,
			// but with PUT instead of POST.
			string route = BaseResource + "/matchmaking/" + requestData.playerId;
			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				body        = requestData,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Put( requestParams );
		}

		public void DeleteFromMatchmakingPools( string playerId, string pool, string lastMatchId, Action<RequestResult> onComplete = null )
		{
			// The raw strings are joined with no escaping. For example, playerId "u1", pool
			// "poolA" and lastMatchId "m9" give "party/matchmaking/u1/poolA/m9".
			string route = BaseResource + "/matchmaking/" + playerId + "/" + pool + "/" + lastMatchId;
			RequestParams requestParams = new RequestParams()
			{
				isCore      = this.IsCore,
				route       = route,
				onComplete  = ( result, json ) =>
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Delete( requestParams );
		}
		#endregion
	}
}
