using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    public partial class ChallengePanel
    {
        // ── Player data ──────────────────────────────────────────────────────
        private int _stashCoins = 0;

        private int    _stashTarcoins = 0;
        private NightMarketStateDto _market;
        private bool   _marketOpen    = false;
        private bool   _marketBusy    = false;
        private string _marketMsg     = null;  // error banner ("Not enough currency", …)
        private bool   _depositOpen   = false;
        private bool   _depositBusy   = false;
        private int    _depositAmount = 0;
        private int    _tarAmount         = 0;
        private bool _tarSelected      = false;

        // Brief result banner after a successful conversion (cleared by its timer).
        private int _depositResultAmt = 0;

        private int _depositResultGp, _depositResultTar;

        // ── Gift GP ──────────────────────────────────────────────────────────
        private bool   _giftOpen           = false;
        private bool   _giftBusy           = false;
        private int    _giftAmount         = 0;
        private int    _giftRecipientIndex = 0;
        private int    _giftResultAmt      = 0;
        private string _giftError          = null;   // last send error message (null = none)

        // ── Player state ─────────────────────────────────────────────────────
        private WeekendStateDto      _state;
        private DailyStateDto        _dailyState;
        private ContractsStateDto    _contractsState;
        private Vector2              _contractsScroll;
        private SquadStateDto        _squadState;

        // Fixed header indexes for shop tabs
        private const int CatTradeIn = 3;

        // ── Shop cache (rebuilt only when daily shop data changes) ────────────
        private int    _shopTotalCount = 0;

        private string _barterArmedId  = null;

        // Challenges grouped by category; recomputed only when each list is replaced,
        // not on every frame.
        private List<ChallengeDto>       _weeklyByCat;
        private int                      _weeklyCatCount;
        private List<DailyChallengeDto>  _dailyByCat;
        private int                      _dailyCatCount;
        private bool   _abandonConfirm  = false;   // two-click confirm on "Drop Contract"
        private string _rerollConfirmId = null;    // weekly challenge awaiting reroll confirm
        private string _dailyRerollId   = null;
        private int    _rerollConfirmCost = 0;
        private bool   _rerollBusy        = false;
        private string _abandonName     = null;

        private bool _dialogActive;
        private string _dialogSpeaker;
        private string _dialogLine;
        private bool _visible         = false;
        private int  _tab             = 0;
        private int  _tabAnimFrom     = 0;            // outgoing tab kept drawn during the switch-swing
        private const float TabAnimDur = 0.22f;
        private bool _contractStateSeen = false;  // false until the first state assignment, so the
                                                  // initial/open assign doesn't animate the exit
        private const float ContractExitDur = 0.4f;
        private Vector2 _challengeScroll;
        private Vector2 _dailyScroll;
        private Vector2 _shopScroll;
        private ShopItemDto _hoverBundle;    // bundle row whose contents popup is shown
        private Rect        _hoverBundleCard;
        // ── Open/close animation ─────────────────────────────────────────────
        private const float OpenAnimDur = 0.20f;   // seconds for pop-in and fade

        // ── Guided tutorial (first Weekend Drops visit) ─────────────────────
        // TourOverlay spotlights + bubble steps mirroring the mod's real flow; the real
        // panel renders beneath at full interactivity. Progress is a plain pref flag.
        private bool  _tutorialActive;
        private bool  _tutorialChecked;
        private int   _tutorialStep;
        private float _tutorialStepTime;
        private const string TutorialPrefKey = "WeekendDrops_TutorialSeen_v3";
        // Client-only first-visit pointers per night modifier, keyed by the card's server id
        // (seen card ids persist, comma-joined). Reuses TourOverlay + the same tutorial pref
        // plumbing as the main tour, adapted to card geometry.
        private const string ModifierTutorialPrefKey = "WeekendDrops_ModifierTutorialSeen_v1";
        private bool _tutorialIsModifier;   // which tour is currently live (main vs modifier)
        private bool _modifierTutorialWanted;   // a new modifier card is pending a tour, not opened yet
        // Spotlight targets — refreshed each frame.
        private Rect _rTabBar, _rGpChip, _rBody, _rDeposit, _rTrack, _rModifier;
        // Where the open DEBUG palette lay on the last frame, over the body's bottom edge.
        private Rect _rDebugRows;

        // Tour styles (lazy).
        private GUIStyle _sTutTitle, _sTutBody, _sTutStep, _sTutBtn, _sTutSkip;

        // Tier-reach bursts: tiers crossed since the last refresh animate on next open.
        private bool _seeded = false;

        // Server-tracked daily-bonus claimed state.
        private bool _dailyBonusClaimed = false;

        private bool _debugForceReady = false;

        // ── Editor test panel ────────────────────────────────────────────────
        private bool _debugOpen = false;

        // ── Burst tuning ─────────────────────────────────────────────────────

        private const float BurstDur = 1.15f;

        private const float PopDur = 0.40f;

        // ── Layout ───────────────────────────────────────────────────────────
        private const float MX = 64, MY = 36, HeaderH = 78, TabBarH = 42, SepH = 1, FooterH = 40, MaxContentW = 1500f;

        // ── Painter cache ────────────────────────────────────────────────────
        private Texture2D _texBg, _texAccent, _texSep, _texBarBg, _texBarFill, _texBarDone, _texTrack, _texTrackFill, _texItemBg, _texItemArt, _texTopAmber, _texTopGreen, _texTopGrey, _texTopGold, _texBarKill, _texBarObtain, _texNodeBorder, _texCoin, _texDisc, _texRing, _texGlow, _texWhite, _texTabActiveBg, _texTabInactiveBg, _texTabHoverBg;

        private bool     _texReady;

        // ── GUIStyles ────────────────────────────────────────────────────────
        private GUIStyle _sTitle, _sSub, _sSection, _sTimer, _sTimerSm, _sRow;

        private GUIStyle _sCount, _sTierLabel, _sTierSub, _sTierIcon, _sItemLabel, _sItemSub, _sPrice, _sChip, _sDesc, _sCrateAmt, _sModName, _sModDesc, _sModRate, _sEmptyGlyph, _sEmptyTitle, _sEmptySub, _sCloseBtn, _sTestBtn, _sGpBadge, _sGpValue, _sDepositAmt, _sRerollBtn, _sBadge;
        private GUIStyle _sNightBtn, _sTitleNight, _sSectionTint, _sMysteryMark, _sCreditLine, _sCardBack;
        private Texture2D _texTopNight;
        private GUIStyle _sTabActive, _sTabInactive, _sClaimBtn, _sCollectBtn, _sBuyBtn, _sBuyBtnOff;
        private GUIStyle _sDepositConfirmBtn, _sNeutralBtn, _sGhostAmberSm, _sContractName, _sContractFlavor, _sContractGp, _sAcceptBtn, _sRecipient, _sPageDots, _sColName, _sColLine, _sBadgeWide, _sDlgTitle, _sDlgBody, _sDlgItem;

        private bool     _stylesReady;

        // ── Card layout ──────────────────────────────────────────────────────
        private const float CardW = 204, CardH = 276, CardGap = 18;

        private const int MaxCols = 4;

        private const float DealDelay = 0.06f, DealDur = 0.30f, FlipDur = 0.35f, CardBurstDur = 0.65f;

        private const int MoteCount = 30;

        private static Vector4[] _motes;   // rising reward orbs (x, y, speedSeed, sizeSeed), shared across cards

        private GUIStyle _sSquadName, _sSquadCell, _sSquadCellR, _sSquadHead, _sSquadHeadR;

        public const float SquadStripH = 100;
        private const float HeroBandH = 150;   // weekly hero band height

        private const int MainTutorialStepCount = 13;

        private const int ModifierTutorialStepCount = 3;

        private const string AmberBold = "<color=#CD8532><b>";

        private const string GreenBold = "<color=#6BA361><b>";

        private const string BoldEnd = "</b></color>";

        private const float CatHeaderH = 22;

        private Vector2 _collectionScroll;

        private CollectionStateDto _collection;

        // Confirm-click state per card
        private string _donateConfirmTpl = null;

        private bool _donateIsQuestItem;   // lets the UI warn that quest items are blocked

        private bool _donateBusy = false;

        // Set-progress zones: Sets header | pod cabinets | next-reward prize.
        private const float SetIdW = 230, SetLadderW = 250, SetZoneGap = 20, SetPadX = 16;

        private const float PodSlot = 46, PodGap = 7;

        private const string GpPercentPerk = "GpPercent";

        private RecordsStateDto _records;
        private Vector2         _statsScroll;

        // Reward interaction
        public event Action<int> OnClaimTier;           // tier threshold int

        public event Action<string> OnClaimDailyReward;   // reward id

        public event Action<string> OnBuyShopItem;      // shop item id

        public event Action<string> OnTradeIn;          // sub-challenge id

        public event Action<string> OnDebugAction;      // debug action name

        public event Action OnClaimDailyBonus;            // daily-bonus starting-inventory claim

        // Menu deposit: GP units + Tarcoin units → server → bridge (server authority)
        public event Action<int, int> OnDeposit;         // GP commit, Tarcoin commit

        // Night Market
        public event Action OnOpenMarket;                 // client → server: load the card offers

        public event Action<int> OnRevealCard;            // free peek at a card

        public event Action<int> OnBuyCard;               // GP-buy the revealed card

        // Collectibles donation: open the screen (pulls inventory) and donate one stack
        public event Action    OnRequestCollection;

        public event Action<string> OnDonateCollectible;  // templateId

        // Contracts
        public event Action<string> OnAcceptContract;

        public event Action OnAbandonContract;

        // Challenge rerolls
        public event Action<string> OnRerollChallenge;    // weekly challenge id

        public event Action<string> OnRerollDaily;        // daily challenge id

        // Gift GP to a friend
        public event Action<string, int> OnSendGift;      // recipient profileId, GP amount

        public event Action OnRequestFriends;              // open the gift friends list

        public event Action OnRequestSquad;               // open squad-progress screen

        // ── Public API ───────────────────────────────────────────────────────
        public void SetStashCoins(int n)
        {
            this._stashCoins = n;
        }

        public void SetStashTarcoins(int n)
        {
            this._stashTarcoins = n;
        }

        public bool MarketScreenOpen
        {
            get
            {
                return this._marketOpen;
            }
        }

        public void SetNightMarketState(NightMarketStateDto s, bool clearBusy = true)
        {
            // Cards that turned bought since the previous update get their buy stamp animated.
            if (s?.Cards != null)
            {
                // With no previous market state there is nothing to compare against, so the first
                // state after opening never animates any buy stamps.
                if (this._market?.Cards != null)
                {
                    foreach (NightMarketCardDto c in s.Cards)
                    {
                        if (c.Bought)
                        {
                            // Only an index that was present and unbought in the previous state
                            // triggers a stamp; a card that arrives already bought, or has no
                            // earlier match, is not animated.
                            NightMarketCardDto prev = this._market.Cards.Find((NightMarketCardDto x) => x.Index == c.Index);
                            if (prev != null && !prev.Bought)
                            {
                                this._cardBuy[c.Index] = Time.unscaledTime;
                            }
                        }
                    }
                }
            }

            // Replace the state only after the comparison, because the loop above reads the
            // previous cards from _market.
            this._market = s;

            // Passing false keeps the busy flag set, so a state push that isn't the reply to a
            // pending request doesn't unlock the buttons early.
            if (clearBusy)
            {
                this._marketBusy = false;
            }
        }

        public void OpenMarketScreen()
        {
            if (this._marketOpen)
            {
                return;
            }

            this._marketOpen = true;
            // Busy stays set until a market state or card result arrives; OnOpenMarket is what
            // asks the server for the offers.
            this._marketBusy = true;
            this._marketMsg = null;
            this._marketOpenTime = Time.unscaledTime;
            // Flip and buy-stamp timings from an earlier visit are dropped so cards deal in fresh.
            this._cardFlip.Clear();
            this._cardBuy.Clear();

            this.OnOpenMarket?.Invoke();
            // The open sound plays whether or not anything is subscribed to OnOpenMarket.
            NativeAudio.Open();
        }

        public void CloseMarketScreen()
        {
            if (!this._marketOpen)
            {
                return;
            }

            this._marketOpen = false;
            SoundUtil.Play("MenuEscape", "ButtonClick");
        }

        public void OnCardResult(int index, string result)
        {
            this._marketBusy = false;
            // "ok" only clears busy; the board itself changes through the next
            // SetNightMarketState.
            if (result == "ok")
            {
                return;
            }

            // A null result falls back to "failed" for both the localisation key suffix and the
            // fallback text, so the banner always shows something.
            string code = result ?? "failed";
            // Not Loc.Or: it prefers its fallback (the raw code) to the English entry.
            this._marketMsg = Loc.Has("ui.market.err." + code) ? Loc.T("ui.market.err." + code) : code;
            // The error banner stays up for 2.5 seconds of unscaled time.
            this._marketMsgUntil = Time.unscaledTime + 2.5f;
        }

        // ── Barter-trade wanted-pill state ───────────────────────────────

        public void SetBarterCounts(Dictionary<string, int> counts)
        {
            // A null map becomes an empty one, so later lookups never have to check for null.
            this._barterCounts = counts ?? new Dictionary<string, int>();
        }

        public List<string> BarterTemplateIds()
        {
            // Several barter offers can ask for the same template, so the set keeps each id only
            // once.
            HashSet<string> seen = new HashSet<string>();

            List<ShopItemDto> items = this._dailyState?.ShopItems;

            if (items != null)
            {
                foreach (ShopItemDto it in items)
                {
                    // Only barter items are read, and BarterCost is assumed non-null for them.
                    if (!it.IsBarter)
                    {
                        continue;
                    }

                    foreach (ShopContentDto c in it.BarterCost)
                    {
                        if (!string.IsNullOrEmpty(c.TemplateId))
                        {
                            seen.Add(c.TemplateId);
                        }
                    }
                }
            }

            return seen.ToList();
        }

        public bool IsVisible
        {
            get
            {
                return this._visible;
            }
        }

        public void SetState(WeekendStateDto state)
        {
            this._state = state;

            // An empty or missing challenge list clears the grouping, so nothing stale from an
            // earlier state is drawn.
            if (state?.Challenges != null && state.Challenges.Count > 0)
            {
                this._weeklyByCat = ByCategory<ChallengeDto>(state.Challenges, out this._weeklyCatCount);
            }
            else
            {
                this._weeklyByCat = null;
                this._weeklyCatCount = 0;
            }
            // Run after _state is replaced, because tier detection reads the new thresholds and
            // claimed tiers.
            this.DetectTierReached();
        }

        public void SetDailyState(DailyStateDto state)
        {
            this._dailyState = state;
            // The local claimed flag holds only until the server reports the claim itself.
            if (state?.DailyBonusClaimed ?? false) this._dailyBonusClaimed = false;
            if (state?.Challenges != null && state.Challenges.Count > 0)
            {
                this._dailyByCat = ByCategory<DailyChallengeDto>(state.Challenges, out this._dailyCatCount);
            }
            else
            {
                this._dailyByCat = null;
                this._dailyCatCount = 0;
            }
            // The shop cache is rebuilt only here, when the daily list is replaced, not on every
            // frame.
            this.RebuildShopCache();
        }

        private void RebuildShopCache()
        {
            this._shopRows.Clear();
            this._shopChips.Clear();

            // Index 3 is CatTradeIn, so all four category counters are reset together.
            this._shopCatCounts[0] = this._shopCatCounts[1] = this._shopCatCounts[2] = this._shopCatCounts[CatTradeIn] = 0;
            this._shopTotalCount = 0;

            List<ShopItemDto> items = this._dailyState?.ShopItems;

            if (items == null || items.Count == 0)
            {
                // With no items there are no chips, so the filter falls back to "all" (-1).
                this._shopFilter = -1;

                return;
            }

            // Bucket stably (original order kept within each category).
            foreach (ShopItemDto it in items.OrderBy((ShopItemDto i) => CategoryOf(i)).ToList())
            {
                // CategoryOf runs again here because the sort key isn't kept; OrderBy is a stable
                // sort, so each category keeps the server's order.
                int cat = CategoryOf(it);

                // A category outside 0..3 still counts toward the total and gets a row, but it has
                // no counter and no chip.
                if (cat >= 0 && cat <= CatTradeIn)
                {
                    this._shopCatCounts[cat]++;
                }

                this._shopTotalCount++;

                // An item counts as a bundle only when it has at least one content entry; for
                // example, 3 contents give the description "bundle 3" and the badge "+3".
                bool bundle = it.Contents != null && it.Contents.Count > 0;

                this._shopRows.Add(new ShopRow
                {
                    Item = it,
                    Cat = cat,
                    PriceStr = Loc.T("ui.shop.price", it.GpCost.ToString("N0")),
                    DescStr = bundle ? Loc.T("ui.shop.bundle", it.Contents.Count) : it.Description,
                    BundleStr = bundle ? string.Format("+{0}", it.Contents.Count) : null
                });
            }

            if (this._shopFilter >= 0)
            {
                // A remembered filter whose category no longer has any items, or which is out of
                // range, is reset so the list is never empty behind a chip.
                if (this._shopFilter > CatTradeIn || this._shopCatCounts[this._shopFilter] == 0)
                {
                    this._shopFilter = -1;
                }
            }

            this.AddShopChip(-1, Loc.T("ui.shop.filterAll"), this._shopTotalCount);
            // The "All" chip comes first, then one chip for each non-empty category, in index
            // order 0..3.
            for (int ti = 0; ti <= CatTradeIn; ti++)
            {
                if (this._shopCatCounts[ti] > 0) this.AddShopChip(ti, ShopFilterName(ti), this._shopCatCounts[ti]);
            }
        }

        private static int CategoryOf(ShopItemDto it)
        {
            // Barter takes priority over the id-based category, so every barter item lands under
            // Trade-In.
            if (it != null && it.IsBarter)
            {
                return CatTradeIn;
            }

            return ShopCategory(it?.Id);
        }

        private void AddShopChip(int cat, string label, int count)
        {
            string text = string.Format("{0}  {1}", label, count);
            // The chip width is estimated from the character count, 24 + 7 per character; for
            // example, "Ammo  5" has 7 characters, so the width is 73.
            this._shopChips.Add((cat, text, 24f + text.Length * 7f));
        }

        public void SetContractsState(ContractsStateDto state)
        {
            this._contractsState = state;
        }

        public void SetRecordsState(RecordsStateDto state)
        {
            this._records = state;
        }

        public void SetSquadState(SquadStateDto state)
        {
            this._squadState = state;
        }

        // Clears the reached-tier tracking so the next SetState re-seeds it.
        public void ResetReachedTracking()
        {
            // The burst queues are cleared together with the seed flag, so no tier left over from
            // the old state animates after re-seeding.
            this._knownReached.Clear();
            this._nodeBurst.Clear();
            this._pendingBursts.Clear();
            this._seeded = false;
        }

        private void DetectTierReached()
        {
            if (this._state?.TierThresholds == null)
            {
                return;
            }

            // A tier counts as reached when it has been claimed or when the done count is at or
            // above its threshold; for example, with thresholds 3, 6 and 9 and done = 6, tiers 3
            // and 6 are reached.
            int done = this.CountDone();

            if (!this._seeded)
            {
                // First sighting after (re)open: silently remember which tiers are already
                // reached so they don't burst — only FUTURE crossings animate.
                foreach (int t in this._state.TierThresholds)
                {
                    if (((this._state.ClaimedTiers != null && this._state.ClaimedTiers.Contains(t)) || done >= t))
                    {
                        this._knownReached.Add(t);
                    }
                }

                this._seeded = true;

                return;
            }

            foreach (int t in this._state.TierThresholds)
            {
                // HashSet.Add returns false for tiers already known, so each tier bursts at most
                // once until the next reset.
                if ((((this._state.ClaimedTiers != null && this._state.ClaimedTiers.Contains(t)) || done >= t) && this._knownReached.Add(t)))
                {
                    this._pendingBursts.Add(t);
                }
            }
        }

        public void Toggle()
        {
            this._visible = !this._visible;

            if (this._visible)
            {
                // Unscaled time keeps the open animation running when the game's timeScale is 0.
                this._openTime = Time.unscaledTime;   // restart open-animation
                SoundUtil.Play("MenuInspectorWindowOpen", "TabButton");
            }
            else
            {
                SoundUtil.Play("MenuEscape", "ButtonClick");
            }
        }

        // Stricter than Toggle(): never closes.

        public void Show()
        {
            if (this._visible)
            {
                return;
            }

            // This is always true once the early return is passed; _openTime restarts the pop-in.
            if (!this._visible)
            {
                this._openTime = Time.unscaledTime;
            }

            this._visible = true;
            SoundUtil.Play("MenuInspectorWindowOpen", "TabButton");
        }

        public void Hide()
        {
            if (!this._visible)
            {
                return;
            }

            if (this._visible)
            {
                SoundUtil.Play("MenuEscape", "ButtonClick");
            }

            this._visible = false;
        }

        // ── Deposit screen API ───────────────────────────────────────────────
        public bool DepositScreenOpen
        {
            get
            {
                return this._depositOpen;
            }
        }

        public void OpenDepositScreen()
        {
            this._depositOpen = true;
            this._depositBusy = false;
            this._depositResultAmt = 0;
            this._depositResultUntil = -1f;
            // The amount starts at the full GP stash, so zero GP means an amount of 0.
            this._depositAmount = this._stashCoins; // pre-fill: typing a smaller amount starts at the max
            this._tarAmount = 0;
            // The Tarcoin side is selected first only when there is no GP and there are some
            // Tarcoins.
            this._tarSelected = this._stashCoins == 0 && this._stashTarcoins > 0; // GP empty → start on Tarcoins
            this._depositOpenTime = Time.unscaledTime;
            SoundUtil.Play("ButtonClick", "TabButton");
        }

        public void CloseDepositScreen()
        {
            // While a request is in flight the screen can't be closed, so the response always
            // lands on an open screen.
            if (!this._depositOpen || this._depositBusy)
            {
                return;
            }

            this._depositOpen = false;
            SoundUtil.Play("MenuEscape", "ButtonClick");
        }

        // Called when the deposit request responds.

        public void OnDepositComplete(int gp, int tarcoins)
        {
            this._depositBusy = false;
            int sum = gp + tarcoins;

            // A non-zero result shows the combined banner for 1.7 seconds; a total of zero closes
            // the screen with no banner.
            if (sum > 0)
            {
                this._depositResultGp = gp;
                this._depositResultTar = tarcoins;
                this._depositResultAmt = sum;
                this._depositResultUntil = Time.unscaledTime + 1.7f;
                SoundUtil.Play("QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready");
            }
            else
            {
                this._depositOpen = false;
            }
        }



        // ── Gift GP screen ───────────────────────────────────────────────────

        public bool GiftScreenOpen
        {
            get
            {
                return this._giftOpen;
            }
        }

        // Loads the friends list into the gift picker.

        public void SetFriends(List<GiftFriendDto> friends)
        {
            this._giftFriends = friends ?? new List<GiftFriendDto>();

            // An index past the new list's end is reset to the first friend; an empty list leaves
            // it at 0.
            if (this._giftRecipientIndex >= this._giftFriends.Count)
            {
                this._giftRecipientIndex = 0;
            }
        }

        public void OpenGiftScreen()
        {
            // The deposit and gift screens are exclusive: opening a gift closes the deposit
            // picker, even if a deposit is busy.
            this._depositOpen = false;   // close the deposit picker
            this._giftOpen = true;
            this._giftBusy = false;
            this._giftResultAmt = 0;
            this._giftResultUntil = -1f;
            this._giftError = null;
            // The gift amount is pre-filled with the whole GP balance, or 0 if there is no state
            // yet.
            this._giftAmount = this._state?.GpCoins ?? 0;
            this._giftOpenTime = Time.unscaledTime;

            this.OnRequestFriends?.Invoke();

            SoundUtil.Play("ButtonClick", "TabButton");
        }

        public void CloseGiftScreen()
        {
            if (!this._giftOpen || this._giftBusy)
            {
                return;
            }

            this._giftOpen = false;
            SoundUtil.Play("MenuEscape", "ButtonClick");
        }

        // Called when the server responds to the gift send.

        public void OnGiftComplete(bool ok, int amount, string recipientNick, string error)
        {
            this._giftBusy = false;
            if (ok && amount > 0)
            {
                this._giftResultAmt = amount;

                if (!string.IsNullOrEmpty(recipientNick))
                {
                    // An empty nickname keeps the name from the previous banner.
                    this._giftResultNick = recipientNick;
                }

                this._giftResultUntil = Time.unscaledTime + 1.7f;
                this._giftError = null;
                SoundUtil.Play("QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready");
            }
            else
            {
                // An empty server error is replaced with the localised generic "send failed" text.
                this._giftError = string.IsNullOrEmpty(error) ? Loc.T("ui.gift.sendFailed") : error;
                SoundUtil.Play("ErrorMessage", "ButtonClick");
            }
        }
    }
}
