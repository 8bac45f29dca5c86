/*
 * Client for the store endpoints. Each public method builds a route from the "store" prefix and
 * packs it into RequestParams with the core flag and, for posts, the request object. It then hands
 * the RequestParams to the shared transport. Results come back only through the caller's callback,
 * which always gets the RequestResult. Where a payload is expected, the callback also gets the
 * deserialized object, or null when the request did not succeed. The nested classes are plain
 * request shapes with empty-string and empty-array defaults.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.Networking
{
	public sealed class BackendStoreService : BackendServiceBase
	{
		public sealed class GetIapItemsRequestData
		{
			public string playerId = "";
		}

		public sealed class InitializeIapTransactionRequestData
		{
			public int    itemCode;
			public string playerId = "";
			public string language = "";
		}

		public sealed class FinalizeIapTransactionRequestData
		{
			public ulong orderId;
			public bool  authorized;
			public string playerId = "";
		}

		public sealed class ExecuteCosmeticTransactionRequestData
		{
			public string playerId = "";
			public string itemId   = "";
		}

		public sealed class CosmeticCheatOwnAllRequestData
		{
			public string playerId = "";
		}

		public sealed class GrantItemsRequest
		{
			public string   playerId        = "";
			public string   grantId         = "";
			/// <summary>
			/// Empty arrays rather than null, so a request that grants nothing serializes with
			/// empty lists.
			/// </summary>
			public int[]    iapItemCodes     = new int[0];
			public string[] cosmeticItemIds = new string[0];
		}

		public sealed class AddScheduledCosmeticSetRequest
		{
			public DateTime targetDate       = DateTime.MinValue;
			public string   cosmeticSetGuid = "";
		}

		public sealed class DeleteScheduledCosmeticSetRequest
		{
			public int    dailyId;
			public string cosmeticSetGuid = "";
		}

		public sealed class UpdateCosmeticItemRequest
		{
			public int    discountedCurrencyCost;
			public string id = "";
		}

		public sealed class GetCosmeticStoreItemsRequestData
		{
			public string id = "";
		}

		public sealed class GrantPremiumCurrencyRequestData
		{
			public int    amount;
			public string playerId = "";
		}
		
		public sealed class GrantCosmeticRequestData
		{
			public string playerId      = "";
			public string cosmeticId    = "";
			public string battlePassId  = "";
		}
		
		public sealed class SavePromoCodeCampaignRequestData
		{
			/// <summary>
			/// Starts with a new campaign object rather than null.
			/// </summary>
			public PromoCodeCampaign promoCodeCampaign = new PromoCodeCampaign();
		}
		
		public sealed class GeneratePromoCodeCampaignCodesRequestData
		{
			public int promoCodeCampaignId;
			public int codeCount;
		}
		
		public class SetPromoCodeCampaignCodeRequestData
		{
			public int    promoCodeCampaignId;
			public string customCode = "";
		}

		public sealed class ClaimPromoCodeCampaignCodeRequestData
		{
			public string playerId = "";
			public string promoCodeCampaignCode = "";
		}
		
		public sealed class GetIapReportRequestData
		{
			/// <summary>
			/// The defaults span the whole DateTime range, from MinValue to MaxValue, when a caller
			/// sets no bounds.
			/// </summary>
			public DateTime startDateUtc = DateTime.MinValue;
			public DateTime endDateUtc = DateTime.MaxValue;
			public string playerId = "";
		}

		public sealed class CheckForExtraContentRequestData
		{
			public string playerId = "";
		}

		/// <summary>
		/// Every route below starts with this prefix; for example, the init call posts to
		/// "store/iapinit".
		/// </summary>
		protected override string BaseResource => "store";
		/// <summary>
		/// Passed as isCore in every RequestParams this class builds.
		/// </summary>
		protected override bool IsCore => true;

		public BackendStoreService(IHttpRequest httpRequest) : base(httpRequest) { }

		/// <summary>
		/// Sends a GET with the player id appended to the path as-is: playerId "p1" gives
		/// "store/iapitems/p1", and an empty id yields "store/iapitems/".
		/// </summary>
		public void GetIapItems(GetIapItemsRequestData requestData, Action<RequestResult, IapWrapper> onComplete)
		{
			string          route   = BaseResource + "/iapitems/" + requestData.playerId;
			RequestParams requestParams = new RequestParams
				{ isCore = IsCore, route = route, onComplete = (result, json) =>
				{
					IapWrapper iapWrapper = null;
					// The body is parsed only on success; on failure the callback receives a null
					// wrapper along with the result.
					if (result.Success)
					{
						iapWrapper = JsonSerializerShared.Deserialize<IapWrapper>(json);
					}

					// The null-conditional call lets a caller pass no callback and still send the
					// request.
					onComplete?.Invoke(result, iapWrapper);
				} };
			HttpRequest.Get(requestParams);
		}

		/// <summary>
		/// Posts the request object as the body and reports only the RequestResult; any response
		/// text is ignored.
		/// </summary>
		public void InitializeIapTransaction(
			InitializeIapTransactionRequestData requestData,
			Action<RequestResult>               onComplete)
		{
			string route = BaseResource + "/iapinit";
			RequestParams requestParams =
				new RequestParams
				{
					isCore     = IsCore,
					route      = route,
					body       = requestData,
					onComplete = (result, json) => { onComplete?.Invoke(result); }
				};
			HttpRequest.Post(requestParams);
		}

		/// <summary>
		/// Posts the order id, authorization flag and player id. On success it parses the response
		/// into a FinalizedIapTransaction; otherwise it passes null.
		/// </summary>
		public void FinalizeIapTransaction(FinalizeIapTransactionRequestData requestData, Action<RequestResult, FinalizedIapTransaction> onComplete)
		{
			string route = BaseResource + "/iapfinalize";
			RequestParams requestParams =
				new RequestParams
				{
					isCore     = IsCore,
					route      = route,
					body       = requestData,
					onComplete = (result, json) =>
					{
						FinalizedIapTransaction finalizeResult = null;
						if (result.Success)
						{
							finalizeResult = JsonSerializerShared.Deserialize<FinalizedIapTransaction>(json);
						}

						onComplete?.Invoke(result, finalizeResult);
					}
				};
			HttpRequest.Post(requestParams);
		}

		/// <summary>
		/// Posts the player and item id; the callback receives only the result.
		/// </summary>
		public void ExecuteCosmeticTransaction(ExecuteCosmeticTransactionRequestData requestData, Action<RequestResult> onComplete)
		{
			string route = BaseResource + "/cosmeticbuy";
			RequestParams requestParams =
				new RequestParams
				{
					isCore     = IsCore,
					route      = route,
					body       = requestData,
					onComplete = (result, json) => { onComplete?.Invoke(result); }
				};
			HttpRequest.Post(requestParams);
		}

		/// <summary>
		/// Posts the grant request to "store/rewards" and reports only the result.
		/// </summary>
		public void GrantRewards(GrantItemsRequest requestData, Action<RequestResult> onComplete)
		{
			string route = BaseResource + "/rewards";
			RequestParams requestParams =
				new RequestParams
				{
					isCore     = IsCore,
					route      = route,
					body       = requestData,
					onComplete = (result, json) => { onComplete?.Invoke(result); }
				};
			HttpRequest.Post(requestParams);
		}


		/// <summary>
		/// Takes no request data: it sends a GET to the fixed route "store/daily" and parses a
		/// CosmeticSetsWrapper only on success.
		/// </summary>
		public void GetDailyCosmeticSets(Action<RequestResult, CosmeticSetsWrapper> onComplete)
		{
			string route = BaseResource + "/daily";
			RequestParams requestParams = new RequestParams
				{ isCore = IsCore
				, route = route
				, onComplete = (result, json) =>
				{
					CosmeticSetsWrapper wrapper = null;
					if (result.Success)
					{
						wrapper = JsonSerializerShared.Deserialize<CosmeticSetsWrapper>(json);
					}onComplete?.Invoke(result, wrapper);
				} 
				};
			HttpRequest.Get(requestParams);
		}

		/// <summary>
		/// Posts the player id and code text; on success the response is parsed as a
		/// PromoCodeCampaign, else null is passed.
		/// </summary>
		public void ClaimPromoCodeCampaignCode(ClaimPromoCodeCampaignCodeRequestData requestData, Action<RequestResult, PromoCodeCampaign> onComplete)
		{
			string          route   = BaseResource + "/claimpromocode";
			RequestParams requestParams = new RequestParams
				{ isCore     = IsCore
				, route      = route
				, body       = requestData
				, onComplete = (result, json) =>
					{
						PromoCodeCampaign campaign = null;
						if (result.Success)
						{
							campaign = JsonSerializerShared.Deserialize<PromoCodeCampaign>(json);
						}

						onComplete?.Invoke(result, campaign);
					}
				};
			HttpRequest.Post(requestParams);
		}

		/// <summary>
		/// Posts the player id in the body, not in the path as GetIapItems does, to
		/// "store/contentcheck". It parses an ExtraContentWrapper on success.
		/// </summary>
		public void CheckForExtraContent(CheckForExtraContentRequestData requestData, Action<RequestResult, ExtraContentWrapper> onComplete)
		{
			string route = BaseResource + "/contentcheck";
			RequestParams requestParams =
				new RequestParams
				{ isCore     = IsCore
				, route      = route
				, body       = requestData
				, onComplete = (result, json) =>
					{
						ExtraContentWrapper extraContent = null;
						if (result.Success)
						{
							extraContent = JsonSerializerShared.Deserialize<ExtraContentWrapper>(json);
						}

						onComplete?.Invoke(result, extraContent);
					}
				};
			HttpRequest.Post(requestParams);
		}
	}
}
