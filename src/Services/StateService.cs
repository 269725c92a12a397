/*
 * Talks to the server's /weekenddrops routes for the client. Each public method builds a request
 * with RequestHandler.HttpClient, sends it, and turns the reply into a cached snapshot, a result
 * string, a bool or a list. POST bodies are JSON serialized with Newtonsoft.Json and zlib-wrapped
 * by CompressZlib. Replies go through ParseResponse, which inflates them and unwraps the
 * envelope's data field. Fetch methods keep the previous snapshot when a request or parse fails,
 * and action methods report failure as null or false. FetchAsync also compares each weekly
 * snapshot with the last one to raise challenge, tier and gift events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using BepInEx.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPT.Common.Http;
using UnityEngine;
using UnityEngine.UI;
using WeekendDropsUI.Integration;
using WeekendDropsUI.Models;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// One instance holds every cached snapshot and the completed-challenge memory used by
    /// DetectChanges. Every public network method catches its own exceptions and logs them through
    /// _log, so callers never see an exception from the transport or from parsing.
    /// </summary>
    public class StateService
    {
        /// <summary>
        /// Route paths handed to CreateNewHttpRequest. The eight snapshot routes (weekly, daily,
        /// night market, collection, contracts, friends, squad, records) are sent as GET, and all
        /// the others as POST with a zlib-wrapped JSON body.
        /// </summary>
        private const string WeeklyEndpoint = "/weekenddrops/state";
        private const string DailyEndpoint = "/weekenddrops/dailystate";
        private const string ClaimDailyEndpoint = "/weekenddrops/claimdaily";
        private const string ClaimBonusEndpoint = "/weekenddrops/claimdailybonus";
        private const string BuyEndpoint = "/weekenddrops/buyitem";
        private const string TradeInEndpoint = "/weekenddrops/tradein";
        private const string ClaimTierEndpoint = "/weekenddrops/claimtier";
        private const string RerollEndpoint = "/weekenddrops/rerollchallenge";
        private const string RerollDailyEndpoint = "/weekenddrops/rerolldaily";
        private const string DepositGpEndpoint = "/weekenddrops/depositgp";
        private const string DepositTarcoinEndpoint = "/weekenddrops/deposittarcoin";
        private const string NightMarketEndpoint = "/weekenddrops/nightmarket";
        private const string RevealCardEndpoint = "/weekenddrops/revealcard";
        private const string BuyCardEndpoint = "/weekenddrops/buycard";
        private const string CollectionEndpoint = "/weekenddrops/collection";
        private const string DonateEndpoint = "/weekenddrops/donate";
        private const string DebugEndpoint = "/weekenddrops/debug";
        private const string RaidEndEndpoint = "/weekenddrops/raidend";
        private const string ContractsEndpoint = "/weekenddrops/contracts";
        private const string AcceptContractEndpoint = "/weekenddrops/acceptcontract";
        private const string AbandonContractEndpoint = "/weekenddrops/abandoncontract";
        private const string ContractResultEndpoint = "/weekenddrops/contractresult";
        private const string ClientFlagsEndpoint = "/weekenddrops/clientflags";
        private const string FriendsEndpoint = "/weekenddrops/friends";
        private const string GiftGpEndpoint = "/weekenddrops/giftgp";
        private const string SquadEndpoint = "/weekenddrops/squad";
        private const string RecordsEndpoint = "/weekenddrops/records";
        private const string SeedRecordEndpoint = "/weekenddrops/seedrecord";

        // Latest Records snapshot (null until first fetch).
        public RecordsStateDto RecordsState { get; private set; }

        /// <summary>
        /// A successful parse replaces RecordsState and also hands the same DTO to
        /// InRaidProgressTracker.SyncRecords. A non-success status, a null parse or an exception
        /// leaves both untouched.
        /// </summary>
        public async Task FetchRecordsAsync()
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, RecordsEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var dto = ParseResponse<RecordsStateDto>(bytes);
                if (dto != null) { RecordsState = dto; InRaidProgressTracker.SyncRecords(dto); }
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Records fetch failed: " + ex.Message); }
        }

        /// <summary>
        /// Fire-and-forget seeding: the body is {"id":...,"value":...}. The reply body is never
        /// read, so only the status code is logged.
        /// </summary>
        public async Task SeedRecordAsync(string id, double value)
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, SeedRecordEndpoint);
                req.Content = ZlibJsonContent(JsonConvert.SerializeObject(new { id, value }));
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode)
                    _log.LogWarning($"[WeekendDrops] Record seed returned {resp.StatusCode}");
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Record seed failed: " + ex.Message); }
        }

        // Latest Collection snapshot (null until first fetch).
        public CollectionStateDto CollectionState { get; private set; }

        /// <summary>
        /// Same pattern as the other snapshot fetches: the old CollectionState survives any
        /// failure, so callers can keep showing it.
        /// </summary>
        public async Task FetchCollectionAsync()
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, CollectionEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var data = ParseResponse<CollectionStateDto>(bytes);
                if (data != null) CollectionState = data;
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Collection fetch failed: " + ex.Message); }
        }

        // Returns the server's result text on success; null on failure.
        public async Task<string> DonateAsync(string templateId)
        {
            try
            {
                // The template id goes out under the generic "id" key that most POST routes here
                // share. The reply is read as {"result":"..."}.
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, DonateEndpoint);
                req.Content = ZlibJsonContent(JsonConvert.SerializeObject(new { id = templateId }));
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                return ParseResponse<StringResult>(bytes)?.Result;
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Donate failed: " + ex.Message); return null; }
        }

        // Latest Night Market snapshot (null until first fetch).
        public NightMarketStateDto NightMarketState { get; private set; }

        /// <summary>
        /// Replaces NightMarketState only with a non-null parse. Unlike the weekly and daily
        /// fetches, a non-success status is not logged.
        /// </summary>
        public async Task FetchNightMarketAsync()
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, NightMarketEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var data = ParseResponse<NightMarketStateDto>(bytes);
                if (data != null) NightMarketState = data;
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Night market fetch failed: " + ex.Message); }
        }

        /// <summary>
        /// Both card routes share PostCardAsync. They differ only in the route and the label used
        /// in the error log.
        /// </summary>
        public Task<string> RevealCardAsync(int index) => PostCardAsync(RevealCardEndpoint, index, "Reveal");
        public Task<string> BuyCardAsync(int index) => PostCardAsync(BuyCardEndpoint, index, "Buy card");

        /// <summary>
        /// The card index is sent as a string id, so index 3 becomes {"id":"3"}. The what argument
        /// only affects the log text, never the request.
        /// </summary>
        private async Task<string> PostCardAsync(string endpoint, int index, string what)
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, endpoint);
                req.Content = ZlibJsonContent(JsonConvert.SerializeObject(new { id = index.ToString() }));
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                return ParseResponse<StringResult>(bytes)?.Result;
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] " + what + " failed: " + ex.Message); return null; }
        }

        /// <summary>
        /// Static, so the flag is shared by every StateService instance. It is only sent to the
        /// server when PushClientFlagsAsync is called, so a change made later has no effect until
        /// the next push.
        /// </summary>
        public static bool ScavChallengesDisabled;

        private readonly ManualLogSource _log;
        /// <summary>
        /// Ids of challenges already seen as completed. Ids are added and never removed, so each id
        /// can fire OnChallengeCompleted at most once per instance.
        /// </summary>
        private readonly HashSet<string> _previouslyCompleted = new HashSet<string>();

        /// <summary>
        /// Replaced as a whole by each successful FetchAsync and null until the first one.
        /// DetectChanges relies on it still holding the previous snapshot while it runs.
        /// </summary>
        public WeekendStateDto State { get; private set; }
        public DailyStateDto DailyState { get; private set; }
        public ContractsStateDto ContractsState { get; private set; }
        public SquadStateDto SquadState { get; private set; }
        // Records beaten this raid, as returned by the server's raid-end response.
        public List<RecordDto> PendingRecordBeats;

        public StateService(ManualLogSource log)
        {
            _log = log;
        }

        // Pushes this account's opt-out flags so the server can skip scav-kind challenges.
        public async Task PushClientFlagsAsync()
        {
            try
            {
                // Sends the static opt-out flag together with LootNetBridge.Active as read at the
                // moment of the push.
                var body = JsonConvert.SerializeObject(new
                {
                    scavChallengesDisabled = ScavChallengesDisabled,
                    lootNetActive = LootNetBridge.Active
                });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, ClientFlagsEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode)
                    _log.LogWarning($"[WeekendDrops] Client-flags push returned {resp.StatusCode}");
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Client-flags push failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Order matters here. DetectChanges must run before State is overwritten because it
        /// compares against the old State, so challenge and tier events fire while State still
        /// holds the previous snapshot. Gift events fire after the swap.
        /// </summary>
        public async Task FetchAsync()
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, WeeklyEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode)
                {
                    _log.LogWarning($"[WeekendDrops] Weekly endpoint returned {resp.StatusCode}");
                    return;
                }
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var newState = ParseResponse<WeekendStateDto>(bytes);
                if (newState == null) return;

                // LocContent.Apply runs on the new snapshot before DetectChanges sees it or it is
                // published to State.
                LocContent.Apply(newState);
                DetectChanges(newState);
                State = newState;
                // With no modifier, or a modifier without a weapon class, the tracker gets an
                // empty string rather than null.
                InRaidProgressTracker.ModifierWeapClass = newState.Modifier?.WeapClass ?? "";

                // Any unseen gifts from other survivors → pop a notification per gift.
                if (newState.PendingGifts != null)
                    foreach (var g in newState.PendingGifts)
                        if (g != null && g.Amount > 0) OnGiftReceived?.Invoke(g);
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Weekly fetch failed: " + ex.Message);
            }
        }

        // Deposit-Box friend list.
        public async Task<List<GiftFriendDto>> FetchFriendsAsync()
        {
            // Every path returns a list and never null. A bad status, a failed parse, a missing
            // Friends field or an exception each give a new empty list.
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, FriendsEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode)
                {
                    _log.LogWarning($"[WeekendDrops] Friends endpoint returned {resp.StatusCode}");
                    return new List<GiftFriendDto>();
                }
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var dto = ParseResponse<FriendsStateDto>(bytes);
                return dto?.Friends ?? new List<GiftFriendDto>();
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Friends fetch failed: " + ex.Message);
                return new List<GiftFriendDto>();
            }
        }

        // Send GP to another survivor. Returns a result message, or null on failure.
        public async Task<string> SendGiftAsync(string toId, int amount)
        {
            try
            {
                // The amount is sent as given, with no range check here. Validation, if any, is
                // left to the server's reply.
                var body = JsonConvert.SerializeObject(new { toId, amount });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, GiftGpEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                return ParseResponse<StringResult>(bytes)?.Result;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Send gift failed: " + ex.Message);
                return null;
            }
        }

        // Squad page snapshot (null until first fetch).
        public async Task FetchSquadAsync()
        {
            try
            {
                // A failed request leaves the earlier SquadState in place, and only a non-null
                // parse replaces it.
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, SquadEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) { _log.LogWarning($"[WeekendDrops] Squad endpoint returned {resp.StatusCode}"); return; }
                var data = ParseResponse<SquadStateDto>(await resp.Content.ReadAsByteArrayAsync());
                if (data != null) SquadState = data;
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Squad fetch failed: " + ex.Message); }
        }

        // Contract snapshot (null until first fetch).
        public async Task FetchContractsAsync()
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, ContractsEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) { _log.LogWarning($"[WeekendDrops] Contracts endpoint returned {resp.StatusCode}"); return; }
                var data = ParseResponse<ContractsStateDto>(await resp.Content.ReadAsByteArrayAsync());
                // LocContent.Apply runs before the snapshot is published, so ContractsState only
                // ever holds data that has passed through it.
                if (data != null) { LocContent.Apply(data); ContractsState = data; }
            }
            catch (Exception ex) { _log.LogError("[WeekendDrops] Contracts fetch failed: " + ex.Message); }
        }

        /// <summary>
        /// Thin wrappers that differ only in route and argument. All of them yield the server's
        /// result text, or null on any failure.
        /// </summary>
        public Task<string> AcceptContractAsync(string contractId) => PostIdForResult(AcceptContractEndpoint, contractId);
        public Task<string> RerollChallengeAsync(string challengeId) => PostIdForResult(RerollEndpoint, challengeId);
        public Task<string> RerollDailyAsync(string challengeId) => PostIdForResult(RerollDailyEndpoint, challengeId);
        public Task<string> TradeInAsync(string barterId) => PostIdForResult(TradeInEndpoint, barterId);
        // Clears the active contract. Returns success message, or null on failure.
        public Task<string> AbandonContractAsync() => PostIdForResult(AbandonContractEndpoint, "");
        // Report the finished raid's result for the active contract.
        public async Task<string> ReportContractResultAsync(ContractResultDto result)
        {
            try
            {
                // The whole ContractResultDto is serialized as the body, so its JSON property
                // names become the wire format.
                var body = JsonConvert.SerializeObject(result);
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, ContractResultEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                return ParseResponse<StringResult>(bytes)?.Result;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Contract result report failed: " + ex.Message);
                return null;
            }
        }

        // POSTs a single-id body and returns the endpoint's StringResult (response data is
        // {"result":"..."}); null on failure. Shared by accept/abandon/reroll/tradein/dailyreroll.
        private async Task<string> PostIdForResult(string endpoint, string id)
        {
            try
            {
                // The anonymous type makes the body {"id":"<value>"}. For example,
                // TradeInAsync("x1") posts {"id":"x1"} to the trade-in route.
                var body = JsonConvert.SerializeObject(new { id });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, endpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                return ParseResponse<StringResult>(bytes)?.Result;
            }
            catch (Exception ex)
            {
                // The route is included in the message so the shared failure log shows which
                // wrapper failed.
                _log.LogError("[WeekendDrops] POST " + endpoint + " failed: " + ex.Message);
                return null;
            }
        }

        public async Task FetchDailyAsync()
        {
            try
            {
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Get, DailyEndpoint);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode)
                {
                    _log.LogWarning($"[WeekendDrops] Daily endpoint returned {resp.StatusCode}");
                    return;
                }
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var data = ParseResponse<DailyStateDto>(bytes);
                if (data == null) return;

                // As with the weekly snapshot, LocContent.Apply runs before DailyState is
                // replaced. A null parse returns early and keeps the old DailyState.
                LocContent.Apply(data);
                DailyState = data;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Daily fetch failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Success here means only a 2xx status, because the reply body is never read or parsed.
        /// </summary>
        public async Task<bool> ClaimDailyRewardAsync(string challengeId)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new { id = challengeId });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, ClaimDailyEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                return resp.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Claim failed: " + ex.Message);
                return false;
            }
        }

        public async Task<bool> ClaimDailyBonusAsync()
        {
            try
            {
                var body = JsonConvert.SerializeObject(new { id = "" });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, ClaimBonusEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                // Unlike ClaimDailyRewardAsync, a 2xx status alone is not enough. The result text
                // must equal "ok" exactly, so "OK", null or an unparseable body all give false.
                if (!resp.IsSuccessStatusCode) return false;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var result = ParseResponse<StringResult>(bytes);
                return result?.Result == "ok";
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Claim daily bonus failed: " + ex.Message);
                return false;
            }
        }

        public async Task<bool> ClaimTierAsync(int threshold)
        {
            try
            {
                // The tier is identified by its difficulty threshold, sent as a string id. The
                // method succeeds only when the server's result is true; a missing or unparseable
                // body gives false.
                var body = JsonConvert.SerializeObject(new { id = threshold.ToString() });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, ClaimTierEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return false;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var result = ParseResponse<BoolResult>(bytes);
                return result != null && result.Result;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Claim tier failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The count goes out as a string id, so 5 becomes {"id":"5"}. Success is judged only by
        /// the status code.
        /// </summary>
        public async Task<bool> DepositGpAsync(int count)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new { id = count.ToString() });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, DepositGpEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                return resp.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Deposit GP failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Mirrors DepositGpAsync with a different route. The reply body is ignored.
        /// </summary>
        public async Task<bool> DepositTarcoinAsync(int count)
        {
            try
            {
                var body = JsonConvert.SerializeObject(new { id = count.ToString() });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, DepositTarcoinEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                return resp.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Deposit TarCoin failed: " + ex.Message);
                return false;
            }
        }

        // Sends a debug action; success is the server's boolean result.
        public async Task<bool> DebugActionAsync(string action)
        {
            try
            {
                // The action name travels as the id. It is also echoed in the failure log so a
                // failed action can be identified.
                var body = JsonConvert.SerializeObject(new { id = action });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, DebugEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return false;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var result = ParseResponse<BoolResult>(bytes);
                return result != null && result.Result;
            }
            catch (Exception ex)
            {
                _log.LogError($"[WeekendDrops] Debug action '{action}' failed: " + ex.Message);
                return false;
            }
        }

        public async Task<bool> ReportRaidResultAsync(RaidResultDto result)
        {
            try
            {
                var body = JsonConvert.SerializeObject(result);
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, RaidEndEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                // The method returns true for any 2xx reply, even if the body fails to parse. In
                // that case r is null and the ledger and record list are left as they were.
                if (!resp.IsSuccessStatusCode) return false;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                var r = ParseResponse<RaidResultResult>(bytes);
                if (r != null)
                {
                    // Overwrites rather than adds to the per-raid GP figure. A reply without
                    // gpEarned deserializes to 0 and sets it to 0.
                    RaidGpLedger.ChallengeGpThisRaid = r.GpEarned;
                    // A null or empty records list keeps whatever PendingRecordBeats held before.
                    // Nothing in this class clears it afterwards.
                    if (r.Records != null && r.Records.Count > 0) PendingRecordBeats = r.Records;
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Report raid result failed: " + ex.Message);
                return false;
            }
        }

        public async Task<string> BuyShopItemAsync(string itemId)
        {
            try
            {
                // The reply's result string is passed back unchanged, and null covers a bad
                // status, a failed parse and an exception alike.
                var body = JsonConvert.SerializeObject(new { id = itemId });
                using var req = RequestHandler.HttpClient.CreateNewHttpRequest(HttpMethod.Post, BuyEndpoint);
                req.Content = ZlibJsonContent(body);
                using var resp = await RequestHandler.HttpClient.HttpClient.SendAsync(req);
                if (!resp.IsSuccessStatusCode) return null;
                var bytes = await resp.Content.ReadAsByteArrayAsync();
                return ParseResponse<StringResult>(bytes)?.Result;
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Buy failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Challenge and tier events are raised synchronously from DetectChanges inside FetchAsync.
        /// Gift events are raised by FetchAsync itself.
        /// </summary>
        public event Action<ChallengeDto> OnChallengeCompleted;
        public event Action<int> OnTierClaimed;
        public event Action<ReceivedGiftDto> OnGiftReceived;

        private void DetectChanges(WeekendStateDto newState)
        {
            // A null challenge list counts as empty, so no events fire and nothing is recorded.
            var newChallenges = newState.Challenges ?? new List<ChallengeDto>();

            // With no previous snapshot there is nothing to compare against. Challenges that are
            // already complete are recorded without events, so the first load does not announce
            // old completions.
            if (State == null)
            {
                // First fetch — record all completed ones silently
                foreach (var c in newChallenges)
                    if (c?.Completed == true) _previouslyCompleted.Add(c.Id);
                return;
            }

            // Any challenge newly completed since last fetch
            foreach (var c in newChallenges)
            {
                // Null entries and incomplete challenges are skipped. A challenge whose id is
                // already in the set never fires again, even if it drops out of the list and later
                // returns as complete.
                if (c == null || !c.Completed) continue;
                if (!_previouslyCompleted.Contains(c.Id))
                {
                    _previouslyCompleted.Add(c.Id);
                    OnChallengeCompleted?.Invoke(c);
                }
            }

            // Any tier newly claimed
            var prevClaimed = State.ClaimedTiers ?? new List<int>();
            var newClaimed = newState.ClaimedTiers ?? new List<int>();
            foreach (var t in newClaimed)
                if (!prevClaimed.Contains(t))
                    OnTierClaimed?.Invoke(t);
        }

        /// <summary>
        /// Any failure, from inflating to envelope parsing to deserializing into T, is logged and
        /// turns into default(T). Callers therefore only need a null check for reference types.
        /// </summary>
        private T ParseResponse<T>(byte[] bytes)
        {
            try
            {
                var text = Decompress(bytes);
                var envelope = JObject.Parse(text);
                var data = envelope["data"];
                // A reply with no data key yields default without logging, which callers treat the
                // same as a failed parse.
                if (data == null) return default;

                // The data field may arrive as an already-JSON-encoded string — double-parse it
                string innerJson = data.Type == JTokenType.String
                    ? data.Value<string>()
                    : data.ToString();

                return JsonConvert.DeserializeObject<T>(innerJson);
            }
            catch (Exception ex)
            {
                _log.LogError("[WeekendDrops] Parse error: " + ex.Message);
                return default;
            }
        }

        // ------------------------------------------------------------------
        // Transport: POST bodies are zlib-wrapped; responses are unwrapped by
        // skipping the 2-byte zlib header and inflating the rest.
        // ------------------------------------------------------------------
        private static byte[] CompressZlib(string text)
        {
            // The Adler-32 trailer is computed over these uncompressed UTF-8 bytes, not over the
            // deflated output.
            var input = Encoding.UTF8.GetBytes(text);
            using (var ms = new MemoryStream())
            {
                ms.WriteByte(0x78); // zlib header: deflate, 32K window, no dict
                ms.WriteByte(0x9C); // default compression level

                // The DeflateStream has to be disposed before the trailer is written because
                // disposal flushes the final deflate block. leaveOpen keeps ms usable after that.
                uint adler;
                using (var def = new DeflateStream(ms, CompressionMode.Compress, leaveOpen: true))
                    def.Write(input, 0, input.Length);

                // The checksum is appended most-significant byte first. For example, 0x00620062 is
                // written as 00 62 00 62.
                adler = Adler32(input);
                ms.WriteByte((byte)(adler >> 24));
                ms.WriteByte((byte)(adler >> 16));
                ms.WriteByte((byte)(adler >> 8));
                ms.WriteByte((byte)adler);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Two running sums modulo 65521, with a starting at 1. For the single byte 'a' (97): a =
        /// 98 and b = 98, giving (98 &lt;&lt; 16) | 98 = 0x00620062. An empty array returns 1.
        /// </summary>
        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        /// <summary>
        /// The header says application/json even though the bytes are zlib-wrapped. The receiving
        /// side is expected to inflate first.
        /// </summary>
        private static ByteArrayContent ZlibJsonContent(string json)
        {
            var content = new ByteArrayContent(CompressZlib(json));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }

        private static string Decompress(byte[] bytes)
        {
            // Fewer than 3 bytes cannot hold the 2-byte header plus any deflate data, so such
            // bodies are read as plain UTF-8.
            if (bytes.Length < 3)
                return Encoding.UTF8.GetString(bytes);

            try
            {
                // Skips the 2-byte zlib header so DeflateStream sees raw deflate data. The 4-byte
                // Adler-32 trailer is not checked by this code.
                using var ms = new MemoryStream(bytes, 2, bytes.Length - 2);
                using var ds = new DeflateStream(ms, CompressionMode.Decompress);
                using var sr = new StreamReader(ds);
                return sr.ReadToEnd();
            }
            catch
            {
                // If inflating throws, the raw bytes are taken as plain UTF-8, so uncompressed
                // replies still reach JObject.Parse.
                return Encoding.UTF8.GetString(bytes);
            }
        }

        /// <summary>
        /// Shape of the {"result":true|false} replies. A body without result deserializes to false.
        /// </summary>
        private class BoolResult
        {
            [JsonProperty("result")]
            public bool Result { get; set; }
        }

        /// <summary>
        /// Shape of the {"result":"..."} replies shared by the action routes. A missing result
        /// gives null, which callers treat as failure.
        /// </summary>
        private class StringResult
        {
            [JsonProperty("result")]
            public string Result { get; set; }
        }

        /// <summary>
        /// Raid-end reply: the GP earned this raid plus any records beaten. The records list stays
        /// null when the key is absent.
        /// </summary>
        private class RaidResultResult
        {
            [JsonProperty("gpEarned")]
            public int GpEarned { get; set; }

            [JsonProperty("records")]
            public List<RecordDto> Records { get; set; }
        }
    }
}
