// Stand-in for the server-side Weekend Drops mod: the /weekenddrops/* routes. Each one reads or changes
// the in-memory state; refusals come back as result codes, or as HTTP 400 where the client only looks at
// the status (claimdaily, depositgp, deposittarcoin).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WeekendDrops.Server
{
    public sealed partial class BackendServer
    {
        private Dictionary<string, Func<ServerState, JObject, object>> Routes() => new Dictionary<string, Func<ServerState, JObject, object>>
        {
            ["GET state"] = (s, b) => WeeklyView(s),
            ["GET dailystate"] = (s, b) => DailyView(s),
            ["GET contracts"] = (s, b) => s.Contracts,
            ["GET records"] = (s, b) => s.Records,
            ["GET collection"] = (s, b) => CollectionView(s),
            ["GET nightmarket"] = (s, b) => MarketView(s),
            ["GET friends"] = (s, b) => new { friends = s.Friends.Select(f => new { f.Id, f.Nickname }).ToList() },
            ["GET squad"] = (s, b) => SquadView(s),
            ["POST clientflags"] = ClientFlagsRoute,
            ["POST seedrecord"] = SeedRecord,
            ["POST claimdaily"] = ClaimDaily,
            ["POST claimdailybonus"] = ClaimDailyBonus,
            ["POST claimtier"] = ClaimTier,
            ["POST depositgp"] = DepositGp,
            ["POST deposittarcoin"] = DepositTarcoin,
            ["POST debug"] = DebugAction,
            ["POST buyitem"] = BuyItem,
            ["POST tradein"] = TradeIn,
            ["POST acceptcontract"] = AcceptContract,
            ["POST abandoncontract"] = AbandonContract,
            ["POST rerollchallenge"] = (s, b) => RerollOne(s, s.Weekly.Challenges, s.ChallengePool, Id(b), true),
            ["POST rerolldaily"] = (s, b) => RerollOne(s, s.Daily.Challenges, s.DailyPool, Id(b), false),
            ["POST revealcard"] = RevealCard,
            ["POST buycard"] = BuyCard,
            ["POST donate"] = Donate,
            ["POST giftgp"] = GiftGp,
            ["POST contractresult"] = ContractResult,
            ["POST raidend"] = RaidEnd,
            ["POST /client/raid/contractbots"] = ContractBots,
        };

        private static string Id(JObject body) => (string)body["id"] ?? "";

        // Scav challenges are those that count Scav raids (ScavKills, ScavExtract, ScavRaids, ...);
        // KillScavs counts Scavs killed on any raid and stays.
        public static bool IsScavType(string type) => type != null && type.StartsWith("Scav", StringComparison.Ordinal);

        // The challenges handed out: Scav ones are left out while the client has opted out of them.
        private static List<T> Visible<T>(ServerState s, List<T> list) where T : Challenge =>
            s.ClientFlags.ScavChallengesDisabled ? list.Where(c => !IsScavType(c.Type)).ToList() : list;

        // Earned GP also counts towards the weekend total shown on the squad page.
        private static void Earn(ServerState s, int gp)
        {
            s.Weekly.GpCoins += gp;
            s.Player.GpEarnedWeekend += gp;
        }

        private static int CompletedDifficulty(ServerState s) =>
            Visible(s, s.Weekly.Challenges).Where(c => c.Completed).Sum(c => c.Difficulty);

        private static bool RerollAvailable(RerollState r) => r.Enabled && (r.Max <= 0 || r.Used < r.Max);

        private static void AddReroll(JObject view, ServerState s)
        {
            var r = s.Reroll;
            view["rerollEnabled"] = r.Enabled;
            view["rerollAvailable"] = RerollAvailable(r);
            view["rerollCost"] = r.Cost;
            view["rerollsUsed"] = r.Used;
            view["rerollsMax"] = r.Max;
        }

        private static JObject WeeklyView(ServerState s)
        {
            var w = s.Weekly;
            // Pending gifts are handed out once: credited now, listed in this reply, then gone.
            foreach (var g in w.PendingGifts) w.GpCoins += g.Amount;
            var view = JObject.FromObject(w, Json);
            w.PendingGifts.Clear();
            view["challenges"] = JArray.FromObject(Visible(s, w.Challenges), Json);
            AddReroll(view, s);
            return view;
        }

        private static JObject DailyView(ServerState s)
        {
            var view = JObject.FromObject(s.Daily, Json);
            view["challenges"] = JArray.FromObject(Visible(s, s.Daily.Challenges), Json);
            AddReroll(view, s);
            return view;
        }

        private static JObject CollectionView(ServerState s)
        {
            var c = s.Collection;
            var view = JObject.FromObject(c, Json);
            // The prestige payout is reported once, so the fanfare plays once.
            c.PrestigeGp = c.PrestigePieces = c.PrestigeSets = 0;
            return view;
        }

        private static object SquadView(ServerState s)
        {
            var weekly = Visible(s, s.Weekly.Challenges);
            var rows = new List<object>
            {
                new
                {
                    s.Player.Nickname,
                    GpBalance = s.Weekly.GpCoins,
                    s.Player.GpEarnedWeekend,
                    WeeklyDone = weekly.Count(c => c.Completed),
                    WeeklyTotal = weekly.Count,
                    IsYou = true,
                },
            };
            rows.AddRange(s.Friends.Select(f => new { f.Nickname, f.GpBalance, f.GpEarnedWeekend, f.WeeklyDone, f.WeeklyTotal, IsYou = false }));
            return new { rows };
        }

        private static object ClientFlagsRoute(ServerState s, JObject b)
        {
            s.ClientFlags = b.ToObject<ClientFlags>(Json);
            return Result("ok");
        }

        private static object ClaimDaily(ServerState s, JObject b)
        {
            var d = s.Daily.Challenges.FirstOrDefault(c => c.Id == Id(b));
            if (d == null) return Refuse("not_found");
            if (!d.Completed) return Refuse("not_completed");
            if (d.RewardClaimed) return Refuse("already_claimed");
            d.RewardClaimed = true;
            Earn(s, d.GpReward);
            return Result("ok");
        }

        private static object ClaimDailyBonus(ServerState s, JObject b)
        {
            var daily = Visible(s, s.Daily.Challenges);
            if (daily.Count == 0 || !daily.All(c => c.Completed)) return Result("not_all_completed");
            if (s.Daily.DailyBonusClaimed) return Result("already_claimed");
            s.Daily.DailyBonusClaimed = true;
            Earn(s, s.Daily.DailyBonusGp);
            return Result("ok");
        }

        // The id is the tier's threshold; a tier is reached by the summed difficulty of completed challenges.
        private static object ClaimTier(ServerState s, JObject b)
        {
            var w = s.Weekly;
            if (!int.TryParse(Id(b), out int threshold)) return Result(false);
            int index = w.TierThresholds.IndexOf(threshold);
            if (index < 0 || w.ClaimedTiers.Contains(threshold) || CompletedDifficulty(s) < threshold) return Result(false);
            w.ClaimedTiers.Add(threshold);
            Earn(s, index < w.TierGpRewards.Count ? (int)w.TierGpRewards[index] : 0);
            return Result(true);
        }

        private static int? Amount(string text) => int.TryParse(text, out int n) && n > 0 ? n : (int?)null;

        private static object DepositGp(ServerState s, JObject b)
        {
            var n = Amount(Id(b));
            if (n == null) return Refuse("bad_amount");
            s.Weekly.GpCoins += n.Value;
            return Result("ok");
        }

        private static object DepositTarcoin(ServerState s, JObject b)
        {
            var n = Amount(Id(b));
            if (n == null) return Refuse("bad_amount");
            if (s.Weekly.TarcoinRate <= 0) return Refuse("no_rate");
            s.Weekly.Tarcoins += n.Value * s.Weekly.TarcoinRate;
            return Result("ok");
        }

        private static object BuyItem(ServerState s, JObject b)
        {
            var item = s.Daily.ShopItems.FirstOrDefault(i => i.Id == Id(b));
            if (item == null) return Result("not_found");
            if (item.BarterCost.Count > 0) return Result("barter_only");
            if (item.Stock <= 0) return Result("sold_out");
            if (s.Weekly.GpCoins < item.GpCost) return Result("insufficient_gp");
            s.Weekly.GpCoins -= item.GpCost;
            item.Stock--;
            return Result("ok");
        }

        // The client has already taken the barter items from the stash; only the stock moves here.
        private static object TradeIn(ServerState s, JObject b)
        {
            var item = s.Daily.ShopItems.FirstOrDefault(i => i.Id == Id(b) && i.BarterCost.Count > 0);
            if (item == null) return Result("not_found");
            if (item.Stock <= 0) return Result("sold_out");
            item.Stock--;
            return Result("ok");
        }

        private static void SetActive(ServerState s, string id)
        {
            s.Contracts.ActiveContractId = id;
            foreach (var c in s.Contracts.Contracts) c.Active = c.Id == id;
        }

        private static object AcceptContract(ServerState s, JObject b)
        {
            var cs = s.Contracts;
            var c = cs.Contracts.FirstOrDefault(x => x.Id == Id(b));
            if (c == null) return Result("not_found");
            if (c.Sealed) return Result("sealed");
            if (c.Id == cs.ActiveContractId) return Result("already_active");
            // The debug board skips the cooldown and pick limits and may switch the active contract.
            if (!cs.DebugMode)
            {
                if (c.CooldownSeconds > 0) return Result("on_cooldown");
                if (!string.IsNullOrEmpty(cs.ActiveContractId)) return Result("other_active");
                if (!cs.PickAvailable) return Result("pick_used");
            }
            SetActive(s, c.Id);
            cs.PickAvailable = false;
            return Result("ok");
        }

        // Abandoning gives the pick back but rests that contract for a while.
        private static object AbandonContract(ServerState s, JObject b)
        {
            var cs = s.Contracts;
            var c = cs.Contracts.FirstOrDefault(x => x.Id == cs.ActiveContractId);
            if (c == null) return Result("no_active");
            c.CooldownSeconds = cs.AbandonCooldownSeconds;
            SetActive(s, "");
            cs.PickAvailable = true;
            return Result("ok");
        }

        // Pays, seals and clears the active contract; shared by contractresult and the debug action.
        private static void CompleteContract(ServerState s, Contract c)
        {
            Earn(s, c.GpReward);
            c.Sealed = true;
            SetActive(s, "");
        }

        // A death keeps the contract active, so it can be tried again on a later raid.
        private static object ContractResult(ServerState s, JObject b)
        {
            var cs = s.Contracts;
            string id = (string)b["contractId"] ?? "";
            var c = cs.Contracts.FirstOrDefault(x => x.Id == id);
            if (c == null) return Result("not_found");
            if (id != cs.ActiveContractId) return Result("not_active");
            if ((bool?)b["survived"] != true) return Result("not_survived");
            CompleteContract(s, c);
            return Result("ok");
        }

        // The game asks, while loading into a raid, which bots the server adds on its map: the active contract's
        // targets at the contract's spawn, each made as its role or, at the role's conversion chance, as a PMC.
        private object ContractBots(ServerState s, JObject b)
        {
            var cs = s.Contracts;
            var c = cs.Contracts.FirstOrDefault(x => x.Id == cs.ActiveContractId);
            var bots = new List<object>();
            if (c == null || c.ObjectiveRoles.Count == 0 || !string.Equals(c.Map, (string)b["location"], StringComparison.OrdinalIgnoreCase))
                return new { bots };
            for (int i = 0; i < Math.Max(1, c.ObjectiveCount); i++)
            {
                string role = c.ObjectiveRoles[i % c.ObjectiveRoles.Count];
                s.PmcConversionPercent.TryGetValue(role, out int chance);
                string made = _random.Next(100) < chance ? (_random.Next(2) == 0 ? "pmcUSEC" : "pmcBEAR") : role;
                bots.Add(new { role, profileRole = made, x = c.Spawn.X, y = c.Spawn.Y, z = c.Spawn.Z });
            }
            return new { bots };
        }

        private static object Donate(ServerState s, JObject b)
        {
            string tpl = Id(b);
            var col = s.Collection;
            if (!col.Enabled) return Result("disabled");
            var set = col.Sets.FirstOrDefault(x => x.Items.Any(i => i.TemplateId == tpl && !i.Donated));
            if (set == null)
                return Result(col.Sets.Any(x => x.Items.Any(i => i.TemplateId == tpl)) ? "already_donated" : "not_found");

            set.Items.First(i => i.TemplateId == tpl && !i.Donated).Donated = true;
            set.Donated = set.Items.Count(i => i.Donated);
            Earn(s, set.GpPerItem);
            foreach (var m in set.Milestones.Where(m => !m.Reached && set.Donated >= m.Required))
            {
                m.Reached = true;
                Earn(s, m.GpReward);
            }
            if (set.Donated == set.Items.Count)
            {
                // A completed set pays a prestige bonus per piece, reported by the next GET collection.
                int gp = set.Items.Count * col.PrestigeGpPerPiece;
                Earn(s, gp);
                col.PrestigeGp += gp;
                col.PrestigePieces += set.Items.Count;
                col.PrestigeSets++;
            }
            return Result("ok");
        }

        private static object GiftGp(ServerState s, JObject b)
        {
            int amount = (int?)b["amount"] ?? 0;
            string to = (string)b["toId"] ?? "";
            if (amount <= 0) return Result("bad_amount");
            var friend = s.Friends.FirstOrDefault(f => f.Id == to);
            if (friend == null || to == s.Player.Id) return Result("bad_target");
            if (s.Weekly.GpCoins < amount) return Result("insufficient_gp");
            s.Weekly.GpCoins -= amount;
            friend.GpBalance += amount;
            return Result("ok");
        }

        // Raises a record to the client's value (e.g. a longest shot kept locally); never lowers it.
        private static object SeedRecord(ServerState s, JObject b)
        {
            var rec = FindRecord(s.Records, Id(b));
            if (rec == null) return Result("not_found");
            double value = (double?)b["value"] ?? 0;
            if (value <= rec.Value) return Result("unchanged");
            rec.Value = value;
            return Result("ok");
        }

        // Picks a pool challenge not on the board (nor a Scav one while those are off), as a fresh copy.
        private T Replacement<T>(ServerState s, List<T> board, List<T> pool, T old, bool sameDifficulty) where T : Challenge
        {
            var taken = new HashSet<string>(board.Select(c => c.Description));
            var options = pool.Where(p => !taken.Contains(p.Description)
                && (!sameDifficulty || p.Difficulty == old.Difficulty)
                && !(s.ClientFlags.ScavChallengesDisabled && IsScavType(p.Type))).ToList();
            if (options.Count == 0) return null;
            var copy = JObject.FromObject(options[_random.Next(options.Count)], Json).ToObject<T>(Json);
            copy.Id = copy.Id + "-" + ++s.Serial;
            copy.Current = 0;
            copy.Completed = false;
            if (copy is DailyChallenge d) d.RewardClaimed = false;
            return copy;
        }

        // Weekly rerolls keep the difficulty, so the tier track is not changed by a reroll.
        private object RerollOne<T>(ServerState s, List<T> board, List<T> pool, string id, bool sameDifficulty) where T : Challenge
        {
            var r = s.Reroll;
            int index = Visible(s, board).FindIndex(c => c.Id == id);
            if (index < 0) return Result("not_found");
            var old = Visible(s, board)[index];
            if (old.Completed) return Result("already_completed");
            if (!r.Enabled) return Result("reroll_disabled");
            if (!RerollAvailable(r)) return Result("no_rerolls_left");
            if (s.Weekly.GpCoins < r.Cost) return Result("insufficient_gp");
            var fresh = Replacement(s, board, pool, old, sameDifficulty);
            if (fresh == null) return Result("no_replacement");
            board[board.IndexOf(old)] = fresh;
            s.Weekly.GpCoins -= r.Cost;
            r.Used++;
            return Result("ok");
        }

        private static object MarketView(ServerState s)
        {
            var m = s.NightMarket;
            return new
            {
                Open = m.Open || m.ForceOpen,
                m.MarketId,
                Cards = m.Cards.Select(CardView).ToList(),
                s.Weekly.Tarcoins,
                m.SecondsRemaining,
                m.SecondsUntilOpen,
                m.ScheduleText,
                m.ForceOpen,
            };
        }

        // A face-down card shows only its tier; a mystery card hides what it holds until bought.
        private static MarketCard CardView(MarketCard c)
        {
            if (!c.Revealed) return new MarketCard { Index = c.Index, Tier = c.Tier, Bought = c.Bought };
            if (!c.Mystery || c.Bought) return c;
            return new MarketCard
            {
                Index = c.Index, Revealed = true, Cost = c.Cost, Tier = c.Tier, Kit = c.Kit, Mystery = true,
                Name = "Mystery item", Description = "What it holds shows once bought.",
            };
        }

        private static MarketCard FindCard(ServerState s, JObject b) =>
            int.TryParse(Id(b), out int index) ? s.NightMarket.Cards.FirstOrDefault(c => c.Index == index) : null;

        private static bool MarketOpen(ServerState s) => s.NightMarket.Open || s.NightMarket.ForceOpen;

        private static object RevealCard(ServerState s, JObject b)
        {
            if (!MarketOpen(s)) return Result("market_closed");
            var card = FindCard(s, b);
            if (card == null) return Result("bad_index");
            if (card.Revealed) return Result("already_revealed");
            card.Revealed = true;
            return Result("ok");
        }

        private static object BuyCard(ServerState s, JObject b)
        {
            if (!MarketOpen(s)) return Result("market_closed");
            var card = FindCard(s, b);
            if (card == null) return Result("bad_index");
            if (!card.Revealed) return Result("not_revealed");
            if (card.Bought) return Result("already_bought");
            int cost = card.Cost ?? 0;
            if (s.Weekly.Tarcoins < cost) return Result("insufficient_tarcoins");
            s.Weekly.Tarcoins -= cost;
            card.Bought = true;
            return Result("ok");
        }

        // Deals a fresh face-down board from the pool (as many cards as before, five on an empty board).
        private void DealMarket(ServerState s)
        {
            var m = s.NightMarket;
            int count = Math.Min(m.Cards.Count > 0 ? m.Cards.Count : 5, s.MarketPool.Count);
            var picks = s.MarketPool.OrderBy(_ => _random.Next()).Take(count).ToList();
            m.Cards = picks.Select((p, i) =>
            {
                var card = JObject.FromObject(p, Json).ToObject<MarketCard>(Json);
                card.Index = i;
                card.Revealed = card.Bought = false;
                return card;
            }).ToList();
            m.MarketId = "market-" + ++s.Serial;
        }

        private static void Complete(Challenge c)
        {
            c.Current = c.Target;
            c.Completed = true;
        }

        // Debug actions change the server state only while the weekly state's debugMode is on.
        private object DebugAction(ServerState s, JObject b)
        {
            if (!s.Weekly.DebugMode) return Result(false);
            var w = s.Weekly;
            var cs = s.Contracts;
            switch (Id(b))
            {
                case "completeone":
                    var first = Visible(s, w.Challenges).FirstOrDefault(c => !c.Completed);
                    if (first != null) Complete(first);
                    break;
                case "completeall":
                    w.Challenges.ForEach(Complete);
                    break;
                case "resetclaims":
                    w.ClaimedTiers.Clear();
                    break;
                case "resetprogress":
                    foreach (var c in w.Challenges) { c.Current = 0; c.Completed = false; }
                    w.ClaimedTiers.Clear();
                    break;
                case "reroll":
                    // Free, and a challenge with no replacement of its difficulty stays.
                    for (int i = 0; i < w.Challenges.Count; i++)
                        w.Challenges[i] = Replacement(s, w.Challenges, s.ChallengePool, w.Challenges[i], true) ?? w.Challenges[i];
                    break;
                case "daily_completeall":
                    s.Daily.Challenges.ForEach(Complete);
                    break;
                case "daily_resetprogress":
                    foreach (var d in s.Daily.Challenges) { d.Current = 0; d.Completed = false; d.RewardClaimed = false; }
                    s.Daily.DailyBonusClaimed = false;
                    break;
                case "contract_completeactive":
                    // Completes the active contract as a survived raid would report it: pays, seals, clears.
                    var active = cs.Contracts.FirstOrDefault(c => c.Id == cs.ActiveContractId);
                    if (active == null) return Result(false);
                    CompleteContract(s, active);
                    break;
                case "contract_reset":
                    SetActive(s, "");
                    foreach (var c in cs.Contracts) { c.Sealed = false; c.CooldownSeconds = 0; }
                    cs.PickAvailable = true;
                    break;
                case "contract_realboard":
                    cs.DebugMode = !cs.DebugMode;
                    break;
                case "market_forceopen":
                    s.NightMarket.ForceOpen = s.NightMarket.Open = true;
                    break;
                case "market_reroll":
                    DealMarket(s);
                    break;
                case "market_revealall":
                    s.NightMarket.Cards.ForEach(c => c.Revealed = true);
                    break;
                case "market_grant":
                    w.Tarcoins += 1000;
                    break;
                case "market_clear":
                    s.NightMarket.Open = s.NightMarket.ForceOpen = false;
                    s.NightMarket.Cards.Clear();
                    break;
                default:
                    return Result(false);
            }
            return Result(true);
        }
    }
}
