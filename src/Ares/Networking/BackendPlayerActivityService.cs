/*
 * Wraps the backend's player activity endpoints under "players". A shared helper builds either a
 * player route or a player-character route and appends an endpoint suffix. Each method sends a
 * GET, PUT or DELETE through IHttpRequest and forwards the result to its callback. Only
 * GetPlayerActivity reads the response body, which it unwraps from ActivityWrapper.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using LansaLix.Logging;

namespace LansaLix.Ares.Networking
{
	/// <summary>
	/// Gives interface for communicating with server
	/// </summary>
	public sealed class BackendPlayerActivityService : BackendServiceBase
	{
		/// <summary>
		/// Static, so one builder serves every instance. GetPlayerCharacterRoute clears it at the
		/// start of each call before appending.
		/// </summary>
		private static readonly StringBuilder sb = new StringBuilder();

		protected override string BaseResource			=> "players";

		protected override bool IsCore  => true;


		public BackendPlayerActivityService(IHttpRequest httpRequest) : base(httpRequest)
		{
		}

		/// <summary>
		/// With playerId "u1", characterId "c1" and append "/activity", the route is
		/// "players/u1/characters/c1/activity". An empty characterId gives "players/u1/activity".
		/// </summary>
		private string GetPlayerCharacterRoute( BackendPlayerService.PlayerRequestData requestData, string append = "" )
		{
			sb.Clear();
			sb.Append( BaseResource + "/" + requestData.playerId );

			if (!string.IsNullOrEmpty(requestData.characterId))
			{
				sb.Append( "/characters/" + requestData.characterId );
			}

			if ( !string.IsNullOrEmpty(append))
			{
				sb.Append( append );
			}

			return sb.ToString();
		}

		public void GetPlayerActivity( BackendPlayerService.PlayerRequestData requestData, Action<RequestResult, Activity> onComplete )
		{
			string route = GetPlayerCharacterRoute( requestData, "/activity" );

			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				onComplete = (result, json ) => 
				{
					ActivityWrapper wrapper = null;
					if ( result.Success )
					{
						wrapper = JsonSerializerShared.Deserialize<ActivityWrapper>( json );
					}
					// The callback receives null when the request fails or the wrapper is missing,
					// and the unwrapped activity otherwise.
					onComplete?.Invoke( result, wrapper != null ? wrapper.activity : null );
				}
			};
			this.HttpRequest.Get(requestParams);
		}	
		
		/// <summary>
		/// Sends the given Activity object as the body. requestData only shapes the route.
		/// </summary>
		public void SavePlayerActivity( BackendPlayerService.PlayerRequestData requestData, Activity activity, int maxAttempts = 1, Action<RequestResult> onComplete = null )
		{
			string route = GetPlayerCharacterRoute( requestData, "/activity" );

			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				maxAttempts = maxAttempts,
				route     = route,
				body      = activity,
				onComplete = (result, json ) => 
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Put(requestParams);
		}		
		
		public void ClearPlayerActivity( BackendPlayerService.PlayerRequestData requestData, string serverInstanceId, int maxAttempts = 1, Action<RequestResult> onComplete = null )
		{
			string variable = "/activity";
			// A non-empty serverInstanceId narrows the delete: "s1" yields the suffix
			// "/activity/s1".
			if ( !string.IsNullOrEmpty(serverInstanceId) )
			{
				variable = variable + "/" + serverInstanceId;
			}

			string route = GetPlayerCharacterRoute( requestData, variable );

			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				maxAttempts = maxAttempts,
				route     = route,
				onComplete = (result, json ) => 
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Delete(requestParams);
		}	
				
		/// <summary>
		/// Sends a PUT with no body to the "/activityreset" suffix on the player or character
		/// route.
		/// </summary>
		public void ResetPlayerActivity( BackendPlayerService.PlayerRequestData requestData, string serverInstanceId, Action<RequestResult> onComplete)
		{
			string variable = "/activityreset";

			string route = GetPlayerCharacterRoute( requestData, variable );

			RequestParams requestParams = new RequestParams()
			{
				isCore    = this.IsCore,
				route     = route,
				onComplete = (result, json ) => 
				{
					onComplete?.Invoke( result );
				}
			};
			this.HttpRequest.Put(requestParams);
		}	
	}
}
