/*
 * Answers backend-style HTTP requests locally. CanHandleRequest and HandleRequest test a route
 * against one ordered list of patterns and hand it to a processor for players, activity, parties,
 * store, cheats, save games, challenges or load tests. Player data and character sheets are JSON
 * files under a save folder, read and rewritten whole whenever a handler changes them. Parties,
 * player activity and daily leaderboards live only in memory while the controller exists. The
 * constructor must run first: it fills the store catalogue, formats display prices and seeds the
 * leaderboards. Static helpers also build daily challenges from game data with one shared random
 * generator.
 */
namespace LansaLix.Ares.Networking
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using LansaLix.Ares.SharedSOs;
    using LansaLix.SharedDataLoader;
    using SystemIo = LansaLix.ReplaySystem.IO;
    using SystemTime = LansaLix.ReplaySystem.SystemTime;

    /// <summary>
    /// Each request is answered synchronously. HandleRequest only wraps the chosen processor's
    /// reply in an already completed task, so a caller awaiting it never waits on I/O here, even
    /// though the file helpers read and write disk.
    /// </summary>
    public class MockDataController: IHttpListenerController
    {
        /// <summary>
        /// Seeded once, when the class is first used, and shared by every static
        /// challenge-generation helper, by the weighted mutator bag and by the mock leaderboard
        /// scores. Two runs therefore give different challenges and scores, and draws in one place
        /// shift the sequence seen by the others.
        /// </summary>
        private static RNG rng = new RNG(RNG.GetRandomSeed());

        /// <summary>
        /// The default save root: a folder under the LocalLow directory that sits beside
        /// LocalApplicationData. The two Create...SavePath helpers use it whenever no override
        /// folder is given.
        /// </summary>
        public static readonly string RootSaveDir =
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "..\\LocalLow", "LansaLix\\Inkbound");

        /// <summary>
        /// Id given to a party created by a POST whose body names a current partyId but no
        /// newPartyId. Every party created that way shares this single key in partyDict, so a later
        /// such creation replaces the earlier one.
        /// </summary>
        private static readonly string LocalPartyId = "localpartyid";

        /// <summary>
        /// Source of store cosmetics, cosmetic sets, default player data, class data and cost data.
        /// The constructor initializes it before anything reads from it.
        /// </summary>
        private AssetLibrary assetLibrary;
        /// <summary>
        /// Folder that holds both the per-player data files and the per-character sheet files.
        /// Every path built by the raw-file helpers starts here.
        /// </summary>
        private readonly string baseInventorySavePath;
        private readonly string basePartySavePath;

        /// <summary>
        /// Fixed premium-currency catalogue. Five purchasable packs carry prices per currency in
        /// minor units, so 299 means 2.99. Five non-purchasable reward entries carry no pricing and
        /// are hidden from the iapitems list. Lookups by code in iapinit, rewards and promo claims
        /// still find both kinds and add the entry's quantity to the player's balance. The
        /// constructor fills in each pricing entry's displayPrice.
        /// </summary>
        private readonly StoreIapItem[] backendStoreIapItems = new StoreIapItem[] {
            new() {
                code = 1005,
                description = "Currency Pack - 50",
                quantity = 50,
                type = "CURRENCY",
                isPurchasable = true,
                pricing = new StoreIapItemPricing[] {
                    new() { price = 49, currencyCode = "USD" },
                    new() { price = 59, currencyCode = "CAD" },
                    new() { price = 41, currencyCode = "GBP" },
                    new() { price = 49, currencyCode = "EUR" },
                    new() { price = 172, currencyCode = "JPY" },
                    new() { price = 172, currencyCode = "CNY" },
                    new() { price = 12, currencyCode = "TEST" }
                }
            },
            new() {
                code = 1001,
                description = "Currency Pack - 300",
                quantity = 300,
                type = "CURRENCY",
                isPurchasable = true,
                pricing = new StoreIapItemPricing[] {
                    new() { price = 299, currencyCode = "USD" },
                    new() { price = 389, currencyCode = "CAD" },
                    new() { price = 249, currencyCode = "GBP" },
                    new() { price = 299, currencyCode = "EUR" },
                    new() { price = 1072, currencyCode = "JPY" },
                    new() { price = 1072, currencyCode = "CNY" },
                    new() { price = 123, currencyCode = "TEST" }
                }
            },
            new() {
                code = 1002,
                description = "Currency Pack - 1000",
                quantity = 1000,
                type = "CURRENCY",
                isPurchasable = true,
                pricing = new StoreIapItemPricing[] {
                    new() { price = 799, currencyCode = "USD" },
                    new() { price = 1049, currencyCode = "CAD" },
                    new() { price = 669, currencyCode = "GBP" },
                    new() { price = 779, currencyCode = "EUR" },
                    new() { price = 2682, currencyCode = "JPY" },
                    new() { price = 2682, currencyCode = "CNY" },
                    new() { price = 1234, currencyCode = "TEST" }
                }
            },
            new() {
                code = 1003,
                description = "Currency Pack - 2000",
                quantity = 2000,
                type = "CURRENCY",
                isPurchasable = true,
                pricing = new StoreIapItemPricing[] {
                    new() { price = 1499, currencyCode = "USD" },
                    new() { price = 1949, currencyCode = "CAD" },
                    new() { price = 1279, currencyCode = "GBP" },
                    new() { price = 1479, currencyCode = "EUR" },
                    new() { price = 4292, currencyCode = "JPY" },
                    new() { price = 4292, currencyCode = "CNY" },
                    new() { price = 12345, currencyCode = "TEST" }
                }
            },
            new() {
                code = 1004,
                description = "Currency Pack - 5000",
                quantity = 5000,
                type = "CURRENCY",
                isPurchasable = true,
                pricing = new StoreIapItemPricing[] {
                    new() { price = 3199, currencyCode = "USD" },
                    new() { price = 4299, currencyCode = "CAD" },
                    new() { price = 2599, currencyCode = "GBP" },
                    new() { price = 2999, currencyCode = "EUR" },
                    new() { price = 10733, currencyCode = "JPY" },
                    new() { price = 10733, currencyCode = "CNY" },
                    new() { price = 123456, currencyCode = "TEST" }
                }
            },
            new() {
                code = 2001,
                description = "Season Reward",
                quantity = 100,
                type = "CURRENCY",
                isPurchasable = false
            },
            new() {
                code = 2002,
                description = "Season Reward",
                quantity = 50,
                type = "CURRENCY",
                isPurchasable = false
            },
            new() {
                code = 2003,
                description = "Season Reward",
                quantity = 150,
                type = "CURRENCY",
                isPurchasable = false
            },
            new() {
                code = 2004,
                description = "Season Reward",
                quantity = 200,
                type = "CURRENCY",
                isPurchasable = false
            },
            new() {
                code = 2005,
                description = "Season Reward",
                quantity = 300,
                type = "CURRENCY",
                isPurchasable = false
            }
        };

        /// <summary>
        /// Cosmetic items and season passes read from the asset library in the constructor. The
        /// store lists the purchasable ones, and cosmeticbuy, rewards and promo claims look items
        /// up here by id.
        /// </summary>
        private readonly List<StoreCosmeticItem> backendStoreCosmeticItems = new ();
        /// <summary>
        /// Cosmetic sets served by the daily store route. The constructor gives each item inside a
        /// set a premium currency cost.
        /// </summary>
        private readonly List<CosmeticSet> backendCosmeticSets = new ();

        // Split by party size
        private readonly Dictionary<int, List<DailyChallengeLeaderboardEntry>> dailyChallengeLeaderboardsToday = new ();
        /// <summary>
        /// Yesterday's board has the same layout as today's and is read when a leaderboard request
        /// carries offset -1. Submitted scores only ever go to today's board. In both dictionaries
        /// the key is party size minus one, so the two-player board is key 1 and keys run 0 to 3.
        /// </summary>
        private readonly Dictionary<int, List<DailyChallengeLeaderboardEntry>> dailyChallengeLeaderboardsYesterday = new ();

        /// <summary>
        /// Parties are stored as serialized PartyWrapper JSON under their lower-cased id. Nothing
        /// here writes them to disk, so they are gone when the controller is dropped.
        /// </summary>
        private readonly Dictionary<string, string> partyDict = new ();

        // Stored in memory as there's no point in persisting this
        private Dictionary<string, string> playerActivityDict = new ();

        /// <summary>
        /// An empty override keeps both save paths under RootSaveDir. The leaderboards are
        /// generated here, once, so every request made to one controller sees the same mock entries
        /// plus any scores submitted later.
        /// </summary>
        public MockDataController(AssetLibrary setAssetLibrary, string setRootSaveDirOverride = "")
        {
            this.assetLibrary = setAssetLibrary;
            // Must come before any NetworkingWrapperHelper or TryGetData call below, since those
            // all read from the library.
            this.assetLibrary.Initialize();

            // Only the paths are computed here; no folder is created until the first character
            // sheet is saved.
            this.baseInventorySavePath = CreateBaseInventorySavePath(setRootSaveDirOverride);
            this.basePartySavePath = CreateBasePartySavePath(setRootSaveDirOverride);

            // Store items and season passes share one list, so id lookups in the purchase and
            // grant branches search both.
            this.backendStoreCosmeticItems.AddRange(NetworkingWrapperHelper.GetStoreCosmeticItems(this.assetLibrary));
            this.backendStoreCosmeticItems.AddRange(NetworkingWrapperHelper.GetStoreSeasonPasses(this.assetLibrary));

            this.backendCosmeticSets.AddRange(NetworkingWrapperHelper.GetCosmeticSets(this.assetLibrary));
            // Only items inside cosmetic sets get costs in this loop. Entries in
            // backendStoreCosmeticItems keep whatever cost the helper gave them.
            for (int i = 0; i < this.backendCosmeticSets.Count; i++)
            {
                foreach (StoreCosmeticItem cosmeticItem in this.backendCosmeticSets[i].cosmeticItems)
                {
                    CosmeticCostData costDataToUse = null;
                    // Bundle data is tried first and plain cosmetic data only when no bundle
                    // matches the id. Either lookup may still yield null cost data, which the 999
                    // fallback covers.
                    if (this.assetLibrary.TryGetData<CosmeticBundleData>(cosmeticItem.id, out CosmeticBundleData cosmeticBundle, false) == true)
                    {
                        costDataToUse = cosmeticBundle?.CostData;
                    }
                    else if (this.assetLibrary.TryGetData<CosmeticData>(cosmeticItem.id, out CosmeticData cosmetic) == true)
                    {
                        costDataToUse = cosmetic?.CostData;
                    }

                    // if data is not provided for mock, we default to basic item costs
                    cosmeticItem.premiumCurrencyCost = costDataToUse?.PremiumCurrencyCost ?? 999;
                    // The current and original cost start equal, so no set item shows a discount.
                    // A cosmetic whose cost data says 500 gets 500 in both fields, and one with no
                    // cost data gets 999 in both.
                    cosmeticItem.originalPremiumCurrencyCost = costDataToUse?.PremiumCurrencyCost ?? 999;
                }
            }

            // Make our "Mock" iap local price strings
            foreach (StoreIapItem storeIapItem in this.backendStoreIapItems)
            {
                // Every pricing entry of every catalogue item is visited. displayPrice is filled
                // in place on the shared catalogue objects, so the iapitems reply carries the
                // formatted strings.
                foreach (StoreIapItemPricing pricing in storeIapItem.pricing)
                {
                    // Prices are held in minor units: 299 becomes 2.99 before currency formatting.
                    double convertedPrice = pricing.price / 100.0;
                    // A currency code not listed below leaves displayPrice unset.
                    switch (pricing.currencyCode)
                    {
                        case "USD":
                            // The en-US currency format puts the symbol first with a point
                            // decimal: 299 shows as $2.99.
                            pricing.displayPrice = convertedPrice.ToString("C", new CultureInfo("en-US"));
                            break;
                        case "CAD":
                            pricing.displayPrice = convertedPrice.ToString("C", new CultureInfo("en-CA"));
                            break;
                        case "GBP":
                            pricing.displayPrice = convertedPrice.ToString("C", new CultureInfo("en-GB"));
                            break;
                        case "EUR":
                            // The German culture format uses a comma decimal and places the euro
                            // sign after the amount: 779 becomes 7,79 €.
                            pricing.displayPrice = convertedPrice.ToString("C", new CultureInfo("de-DE"));
                            break;
                        case "JPY":
                            // The raw stored number is shown with a yen sign prefixed and no
                            // division: 1072 reads ¥1072.
                            pricing.displayPrice = $"¥{pricing.price}";
                            break;
                        case "CNY":
                            pricing.displayPrice = pricing.price.ToString("C", new CultureInfo("zh-CN"));
                            break;
                        case "TEST":
                            // The n0 format uses the current culture's digit grouping with no
                            // decimals, so 12345 gives 12,345 under an English culture. A fixed
                            // run of currency symbols follows the number.
                            pricing.displayPrice = $"{pricing.price:n0} $¥€£";
                            break;
                    }
                }
            }

            // Builds 50 mock entries for each party size from 1 to 4, stored under key partySize -
            // 1. The helper receives that key, so it creates key + 1 player ids per entry: key 0
            // means solo, key 3 means four players.
            for (int partySize = 0; partySize < 4; partySize++)
            {
                this.dailyChallengeLeaderboardsToday.Add(partySize, this.GenerateDailyChallengeLeaderboard(partySize, true));
                this.dailyChallengeLeaderboardsYesterday.Add(partySize, this.GenerateDailyChallengeLeaderboard(partySize, false));
            }
        }
        
        /// <summary>
        /// Public and static, so a path can be computed without a controller. A null or empty
        /// override falls back to RootSaveDir; the folder is named mock-inventory inside it.
        /// </summary>
        public static string CreateBaseInventorySavePath(string setRootSaveDirOverride = "")
        {
            return System.IO.Path.Combine(string.IsNullOrEmpty(setRootSaveDirOverride) ? RootSaveDir : setRootSaveDirOverride, "mock-inventory");
        }

        /// <summary>
        /// Same rule as the inventory path, with a folder named mock-party.
        /// </summary>
        public static string CreateBasePartySavePath(string setRootSaveDirOverride = "")
        {
            return System.IO.Path.Combine(string.IsNullOrEmpty(setRootSaveDirOverride) ? RootSaveDir : setRootSaveDirOverride, "mock-party");
        }

        /// <summary>
        /// The tests must run in the same order as in HandleRequest, because several patterns
        /// overlap. /players/p1/savegame fails the players test only because that test excludes it,
        /// and it then passes the save-game test further down.
        /// </summary>
        public virtual bool CanHandleRequest(string route)
        {
            if (this.CanHandleRequest_Players(route, out string playerId))
            {
                return true;
            }

            // Reuses playerId; the value is only needed by HandleRequest, so here it is discarded.
            if (this.CanHandleRequest_PlayerActivity(route, out playerId))
            {
                return true;
            }

            if (this.CanHandleRequest_Party(route))
            {
                return true;
            }

            if (this.CanHandleRequest_Store(route))
            {
                return true;
            }

            if (this.CanHandleRequest_Cheats(route))
            {
                return true;
            }

            if (this.CanHandleRequest_SaveGame(route, out playerId))
            {
                return true;
            }

            if (this.CanHandleRequest_Challenges(route))
            {
                return true;
            }

            if (this.CanHandleRequest_LoadTest(route))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the first processor whose route test passes, in the order CanHandleRequest uses.
        /// The playerId captured by the players, activity and save-game tests is passed on. A route
        /// that no test accepts gets an unhandled reply rather than an exception.
        /// </summary>
        public virtual Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request)
        {
            if (this.CanHandleRequest_Players(request.endpoint, out string playerId))
            {
                return Task.FromResult(this.HandleRequest_Players(request, playerId));
            }

            if (this.CanHandleRequest_PlayerActivity(request.endpoint, out playerId))
            {
                return Task.FromResult(this.HandleRequest_PlayerActivity(playerId, request));
            }

            if (this.CanHandleRequest_Party(request.endpoint))
            {
                return Task.FromResult(this.HandleRequest_Party(request));
            }

            if (this.CanHandleRequest_Store(request.endpoint))
            {
                return Task.FromResult(this.HandleRequest_Store(request));
            }

            if (this.CanHandleRequest_Cheats(request.endpoint))
            {
                return Task.FromResult(this.HandleRequest_Cheats(request));
            }

            if (this.CanHandleRequest_SaveGame(request.endpoint, out playerId))
            {
                return Task.FromResult(this.HandleRequest_SaveGame(request, playerId));
            }

            if (this.CanHandleRequest_Challenges(request.endpoint))
            {
                return Task.FromResult(this.HandleRequest_Challenges(request));
            }

            if (this.CanHandleRequest_LoadTest(request.endpoint))
            {
                return Task.FromResult(this.HandleRequest_LoadTest(request));
            }

            return Task.FromResult(HttpReply.CreateUnhandled());
        }

        #region Route Setup Functions

        /// <summary>
        /// Matches any route containing /players/&lt;id&gt;, except routes ending in /party or
        /// /savegame, and activity routes, which go to the party, save-game and activity handlers.
        /// </summary>
        protected bool CanHandleRequest_Players(string route, out string playerId)
        {
            // [\w-]+ stops at the next slash, so /players/p1/characters/c2 captures p1. The
            // pattern may appear anywhere in the route, for example after an /api prefix.
            Match match = Regex.Match(route, @"/players/([\w-]+)");
            playerId = match.Success ? match.Groups[1].Value : string.Empty;

            if (match.Success)
            {
                string partyPath = "/party";
                // EndsWith looks at the whole route, so /players/p1/party falls through to the
                // party test, while /players/p1/party/x is still claimed here.
                if (route.EndsWith(partyPath))
                {
                    return false;
                }

                // Routes ending in /savegame belong to CanHandleRequest_SaveGame, which captures
                // the same player id.
                string saveGamePath = "/savegame";
                if (route.EndsWith(saveGamePath))
                {
                    return false;
                }

                // Any route with an activity segment straight after the player id, with or without
                // more path such as /activity/server1, goes to the activity handler instead.
                if (Regex.IsMatch(route, @"/players/[\w-]+/activity"))
                {
                    return false;
                }
            }

            // Routes without /players/<id> are never claimed here, whatever else they contain.
            return match.Success;
        }

        private bool CanHandleRequest_PlayerActivity(string route, out string playerId)
        {
            // Also matches activityreset and /activity/<serverInstanceId>, since the regex needs
            // no end anchor.
            Match match = Regex.Match(route, @"/players/([\w-]+)/activity");
            playerId = match.Success ? match.Groups[1].Value : string.Empty;

            return match.Success;
        }

        private bool CanHandleRequest_Party(string route)
        {
            // Matches /party anywhere, so both /party/<id> routes and /players/<id>/party land
            // here. The latter works only because the players test earlier declines routes ending
            // in /party.
            Match match = Regex.Match(route, @"/party");
            return match.Success;
        }

        private bool CanHandleRequest_Store(string route)
        {
            // Plain substring match: any route containing /store, such as /store/iapitems, comes
            // here.
            Match match = Regex.Match(route, @"/store");
            return match.Success;
        }

        private bool CanHandleRequest_Cheats(string route)
        {
            // Substring match in the same way; every route it accepts ends unhandled in
            // HandleRequest_Cheats.
            Match match = Regex.Match(route, @"/cheats");
            return match.Success;
        }

        private bool CanHandleRequest_SaveGame(string route, out string playerId)
        {
            // Checked after party, store and cheats; the players test has already declined routes
            // ending in /savegame, so they reach this test.
            Match match = Regex.Match(route, @"/players/([\w-]+)/savegame");
            playerId = match.Success ? match.Groups[1].Value : string.Empty;

            return match.Success;
        }

        private bool CanHandleRequest_Challenges(string route)
        {
            // Accepts both the daily challenge list and the leaderboard routes, which
            // HandleRequest_Challenges tells apart by method.
            Match match = Regex.Match(route, @"/challenges");
            return match.Success;
        }

        private bool CanHandleRequest_LoadTest(string route)
        {
            // Substring match; only POSTs ending in bot succeed in the handler.
            Match match = Regex.Match(route, @"/loadtest");
            return match.Success;
        }

        #endregion

        #region Request Processors

        /// <summary>
        /// Dispatches first on HTTP method and then on route suffix. GET, PUT and POST are compared
        /// case-sensitively against upper-case names, while DELETE is compared after lower-casing.
        /// A request that fits no branch, or whose branch fails, gets an unhandled reply.
        /// </summary>
        protected virtual HttpReply HandleRequest_Players(HttpRequestBase.RequestNonCloudParams request, string playerId)
        {
            Log.Info(LogGroups.Networking, "HandleRequest_Players - " + request.requestMethod + " - " + request.endpoint + ": " + request.body);

            if (request.requestMethod == "GET")
            {
                // A route ending in characters lists every sheet file for the player. Each file is
                // deserialized on enumeration and the whole set is copied to an array.
                if (request.endpoint.EndsWith("characters"))
                {
                    CharacterSheetWrapper[] characterSheets = this.GetAllCharacterSheetsForPlayer(playerId).ToArray();
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(new CharacterSheetListWrapper { characters = characterSheets }));
                }

                // Empty when the route has no /characters/<id> part; in that case the GET falls
                // through to unhandled.
                string characterId = this.GetCharacterIdFromEndpoint(request.endpoint);
                if (!string.IsNullOrEmpty(characterId) && this.TryGetCharacterSheetFromMockFile(playerId, characterId, out CharacterSheetWrapper characterSheet))
                {
                    // Check for updated cosmetics
                    var defaultPlayerData = NetworkingWrapperHelper.GetDefaultPlayerData(this.assetLibrary);
                    // Reads the player's file, which holds the owned cosmetic and battle pass
                    // lists that the sheet reply is given.
                    var playerData = this.GetPlayerDataFromMockFile(playerId);
                    // Add any missing cosmetics/battlepass items
                    var ownedCosmetics = new HashSet<string>(playerData.cosmeticItemIds);
                    // Example: defaults {a, b, c} and owned {a} give newUnownedCosmetics [b, c],
                    // and the owned list becomes a, b and c in HashSet order, not input order.
                    var newUnownedCosmetics = defaultPlayerData.cosmeticItemIds.Except(ownedCosmetics).ToList();
                    ownedCosmetics.UnionWith(newUnownedCosmetics);
                    // Ids already owned are kept even if they are no longer in the defaults, since
                    // the set only grows.
                    playerData.cosmeticItemIds = ownedCosmetics.ToArray();
                    // Saved before replying, so the next GET already counts these defaults as
                    // owned and does not report them as new again.
                    this.SavePlayerDataMockFile(playerId, playerData);

                    characterSheet.cosmeticItemIds = playerData.cosmeticItemIds;
                    characterSheet.battlePassItemIds = playerData.battlePassItemIds;
                    // Add new unowned cosmetics to the default charcterSheet because they're free
                    characterSheet.newDefaultCosmeticItemIds = newUnownedCosmetics.ToArray();
                    // The mock keeps no pending records, so the sheet always carries an empty
                    // array here.
                    characterSheet.pendingPlayerRecords = new PendingPlayerRecord[0];
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(characterSheet));
                }
            }
            else if (request.requestMethod == "PUT")
            {
                string endpointName;
                // Only endpointName is used: it is the segment after the character id, such as
                // applyofflineprogress in /players/p1/characters/c1/applyofflineprogress, and
                // empty when the route ends at the id.
                this.GetCharacterIdAndEndpointFromEndpoint(request.endpoint, out endpointName);

                // Compared ignoring case, unlike the suffix tests below.
                bool requestingApplyOfflineProgress =
                    endpointName.Equals("applyofflineprogress", StringComparison.OrdinalIgnoreCase);

                // Reset takes all three ids from the body, so the route's player id plays no part.
                // A false result from ResetPlayerData falls through to unhandled.
                if (request.endpoint.EndsWith("reset"))
                {
                    BackendPlayerService.ResetPlayerRequestData resetPlayerData =
                        JsonSerializerShared.Deserialize<BackendPlayerService.ResetPlayerRequestData>(request.body);

                    if (this.ResetPlayerData(resetPlayerData.playerId, resetPlayerData.characterId, resetPlayerData.characterClassId))
                    {
                        return HttpReply.CreateSuccess("");
                    }
                }
                else if (request.endpoint.EndsWith("sessioncount"))
                {
                    var playerData = this.GetPlayerDataFromMockFile(playerId);
                    // C# arithmetic is unchecked by default, so adding one to int.MaxValue wraps
                    // to int.MinValue.
                    playerData.onlineSessionCount += 1;
                    // That wrap, and any stored count at or below zero, restarts the count at 1: a
                    // stored -5 becomes -4 and then 1.
                    if (playerData.onlineSessionCount <= 0)
                    {
                        playerData.onlineSessionCount = 1;
                    }
                    this.SavePlayerDataMockFile(playerId, playerData);

                    OnlineSessionCountWrapper player = new OnlineSessionCountWrapper
                    {
                        playerId = playerId,
                        sessionCount = playerData.onlineSessionCount,
                    };
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(player));
                }
                else if (string.IsNullOrEmpty(endpointName) || requestingApplyOfflineProgress)
                {
                    BackendPlayerService.PlayerCharacterSaveRequestData saveRequestData =
                        JsonSerializerShared.Deserialize<BackendPlayerService.PlayerCharacterSaveRequestData>(request.body);
                    // Player and character ids come from the body rather than the route.
                    this.SavePlayerCharacterData(saveRequestData, requestingApplyOfflineProgress);

                    return HttpReply.CreateSuccess("");
                }
            }
            else if (request.requestMethod == "POST")
            {
                // Every POST body is first read as a character-create request. A class JSON with
                // an id marks a creation; otherwise the route suffix picks the branch, and those
                // branches ignore the create fields.
                CharacterCreateWrapper requestData =
                    JsonSerializerShared.Deserialize<CharacterCreateWrapper>(request.body);

                CharacterClassWrapper characterClass = JsonSerializerShared.Deserialize<CharacterClassWrapper>(requestData.characterClassJson);

                // Client is requesting to create a new character.
                if (!string.IsNullOrEmpty(characterClass?.id))
                {
                    // An empty override makes CreateNewCharacter mint a fresh id. A null result,
                    // meaning the class id matched no class data, falls through to unhandled.
                    CharacterSheetWrapper newCharacter = this.CreateNewCharacter(requestData, string.Empty);
                    if (newCharacter != null)
                    {
                        return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(newCharacter));
                    }
                }
                else if (request.endpoint.EndsWith("friends"))
                {
                    // A fixed sample of three friends with differing hub state, party size and
                    // difficulty, each the sole leader of its own party. The request body is not
                    // read.
                    FriendActivityListWrapper friendsList = new ();

                    friendsList.friendsActivities = new []{
                        new FriendActivityWrapper {
                            playerId = "friend-player-01", characterDisplayName = "Friend01", partyId = "dummyParty1",
                            rankedModeDifficultyLevel = 100, partyMaxSize = 4, isInHub = true,
                            party = new PartyWrapper {
                                members = new PartyMember[] {
                                    new PartyMember { playerId = "friend-player-01" , isLeader = true, rankedModeDifficultyLevel = 100 }
                                }
                            }
                        },
                        new FriendActivityWrapper {
                            playerId = "friend-player-02", characterDisplayName = "Friend02", partyId = "dummyParty2",
                            rankedModeDifficultyLevel = 300, partyMaxSize = 1, isInHub = false,
                            party = new PartyWrapper {
                                members = new PartyMember[] {
                                    new PartyMember { playerId = "friend-player-02" , isLeader = true, rankedModeDifficultyLevel = 300 }
                                }
                            }
                        },
                        new FriendActivityWrapper {
                            playerId = "friend-player-03", characterDisplayName = "Friend03", partyId = "dummyParty3",
                            rankedModeDifficultyLevel = 600, partyMaxSize = 2, isInHub = true,
                            party = new PartyWrapper {
                                members = new PartyMember[] {
                                    new PartyMember { playerId = "friend-player-03" , isLeader = true, rankedModeDifficultyLevel = 600 }
                                }
                            }
                        }
                    };

                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(friendsList));
                }
                else if (request.endpoint.EndsWith("rename"))
                {
                    // Ids come from the body, not from the route.
                    BackendPlayerService.RenameCharacterRequestData renameRequest = JsonSerializerShared.Deserialize<BackendPlayerService.RenameCharacterRequestData>(request.body);

                    CharacterSheetWrapper characterSheet = this.GetCharacterSheetFromMockFile(renameRequest.playerId, renameRequest.characterId);
                    // The display name lives inside the serialized identity details, so the sheet
                    // is expanded, edited and packed back before saving. Skipping SerializeDetails
                    // would save the old name.
                    characterSheet.DeserializeDetails();
                    characterSheet.CharacterIdentity.displayName = renameRequest.newName;
                    characterSheet.SerializeDetails();
                    // false: the sheet is expected to exist already, since it was just read
                    // through GetCharacterSheetFromMockFile.
                    this.SaveMockCharacterSheet(renameRequest.playerId, renameRequest.characterId, characterSheet, false);

                    // Keeps the in-memory party in step with the new name, using the party id
                    // stored on the sheet; only the first member's entry is renamed.
                    PartyWrapper party = this.GetPartyFromMockFile(characterSheet.partyId);
                    if (party.members.Length != 0)
                    {
                        party.members[0].characterDisplayName = renameRequest.newName;
                        this.SavePartyMockFile(party);
                    }

                    return HttpReply.CreateSuccess("");
                }
                else if (request.endpoint.Contains("players"))
                {
                    // Any other POST on a players route returns the stored player data, or a blank
                    // wrapper when the player has no file.
                    PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(playerId);
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(playerData));
                }
                else if (request.endpoint.Contains("cheatingreport"))
                {
                    return HttpReply.CreateSuccess("");
                }
            }
            else if (request.requestMethod.ToLower() == "delete")
            {
                // DeletePlayer removes every JSON file whose path contains the id. A false result
                // (no save folder, or a delete that threw) falls through to unhandled.
                if (this.DeletePlayer(playerId))
                {
                    return HttpReply.CreateSuccess("");
                }
            }

            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// Activities are held as serialized ActivityWrapper JSON keyed by the route's player id,
        /// so every read works on a fresh object. A GET answers only while the stored activity is
        /// less than 15 minutes old; a GET for an unknown or expired player falls through to
        /// unhandled.
        /// </summary>
        private HttpReply HandleRequest_PlayerActivity(string playerId, HttpRequestBase.RequestNonCloudParams request)
        {
            if (request.requestMethod == "GET")
            {
                // A player with no entry gets the unhandled reply at the end.
                if (this.playerActivityDict.ContainsKey(playerId))
                {
                    ActivityWrapper activityWrapper = JsonSerializerShared.Deserialize<ActivityWrapper>(this.playerActivityDict[playerId]);
                    if (activityWrapper?.activity != null)
                    {
                        // Example: an activity stamped 12:00 UTC is returned until just before
                        // 12:15. From then on the entry is removed, so later GETs skip
                        // deserializing it.
                        if (activityWrapper.activity.timestamp.AddMinutes(15) > SystemTime.DateTime.UtcNow)
                        {
                            return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(activityWrapper));
                        }
                        else
                        {
                            this.playerActivityDict.Remove(playerId);
                        }
                    }
                }
            }
            else if (request.requestMethod == "PUT")
            {
                // activityreset keeps the activity but empties its server instance and session
                // ids. It needs an existing entry; otherwise it falls through to unhandled.
                if (request.endpoint.EndsWith("activityreset"))
                {
                    if (this.playerActivityDict.TryGetValue(playerId, out string activity) && activity != null)
                    {
                        ActivityWrapper activityWrapper = JsonSerializerShared.Deserialize<ActivityWrapper>(activity);
                        activityWrapper.activity.serverInstanceId = string.Empty;
                        activityWrapper.activity.playerSessionId = string.Empty;
                        this.playerActivityDict[playerId] = JsonSerializerShared.Serialize(activityWrapper);
                        return HttpReply.CreateSuccess("");
                    }
                }
                else
                {
                    // Any other PUT on an activity route replaces the player's entry with the
                    // body.
                    Activity activity = JsonSerializerShared.Deserialize<Activity>(request.body);
                    // The server clock overwrites any client timestamp, so the 15-minute window
                    // always runs from the latest PUT.
                    activity.timestamp = SystemTime.DateTime.UtcNow;
                    string activityStr = JsonSerializerShared.Serialize(new ActivityWrapper { activity = activity });
                    this.playerActivityDict[playerId] = activityStr;
                    return HttpReply.CreateSuccess("");
                }
            }
            else if (request.requestMethod.Equals("delete", StringComparison.InvariantCultureIgnoreCase) && this.playerActivityDict.ContainsKey(playerId))
            {
                // The segment after /activity/ names a server instance. A route without it, such
                // as /players/p1/activity, leaves the id empty.
                Match match = Regex.Match(request.endpoint, @"/activity/([\w-]+)");
                string serverInstanceId = match.Success ? match.Groups[1].Value : string.Empty;

                ActivityWrapper activityWrapper = JsonSerializerShared.Deserialize<ActivityWrapper>(this.playerActivityDict[playerId]);
                // Removes the entry when the stored server instance equals the route's one
                // ignoring case, or when the route named no instance at all.
                if (activityWrapper?.activity != null && activityWrapper.activity.serverInstanceId.Equals(serverInstanceId, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(serverInstanceId))
                {
                    this.playerActivityDict.Remove(playerId);
                }
            }

            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// Parties are read from and written to partyDict as JSON, and each character sheet's
        /// partyId is kept in step through SetPartyIdInMockCharacterSheet and
        /// ClearPartyIdFromMockCharacterSheets. Handlers that change membership return the saved
        /// party JSON as the reply body.
        /// </summary>
        private HttpReply HandleRequest_Party(HttpRequestBase.RequestNonCloudParams request)
        {
            Log.Info(LogGroups.Networking, "HandleRequest_Party - " + request.requestMethod + " - " + request.endpoint + ": " + request.body);

            if (request.requestMethod == "GET")
            {
                // The id is the first segment after /party/.
                Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)");
                string partyId = match.Success ? match.Groups[1].Value : string.Empty;
                // An id with no stored party still succeeds and returns a wrapper carrying only
                // that id.
                if (!string.IsNullOrEmpty(partyId))
                {
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(this.GetPartyFromMockFile(partyId)));
                }
            }
            else if (request.requestMethod == "PUT")
            {
                if (request.endpoint.Contains("members"))
                {
                    // /api/parties/:id/members
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/members/.+");
                    // An unmatched route leaves the party id empty.
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;

                    PartyWrapper party = this.GetPartyFromMockFile(partyId);
                    BackendPartyService.PartyRequestData requestData = JsonSerializerShared.Deserialize<BackendPartyService.PartyRequestData>(request.body);
                    // The joining member is appended without the leader flag, so the existing
                    // leader keeps the role.
                    PartyMember newMember = new ()
                    {
                        playerId = requestData.playerId,
                        characterId = requestData.characterId,
                        characterDisplayName = requestData.characterDisplayName,
                    };
                    List<PartyMember> members = new (party.members);
                    members.Add(newMember);
                    party.members = members.ToArray();
                    // The saved JSON is also the reply body.
                    string result = this.SavePartyMockFile(party);
                    // Links the joining character's sheet to this party; nothing changes when that
                    // sheet file does not exist.
                    this.SetPartyIdInMockCharacterSheet(requestData.playerId, requestData.characterId, party.partyId);

                    return HttpReply.CreateSuccess(result);
                }

                // Stores the run's game session id from the body. An empty party id from the route
                // falls through to unhandled.
                if (request.endpoint.Contains("activerun"))
                {
                    // /api/parties/:id
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/activerun");
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;

                    if (!string.IsNullOrEmpty(partyId))
                    {
                        PartyWrapper party = this.GetPartyFromMockFile(partyId);
                        BackendPartyService.PartyRequestData requestData = JsonSerializerShared.Deserialize<BackendPartyService.PartyRequestData>(request.body);
                        party.activeRunGameSessionId = requestData.gameSessionId;
                        this.SavePartyMockFile(party);
                        return HttpReply.CreateSuccess("");
                    }
                }
                else if (request.endpoint.Contains("change"))
                {
                    // api/parties/:oldpartyid/change/:playerId
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/change/([\w-]+)");
                    // Group 1 is the old party and group 2 the player being moved, as in
                    // /party/old1/change/p2.
                    string oldPartyId = match.Success ? match.Groups[1].Value : string.Empty;
                    string changedPlayerId = match.Success ? match.Groups[2].Value : string.Empty;

                    BackendPartyService.PartyRequestData requestData = JsonSerializerShared.Deserialize<BackendPartyService.PartyRequestData>(request.body);

                    PartyWrapper oldParty = this.GetPartyFromMockFile(oldPartyId);
                    List<PartyMember> members = new (oldParty.members);
                    // Removal ignores case: route id P1 removes a stored p1.
                    members.RemoveAll(m => m.playerId.ToLower() == changedPlayerId.ToLower());
                    // Example: old party [A leader, B]. Moving A leaves [B], and because no one
                    // leads, B becomes leader. Moving the last member deletes the party instead of
                    // saving an empty one.
                    if (members.Count == 0)
                    {
                        this.DeletePartyMockFile(oldPartyId);
                    }
                    else
                    {
                        oldParty.members = members.ToArray();
                        if (!oldParty.members.Any(p => p.isLeader))
                        {
                            oldParty.members[0].isLeader = true;
                        }

                        this.SavePartyMockFile(oldParty);
                    }

                    PartyWrapper newParty = null;
                    // An empty newPartyId means the player starts a fresh party under a new guid
                    // as its sole leader. Otherwise they join the named party as a non-leader
                    // member.
                    if (string.IsNullOrEmpty(requestData.newPartyId))
                    {
                        // Create a new party
                        PartyMember member = new ()
                        {
                            isLeader = true,
                            playerId = changedPlayerId,
                            characterId = requestData.characterId,
                            characterDisplayName = requestData.characterDisplayName,
                        };
                        newParty = new PartyWrapper
                        {
                            partyId = GuidProvider.Runtime.CreateGuid(),
                            members = new PartyMember[] { member }
                        };
                    }
                    else
                    {
                        // Joining an existing party
                        newParty = this.GetPartyFromMockFile(requestData.newPartyId);
                        // Joining members never get the leader flag, so the target party's leader
                        // stays.
                        PartyMember member = new ()
                        {
                            playerId = changedPlayerId,
                            characterId = requestData.characterId,
                            characterDisplayName = requestData.characterDisplayName,
                        };
                        List<PartyMember> newMembers = new (newParty.members);
                        newMembers.Add(member);
                        newParty.members = newMembers.ToArray();
                    }

                    string result = this.SavePartyMockFile(newParty);
                    // The sheet update uses the body's player and character ids, while the moved
                    // member's player id comes from the route.
                    this.SetPartyIdInMockCharacterSheet(requestData.playerId, requestData.characterId, newParty.partyId);
                    return HttpReply.CreateSuccess(result);
                }
            }
            else if (request.requestMethod == "POST")
            {
                // Read once for the branches below; the rank branch reads the body again as its
                // own request type.
                BackendPartyService.PartyRequestData requestData = JsonSerializerShared.Deserialize<BackendPartyService.PartyRequestData>(request.body);
                if (request.endpoint.Contains("activerun"))
                {
                    // /api/parties/:id
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/activerun");
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;

                    // Ending a run clears the stored game session id.
                    PartyWrapper party = this.GetPartyFromMockFile(partyId);
                    party.activeRunGameSessionId = string.Empty;
                    this.SavePartyMockFile(party);
                    return HttpReply.CreateSuccess("");
                }

                if (request.endpoint.Contains("rank"))
                {
                    BackendPartyService.PartyDifficultyLevelOverrideRequestData prodReqData = JsonSerializerShared.Deserialize<BackendPartyService.PartyDifficultyLevelOverrideRequestData>(request.body);

                    // The party is named in the body, not in the route. The difficulty override
                    // and the optional challenge run guid are copied onto it.
                    PartyWrapper party = this.GetPartyFromMockFile(prodReqData.partyId);
                    party.rankedModeDifficultyLevelOverride = prodReqData.rankedModeDifficultyLevelOverride;
                    party.optionalChallengeRunDataGuid = prodReqData.optionalChallengeRunDataGuid;

                    this.SavePartyMockFile(party);

                    return HttpReply.CreateSuccess("");
                }

                if (request.endpoint.EndsWith("party"))
                {
                    // Example: a body with newPartyId n1 gives n1; empty newPartyId and empty
                    // partyId give a fresh guid; empty newPartyId with partyId set gives
                    // localpartyid.
                    string partyId = !string.IsNullOrEmpty(requestData.newPartyId) ? requestData.newPartyId : string.IsNullOrEmpty(requestData.partyId) ? GuidProvider.Runtime.CreateGuid() : LocalPartyId;
                    // Any party already stored under the chosen id is dropped first, so the
                    // creator ends up alone as leader even when an id such as localpartyid is
                    // reused.
                    this.DeletePartyMockFile(partyId);

                    PartyMember member = new ()
                    {
                        isLeader = true,
                        playerId = requestData.playerId,
                        characterId = requestData.characterId,
                        characterDisplayName = requestData.characterDisplayName,
                    };
                    PartyWrapper newParty = new PartyWrapper
                    {
                        partyId = partyId,
                        members = new PartyMember[] { member },
                    };

                    string result = this.SavePartyMockFile(newParty);
                    this.SetPartyIdInMockCharacterSheet(requestData.playerId, requestData.characterId, newParty.partyId);
                    return HttpReply.CreateSuccess(result);
                }

                // Rewrites the request into a member DELETE and re-enters this method, so kicks
                // share the removal, leader promotion and sheet-clearing logic.
                if (request.endpoint.EndsWith("kick"))
                {
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/members/([\w-]+)/kick");
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;
                    string playerId = match.Success ? match.Groups[2].Value : string.Empty;
                    // The caller's request object is changed in place; after the call its method
                    // and endpoint describe the delete, not the kick.
                    request.requestMethod = "delete";
                    request.endpoint = $"/party/{partyId}/members/{playerId}";
                    return this.HandleRequest_Party(request);
                }
            }
            else if (request.requestMethod.ToLower() == "delete")
            {
                if (request.endpoint.Contains("members"))
                {
                    // Group 1 is the party and group 2 the member to remove.
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/members/([\w-]+)");
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;
                    string playerId = match.Success ? match.Groups[2].Value : string.Empty;
                    PartyWrapper party = this.GetPartyFromMockFile(partyId);
                    if (!string.IsNullOrEmpty(playerId))
                    {
                        var members = party.members.ToList();
                        // RemoveAll returns how many were removed. Zero, meaning the player was
                        // not in the party, falls through to unhandled.
                        if (members.RemoveAll(m => m.playerId.ToLower() == playerId.ToLower()) > 0)
                        {
                            if (members.Count == 0)
                            {
                                this.DeletePartyMockFile(partyId);
                                // Clears partyId on every sheet the removed player owns, not only
                                // the one that joined.
                                this.ClearPartyIdFromMockCharacterSheets(playerId);
                                return HttpReply.CreateSuccess("");
                            }
                            else
                            {
                                party.members = members.ToArray();
                                // If the leader left, the first remaining member takes over.
                                if (!party.members.Any(p => p.isLeader))
                                {
                                    party.members[0].isLeader = true;
                                }

                                string result = this.SavePartyMockFile(party);
                                this.ClearPartyIdFromMockCharacterSheets(playerId);
                                return HttpReply.CreateSuccess(result);
                            }
                        }
                    }
                }
                else if (request.endpoint.Contains("activerun"))
                {
                    // /api/parties/:id
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)/activerun");
                    // Same effect as the POST activerun branch: the party's active run id is
                    // cleared.
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;

                    PartyWrapper party = this.GetPartyFromMockFile(partyId);
                    party.activeRunGameSessionId = "";
                    this.SavePartyMockFile(party);
                    return HttpReply.CreateSuccess("");
                }
                else
                {
                    // Deletes the whole party. It is read before removal so each member's sheets
                    // can still be cleared afterwards.
                    Match match = Regex.Match(request.endpoint, @"/party/([\w-]+)");
                    string partyId = match.Success ? match.Groups[1].Value : string.Empty;
                    PartyWrapper party = this.GetPartyFromMockFile(partyId);
                    this.DeletePartyMockFile(partyId);
                    foreach (PartyMember member in party.members)
                    {
                        string memberId = member.playerId;
                        // Members without a player id have no sheets to clear.
                        if (!string.IsNullOrEmpty(memberId))
                        {
                            this.ClearPartyIdFromMockCharacterSheets(memberId);
                        }
                    }

                    return HttpReply.CreateSuccess("");
                }
            }

            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// Serves the in-memory catalogue and applies purchases, grants and promo codes to the
        /// player's data file. Currency and ownership checks run against the stored player data,
        /// and each successful change is saved before the success reply.
        /// </summary>
        private HttpReply HandleRequest_Store(HttpRequestBase.RequestNonCloudParams request)
        {
            Log.Info(LogGroups.Networking, "HandleRequest_Store - " + request.requestMethod + " - " + request.endpoint + ": " + request.body);

            if (request.requestMethod == "GET")
            {
                if (request.endpoint.Contains("iapitems"))
                {
                    // Only the five currency packs are listed, since every reward entry has
                    // isPurchasable false.
                    StoreIapItem[] allIapItems = this.backendStoreIapItems.Where(i => i.isPurchasable).ToArray();
                    IapWrapper iapWrapper = new IapWrapper
                    {
                        storeIapItems = allIapItems,
                    };
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(iapWrapper));
                }

                if (request.endpoint.Contains("cosmeticitems"))
                {
                    // Non-purchasable cosmetics and season passes are left out of the listing but
                    // can still be granted by id.
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(new CosmeticItemsWrapper { storeCosmeticItems = this.backendStoreCosmeticItems.Where(i => i.isPurchasable).ToArray() }));
                }

                // Serves every cosmetic set with an end time six hours from now. With one set or
                // none, the branch falls through to unhandled.
                if (request.endpoint.Contains("daily"))
                {
                    CosmeticSetsWrapper cosmeticSets = new CosmeticSetsWrapper
                    {
                        endDateTimeUtc = SystemTime.DateTime.UtcNow.AddHours(6),
                        cosmeticSets = new CosmeticSet[this.backendCosmeticSets.Count],
                    };

                    for (int i = 0; i < this.backendCosmeticSets.Count; i++)
                    {
                        cosmeticSets.cosmeticSets[i] = this.backendCosmeticSets[i];
                    }

                    if (this.backendCosmeticSets.Count > 1)
                    {
                        return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(cosmeticSets));
                    }
                }
            }
            else if (request.requestMethod == "POST")
            {
                // The code in the body picks the catalogue entry to credit.
                if (request.endpoint.Contains("iapinit"))
                {
                    BackendStoreService.InitializeIapTransactionRequestData requestData = JsonSerializerShared.Deserialize<BackendStoreService.InitializeIapTransactionRequestData>(request.body);

                    PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(requestData.playerId);
                    // The lookup ignores isPurchasable, so a reward code such as 2001 also credits
                    // its quantity, 100.
                    StoreIapItem iapItem = this.backendStoreIapItems.FirstOrDefault(i => i.code == requestData.itemCode);

                    if (iapItem != null)
                    {
                        // No payment is taken; the pack's quantity is added at once, so code 1001
                        // adds 300. An unknown code falls through to unhandled.
                        playerData.premiumCurrency += iapItem.quantity;
                        this.SavePlayerDataMockFile(requestData.playerId, playerData);
                        return HttpReply.CreateSuccess("");
                    }
                }
                else if (request.endpoint.Contains("cosmeticbuy"))
                {
                    BackendStoreService.ExecuteCosmeticTransactionRequestData requestData = JsonSerializerShared.Deserialize<BackendStoreService.ExecuteCosmeticTransactionRequestData>(request.body);

                    PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(requestData.playerId);
                    // Store items and season passes are searched together by id.
                    StoreCosmeticItem cosmeticItem = this.backendStoreCosmeticItems.FirstOrDefault(i => i.id == requestData.itemId);

                    // A missing item or too little currency falls through to unhandled. An equal
                    // balance is enough: a cost of 500 with 500 owned leaves 0.
                    if (cosmeticItem != null && playerData.premiumCurrency >= cosmeticItem.premiumCurrencyCost)
                    {
                        // The item type string picks between cosmetic ownership and battle pass
                        // ownership.
                        if (cosmeticItem.type == "Cosmetic")
                        {
                            HashSet<string> ownedCosmeticIds = new (playerData.cosmeticItemIds);

                            // A bundle grants each child id plus its own id.
                            if (cosmeticItem.IsBundle())
                            {
                                foreach (var cosmeticChild in cosmeticItem.bundleCosmeticItems)
                                {
                                    ownedCosmeticIds.Add(cosmeticChild.id);
                                }
                            }

                            ownedCosmeticIds.Add(cosmeticItem.id);
                            // The duplicate test looks only at the item's own id in the stored
                            // list, so owning a bundle's children alone does not block buying the
                            // bundle. A rejected purchase is not saved.
                            if (!playerData.cosmeticItemIds.Contains(cosmeticItem.id))
                            {
                                playerData.cosmeticItemIds = ownedCosmeticIds.ToArray();
                                playerData.premiumCurrency -= cosmeticItem.premiumCurrencyCost;
                            }
                            else
                            {
                                // Trying to buy a duplicate cosmetic
                                return HttpReply.CreateUnhandled(RequestResult.CreateError("COSMETIC_PURCHASE_DUPLICATE", 400));
                            }

                            this.SavePlayerDataMockFile(requestData.playerId, playerData);
                            return HttpReply.CreateSuccess("");
                        }
                        else if (cosmeticItem.type == "BattlePass")
                        {
                            HashSet<string> ownedBattlePassIds = new (playerData.battlePassItemIds);
                            ownedBattlePassIds.Add(cosmeticItem.id);
                            // A battle pass already owned is neither charged again nor rejected;
                            // the save and the success reply still happen.
                            if (!playerData.battlePassItemIds.Contains(cosmeticItem.id))
                            {
                                playerData.battlePassItemIds = ownedBattlePassIds.ToArray();
                                playerData.premiumCurrency -= cosmeticItem.premiumCurrencyCost;
                            }

                            this.SavePlayerDataMockFile(requestData.playerId, playerData);
                            return HttpReply.CreateSuccess("");
                        }
                    }
                }
                else if (request.endpoint.Contains("rewards"))
                {
                    BackendStoreService.GrantItemsRequest requestData = JsonSerializerShared.Deserialize<BackendStoreService.GrantItemsRequest>(request.body);

                    PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(requestData.playerId);
                    // A grant id already recorded makes the request fall through to unhandled, so
                    // repeating a grant does nothing. An empty grant id is never checked, so it is
                    // granted every time and the empty id is appended to the list again.
                    if (string.IsNullOrEmpty(requestData.grantId) || playerData.previouslyGrantedIds == null || !playerData.previouslyGrantedIds.Contains(requestData.grantId))
                    {
                        // A missing list is treated as empty before the new id is added.
                        List<string> previouslyGrantedIds = new (playerData.previouslyGrantedIds ?? Array.Empty<string>());
                        previouslyGrantedIds.Add(requestData.grantId);

                        // Codes not in the catalogue add nothing; a reward entry such as 2003 adds
                        // its quantity, 150.
                        foreach (int iapItemCode in requestData.iapItemCodes)
                        {
                            StoreIapItem iapItem = this.backendStoreIapItems.FirstOrDefault(i => i.code == iapItemCode);
                            if (iapItem != null)
                            {
                                playerData.premiumCurrency += iapItem.quantity;
                            }
                        }

                        HashSet<string> ownedCosmeticIds = new (playerData.cosmeticItemIds);

                        foreach (string cosmeticItemId in requestData.cosmeticItemIds)
                        {
                            // Cosmetic ids missing from backendStoreCosmeticItems are skipped
                            // without error.
                            StoreCosmeticItem cosmeticItem = this.backendStoreCosmeticItems.FirstOrDefault(i => i.id == cosmeticItemId);

                            if (cosmeticItem != null)
                            {
                                if (cosmeticItem.IsBundle())
                                {
                                    foreach (var cosmeticChild in cosmeticItem.bundleCosmeticItems)
                                    {
                                        ownedCosmeticIds.Add(cosmeticChild.id);
                                    }
                                }
                                
                                ownedCosmeticIds.Add(cosmeticItem.id);
                            }
                        }

                        playerData.cosmeticItemIds = ownedCosmeticIds.ToArray();

                        // The grant id is stored in the same save as the rewards, so a repeat
                        // request sees it.
                        playerData.previouslyGrantedIds = previouslyGrantedIds.ToArray();

                        this.SavePlayerDataMockFile(requestData.playerId, playerData);
                        return HttpReply.CreateSuccess("");
                    }
                }
                else if (request.endpoint.Contains("claimpromocode"))
                {
                    BackendStoreService.ClaimPromoCodeCampaignCodeRequestData requestData = JsonSerializerShared.Deserialize<BackendStoreService.ClaimPromoCodeCampaignCodeRequestData>(request.body);
                    PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(requestData.playerId);
                    PromoCodeCampaign result = new PromoCodeCampaign
                    {
                        rewardCosmeticItemIds = Array.Empty<string>(),
                        rewardIapItemCodes = Array.Empty<int>(),
                    };

                    // Fixed test codes: FAIL returns an invalid-code error, IAP grants reward
                    // entry 2001 (100 currency) and HELM grants two cosmetics. Any other code
                    // succeeds with empty rewards and no change to the player's data.
                    if (requestData.promoCodeCampaignCode == "FAIL")
                    {
                        return HttpReply.CreateUnhandled(RequestResult.CreateError("PROMO_CODE_CAMPAIGN_CODE_INVALID", 400));
                    }
                    else if (requestData.promoCodeCampaignCode == "IAP")
                    {
                        result.rewardIapItemCodes = new int[] { 2001 };
                    }
                    else if (requestData.promoCodeCampaignCode == "HELM")
                    {
                        result.rewardCosmeticItemIds = new string[] { "Lfur2Fd6", "vBYaMWfe" };
                    }

                    // This id only stops the IAP reward from being claimed twice, as in PROMO-IAP.
                    string grantId = string.Concat("PROMO-", requestData.promoCodeCampaignCode);
                    bool hasCosmeticGrants = result.rewardCosmeticItemIds.Length != 0;
                    bool hasIapGrants = result.rewardIapItemCodes.Length != 0;

                    if (hasCosmeticGrants)
                    {
                        HashSet<string> ownedCosmeticIds = new (playerData.cosmeticItemIds);
                        foreach (string cosmeticItemId in result.rewardCosmeticItemIds)
                        {
                            StoreCosmeticItem cosmeticItem = this.backendStoreCosmeticItems.FirstOrDefault(i => i.id == cosmeticItemId);
                            if (cosmeticItem != null)
                            {
                                if (cosmeticItem.IsBundle())
                                {
                                    foreach (var cosmeticChild in cosmeticItem.bundleCosmeticItems)
                                    {
                                        ownedCosmeticIds.Add(cosmeticChild.id);
                                    }
                                }

                                // Owning a rewarded cosmetic, or having just gained it as a child
                                // of an earlier bundle in this claim, rejects the claim before
                                // anything is saved.
                                if (ownedCosmeticIds.Contains(cosmeticItem.id))
                                {
                                    return HttpReply.CreateUnhandled(RequestResult.CreateError("PROMO_CODE_CAMPAIGN_CODE_ALREADY_CLAIMED", 400));
                                }

                                ownedCosmeticIds.Add(cosmeticItem.id);
                            }
                        }

                        // Unknown reward ids leave the owned list as it was.
                        playerData.cosmeticItemIds = ownedCosmeticIds.ToArray();
                    }

                    if (hasIapGrants)
                    {
                        // Only the IAP path records a grant id; the cosmetic path relies on the
                        // ownership check above.
                        List<string> previouslyGrantedIds = new (playerData.previouslyGrantedIds ?? Array.Empty<string>());
                        if (previouslyGrantedIds.Contains(grantId))
                        {
                            return HttpReply.CreateUnhandled(RequestResult.CreateError("PROMO_CODE_CAMPAIGN_CODE_ALREADY_CLAIMED", 400));
                        }

                        previouslyGrantedIds.Add(grantId);
                        playerData.previouslyGrantedIds = previouslyGrantedIds.ToArray();

                        foreach (int iapItemCode in result.rewardIapItemCodes)
                        {
                            StoreIapItem iapItem = this.backendStoreIapItems.FirstOrDefault(i => i.code == iapItemCode);
                            if (iapItem != null)
                            {
                                playerData.premiumCurrency += iapItem.quantity;
                            }
                        }
                    }

                    // The reply lists what was granted, empty for codes other than the fixed test
                    // codes.
                    this.SavePlayerDataMockFile(requestData.playerId, playerData);
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(result));
                }
                else if (request.endpoint.Contains("grantpremiumcurrency"))
                {
                    var requestData = JsonSerializerShared.Deserialize<BackendStoreService.GrantPremiumCurrencyRequestData>(request.body);
                    PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(requestData.playerId);
                    // Adds the body's amount directly to the stored balance.
                    playerData.premiumCurrency += requestData.amount;
                    this.SavePlayerDataMockFile(requestData.playerId, playerData);
                    return HttpReply.CreateSuccess("");
                }
                else if (request.endpoint.Contains("contentcheck"))
                {
                    // Any content check gets an empty ExtraContentWrapper.
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(new ExtraContentWrapper()));
                }
            }

            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// Only logs the request; every cheat route ends unhandled.
        /// </summary>
        private HttpReply HandleRequest_Cheats(HttpRequestBase.RequestNonCloudParams request)
        {
            Log.Info(LogGroups.Networking, "HandleRequest_Cheats - " + request.requestMethod + " - " + request.endpoint + ": " + request.body);
            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// A load-test bot's state is only logged: the mock keeps no bots.
        /// </summary>
        private HttpReply HandleRequest_LoadTest(HttpRequestBase.RequestNonCloudParams request)
        {
            Log.Info(LogGroups.Networking, "HandleRequest_LoadTest - " + request.requestMethod + " - " + request.endpoint + ": " + request.body);

            // Only a POST whose route ends in bot succeeds, and its body is not read.
            if (request.requestMethod == "POST" && request.endpoint.EndsWith("bot"))
            {
                return HttpReply.CreateSuccess("");
            }

            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// Keeps a save game id and salted hash per player inside the player data file. PUT takes
        /// the player id from the body, while GET and DELETE use the id from the route.
        /// </summary>
        private HttpReply HandleRequest_SaveGame(HttpRequestBase.RequestNonCloudParams request, string playerId)
        {
            if (request.requestMethod == "GET")
            {
                // A player with no file gets the values of a blank wrapper.
                PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(playerId);

                var saveGameWrapper = new SaveGameWrapper
                {
                    saveGame = new SaveGame
                    {
                        saveGameId = playerData.saveGameId,
                        saveGameSaltedHash = playerData.saveGameSaltedHash
                    }
                };
                return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(saveGameWrapper));
            }
            else if (request.requestMethod == "PUT")
            {
                BackendPlayerService.PlayerSaveGameRequestData playerSaveGameRequestData = JsonSerializerShared.Deserialize<BackendPlayerService.PlayerSaveGameRequestData>(request.body);
                PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(playerSaveGameRequestData.playerId);
                // Both values are overwritten together, so the hash always belongs to the stored
                // id.
                playerData.saveGameId = playerSaveGameRequestData.saveGameId;
                playerData.saveGameSaltedHash = playerSaveGameRequestData.saveGameSaltedHash;
                this.SavePlayerDataMockFile(playerSaveGameRequestData.playerId, playerData);
                return HttpReply.CreateSuccess("");
            }
            else if (request.requestMethod.ToLower() == "delete")
            {
                PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(playerId);
                // Zeroes both values rather than removing them; a following GET returns 0 and 0.
                playerData.saveGameId = 0;
                playerData.saveGameSaltedHash = 0;
                this.SavePlayerDataMockFile(playerId, playerData);
                return HttpReply.CreateSuccess("");
            }

            return HttpReply.CreateUnhandled();
        }

        /// <summary>
        /// Daily challenges are read with GET, scores submitted with PUT, and leaderboard pages
        /// requested with POST.
        /// </summary>
        private HttpReply HandleRequest_Challenges(HttpRequestBase.RequestNonCloudParams request)
        {
            Log.Info(LogGroups.Networking, "HandleRequest_Challenges - " + request.requestMethod + " - " + request.endpoint + ": " + request.body);

            if (request.requestMethod == "GET")
            {
                if (request.endpoint.Contains("daily"))
                {
                    // offset comes from the query string, as in ?offset=-1; the method's return
                    // value is ignored, leaving offset null when the key is missing.
                    this.GetQueryParams(request.endpoint).TryGetValue("offset", out string offset);
                    // A missing offset parses as 0; a non-numeric value makes int.Parse throw
                    // FormatException.
                    DailyChallenge[] dailyChallenges = MockDataController.GetDailyChallenges(int.Parse(offset ?? "0"));
                    DailyChallengesWrapper dailyChallengesWrapper = new DailyChallengesWrapper
                    {
                        dailyChallenges = dailyChallenges,
                    };
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(dailyChallengesWrapper));
                }
            }
            else if (request.requestMethod == "PUT")
            {
                if (request.endpoint.Contains("leaderboard"))
                {
                    BackendChallengeService.SaveDailyChallengeLeaderboardScoreRequestData requestData = JsonSerializerShared.Deserialize<BackendChallengeService.SaveDailyChallengeLeaderboardScoreRequestData>(request.body);
                    // The board key is party size minus one: ids [a, b] use key 1. Sizes 0 and
                    // above 4 fall through to unhandled.
                    int partySize = requestData.partyMemberPlayerIds.Length;
                    if (partySize > 0 && partySize <= 4)
                    {
                        List<DailyChallengeLeaderboardEntry> leaderboardForPartySize = this.dailyChallengeLeaderboardsToday[partySize - 1];

                        foreach (string playerId in requestData.partyMemberPlayerIds)
                        {
                            // A submission is refused when any of its players, ignoring case,
                            // already appears in any entry on today's board for that size.
                            if (leaderboardForPartySize.Any(l => l.partyMemberPlayerIds.Any(p => p.Equals(playerId, StringComparison.OrdinalIgnoreCase))))
                            {
                                // Duplicate leaderboard entry
                                return HttpReply.CreateUnhandled(RequestResult.CreateError("LEADERBOARD_DUPLICATE", 400));
                            }
                        }

                        DailyChallengeLeaderboardEntry newEntry = new DailyChallengeLeaderboardEntry
                        {
                            partyMemberPlayerIds = requestData.partyMemberPlayerIds,
                            runPayloadJson = requestData.runPayloadJson,
                            score = requestData.score,
                        };

                        // Appended unsorted; GetDailyChallengeLeaderboard sorts by score on each
                        // read.
                        leaderboardForPartySize.Add(newEntry);
                        return HttpReply.CreateSuccess("");
                    }
                }
            }
            else if (request.requestMethod == "POST")
            {
                if (request.endpoint.Contains("leaderboard"))
                {
                    BackendChallengeService.GetDailyChallengeLeaderboardRequestData requestData = JsonSerializerShared.Deserialize<BackendChallengeService.GetDailyChallengeLeaderboardRequestData>(request.body);
                    // Every paging and filtering parameter comes from the body.
                    DailyChallengeLeaderboardWrapper leaderboardWrapper = this.GetDailyChallengeLeaderboard(requestData.offset, requestData.partySize, requestData.page, requestData.limit, requestData.targetPlayerId, requestData.friendPlayerIds);
                    return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(leaderboardWrapper));
                }
            }

            return HttpReply.CreateUnhandled();
        }

        #endregion Request Processors

        #region Mock Character Sheet Helpers

        /// <summary>
        /// Returns null when the class JSON has no id or no class data matches it. The returned
        /// wrapper holds only the new character id; the full sheet lives in the file.
        /// </summary>
        private CharacterSheetWrapper CreateNewCharacter(CharacterCreateWrapper requestData, string characterIdOverride)
        {
            CharacterClassWrapper characterClass = JsonSerializerShared.Deserialize<CharacterClassWrapper>(requestData.characterClassJson);
            if (string.IsNullOrEmpty(characterClass?.id))
            {
                return null;
            }
            string playerId = requestData.playerId;
            // ResetPlayerData passes the old id here so the rebuilt character keeps it.
            string characterId = string.IsNullOrEmpty(characterIdOverride) ? GuidProvider.Runtime.CreateGuid() : characterIdOverride;

            CharacterSheetWrapper characterSheet = this.GetDefaultCharacterSheet(playerId, characterId, characterClass.id);
            if (characterSheet == null)
            {
                return null;
            }
            // The client's class and identity JSON replace the defaults built from class data.
            characterSheet.characterClassJson = requestData.characterClassJson;
            characterSheet.characterIdentityJson = requestData.characterIdentityJson;
            // Both times come from one call, in round-trip o format: ISO 8601 with seven
            // fractional second digits.
            characterSheet.lastUpdatedUtc = characterSheet.lastPlayingUtc = SystemTime.DateTime.UtcNow.ToString("o");
            // The sheet is saved before the player data check, and this save creates the save
            // folder that SavePlayerDataMockFile needs but does not create itself.
            this.SaveMockCharacterSheet(playerId, characterId, characterSheet, true);

            // Make sure there's a player data file for this player
            PlayerDataWrapper playerDataCheck;
            // An existing player file is left untouched, so a second character keeps the player's
            // currency and cosmetics.
            if (!this.TryGetPlayerDataFromMockFile(playerId, out playerDataCheck))
            {
                var defaultPlayerData = NetworkingWrapperHelper.GetDefaultPlayerData(this.assetLibrary);
                // Only seasons and boosted XP are copied from the defaults; every other field
                // keeps a blank wrapper's value.
                var defaultPlayerDataToSave = new PlayerDataWrapper();
                defaultPlayerDataToSave.seasonsJson = defaultPlayerData.seasonsJson;
                defaultPlayerDataToSave.boostedXpJson = defaultPlayerData.boostedXpJson;
                this.SavePlayerDataMockFile(playerId, defaultPlayerDataToSave);
            }

            return new CharacterSheetWrapper
            {
                characterId = characterId,
            };
        }

        /// <summary>
        /// Merges a save request into the stored files. Each JSON field overwrites the stored one
        /// only when non-empty, so a client can send only the parts it changed. The player file is
        /// written only when the body names a player, and the sheet only when it names a character.
        /// </summary>
        private void SavePlayerCharacterData(BackendPlayerService.PlayerCharacterSaveRequestData saveRequestData, bool applyingOfflineProgress)
        {
            string playerId = saveRequestData.playerId;
            string characterId = saveRequestData.characterId;

            if (!string.IsNullOrEmpty(saveRequestData.playerId))
            {
                PlayerDataWrapper playerData = this.GetPlayerDataFromMockFile(playerId);

                if (!string.IsNullOrEmpty(saveRequestData.playerData.statsJson))
                {
                    playerData.statsJson = saveRequestData.playerData.statsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.playerData.boostedXpJson))
                {
                    playerData.boostedXpJson = saveRequestData.playerData.boostedXpJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.playerData.cosmeticVaultJson))
                {
                    playerData.cosmeticVaultJson = saveRequestData.playerData.cosmeticVaultJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.playerData.recordsJson))
                {
                    playerData.recordsJson = saveRequestData.playerData.recordsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.playerData.seasonsJson))
                {
                    playerData.seasonsJson = saveRequestData.playerData.seasonsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.playerData.resetJson))
                {
                    playerData.resetJson = saveRequestData.playerData.resetJson;
                }

                if (applyingOfflineProgress)
                {
                    // offline progress is the only place player wide should be updated
                    playerData.premiumCurrency = saveRequestData.playerData.premiumCurrency;
                    // A separate array, so the stored data does not share the request's list.
                    playerData.cosmeticItemIds = new List<string>(saveRequestData.playerData.cosmeticItemIds).ToArray();
                }

                this.SavePlayerDataMockFile(saveRequestData.playerId, playerData);
            }

            if (!string.IsNullOrEmpty(characterId))
            {
                // A missing sheet file yields a blank sheet with only the ids, which is then
                // filled and written.
                CharacterSheetWrapper characterSheet = this.GetCharacterSheetFromMockFile(playerId, characterId);

                if (!string.IsNullOrEmpty(saveRequestData.characterData.inventoryJson))
                {
                    characterSheet.inventoryJson = saveRequestData.characterData.inventoryJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.statsJson))
                {
                    characterSheet.statsJson = saveRequestData.characterData.statsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.lootJson))
                {
                    characterSheet.lootJson = saveRequestData.characterData.lootJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.recordsJson))
                {
                    characterSheet.recordsJson = saveRequestData.characterData.recordsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.questsJson))
                {
                    characterSheet.questsJson = saveRequestData.characterData.questsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.loreJson))
                {
                    characterSheet.loreJson = saveRequestData.characterData.loreJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.talentsJson))
                {
                    characterSheet.talentsJson = saveRequestData.characterData.talentsJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.analyticsReferenceJson))
                {
                    characterSheet.analyticsReferenceJson = saveRequestData.characterData.analyticsReferenceJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.characterClassJson))
                {
                    characterSheet.characterClassJson = saveRequestData.characterData.characterClassJson;
                }

                if (!string.IsNullOrEmpty(saveRequestData.characterData.friendshipJson))
                {
                    characterSheet.friendshipJson = saveRequestData.characterData.friendshipJson;
                }

                // Every character save refreshes both times, even when no field changed.
                characterSheet.lastUpdatedUtc = characterSheet.lastPlayingUtc = SystemTime.DateTime.UtcNow.ToString("o");

                this.SaveMockCharacterSheet(playerId, characterId, characterSheet, false);
            }
        }

        /// <summary>
        /// Wipes a player and rebuilds one character under the same character id, keeping premium
        /// currency, owned cosmetics and a reset snapshot. The old player data and sheet must be
        /// read before DeletePlayer removes their files. Returns false without touching files when
        /// either read fails; failures after the wipe also return false.
        /// </summary>
        private bool ResetPlayerData(string playerId, string characterId, string characterClassId)
        {
            // Expects resets to target the default character class.
            Log.Assert(LogGroups.Engine, characterClassId == this.assetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid);
            if (!this.TryGetPlayerDataFromMockFile(playerId, out PlayerDataWrapper playerData))
            {
                Log.Warning(LogGroups.Networking, "ResetPlayerData: Failed to get player data for " + playerId);
                return false;
            }

            if (!this.TryGetCharacterSheetFromMockFile(playerId, characterId, out CharacterSheetWrapper characterSheet))
            {
                Log.Warning(LogGroups.Networking, "ResetPlayerData: Failed to get character data for " + characterId);
                return false;
            }

            // The return value is ignored; a file that could not be deleted stays and may be
            // overwritten below.
            this.DeletePlayer(playerId);

            CharacterCreateWrapper characterCreateWrapper = new ()
            {
                playerId = playerId,
                characterClassJson = JsonSerializerShared.Serialize(new CharacterClassWrapper(3, characterClassId, string.Empty)),
                characterIdentityJson = characterSheet.characterIdentityJson,
            };
            // Reuses the old character id, so routes and party links that name it still resolve.
            CharacterSheetWrapper result = this.CreateNewCharacter(characterCreateWrapper, characterId);
            if (result == null)
            {
                Log.Error(LogGroups.Networking, "ResetPlayerData: Failed to create character data for " + characterId);
                return false;
            }

            // Only checks that CreateNewCharacter made the player file; its contents are replaced
            // by the save below.
            if (!this.TryGetPlayerDataFromMockFile(playerId, out PlayerDataWrapper newPlayerData))
            {
                Log.Error(LogGroups.Networking, "ResetPlayerData: Failed to create player data for " + playerId);
                return false;
            }

            PlayerDataWrapper playerSaveData = new ();
            playerSaveData.premiumCurrency = playerData.premiumCurrency;
            // A separate copy of the old owned list.
            playerSaveData.cosmeticItemIds = playerData.cosmeticItemIds.ToList().ToArray();

            // Left empty so the save below keeps every field of the fresh default sheet apart from
            // its timestamps.
            CharacterSheetWrapper characterSaveData = new ();

            PlayerResetWrapper playerResetJson = !string.IsNullOrEmpty(playerData.resetJson) ? JsonSerializerShared.Deserialize<PlayerResetWrapper>(playerData.resetJson) : new PlayerResetWrapper();
            // An existing non-empty reset record is kept as is, so a second reset does not
            // overwrite the first snapshot with post-reset data.
            if (!playerResetJson.IsEmpty())
            {
                playerSaveData.resetJson = playerData.resetJson;
            }
            else
            {
                // Otherwise the snapshot holds the old player stats and seasons and the old
                // character records and inventory.
                PlayerResetWrapper playerReset = new ()
                {
                    version = 3,
                    playerStatsJson = playerData.statsJson,
                    playerSeasonsJson = playerData.seasonsJson,
                    characterRecordsJson = characterSheet.recordsJson,
                    characterInventoryJson = characterSheet.inventoryJson,
                };
                playerSaveData.resetJson = JsonSerializerShared.Serialize(playerReset);
            }
            
            BackendPlayerService.PlayerCharacterSaveRequestData saveRequestData = new BackendPlayerService.PlayerCharacterSaveRequestData
            {
                playerId = playerId,
                characterId = characterId,
                playerData = playerSaveData,
                characterData = characterSaveData,
            };

            // Passing true is what writes the kept currency and cosmetics; a normal save would
            // leave the new player file's values.
            this.SavePlayerCharacterData(saveRequestData, true);

            return true;
        }

        /// <summary>
        /// Gets Player data wrapper from the mock-inventory-playerId file.
        /// </summary>
        private PlayerDataWrapper GetPlayerDataFromMockFile(string playerId)
        {
            // A missing file gives a blank wrapper; saving it afterwards creates the player's
            // file.
            if (this.TryGetPlayerDataFromMockFile(playerId, out PlayerDataWrapper playerData))
            {
                return playerData;
            }

            return new PlayerDataWrapper(); // Nothing here. Return default.
        }

        /// <summary>
        /// Creates an empty character sheet for this player, with the specified characterClassId.
        /// </summary>
        private CharacterSheetWrapper GetDefaultCharacterSheet(string playerId, string characterId, string characterClassId)
        {
            CharacterSheetWrapper characterSheet = null;
            // Class ids compare ignoring case, and the first matching class builds the sheet.
            foreach (var characterClassData in this.assetLibrary.GetDataList<CharacterClassData>())
            {
                if (characterClassData.Guid.ToLower() != characterClassId.ToLower())
                {
                    continue;
                }

                characterSheet = NetworkingWrapperHelper.GetDefaultCharacterSheet(characterClassData, this.assetLibrary);
                characterSheet.playerId = playerId;
                characterSheet.characterId = characterId;

                return characterSheet;
            }

            // Reached only when no class matched; the caller receives null.
            Log.Assert(LogGroups.Networking, characterSheet != null, "Data for characterClassId " + characterClassId + " not found");
            return characterSheet;
        }

        protected CharacterSheetWrapper GetCharacterSheetFromMockFile(string playerId, string characterId)
        {
            if (this.TryGetCharacterSheetFromMockFile(playerId, characterId, out CharacterSheetWrapper characterSheet))
            {
                return characterSheet;
            }

            // A missing file gives a blank sheet carrying only the ids, which a following save
            // turns into a new file.
            characterSheet = new CharacterSheetWrapper();
            characterSheet.playerId = playerId;
            characterSheet.characterId = characterId;

            return characterSheet;
        }

        /// <summary>
        /// Sets the partyId value for the CharacterSheetWrapper matching playerId and characterId
        /// </summary>
        private void SetPartyIdInMockCharacterSheet(string playerId, string characterId, string partyId)
        {
            // No sheet file means no change.
            if (this.TryGetCharacterSheetFromMockFile(playerId, characterId, out CharacterSheetWrapper characterSheet))
            {
                characterSheet.partyId = partyId;
                characterSheet.lastUpdatedUtc = SystemTime.DateTime.UtcNow.ToString("o");
                this.SaveMockCharacterSheet(playerId, characterId, characterSheet, false);
            }
        }

        /// <summary>
        /// Sets the partyId to an empty string on all character sheet wrappers associated with playerId
        /// </summary>
        private void ClearPartyIdFromMockCharacterSheets(string playerId)
        {
            // Every sheet the player owns is rewritten, including those with no party.
            IEnumerable<CharacterSheetWrapper> characterSheets = this.GetAllCharacterSheetsForPlayer(playerId);
            foreach (var characterSheet in characterSheets)
            {
                characterSheet.partyId = string.Empty;
                characterSheet.lastUpdatedUtc = SystemTime.DateTime.UtcNow.ToString("o");
                Log.Assert(LogGroups.Engine, !string.IsNullOrEmpty(characterSheet.characterId));
                this.SaveMockCharacterSheet(playerId, characterSheet.characterId, characterSheet, false);
            }
        }

        private string GetCharacterIdFromEndpoint(string endpoint)
        {
            // Example: /players/p1/characters/c9 and /players/p1/characters/c9/reset both give c9;
            // a route without /characters/ gives an empty string.
            Match match = Regex.Match(endpoint, @"/players/.+/characters/([\w-]+)");
            if (!match.Success)
            {
                return string.Empty;
            }

            return match.Groups[1].Value;
        }

        private string GetCharacterIdAndEndpointFromEndpoint(string endpoint, out string endpointName)
        {
            // Example: /players/p1/characters/c9/reset gives endpointName reset and returns c9.
            // Without a trailing segment, endpointName is empty and the id comes from
            // GetCharacterIdFromEndpoint.
            Match match = Regex.Match(endpoint, @"/players/.+/characters/([\w-]+)/(\w+)");
            if (match.Success)
            {
                endpointName = match.Groups[2].Value;
                return match.Groups[1].Value;
            }

            endpointName = string.Empty;
            return this.GetCharacterIdFromEndpoint(endpoint);
        }
        #endregion

        #region Mock Party Helpers

        /// <summary>
        /// Stores the party JSON under its lower-cased id, replacing any earlier copy, and returns
        /// that JSON so handlers can use it as the reply body.
        /// </summary>
        private string SavePartyMockFile(PartyWrapper party)
        {
            string str = JsonSerializerShared.Serialize(party);
            this.partyDict[party.partyId.ToLower()] = str;
            return str;
        }

        /// <summary>
        /// Returns the stored PartyWrapper corresponding to the partyId.
        /// Returns new PartyWrapper if none is stored
        /// </summary>
        protected PartyWrapper GetPartyFromMockFile(string partyId)
        {
            string partyString;
            // Ids match ignoring case, because both save and delete lower-case the key. Each read
            // deserializes a new object, so edits need another SavePartyMockFile to stick.
            if (this.partyDict.TryGetValue(partyId.ToLower(), out partyString))
            {
                return JsonSerializerShared.Deserialize<PartyWrapper>(partyString);
            }

            // An unknown id yields an unsaved wrapper with only that id.
            return new PartyWrapper { partyId = partyId };
        }

        private void DeletePartyMockFile(string partyId)
        {
            // Removing an id that is not stored does nothing.
            this.partyDict.Remove(partyId.ToLower());
        }
        #endregion

        #region Mock Challenge Helpers
        /// <summary>
        /// Returns four fixed challenges, one for each party size from 1 to 4, all valid for the
        /// current 24-hour window that starts at 17:00 UTC.
        /// </summary>
        public static DailyChallenge[] GetDailyChallenges(int offset)
        {
            DateTime TodayStart, TodayEnd;

            DateTime gameTime = SystemTime.DateTime.UtcNow;

            // Example: at 10:00 UTC the window began at 17:00 the previous day and ends at 17:00
            // today; at 18:00 UTC it runs from 17:00 today to 17:00 tomorrow.
            if (gameTime.Hour >= 17)
            {
                TodayStart = SystemTime.DateTime.UtcNow.Date;
            }
            else
            {
                TodayStart = SystemTime.DateTime.UtcNow.Date.AddDays(-1);
            }

            TodayStart = TodayStart.AddHours(17);
            TodayEnd = TodayStart.AddDays(1);

            // Each larger party keeps the smaller party's classes in the same order and adds one,
            // as GenerateDailyChallenges also does.
            return new DailyChallenge[] {
                new DailyChallenge {
                    seed = 111,
                    partySize = 1,
                    startDateUtc = TodayStart,
                    endDateUtc = TodayEnd,
                    stageMutators = new StageMutatorDaily[]
                    {
                        new StageMutatorDaily { guid = "8UgTweSv", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "2UwR65ag", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "AlR2uGmh", difficultyAdjustment = 5 }
                    },
                    villain = new VillainDaily { guid = "H0M13qcx" },
                    characterClasses = new CharacterClassDaily[]
                    {
                        new CharacterClassDaily { guid = "9PefGYIw", trinketGuid = "LQOvYt3v", order = 0 }
                    },
                    stageBooks = new StageBookDaily[]
                    {
                        new StageBookDaily { guid = "2KTQRpoW", order = 0 },
                        new StageBookDaily { guid = "0v7Oc4ke", order = 1 }
                    }
                }, new DailyChallenge {
                    seed = 222,
                    partySize = 2,
                    startDateUtc = TodayStart,
                    endDateUtc = TodayEnd,
                    stageMutators = new StageMutatorDaily[]
                    {
                        new StageMutatorDaily { guid = "8UgTweSv", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "2UwR65ag", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "L0BJCEQO", difficultyAdjustment = 5 }
                    },
                    villain = new VillainDaily { guid = "H0M13qcx" },
                    characterClasses = new CharacterClassDaily[]
                    {
                        new CharacterClassDaily { guid = "9PefGYIw", trinketGuid = "LQOvYt3v", order = 0 },
                        new CharacterClassDaily { guid = "znXj09zC", trinketGuid = "0Gx6Dvcv", order = 1 }
                    },
                    stageBooks = new StageBookDaily[]
                    {
                        new StageBookDaily { guid = "9oJcrSex", order = 0 },
                        new StageBookDaily { guid = "0v7Oc4ke", order = 1 }
                    }
                }, new DailyChallenge {
                    seed = 333,
                    partySize = 3,
                    startDateUtc = TodayStart,
                    endDateUtc = TodayEnd,
                    stageMutators = new StageMutatorDaily[]
                    {
                        new StageMutatorDaily { guid = "8UgTweSv", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "2UwR65ag", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "OJE4CSVS", difficultyAdjustment = 5 }
                    },
                    villain = new VillainDaily { guid = "H0M13qcx" },
                    characterClasses = new CharacterClassDaily[]
                    {
                        new CharacterClassDaily { guid = "9PefGYIw", trinketGuid = "LQOvYt3v", order = 0 },
                        new CharacterClassDaily { guid = "znXj09zC", trinketGuid = "0Gx6Dvcv", order = 1 },
                        new CharacterClassDaily { guid = "BMW7PAVm", trinketGuid = "mMm1DPnM", order = 2 }
                    },
                    stageBooks = new StageBookDaily[]
                    {
                        new StageBookDaily { guid = "2KTQRpoW", order = 0 },
                        new StageBookDaily { guid = "x6jpPADb", order = 1 }
                    }
                }, new DailyChallenge {
                    seed = 444,
                    partySize = 4,
                    startDateUtc = TodayStart,
                    endDateUtc = TodayEnd,
                    stageMutators = new StageMutatorDaily[]
                    {
                        new StageMutatorDaily { guid = "8UgTweSv", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "2UwR65ag", difficultyAdjustment = 5 },
                        new StageMutatorDaily { guid = "HpIcyEUB", difficultyAdjustment = 5 }
                    },
                    villain = new VillainDaily { guid = "H0M13qcx" },
                    characterClasses = new CharacterClassDaily[]
                    {
                        new CharacterClassDaily { guid = "9PefGYIw", trinketGuid = "LQOvYt3v", order = 0 },
                        new CharacterClassDaily { guid = "znXj09zC", trinketGuid = "0Gx6Dvcv", order = 1 },
                        new CharacterClassDaily { guid = "BMW7PAVm", trinketGuid = "mMm1DPnM", order = 2 },
                        new CharacterClassDaily { guid = "IEsSzrHw", trinketGuid = "jCJ6eTnE", order = 3 }
                    },
                    stageBooks = new StageBookDaily[]
                    {
                        new StageBookDaily { guid = "76yPslEt", order = 0 },
                        new StageBookDaily { guid = "x6jpPADb", order = 1 }
                    }
                }
            };
        }

        /// <summary>
        /// Builds one challenge per party size from 1 to 4 for the target day.
        /// challengeGenerationOutput receives a text log of every mutator attempt, with each size's
        /// section ending in a blank line.
        /// </summary>
        public static DailyChallenge[] GenerateDailyChallenges(
            DateTime targetDateUtc,
            List<StageMutatorData> stageMutators,
            StageMutatorData forcedStageMutator,
            List<VillainData> villains,
            List<CharacterClassData> characterClasses,
            List<TrinketData> trinkets,
            List<StageBookData> stageBooks,
            out string challengeGenerationOutput)
        {
            DailyChallenge[] result = new DailyChallenge[4];
            // Shared across all four sizes: each call appends one class, so size n gets the n - 1
            // earlier picks plus a new one.
            List<CharacterClassDaily> selectedCharacterClasses = new ();
            StringBuilder sb = new ();
            for (int i = 1; i <= 4; i++)
            {
                // The solo challenge draws from every trinket except one fixed guid; larger sizes
                // use the full list.
                List<TrinketData> trinketsToUse = i == 1 ? trinkets.Where(t => t.Guid != "LQOvYt3v").ToList() : trinkets;
                sb.AppendLine($"Daily challenge generation for party size: {i}");
                DailyChallenge newChallenge = GenerateDailyChallenge(targetDateUtc, i, selectedCharacterClasses, stageMutators, forcedStageMutator, villains, characterClasses, trinketsToUse, stageBooks, sb);
                sb.AppendLine();
                // Stored at size - 1, so result[0] is solo and result[3] is four players.
                result[i - 1] = newChallenge;
            }

            challengeGenerationOutput = sb.ToString();

            return result;
        }

        /// <summary>
        /// Works on copies of each pool, so the caller's lists stay unchanged. Every challenge gets
        /// three mutators, one villain, one class per party slot and two stage books.
        /// </summary>
        private static DailyChallenge GenerateDailyChallenge(
            DateTime targetDateUtc,
            int partySize,
            List<CharacterClassDaily> selectedCharacterClasses,
            List<StageMutatorData> stageMutators,
            StageMutatorData forcedStageMutator,
            List<VillainData> villains,
            List<CharacterClassData> characterClasses,
            List<TrinketData> trinkets,
            List<StageBookData> stageBooks,
            StringBuilder sb)
        {
            List<StageMutatorData> availableStageMutators = new (stageMutators);
            List<VillainData> availableVillains = new (villains);
            List<CharacterClassData> availableCharacterClasses = new (characterClasses);
            List<TrinketData> availableTrinkets = new (trinkets);
            List<StageBookData> availableStageBooks = new (stageBooks);

            DailyChallenge newChallenge = new DailyChallenge
            {
                seed = rng.Next(0, int.MaxValue),
                partySize = partySize,
                stageMutators = new StageMutatorDaily[3],
                characterClasses = new CharacterClassDaily[partySize],
                stageBooks = new StageBookDaily[2],
            };
            // The challenge runs from 17:00 UTC on the target date to 17:00 UTC the next day; the
            // time part of targetDateUtc is dropped.
            newChallenge.startDateUtc = targetDateUtc.Date.AddHours(17);
            newChallenge.endDateUtc = targetDateUtc.Date.AddDays(1).AddHours(17);

            // Mutators come first; each later step draws from its own pool.
            SetStageMutators(newChallenge, availableStageMutators, forcedStageMutator, sb);
            SetVillain(newChallenge, availableVillains);
            SetCharacterClasses(newChallenge, availableCharacterClasses, selectedCharacterClasses, availableTrinkets);
            SetStageBooks(newChallenge, availableStageBooks);

            return newChallenge;
        }

        /// <summary>
        /// Picks three mutators: one that raises difficulty, one that lowers it without sharing a
        /// tag with the first, and a final one that keeps the combined adjustment within -6 to 2
        /// and shares no tags. Each attempt redraws all three, and after ten failed attempts the
        /// final pick ignores range and tags. A forced mutator replaces at most one pick per call:
        /// the first slot whose sign it matches, or the final slot with any sign.
        /// </summary>
        private static void SetStageMutators(
            DailyChallenge newChallenge,
            List<StageMutatorData> availableStageMutators,
            StageMutatorData forcedStageMutator,
            StringBuilder sb)
        {
            bool hasSubstituted = false;
            for (int attempt = 1; attempt <= 10; attempt++)
            {
                sb.AppendLine($"Generate stage mutators - attempt: {attempt}");

                // Tags gathered from the picks so far; later picks may not share any of them.
                List<string> mutatorTags = new ();

                IEnumerable<StageMutatorData> possiblePositiveMutators = availableStageMutators.Where(m => m.DifficultyAdjustment > 0);
                IEnumerable<StageMutatorData> possibleNegativeMutators = availableStageMutators.Where(m => m.DifficultyAdjustment < 0);

                // With no positive mutators the whole pool is used, so the first slot may then not
                // raise difficulty.
                if (possiblePositiveMutators.Count() == 0)
                {
                    possiblePositiveMutators = availableStageMutators;
                }

                StageMutatorData positiveMutator = GetRandomStageMutator(possiblePositiveMutators);
                if (forcedStageMutator != null && !hasSubstituted && forcedStageMutator.DifficultyAdjustment > 0)
                {
                    positiveMutator = forcedStageMutator;
                    hasSubstituted = true;
                }

                // The first pick's tags are collected so the second and third picks can avoid
                // them.
                mutatorTags.AddRange(positiveMutator.GetDailyChallengeTags());

                sb.AppendLine($"Positive mutator: {positiveMutator.Guid} ({positiveMutator.DifficultyAdjustment})");

                // With no negative mutators the whole pool is used in the same way.
                if (possibleNegativeMutators.Count() == 0)
                {
                    possibleNegativeMutators = availableStageMutators;
                }

                // Excludes the first pick and any mutator sharing one of its tags.
                IEnumerable<StageMutatorData> negativeMutators = possibleNegativeMutators.Where(m =>
                    m.Guid != positiveMutator.Guid &&
                    !m.GetDailyChallengeTags().Any(t => mutatorTags.Contains(t)));

                StageMutatorData negativeMutator = GetRandomStageMutator(negativeMutators);
                if (forcedStageMutator != null && !hasSubstituted && forcedStageMutator.DifficultyAdjustment < 0)
                {
                    negativeMutator = forcedStageMutator;
                    hasSubstituted = true;
                }

                mutatorTags.AddRange(negativeMutator.GetDailyChallengeTags());

                sb.AppendLine($"Negative mutator: {negativeMutator.Guid} ({negativeMutator.DifficultyAdjustment})");

                // if combined adjust is not within range, try again
                int lowerRangeDifficultyAdjustment = -6;
                int upperRangeDifficultyAdjustment = 2;

                // Example: +5 and -4 give 1, so the final mutator needs an adjustment from -7 to 1
                // to bring the total into the -6 to 2 range.
                int currentTotal = positiveMutator.DifficultyAdjustment + negativeMutator.DifficultyAdjustment;
                // Also excludes both earlier picks and anything sharing a tag with either one.
                IEnumerable<StageMutatorData> remainingPickableMutatorTypes = availableStageMutators.Where(m =>
                    m.Guid != positiveMutator.Guid &&
                    m.Guid != negativeMutator.Guid &&
                    (m.DifficultyAdjustment + currentTotal >= lowerRangeDifficultyAdjustment) &&
                    (m.DifficultyAdjustment + currentTotal <= upperRangeDifficultyAdjustment) &&
                    !m.GetDailyChallengeTags().Any(t => mutatorTags.Contains(t)));

                StageMutatorData finalMutator = null;

                if (remainingPickableMutatorTypes.Count() > 0)
                {
                    sb.AppendLine("Remaining mutator pool: " + string.Join(", ", remainingPickableMutatorTypes.Select(m => $"{m.Guid} ({m.DifficultyAdjustment})")));

                    finalMutator = GetRandomStageMutator(remainingPickableMutatorTypes);

                    // A forced mutator that reaches this slot ignores the range and tag rules.
                    if (forcedStageMutator != null && !hasSubstituted)
                    {
                        finalMutator = forcedStageMutator;
                        hasSubstituted = true;
                    }

                    sb.AppendLine($"Final mutator: {finalMutator.Guid} ({finalMutator.DifficultyAdjustment}) - total: {currentTotal + finalMutator.DifficultyAdjustment}");

                    // The chosen picks are copied into the challenge with their guid, adjustment
                    // and tags, in the order positive, negative, final.
                    newChallenge.stageMutators[0] = new StageMutatorDaily { guid = positiveMutator.Guid, difficultyAdjustment = positiveMutator.DifficultyAdjustment, tags = positiveMutator.GetDailyChallengeTags().ToArray() };
                    newChallenge.stageMutators[1] = new StageMutatorDaily { guid = negativeMutator.Guid, difficultyAdjustment = negativeMutator.DifficultyAdjustment, tags = negativeMutator.GetDailyChallengeTags().ToArray() };
                    newChallenge.stageMutators[2] = new StageMutatorDaily { guid = finalMutator.Guid, difficultyAdjustment = finalMutator.DifficultyAdjustment, tags = finalMutator.GetDailyChallengeTags().ToArray() };
                    return;
                }
                else if (attempt < 10)
                {
                    // The next attempt draws a new positive and negative pair from scratch.
                    sb.AppendLine("Final mutator could not be picked using restrictions - no eligible entries left!");
                }
                else
                {
                    // Ignore advanced pick rules within pool and use what remains
                    remainingPickableMutatorTypes = availableStageMutators.Where(m =>
                        m.Guid != positiveMutator.Guid &&
                        m.Guid != negativeMutator.Guid);

                    // On the tenth attempt the only rule left is not repeating the first two
                    // picks.
                    sb.AppendLine("Reached max tries - remaining mutator pool: " + string.Join(",", remainingPickableMutatorTypes.Select(m => $"{m.Guid} ({m.DifficultyAdjustment})")));

                    finalMutator = GetRandomStageMutator(remainingPickableMutatorTypes);

                    if (forcedStageMutator != null && !hasSubstituted)
                    {
                        finalMutator = forcedStageMutator;
                        hasSubstituted = true;
                    }

                    sb.AppendLine($"Final mutator: {finalMutator.Guid} ({finalMutator.DifficultyAdjustment}) - total: {currentTotal + finalMutator.DifficultyAdjustment}");

                    newChallenge.stageMutators[0] = new StageMutatorDaily { guid = positiveMutator.Guid, difficultyAdjustment = positiveMutator.DifficultyAdjustment, tags = positiveMutator.GetDailyChallengeTags().ToArray() };
                    newChallenge.stageMutators[1] = new StageMutatorDaily { guid = negativeMutator.Guid, difficultyAdjustment = negativeMutator.DifficultyAdjustment, tags = negativeMutator.GetDailyChallengeTags().ToArray() };
                    newChallenge.stageMutators[2] = new StageMutatorDaily { guid = finalMutator.Guid, difficultyAdjustment = finalMutator.DifficultyAdjustment, tags = finalMutator.GetDailyChallengeTags().ToArray() };
                }
            }
        }

        private static void SetVillain(DailyChallenge newChallenge, List<VillainData> availableVillains)
        {
            // Uniform pick from the copied pool.
            VillainData villainData = availableVillains[rng.Next(availableVillains.Count)];

            newChallenge.villain = new VillainDaily
            {
                guid = villainData.Guid,
            };
        }

        private static void SetCharacterClasses(
            DailyChallenge newChallenge,
            List<CharacterClassData> availableCharacterClasses,
            List<CharacterClassDaily> selectedCharacterClasses,
            List<TrinketData> availableTrinkets)
        {
            // Class and trinket are drawn independently and uniformly, so one class can pair with
            // different trinkets across sizes.
            int randomClassIndex = rng.Next(availableCharacterClasses.Count);
            int randomTrinketIndex = rng.Next(availableTrinkets.Count);
            var characterClass = availableCharacterClasses[randomClassIndex];
            var trinket = availableTrinkets[randomTrinketIndex];

            selectedCharacterClasses.Add(new ()
            {
                guid = characterClass.Guid,
                trinketGuid = trinket.Guid,
            });

            // Called in size order from GenerateDailyChallenges, the shared list holds exactly
            // partySize entries, so every slot is filled: size 3 copies three entries in order 0,
            // 1 and 2.
            for (int index = 0; index < selectedCharacterClasses.Count; index++)
            {
                newChallenge.characterClasses[index] = new CharacterClassDaily
                {
                    order = index,
                    guid = selectedCharacterClasses[index].guid,
                    trinketGuid = selectedCharacterClasses[index].trinketGuid,
                };
            }
        }

        /// <summary>
        /// Picks two different stage books for orders 0 and 1.
        /// </summary>
        private static void SetStageBooks(DailyChallenge newChallenge, List<StageBookData> availableStageBooks)
        {
            List<StageBookData> selectedStageBooks = new ();
            for (int i = 0; i < 2; i++)
            {
                // Excludes, by guid, the book already chosen in the first pass.
                IEnumerable<StageBookData> stageBooks = availableStageBooks.Where(m => !selectedStageBooks.Exists(s => m.Guid == s.Guid));

                int randomIndex = rng.Next(stageBooks.Count());
                var pickedStageBook = stageBooks.ElementAt(randomIndex);
                selectedStageBooks.Add(pickedStageBook);
                newChallenge.stageBooks[i] = new StageBookDaily { order = i, guid = pickedStageBook.Guid };
            }
        }

        /// <summary>
        /// Weighted draw: each mutator's chance is its daily challenge weight divided by the pool's
        /// total weight.
        /// </summary>
        private static StageMutatorData GetRandomStageMutator(IEnumerable<StageMutatorData> availableStageMutators)
        {
            WeightedRandomBag.Reset();

            foreach (var mutator in availableStageMutators)
            {
                WeightedRandomBag.AddEntry(mutator);
            }

            return WeightedRandomBag.GetRandom(rng);
        }

        /// <summary>
        /// Static, so one bag serves every draw. GetRandomStageMutator resets it before filling it,
        /// and each draw has to follow its own fill with no other fill in between.
        /// </summary>
        private static class WeightedRandomBag
        {
            private struct Entry
            {
                /// <summary>
                /// Running sum of weights up to and including this entry.
                /// </summary>
                public double accumulatedWeight;
                public StageMutatorData mutator;
            }

            /// <summary>
            /// Total weight of all entries added since the last Reset.
            /// </summary>
            private static double accumulatedWeight;
            private static List<Entry> entries = new ();

            public static void Reset()
            {
                accumulatedWeight = 0;
                entries.Clear();
            }

            public static void AddEntry(StageMutatorData mutator)
            {
                accumulatedWeight += mutator.GetDailyChallengeWeight();
                entries.Add(new Entry { mutator = mutator, accumulatedWeight = accumulatedWeight });
            }

            public static StageMutatorData GetRandom(RNG rng)
            {
                // Example, if NextDouble returns a value from 0 up to 1: weights 2, 3 and 5 store
                // sums 2, 5 and 10, and r = 4.2 returns the second entry, a 3-in-10 chance. The
                // first entry whose sum reaches r wins.
                double r = rng.NextDouble() * accumulatedWeight;

                foreach (var entry in entries)
                {
                    if (entry.accumulatedWeight >= r)
                    {
                        return entry.mutator;
                    }
                }

                // Reached only when no entry's sum reaches r, as with an empty bag; the caller
                // then receives null.
                Log.Assert(LogGroups.GameData, false, "No mutator entries during challenge generation!");
                return null;
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Example: /challenges/daily?offset=-1&amp;x=2 gives offset -1 and x 2. A route without
        /// exactly one '?' part after the path gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetQueryParams(string requestEndpoint)
        {
            Dictionary<string, string> queryParams = new ();
            string[] endpointSplitByQueryParams = requestEndpoint.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);

            if (endpointSplitByQueryParams.Length == 2)
            {
                string[] endpointQueryParamsArr = endpointSplitByQueryParams[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string queryParam in endpointQueryParamsArr)
                {
                    // Pairs that do not split into exactly two parts are dropped: a= leaves one
                    // part and a=b=c three.
                    string[] queryParamSplitByKeyVal = queryParam.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (queryParamSplitByKeyVal.Length == 2)
                    {
                        // A repeated key such as ?a=1&a=2 makes Dictionary.Add throw
                        // ArgumentException.
                        queryParams.Add(queryParamSplitByKeyVal[0], queryParamSplitByKeyVal[1]);
                    }
                }
            }

            return queryParams;
        }

        #endregion

        #region Daily Mock Challenge Leaderboard

        /// <summary>
        /// Builds 50 entries whose player and display names are the same generated ids, so a board
        /// has a known shape for client tests.
        /// </summary>
        private List<DailyChallengeLeaderboardEntry> GenerateDailyChallengeLeaderboard(int partySize, bool isTodaysChallenge)
        {
            List<DailyChallengeLeaderboardEntry> leaderboardEntries = new ();

            for (int i = 0; i < 50; i++)
            {
                // partySize here is the board key, so key 1 gives two ids, as in mockPlayer-4x0
                // and mockPlayer-4x1.
                string[] partyMemberPlayerIds = new string[partySize + 1]; // Party member count + 1 for the DC target

                for (int j = 0; j < partySize + 1; j++)
                {
                    partyMemberPlayerIds[j] = isTodaysChallenge ? $"mockPlayer-{i}x{j}" : $"yesterdaysPlayer-{i}x{j}";

                    // Entry 23 puts player-111 first in its party, giving a fixed id to find on
                    // every board.
                    if (i == 23 && j == 0)
                    {
                        partyMemberPlayerIds[j] = "player-111";
                    }
                }

                // Entries 0, 1 and 2 share rank 0 and are stored as rank 1; later entries keep i,
                // so entry 5 becomes rank 6.
                int rank = i < 3 ? 0 : i; // Keep top 3 at the same rank
                // Example: rank 0 gives 400 + 50000 = 50400 with no random part; entry 5 gives 400
                // + 45000 plus a random extra.
                int score = 400 + (1000 * (50 - rank)) + (rank != 0 ? rng.Range(0, 99) : 0);
                // Integer division: a score of 50400 gives 5040 seconds.
                int durationSeconds = score / 10;

                leaderboardEntries.Add(new DailyChallengeLeaderboardEntry
                {
                    partyMemberPlayerIds = partyMemberPlayerIds,
                    partyMemberCharacterDisplayNames = partyMemberPlayerIds,
                    score = score,
                    durationSeconds = durationSeconds,
                    runPayloadJson = "{\"a\":1}",
                    partyName = partySize > 0 ? $"mockParty-{i}" : string.Empty,
                    rank = rank + 1
                });
            }

            return leaderboardEntries;
        }

        /// <summary>
        /// Returns one page of a board after filtering and sorting. A target player overrides the
        /// requested page with the one holding that player.
        /// </summary>
        private DailyChallengeLeaderboardWrapper GetDailyChallengeLeaderboard(int offset, int partySize, int page, int limit, string targetPlayerId, string[] friendPlayerIds = null)
        {
            DailyChallengeLeaderboardWrapper leaderboardWrapper = new DailyChallengeLeaderboardWrapper
            {
                leaderboardEntries = new DailyChallengeLeaderboardEntry[limit],
            };

            // Only offset -1 selects yesterday; every other value reads today's board.
            bool isTodaysChallenge = offset != -1;

            // Party size 1 to 4 selects key 0 to 3; any other size throws KeyNotFoundException at
            // the indexer.
            Dictionary<int, List<DailyChallengeLeaderboardEntry>> leaderboard = isTodaysChallenge ? this.dailyChallengeLeaderboardsToday : this.dailyChallengeLeaderboardsYesterday;

            if (!string.IsNullOrWhiteSpace(targetPlayerId))
            {
                // Example: a target found at index 23 with a limit of 10 gives page 2, so entries
                // 20 to 29 are returned. The index comes from the unsorted, unfiltered list.
                int targetPlayerIndex = leaderboard[partySize - 1].FindIndex(e => e.partyMemberPlayerIds.Contains(targetPlayerId));
                if (targetPlayerIndex != -1)
                {
                    page = targetPlayerIndex / limit;
                }
                else
                {
                    // A target not on the board resets to the first page.
                    page = 0;
                }
            }

            int skip = page * limit;
            // The array set above is replaced here; a page past the end yields an empty array.
            leaderboardWrapper.leaderboardEntries = leaderboard[partySize - 1]
                .Where(l => friendPlayerIds == null || l.partyMemberPlayerIds.Any(p => friendPlayerIds.Contains(p))) // Omit players that aren't friends IF asking for friends rank
                .OrderByDescending(e => e.score) // Always sort, it's possible the list contains entries out of order
                .Skip(skip)
                .Take(limit)
                .ToArray();

            // Count of the whole board for that size, taken before friend filtering.
            leaderboardWrapper.leaderboardEntryCount = leaderboard[partySize - 1].Count;
            leaderboardWrapper.currentPage = page;
            // Yesterday's board reports a start one day before now.
            leaderboardWrapper.startDateUtc = isTodaysChallenge ? SystemTime.DateTime.UtcNow : SystemTime.DateTime.UtcNow.AddDays(-1);

            return leaderboardWrapper;
        }

        #endregion Daily Mock Challenge Leaderboard

        #region Raw File manipulation

        private string GetMockPlayerDataSavePath(string playerId)
        {
            // Example: player P1 maps to mock-inventory-p1.json. Character files add
            // -<characterId> to the same stem.
            string fileName = "mock-inventory-" + playerId.ToLower() + ".json";
            return System.IO.Path.Combine(this.baseInventorySavePath, fileName);
        }

        /// <summary>
        /// No file means false and null; the caller decides whether to fall back to a blank
        /// wrapper.
        /// </summary>
        protected virtual bool TryGetPlayerDataFromMockFile(string playerId, out PlayerDataWrapper playerData)
        {
            string saveDataPath = this.GetMockPlayerDataSavePath(playerId);
            if (SystemIo.File.Exists(saveDataPath))
            {
                string charDataStr = SystemIo.File.ReadAllText(saveDataPath);
                playerData = JsonSerializerShared.Deserialize<PlayerDataWrapper>(charDataStr);
                return true;
            }

            playerData = null;
            return false;
        }

        /// <summary>
        /// Overwrites the whole file; the save folder must already exist.
        /// </summary>
        protected virtual void SavePlayerDataMockFile(string playerId, PlayerDataWrapper playerData)
        {
            string saveDataPath = this.GetMockPlayerDataSavePath(playerId);
            string playerDataStr = JsonSerializerShared.Serialize(playerData);
            SystemIo.File.WriteAllText(saveDataPath, playerDataStr);
        }

        /// <summary>
        /// Returns false when the save folder is missing, and true when every matching delete
        /// succeeded.
        /// </summary>
        protected virtual bool DeletePlayer(string playerId)
        {
            bool allSaveDataForPlayerDeleted = false;

            if (SystemIo.Directory.Exists(this.baseInventorySavePath))
            {
                allSaveDataForPlayerDeleted = true;
                string[] files = SystemIo.Directory.GetFiles(this.baseInventorySavePath, "*.json");

                foreach (string fileToDelete in files)
                {
                    // A plain substring test on the full path, so the player file and every
                    // character file for the id match.
                    if (fileToDelete.Contains(playerId))
                    {
                        try
                        {
                            if (SystemIo.File.Exists(fileToDelete))
                            {
                                SystemIo.File.Delete(fileToDelete);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(LogGroups.Networking, $"Failed to delete player mock data file: {fileToDelete} - {ex.Message}");
                            // A failed delete is logged, and the loop carries on with the
                            // remaining files.
                            allSaveDataForPlayerDeleted = false;
                        }
                    }
                }
            }

            return allSaveDataForPlayerDeleted;
        }

        /// <summary>
        /// Static so the static GetAllCharacterSheetsForPlayer can rebuild paths without a
        /// controller.
        /// </summary>
        private static string GetMockCharacterSheetSavePath(string playerId, string characterId, string baseInventorySavePath)
        {
            Log.Assert(LogGroups.Engine, !string.IsNullOrEmpty(characterId));
            // An empty character id is replaced with Error.
            if (string.IsNullOrEmpty(characterId))
            {
                characterId = "Error";
            }

            // Example: player P1 and character c9 give mock-inventory-p1-c9.json. Only the player
            // id is lower-cased.
            string fileName = "mock-inventory-" + playerId.ToLower() + "-" + characterId + ".json";
            return System.IO.Path.Combine(baseInventorySavePath, fileName);
        }

        /// <summary>
        /// Returns all character sheets associated with playerId</summary>
        protected virtual IEnumerable<CharacterSheetWrapper> GetAllCharacterSheetsForPlayer(string playerId)
        {
            // Reads from this controller's save folder; callers may be given lazily evaluated
            // results.
            return GetAllCharacterSheetsForPlayer(playerId, this.baseInventorySavePath);
        }

        /// <summary>
        /// An iterator: the folder is listed and files are read only when the caller enumerates,
        /// and again on each enumeration. A missing folder yields nothing.
        /// </summary>
        public static IEnumerable<CharacterSheetWrapper> GetAllCharacterSheetsForPlayer(string playerId, string baseInventorySavePath)
        {
            if (SystemIo.Directory.Exists(baseInventorySavePath))
            {
                string[] files = SystemIo.Directory.GetFiles(baseInventorySavePath, "*.json");

                foreach (var csFile in files)
                {
                    // Skip the player data file and only read character saves
                    if (csFile.Contains(playerId) && !System.IO.Path.GetFileNameWithoutExtension(csFile).EndsWith(playerId))
                    {
                        // Example for p1: mock-inventory-p1.json ends with p1 and is skipped,
                        // while mock-inventory-p1-c9.json is read.
                        string charDataStr = SystemIo.File.ReadAllText(csFile);
                        var wrapper = JsonSerializerShared.Deserialize<CharacterSheetWrapper>(charDataStr);
                        Log.Assert(LogGroups.Engine, !string.IsNullOrEmpty(wrapper.characterId));
                        // Checks that each file's name matches the path rebuilt from its own
                        // character id.
                        Log.Assert(LogGroups.Engine, GetMockCharacterSheetSavePath(playerId, wrapper.characterId, baseInventorySavePath) == csFile);
                        yield return wrapper;
                    }
                }
            }
        }

        protected virtual bool TryGetCharacterSheetFromMockFile(string playerId, string characterId, out CharacterSheetWrapper characterSheet)
        {
            string saveDataPath = GetMockCharacterSheetSavePath(playerId, characterId, this.baseInventorySavePath);
            // A route's character id arrives lower-cased (HttpRequestBase.GetEndpoint): the file is found ignoring
            // case, as on the case-insensitive file system the mock was written for.
            if (SystemIo.Directory.Exists(this.baseInventorySavePath))
            {
                saveDataPath = SystemIo.Directory.GetFiles(this.baseInventorySavePath, "*.json").FirstOrDefault(file => file.Equals(saveDataPath, StringComparison.OrdinalIgnoreCase)) ?? saveDataPath;
            }
            // Reads the name found by the case-insensitive search above, or the built path when no
            // folder exists.
            if (SystemIo.File.Exists(saveDataPath))
            {
                string charDataStr = SystemIo.File.ReadAllText(saveDataPath);
                characterSheet = JsonSerializerShared.Deserialize<CharacterSheetWrapper>(charDataStr);
                return true;
            }

            // file doesn't exist
            characterSheet = null;
            return false;
        }

        /// <summary>
        /// createIfDoesntExist only affects the assertion; the file is written either way.
        /// Serialization or write errors are logged and not thrown, so callers cannot tell that a
        /// save failed.
        /// </summary>
        protected virtual void SaveMockCharacterSheet(string playerId, string characterId, CharacterSheetWrapper characterSheet, bool createIfDoesntExist)
        {
            var saveDataPath = GetMockCharacterSheetSavePath(playerId, characterId, this.baseInventorySavePath);
            Log.Assert(LogGroups.Engine, createIfDoesntExist || SystemIo.File.Exists(saveDataPath));
            // Creates the save folder on first use, which also makes later player-data writes
            // possible.
            SystemIo.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(saveDataPath) ?? string.Empty);
            try
            {
                string charWrapperData = JsonSerializerShared.Serialize(characterSheet);
                SystemIo.File.WriteAllText(saveDataPath, charWrapperData);
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Gameplay, $"Failed to save mock character sheet {e.Message}");
            }
        }
        #endregion
    }
}
