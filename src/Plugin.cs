using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using EFT;
using EFT.UI;
using EFT.UI.SessionEnd;
using UnityEngine;
using UnityEngine.UI;
using WeekendDropsUI.Brain;
using WeekendDropsUI.Models;
using WeekendDropsUI.Patches;
using WeekendDropsUI.Services;
using WeekendDropsUI.UI;

namespace WeekendDropsUI
{
    [BepInPlugin("com.alrono.WeekendDrops", "Weekend Drops Continued", "1.0.9")]
    [BepInDependency("xyz.drakia.bigbrain", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        /// <summary>Opens or closes the completions panel; called from the inventory-tab button.</summary>
        public static void TogglePanel() => Instance._panel.Toggle();

        private StateService _stateService;
        private ChallengePanel _panel;
        private InRaidWidget _widget;
        private LoadingScreenPanel _loading;
        private NotificationOverlay _notifs;
        private TrophyCeremony _ceremony;
        // Tags a setting so Configuration Manager does not list it.
        private static object[] Hidden => new object[] { new ConfigurationManagerAttributes { Browsable = false } };
        private ConfigEntry<KeyCode> _widgetKey;
        private ConfigEntry<float> _refreshInterval;
        private ConfigEntry<bool> _autoShowWidget;
        private ConfigEntry<float> _uiScale;
        private ConfigEntry<bool> _showLoadingPanel;
        private ConfigEntry<bool> _fixAirdropLanding;
        private ConfigEntry<float> _loadingPanelX;
        private ConfigEntry<float> _loadingPanelY;
        private ConfigEntry<bool> _remindClaimable;
        private ConfigEntry<string> _language;
        private ConfigEntry<bool> _disableScavChallenges;
        private ConfigEntry<bool> _holdContractTargets;
        private ConfigEntry<float> _crewLeash;
        private ConfigEntry<float> _crewPatrol;
        private ConfigEntry<float> _crewSpread;
        private ConfigEntry<float> _bossLeash;
        private ConfigEntry<int> _holdPriority;
        private bool _wasInRaid;
        private bool _wasLoading; // was the "waiting for players" loading screen active last frame?
        private bool _menuReady;      // becomes true once the app menu can actually render
        private bool _holdZoneActive; // the BigBrain layer bound successfully this session
        private float _startupTime;
        // Tracks the panel's last visibility so the game's menu stops taking clicks while it is up.
        private bool _panelWasVisible;
        private Coroutine _pollCoroutine; // the single PollLoop while in the menu
        private readonly List<GraphicRaycaster> _hiddenRaycasters = new List<GraphicRaycaster>();
        // One claim reminder per visit to the menu.
        private bool _claimReminderShown;
        private HashSet<string> _liveCompleted = new HashSet<string>();
        private bool _mainMenuVisibleLast;
        private int _pendingClaimTotal;
        private float _nextMenuVisCheck;
        private int _contractKills;                   // your own contract kills this raid
        private int _crewDown;                        // contract targets down this raid, by you or not
        private string _completedContractId;          // set once the contract is done this raid, awaiting extract

        // Configuration Manager, when installed: while its window is open our UI is not drawn.
        private BepInEx.BaseUnityPlugin _configManager;
        private System.Reflection.PropertyInfo _configManagerDisplaying;

        // Drops config entries left over from settings that no longer exist.
        private void PruneStaleConfig()
        {
            try
            {
                // The orphaned entries are not public: try the property first, then its backing field.
                object bag = typeof(ConfigFile).GetProperty("OrphanedEntries", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(Config);
                if (bag == null)
                {
                    bag = typeof(ConfigFile).GetField("<OrphanedEntries>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)?.GetValue(Config);
                }
                // No dictionary, or an empty one, leaves the file unsaved.
                if (!(bag is System.Collections.IDictionary orphans) || orphans.Count == 0)
                {
                    return;
                }
                int count = orphans.Count;
                orphans.Clear();
                Config.Save();
                Log.LogInfo($"[WeekendDrops] Pruned {count} stale config entr{(count == 1 ? "y" : "ies")}");
            }
            catch (System.Exception ex)
            {
                Log.LogWarning("[WeekendDrops] Config prune skipped: " + ex.Message);
            }
        }

        private const float MenuStartupGrace = 8f;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            _startupTime = Time.unscaledTime;

            SoundUtil.Init(Logger);

            _widgetKey = Config.Bind("UI", "Widget Key", KeyCode.F7,
                "In-raid: briefly show the Weekend Drops progress widget, and re-show the contract's " +
                "\"spotted near ...\" intel toast when you're on an active contract's map. " +
                "The main menu panel opens from the Inventory tab, not this key.");
            _refreshInterval = Config.Bind("General", "Refresh Interval (seconds)", 30f,
                new ConfigDescription("How often to poll for challenge updates while in the main menu", null, Hidden));
            _autoShowWidget = Config.Bind("UI", "Auto-show widget on progress", true,
                "When on, the in-raid widget briefly slides in by itself whenever a kill advances or " +
                "completes a challenge. Turn off to keep it hidden unless you summon it with the Widget Key. " +
                "Completion notifications still appear either way.");
            _uiScale = Config.Bind("UI", "UI Scale", 1f,
                new ConfigDescription(
                    "Size of all Weekend Drops UI (menu panel, in-raid widget, notifications). The UI already " +
                    "auto-scales with your resolution (a 4K screen is roughly 2x a 1080p one); this is an " +
                    "extra multiplier on top. Raise it if text still looks small, lower it if the UI feels " +
                    "too big.", new AcceptableValueRange<float>(0.5f, 3f)));
            // Applied at bind time and again on each change, so the scale is right before the
            // first frame draws.
            UIScale.UserMultiplier = _uiScale.Value;
            _uiScale.SettingChanged += (_, __) => UIScale.UserMultiplier = _uiScale.Value;

            _fixAirdropLanding = Config.Bind("Airdrops", "Keep airdrops reachable", false,
                "Experimental, off by default while it gets tested. Before any crate drops (contract runs and " +
                "vanilla airdrops alike), checks the target is somewhere you can actually walk to with nothing " +
                "solid overhead, and nudges it to the nearest spot that is. Meant to stop crates landing on " +
                "roofs and ledges. If you turn it on, the log notes what it did with each drop - that feedback " +
                "is what tells us whether it works.");
            AirdropLanding.Enabled = _fixAirdropLanding.Value;
            _fixAirdropLanding.SettingChanged += (_, __) => AirdropLanding.Enabled = _fixAirdropLanding.Value;

            _showLoadingPanel = Config.Bind("UI", "Show challenges on loading screen", true,
                "Show the Weekend Drops hero panel (weekly/daily challenges + tips) over the raid loading screen. " +
                "Turn off to keep the loading screen clean; the in-raid widget and menu panel are unaffected.");
            _loadingPanelX = Config.Bind("UI", "Loading panel X", LoadingScreenPanel.DefaultAnchorCX,
                new ConfigDescription(
                    "Where the loading-screen panel sits horizontally, as a fraction of the screen (0 = left " +
                    "edge, 1 = right edge). The default overlaps the vanilla tip text on some resolutions. " +
                    "You can also just drag the panel on the loading screen when the cursor is up; that writes " +
                    "the new position back here.", new AcceptableValueRange<float>(0f, 1f)));
            _loadingPanelY = Config.Bind("UI", "Loading panel Y", LoadingScreenPanel.DefaultAnchorCY,
                new ConfigDescription(
                    "Where the loading-screen panel sits vertically, as a fraction of the screen (0 = top, 1 = " +
                    "bottom).", new AcceptableValueRange<float>(0f, 1f)));
            LoadingScreenPanel.AnchorCX = _loadingPanelX.Value;
            LoadingScreenPanel.AnchorCY = _loadingPanelY.Value;
            _loadingPanelX.SettingChanged += (_, __) => LoadingScreenPanel.AnchorCX = _loadingPanelX.Value;
            _loadingPanelY.SettingChanged += (_, __) => LoadingScreenPanel.AnchorCY = _loadingPanelY.Value;
            // Dragging the panel on screen writes its position back to the config.
            LoadingScreenPanel.OnMoved += (cx, cy) => { _loadingPanelX.Value = cx; _loadingPanelY.Value = cy; };
            _language = Config.Bind("UI", "Language", "auto",
                "Language for all Weekend Drops text. \"auto\" follows the game's own language setting. " +
                "Otherwise use the code of a file in BepInEx\\plugins\\WeekendDrops\\locales (en, ru, ge, " +
                "fr, ch, jp, kr, ...); anything not translated falls back to English. Community " +
                "translations are welcome - copy en.json, rename it, translate the values.");
            Loc.Override = _language.Value;
            _language.SettingChanged += (_, __) =>
            {
                Loc.Override = _language.Value;
                Loc.Invalidate();
            };
            _remindClaimable = Config.Bind("UI", "Remind me to claim rewards", true,
                "Show a main-menu notification when you have completed daily or weekly rewards waiting to be " +
                "claimed. Fires once per visit to the menu.");
            _disableScavChallenges = Config.Bind("Challenges", "Disable Scav challenges", false,
                "Drop all play-as-Scav challenges (Scav extract / kills / raids) from the weekend and daily " +
                "pools, for players who run Scav raids disabled. Requires a game AND server restart to take " +
                "effect - any Scav challenge in your set is then swapped for another quest.");
            // Read only at startup; the setting says a game and server restart is needed.
            StateService.ScavChallengesDisabled = _disableScavChallenges.Value;
            _holdContractTargets = Config.Bind("Contracts", "Hold contract targets in zone", true,
                new ConfigDescription(
                    "Keep accepted-contract bots near the spawn zone so they stop roaming the map. The Cleanup " +
                    "Crew gets a firm pin; bounty bosses get a loose leash that preserves their native " +
                    "behaviour. Only ever affects the bot of a contract you've accepted; everything else is " +
                    "untouched. Needs BigBrain (ships with SAIN).", null, Hidden));
            _crewLeash = Config.Bind("Contracts", "Crew leash radius (m)", 35f,
                new ConfigDescription(
                    "How far the Cleanup Crew may stray from its spawn point before being walked back. Lower = " +
                    "tighter camp.", null, Hidden));
            _crewPatrol = Config.Bind("Contracts", "Crew patrol radius (m)", 10f,
                new ConfigDescription(
                    "How far the crew casually wanders around its post while idle. 0 = stand perfectly still. " +
                    "A small value gives a 'guard milling around' feel without the old map-wide roaming.", null, Hidden));
            _crewSpread = Config.Bind("Contracts", "Crew spread radius (m)", 30f,
                new ConfigDescription(
                    "How far apart the crew fan out from their shared spawn (each holds a post on a ring of this " +
                    "radius). Higher = crew strung out across a wider area so you meet them a couple at a time " +
                    "instead of all 5 peeking at once. Measured independently of the leash (the leash tolerance " +
                    "is from each post, not the spawn), so raising this doesn't make them wander home.", null, Hidden));
            _bossLeash = Config.Bind("Contracts", "Boss leash radius (m)", 80f,
                new ConfigDescription(
                    "How far a bounty boss may stray before being reeled back. Larger than the crew so the boss " +
                    "keeps its native patrol/guard behaviour and is only pulled back if it wanders unusually far.", null, Hidden));
            _holdPriority = Config.Bind("Contracts", "Hold layer priority", 32,
                new ConfigDescription(
                    "BigBrain layer priority for the hold behaviour. It self-yields to combat regardless, so this " +
                    "mainly governs whether holding outranks idle patrol. Raise if targets still wander while idle; " +
                    "lower if holding overrides other peaceful behaviour you want.", null, Hidden));

            // Prune once every setting is bound, so only entries of removed settings count as stale.
            PruneStaleConfig();

            _panel = new ChallengePanel();
            _widget = new InRaidWidget();
            _loading = new LoadingScreenPanel();
            _notifs = new NotificationOverlay();
            _ceremony = new TrophyCeremony();
            _stateService = new StateService(Logger);
            _stateService.OnChallengeCompleted += c =>
            {
                // A completion already toasted live in the raid is not toasted again when the server confirms it.
                if (!_liveCompleted.Contains(c.Id)) _notifs.PushChallengeComplete(c);
                Log.LogInfo($"[WeekendDrops] Challenge complete: {c.Description}");
            };
            _stateService.OnTierClaimed += tier =>
            {
                // Four is used as the challenge total when no weekly state has been fetched yet.
                var total = _stateService.State?.Challenges?.Count ?? 4;
                _notifs.PushTierClaimed(tier, total);
                Log.LogInfo($"[WeekendDrops] Tier unlocked: {tier}");
            };
            _stateService.OnGiftReceived += gift =>
            {
                _notifs.PushGiftReceived(gift.FromNickname, gift.Amount);
                Log.LogInfo($"[WeekendDrops] GP gift received: +{gift.Amount} from {gift.FromNickname}");
            };
            _panel.OnClaimTier += threshold =>
                StartCoroutine(ClaimTierCoroutine(threshold));
            _panel.OnClaimDailyReward += id =>
                StartCoroutine(ClaimDailyCoroutine(id));
            _panel.OnClaimDailyBonus += () =>
                StartCoroutine(ClaimDailyBonusCoroutine());
            _panel.OnBuyShopItem += id =>
                StartCoroutine(BuyItemCoroutine(id));
            _panel.OnTradeIn += id =>
                StartCoroutine(TradeInCoroutine(id));
            _panel.OnDebugAction += a =>
                StartCoroutine(DebugActionCoroutine(a));
            _panel.OnDeposit += (gp, tar) =>
                StartCoroutine(DepositCoroutine(gp, tar));
            _panel.OnOpenMarket += () =>
                StartCoroutine(FetchNightMarketCoroutine());
            _panel.OnRevealCard += i =>
                StartCoroutine(CardActionCoroutine(i, reveal: true));
            _panel.OnBuyCard += i =>
                StartCoroutine(CardActionCoroutine(i, reveal: false));
            _panel.OnRequestCollection += () =>
                StartCoroutine(FetchCollectionCoroutine());
            _panel.OnDonateCollectible += tpl =>
                StartCoroutine(DonateCoroutine(tpl));
            _panel.OnAcceptContract += id =>
                StartCoroutine(AcceptContractCoroutine(id));
            _panel.OnAbandonContract += () =>
                StartCoroutine(AbandonContractCoroutine());
            _panel.OnRerollChallenge += id =>
                StartCoroutine(RerollChallengeCoroutine(id));
            _panel.OnRerollDaily += id =>
                StartCoroutine(RerollDailyCoroutine(id));
            _panel.OnRequestFriends += () =>
                StartCoroutine(FetchFriendsCoroutine());
            _panel.OnRequestSquad += () =>
                StartCoroutine(FetchSquadCoroutine());
            _panel.OnSendGift += (toId, amt) =>
                StartCoroutine(SendGiftCoroutine(toId, amt));

            new RaidStartPatch().Enable();
            new RaidEndPatch().Enable();
            new RaidResultPatch().Enable();
            new InventoryScreenPatch().Enable();

            // Optional: counts kills live in-raid. If its hook can't bind (game version drift),
            // completions still report normally at extract.
            try { new KillTrackerPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] Kill-tracking hook unavailable: {ex.Message}"); }

            InRaidProgressTracker.OnKill += OnInRaidKill;
            InRaidProgressTracker.OnKillRole += OnContractKillRole;
            InRaidProgressTracker.OnContractCrewDeath += OnContractCrewDeathOther;
            InRaidProgressTracker.OnLongestShot += OnLongestShot;

            try { new RaidLoadingPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] InternalStartGame hook unavailable: {ex.Message}"); }

            try { new RaidLoadingCoopPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] Co-op loading hook (method_37) unavailable: {ex.Message}"); }

            try { new DeployCountdownPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] Deploy-countdown hook unavailable: {ex.Message}"); }

            try { new AirdropContractPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] Supply Run airdrop hook unavailable: {ex.Message}"); }

            try { new AirdropLandedPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] Supply Run landing hook unavailable: {ex.Message}"); }

            try { new CrewRoleLabelPatch().Enable(); }
            catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] Crew role-label hook unavailable: {ex.Message}"); }

            // Contract hold zone: keeps accepted-contract bots near their spawn instead of roaming.
            // No-op without BigBrain (SAIN ships it).
            if (_holdContractTargets.Value && Chainloader.PluginInfos.ContainsKey("xyz.drakia.bigbrain"))
            {
                // The radii are copied once at startup, so later changes to these settings take
                // effect only after a restart.
                ContractHold.CrewLeashRadius = _crewLeash.Value;
                ContractHold.BossLeashRadius = _bossLeash.Value;
                ContractHold.CrewPatrolRadius = _crewPatrol.Value;
                ContractHold.CrewSpreadRadius = _crewSpread.Value;
                try
                {
                    HoldZoneBridge.Register(_holdPriority.Value);
                    _holdZoneActive = true;
                }
                catch (System.Exception ex)
                {
                    Log.LogWarning($"[WeekendDrops] Hold-zone layer unavailable (BigBrain missing?): {ex.Message}");
                }
            }

            if (Chainloader.PluginInfos.ContainsKey("com.alrono.LootNet"))
            {
                Integration.LootNetBridge.Active = true;
                try { new LootNetSummaryPatch().Enable(); }
                catch (System.Exception ex) { Log.LogWarning($"[WeekendDrops] LootNET summary hook unavailable: {ex.Message}"); }
            }

            if (Chainloader.PluginInfos.TryGetValue("com.bepis.bepinex.configurationmanager", out var cmInfo))
            {
                _configManager = cmInfo.Instance;
                // DisplayingWindow is read by reflection; without the property IsConfigManagerOpen
                // always returns false.
                _configManagerDisplaying = _configManager?.GetType().GetProperty("DisplayingWindow", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            }

            Log.LogInfo("[WeekendDrops] Loaded - open from the Inventory tab; press F7 in raid for the widget");
        }

        private bool IsConfigManagerOpen()
        {
            if (_configManager == null || _configManagerDisplaying == null)
            {
                return false;
            }
            try
            {
                // A throwing or non-bool getter counts as closed, so our UI keeps drawing.
                return (bool)_configManagerDisplaying.GetValue(_configManager);
            }
            catch
            {
                return false;
            }
        }

        private void OnGUI()
        {
            if (FikaCompat.IsHeadless)
            {
                return;
            }

            if (IsConfigManagerOpen())
            {
                return;
            }

            // Scales everything drawn this frame; End runs even if drawing throws.
            UIScale.Begin();
            // UIScale.End must pair with Begin every frame, even if a draw throws, or the scaling
            // would carry into the next frame.
            try
            {
            NativeAudio.BeginKitFrame();
            if (IsInRaid())
            {
                _widget.Draw();
            }
            else if (RaidStatus.IsLoadingIntoRaid)
            {
                // While loading into the raid only the loading panel is drawn, and not during the deploy countdown.
                if (_showLoadingPanel.Value && !RaidStatus.IsDeployCountdown) _loading.Draw();
            }
            else
            {
                _panel.Draw();
            }
            _notifs.Draw();
            _ceremony.Draw();
            NativeAudio.DrawKitTooltip();
            }
            finally
            {
                UIScale.End();
            }
        }

        private bool _brainPatchDone;

        private void Update()
        {
            if (FikaCompat.IsHeadless)
            {
                return;
            }

            // Repair once, on the first frame, after every plugin's Awake has run.
            if (!_brainPatchDone)
            {
                _brainPatchDone = true;
                try { BrainPatchRepair.Run(Log); }
                catch (System.Exception ex) { Log.LogWarning("[WeekendDrops] Could not repair StandartBotBrain.Activate: " + ex.Message); }
            }

            bool inRaid = IsInRaid();
            bool loading = RaidStatus.IsLoadingIntoRaid;

            // Sample the LootNET loot value while in raid.
            if (inRaid && NativeAudio.ShouldSampleLoot())
            {
                InRaidProgressTracker.SampleLootValue(LootNetInterop.CurrentLootValue());
            }

            // Contract intel: show the toast for the active contract when on its map.
            if (inRaid) ContractIntel.TryFire(_notifs, InRaidProgressTracker.Location);

            if (inRaid && Input.GetKeyDown(_widgetKey.Value))
            {
                _widget.ShowAuto();
                // Re-show the intel toast on demand.
                ContractIntel.Replay(_notifs, InRaidProgressTracker.Location);
            }

            // Escape closes the open sub-screen first, then the panel.
            if (!inRaid && _panel.IsVisible && Input.GetKeyDown(KeyCode.Escape))
            {
                if (_panel.GiftScreenOpen) _panel.CloseGiftScreen();
                else if (_panel.DepositScreenOpen) _panel.CloseDepositScreen();
                else if (_panel.DonateConfirmOpen) _panel.CloseDonateConfirm();
                else _panel.Hide();
            }
            // F12 also closes the panel.
            if (_panel.IsVisible && Input.GetKeyDown(KeyCode.F12)) _panel.Hide();

            // A Supply Run delivery just landed: raise the notification.
            if (inRaid && RaidAirdrop.JustLanded)
            {
                RaidAirdrop.JustLanded = false;
                RaidAirdrop.AwaitingLanding = false;
                _notifs.PushSupplyLanded(RaidAirdrop.PendingName);
            }

            // Leaving the raid: per-raid contract, airdrop, hideout, flare and intel state is
            // cleared here so none of it leaks into the next raid.
            if (_wasInRaid && !inRaid)
            {
                _widget.Hide();
                StartCoroutine(FetchCoroutine());
                // Once a raid has ended the menu is rendering, so the startup grace in IsMenuReady
                // no longer applies.
                _menuReady = true; // nothing else to wait for - the menu is definitely rendering
                ContractHold.Clear();
                if (_holdZoneActive) HoldZoneBridge.ResetAnchors();
                RaidAirdrop.Clear();
                RaidHideout.Clear();
                SignalFlare.Clear();
                ContractIntel.Clear();
            }

            // No poll starts during the startup grace, since the menu may not render yet, nor
            // while loading into a raid, where the loading-screen branch below stops it.
            if (!inRaid && !loading && _pollCoroutine == null && IsMenuReady())
            {
                _pollCoroutine = StartCoroutine(PollLoop());
            }

            // Checked only while a reminder could still fire; otherwise the last visibility is
            // reset so the next entry into the menu counts as a rising edge.
            if (!inRaid && !_panel.IsVisible
                && _remindClaimable.Value && !_claimReminderShown && _pendingClaimTotal > 0)
            {
                // Rate-limited check for the main menu coming into view.
                if (Time.unscaledTime >= _nextMenuVisCheck)
                {
                    // FindObjectOfType is costly, so menu visibility is checked at most every
                    // 0.3s.
                    _nextMenuVisCheck = Time.unscaledTime + 0.3f;
                    bool menuVis = IsMainMenuVisible();
                    // On the rising edge into the menu, announce what is waiting.
                    if (menuVis && !_mainMenuVisibleLast)
                    {
                        MaybeShowClaimReminder(_stateService.State, _stateService.DailyState);
                        MaybeAnnounceModifier(_stateService.State);
                    }
                    _mainMenuVisibleLast = menuVis;
                }
            }
            else
            {
                _mainMenuVisibleLast = false;
            }

            // Entering the loading screen: stop the menu poll, take the panel down, give the game its clicks back
            // and show the loading panel with the last-known state.
            if (loading && !_wasLoading)
            {
                if (_pollCoroutine != null) { StopCoroutine(_pollCoroutine); _pollCoroutine = null; }
                _panel.Hide();
                // The panel is hidden on the same frame, so the raycasters it disabled are
                // restored here rather than waiting for the visibility check below.
                RestoreEftRaycasters();
                _loading.SetState(_stateService.State);
                _loading.SetDailyState(_stateService.DailyState);
                _loading.Show();
            }

            if (inRaid && !_wasInRaid)
            {
                _widget.SetState(_stateService.State);
                _widget.SetDailyState(_stateService.DailyState);
                _widget.Hide();
                FikaCompat.LogState("raid start");
                // Live completions reset per raid; SeedCompleted then re-adds challenges already
                // complete so they do not notify again.
                _liveCompleted.Clear();
                // The contract tally resets here, before any kill of the new raid can be counted.
                _contractKills = 0; _crewDown = 0; _completedContractId = null; // fresh contract tally for this raid
                // Challenges already complete at raid start must not notify again.
                SeedCompleted(_stateService.State?.Challenges);
                SeedCompleted(_stateService.DailyState?.Challenges);

                // Arm this raid's contract from the last main-menu fetch.
                if (_holdZoneActive) HoldZoneBridge.ResetAnchors();
                var cs = _stateService.ContractsState;
                // The contract is armed from the last menu fetch; a contract accepted after that
                // fetch is not seen this raid.
                var activeContract = cs?.Contracts?.FirstOrDefault(c => c.Id == cs.ActiveContractId);
                if (activeContract?.ObjectiveRoles != null && activeContract.ObjectiveRoles.Count > 0)
                    ContractHold.SetActive(activeContract.ObjectiveRoles);
                else
                    ContractHold.Clear();

                ContractIntel.Arm(activeContract);
                // The Supply Run airdrop may fire once per raid; this re-allows it.
                AirdropContractPatch.ResetForRaid(); // new raid: re-allow the one Supply Run airdrop
                WdItemIconCache.Invalidate();
                SignalFlare.Clear(); // no marker leaks across raids if a delivery never landed

                // Supply Run contract: remember its drop point for this raid.
                if (activeContract != null && activeContract.TriggerAirdrop)
                    RaidAirdrop.Set(activeContract.Map, activeContract.AirdropX, activeContract.AirdropY, activeContract.AirdropZ);
                else RaidAirdrop.Clear();

                // Hideout posts of the active contract.
                if (activeContract?.HideoutPosts != null && activeContract.HideoutPosts.Count > 0)
                    RaidHideout.Set(activeContract.HideoutPosts.ConvertAll(p => new Vector3(p.X, p.Y, p.Z)));
                else RaidHideout.Clear();
            }

            var panelVisible = !inRaid && _panel.IsVisible;
            // Acts only on visibility changes: showing blocks the game's clicks and refreshes the
            // data, hiding gives the clicks back.
            if (panelVisible != _panelWasVisible)
            {
                if (panelVisible)
                {
                    DisableEftRaycasters();
                    StartCoroutine(FetchCoroutine());
                }
                else
                {
                    RestoreEftRaycasters();
                }
                _panelWasVisible = panelVisible;
            }
            // Stored last, so every edge check above compares against the previous frame.
            _wasInRaid = inRaid;
            _wasLoading = loading;
        }

        private IEnumerator PollLoop()
        {
            // Each new loop is a new menu visit, so the claim reminder may show again.
            _claimReminderShown = false;
            yield return StartCoroutine(FetchCoroutine());
            // Checked only after each wait, so one fetch can still run after a raid starts; the
            // loading-screen branch in Update stops the loop first in most cases.
            while (!IsInRaid())
            {
                yield return new WaitForSeconds(_refreshInterval.Value);
                yield return StartCoroutine(FetchCoroutine());
            }
            // Clearing the handle lets Update start a fresh loop on the next menu visit.
            _pollCoroutine = null; // raid began; let a later main-menu visit start a fresh loop
        }

        private IEnumerator FetchCoroutine()
        {
            // Client flags are pushed and finished first, so the fetches that follow see them.
            var flagsTask = _stateService.PushClientFlagsAsync();
            while (!flagsTask.IsCompleted) yield return null;

            var weeklyTask = _stateService.FetchAsync();
            var dailyTask = _stateService.FetchDailyAsync();
            var contractsTask = _stateService.FetchContractsAsync();
            var recordsTask = _stateService.FetchRecordsAsync();
            // The four fetches run at once; the UI is updated only after all of them finished,
            // whether each succeeded or not.
            while (!weeklyTask.IsCompleted || !dailyTask.IsCompleted || !contractsTask.IsCompleted || !recordsTask.IsCompleted)
                yield return null;

            // A longest kill kept locally by an older version is handed to the server once.
            var legacyShot = InRaidProgressTracker.TakeLegacyLongestShot();
            // TakeLegacyLongestShot deletes the stored value, so the seed goes out once; the
            // records are fetched again so the panel shows the seeded best.
            if (legacyShot > 0)
            {
                var seedTask = _stateService.SeedRecordAsync(RecordIds.LongestKill, legacyShot);
                while (!seedTask.IsCompleted) yield return null;
                var reTask = _stateService.FetchRecordsAsync();
                while (!reTask.IsCompleted) yield return null;
            }

            var state = _stateService.State;
            // FetchedAt uses unscaled time, the same clock as the rest of the menu timing here.
            if (state != null) state.FetchedAt = Time.unscaledTime;
            var daily = _stateService.DailyState;
            if (daily != null) daily.FetchedAt = Time.unscaledTime;
            var contracts = _stateService.ContractsState;
            if (contracts != null) contracts.FetchedAt = Time.unscaledTime;

            _panel.SetState(state);
            _panel.SetDailyState(daily);
            _panel.SetContractsState(contracts);
            _panel.SetRecordsState(_stateService.RecordsState);
            _widget.SetState(state);
            _widget.SetDailyState(daily);
            WeekendDropsUI.UI.InventoryTabInjector.UpdateState(state);

            CountClaimable(state, daily, out int dailyClaim, out int weeklyClaim);
            _pendingClaimTotal = dailyClaim + weeklyClaim;
            WeekendDropsUI.UI.InventoryTabInjector.SetClaimable(_pendingClaimTotal);

            // Coins in the stash, for the deposit row.
            try
            {
                if (GpDeposit.TryCountCoins(out int stashCoins)) _panel.SetStashCoins(stashCoins);
                if (GpDeposit.TryCountTarcoins(out int stashTarcoins)) _panel.SetStashTarcoins(stashTarcoins);
            }
            catch (System.Exception ex) { Log.LogWarning("[WeekendDrops] Coin count failed: " + ex.Message); }

            // Trade-in cards show how many of their item the player owns.
            try
            {
                var wanted = _panel.BarterTemplateIds();
                if (wanted.Count > 0) _panel.SetBarterCounts(ItemBarter.CountItems(wanted));
            }
            catch (System.Exception ex) { Log.LogWarning("[WeekendDrops] Barter count failed: " + ex.Message); }

            // Refresh the Night Market state; only when the server set it up (rate > 0).
            if ((state?.TarcoinRate ?? 0) > 0) StartCoroutine(FetchNightMarketCoroutine(clearBusy: false));

            MaybeShowClaimReminder(state, daily);
            MaybeAnnounceModifier(state);
        }

        /// <summary>PlayerPrefs key holding the last weekend + modifier already announced.</summary>
        private const string ModifierSeenPrefKey = "WeekendDrops_ModifierAnnounced";

        private void MaybeAnnounceModifier(WeekendStateDto state)
        {
            var mod = state?.Modifier;
            if (mod == null || string.IsNullOrEmpty(mod.Id) || _panel.IsVisible) return;
            // Keyed on weekend + modifier, so the same modifier on a new weekend is announced again.
            if (string.IsNullOrEmpty(state.WeekendId)) return;
            if (!IsMainMenuVisible()) return; // only in the main menu, like the claim reminder

            // Keyed on weekend and modifier, so the same modifier on a new weekend is announced
            // again; an empty WeekendId returns earlier so no blank key is stored.
            var key = state.WeekendId + ":" + mod.Id;
            // The key is kept in PlayerPrefs, so an announcement survives a game restart and does
            // not repeat.
            if (PlayerPrefs.GetString(ModifierSeenPrefKey, "") == key) return;

            // Server values, thousands-grouped.
            var power = mod.IsPerKill
                ? Loc.T("ui.modifier.rate", mod.GpPerKill.ToString("N0"), mod.MaxKillsPerRaid.ToString("N0"))
                : Loc.T("ui.modifier.mult", mod.Multiplier.ToString("0.##"));
            // Localized name and description, falling back to the server's text.
            _notifs.PushModifierActive(Loc.Or("modifier." + mod.Id + ".name", mod.Name),
                Loc.Or("modifier." + mod.Id + ".desc", mod.Description), power);
            PlayerPrefs.SetString(ModifierSeenPrefKey, key);
            PlayerPrefs.Save();
            // The tutorial is requested only on the first announcement for this key.
            _panel.RequestModifierTutorial();
        }

        private void MaybeShowClaimReminder(WeekendStateDto state, DailyStateDto daily)
        {
            // Shown at most once per menu visit; PollLoop clears the flag.
            if (!_remindClaimable.Value || _claimReminderShown || _panel.IsVisible) return;
            // Only show in the real main menu, not the post-raid results screen.
            if (!IsMainMenuVisible()) return;

            CountClaimable(state, daily, out int dailyClaim, out int weeklyClaim);
            var total = dailyClaim + weeklyClaim;
            // Nothing to claim leaves the flag unset, so a later fetch that finds rewards can
            // still show the reminder.
            if (total == 0) return;

            _notifs.PushClaimReminder(dailyClaim, weeklyClaim);
            _claimReminderShown = true;
        }

        private static void CountClaimable(WeekendStateDto state, DailyStateDto daily, out int dailyClaim, out int weeklyClaim)
        {
            dailyClaim = 0;
            if (daily?.Challenges != null)
            {
                foreach (var c in daily.Challenges)
                {
                    if (c != null && c.Completed && !c.RewardClaimed) dailyClaim++;
                }
                // The complete-all bonus counts only when every daily is complete, the list is not
                // empty, it is unclaimed and it pays more than zero.
                if (daily.Challenges.Count > 0 && daily.Challenges.TrueForAll(c => c != null && c.Completed))
                {
                    if (!daily.DailyBonusClaimed && daily.DailyBonusGp > 0) dailyClaim++;
                }
            }

            weeklyClaim = 0;
            // No weekly rewards are counted outside an active weekend or without thresholds.
            if (state != null && state.IsWeekendActive && state.TierThresholds != null)
            {
                // Weekly tiers are reached by summed difficulty of completed challenges, not by a
                // challenge count. Example: difficulties 2 and 3 complete give 5, so thresholds 3
                // and 5 are claimable unless already claimed.
                int completedDifficulty = 0;
                if (state.Challenges != null)
                    foreach (var c in state.Challenges)
                        if (c != null && c.Completed) completedDifficulty += c.Difficulty;
                // A null claimed list counts every reached tier as unclaimed.
                var claimedTiers = state.ClaimedTiers ?? new List<int>();
                foreach (var thresh in state.TierThresholds)
                    if (completedDifficulty >= thresh && !claimedTiers.Contains(thresh)) weeklyClaim++;
            }
        }

        private IEnumerator DepositCoroutine(int gpAmount, int tarAmount)
        {
            // Coins leave the stash first; only what actually left is sent to the server.
            int gpTaken = 0;
            if (gpAmount > 0)
            {
                yield return StartCoroutine(ConsumeCoins(GpDeposit.CountCoins, GpDeposit.DepositCoins(gpAmount), gpAmount, n => gpTaken = n));
            }

            int tarTaken = 0;
            if (tarAmount > 0)
            {
                yield return StartCoroutine(ConsumeCoins(GpDeposit.CountTarcoins, GpDeposit.DepositTarcoins(tarAmount), tarAmount, n => tarTaken = n));
            }

            var rate = _stateService.State?.TarcoinRate ?? 0;
            // With no rate the TarCoins cannot be valued, so nothing is sent for them even though
            // they already left the stash.
            if (tarTaken > 0 && rate <= 0)
            {
                Log.LogWarning("[WeekendDrops] Deposit: TarCoins taken but the server reports no rate");
                tarTaken = 0;
            }

            // Only numbers the server confirmed are reported, so the notification matches the balance.
            int gpCredited = 0, tarCredited = 0;
            if (gpTaken > 0)
            {
                var task = _stateService.DepositGpAsync(gpTaken);
                while (!task.IsCompleted) yield return null;
                if (task.Result) gpCredited = gpTaken;
                else Log.LogWarning($"[WeekendDrops] Deposit: server did not credit {gpTaken} GP");
            }
            if (tarTaken > 0)
            {
                var task = _stateService.DepositTarcoinAsync(tarTaken);
                while (!task.IsCompleted) yield return null;
                // TarCoins are credited at the server's rate. Example: 10 TarCoins at rate 150
                // report 1500.
                if (task.Result) tarCredited = tarTaken * rate;
                else Log.LogWarning($"[WeekendDrops] Deposit: server did not credit {tarTaken} TarCoin");
            }

            Log.LogInfo($"[WeekendDrops] Deposit: +{gpCredited} GP, +{tarCredited} TC");
            if (gpCredited > 0) _notifs.PushGpDeposited(gpCredited);

            // The panel is told the deposit is over even when nothing was credited.
            if (gpCredited + tarCredited <= 0)
            {
                _panel.OnDepositComplete(0, 0);
                yield break;
            }

            // Refresh so the panel and the inventory tab show the new balance.
            yield return StartCoroutine(FetchCoroutine());
            _panel.OnDepositComplete(gpCredited, tarCredited);
        }

        private IEnumerator FetchNightMarketCoroutine(bool clearBusy = true)
        {
            var task = _stateService.FetchNightMarketAsync();
            while (!task.IsCompleted) yield return null;
            _panel.SetNightMarketState(_stateService.NightMarketState, clearBusy);
        }

        /// <summary>
        /// Consumes up to <paramref name="amount"/> coins, calling <paramref name="removed"/> with how many
        /// actually left. The removal is read from the stash once its count has stopped changing, not taken
        /// from what was asked for.
        /// </summary>
        private IEnumerator ConsumeCoins(Func<int> count, IEnumerator take, int amount, Action<int> removed)
        {
                int before = 0;
                try { before = count(); } catch { }
                // Nothing to take, or a failed count, reports zero removed without running take,
                // so the server is never credited.
                if (before <= 0 || amount <= 0) { removed(0); yield break; }

                // The take coroutine runs to its end before the stash is counted again.
                yield return StartCoroutine(take);

                // Count until the stash shows the same number several reads in a row.
                int after = before;
                int stable = 0;
                // 20 reads 0.1s apart is at most 2s; the loop stops early once the count has held
                // still for 3 reads in a row.
                for (int i = 0; i < 20; i++) // up to 2s
                {
                    yield return new WaitForSecondsRealtime(0.1f);
                    int now;
                    // A count that throws is treated as unchanged, so a failed read does not reset
                    // the stability run.
                    try { now = count(); } catch { now = after; }
                    if (now == after) { if (++stable >= 3) break; }
                    else { after = now; stable = 0; }
                }
                // Clamped at zero, so coins added to the stash while this waits never report a
                // negative removal. Example: before 500, after 200 reports 300.
                removed(Mathf.Max(0, before - after));
        }

        // Reveal (free) or buy a Night Market card, then refresh.
        private IEnumerator CardActionCoroutine(int index, bool reveal)
        {
            var task = reveal ? _stateService.RevealCardAsync(index) : _stateService.BuyCardAsync(index);
            while (!task.IsCompleted) yield return null;

            var result = task.Result ?? "failed";
            NativeAudio.CardResult(result, reveal);

            yield return StartCoroutine(FetchNightMarketCoroutine()); // refresh revealed flags + balance
            if (!reveal && result == "ok")
                yield return StartCoroutine(FetchCoroutine()); // GP credited -> weekend totals move

            _panel.OnCardResult(index, result);
        }

        private IEnumerator FetchCollectionCoroutine()
        {
            var task = _stateService.FetchCollectionAsync();
            while (!task.IsCompleted) yield return null;
            var state = _stateService.CollectionState;
            _panel.SetCollectionState(state);
            RefreshCollectionAvailability();

            // A set just completed: play the prestige fanfare.
            if (state != null && state.PrestigeGp > 0 && !_ceremony.IsPlaying)
                _ceremony.PlayPrestige(state.PrestigePieces, state.PrestigeSets, state.PrestigeGp);
        }

        /// <summary>Re-reads the player's own stash/equipment and marks which trophies can be donated right now -
        /// a trophy only shows "Donate" when it is actually there to give. Local-only (no server traffic).</summary>
        private void RefreshCollectionAvailability()
        {
            try
            {
                var ids = _panel.CollectionTemplateIds();
                var require = _stateService.CollectionState?.RequireFoundInRaid ?? true;
                // No trophies for this account: offer nothing.
                if (ids.Count == 0) { _panel.SetCollectionAvailable(new HashSet<string>()); return; }
                var have = CollectibleScan.Available(ids, require);
                if (have != null) _panel.SetCollectionAvailable(have);
            }
            catch (System.Exception ex) { Log.LogWarning("[WeekendDrops] Collection availability scan failed: " + ex.Message); }
        }

        /// <summary>Removes the trophy from the stash first; the server hears of the donation only once it is
        /// really gone.</summary>
        private IEnumerator DonateCoroutine(string templateId)
        {
            var require = _stateService.CollectionState?.RequireFoundInRaid ?? true;

            var consumed = false;
            yield return StartCoroutine(CollectibleScan.DonateOne(templateId, require, ok => consumed = ok));

            if (!consumed)
            {
                Log.LogWarning("[WeekendDrops] Donate: " + templateId + " never left the stash, nothing reported");
                _panel.OnDonateComplete(false);
                RefreshCollectionAvailability();
                yield break;
            }

            var task = _stateService.DonateAsync(templateId);
            while (!task.IsCompleted) yield return null;

            if (task.Result != "ok")
                Log.LogWarning("[WeekendDrops] Donate '" + templateId + "' server result: " + (task.Result ?? "no response"));

            _panel.OnDonateComplete(task.Result == "ok");
            yield return StartCoroutine(FetchCollectionCoroutine());
        }

        /// <summary>Rerolls a weekly challenge on the server, reports the outcome and refreshes.</summary>
        private IEnumerator RerollChallengeCoroutine(string challengeId)
        {
            var task = _stateService.RerollChallengeAsync(challengeId);
            while (!task.IsCompleted) yield return null;

            var result = task.Result;
            _panel.CloseRerollConfirm();
            if (result == "ok")
            {
                SoundUtil.Play(new[] { "ButtonClick", "TabButton" });
                _notifs?.PushContractIntel(Loc.T("ui.reroll.confirmTitle"), Loc.T("ui.reroll.done"));
            }
            else
            {
                Log.LogWarning("[WeekendDrops] Reroll '" + challengeId + "' refused: " + (result ?? "no response"));
                var why = result == "insufficient_gp" ? Loc.T("ui.reroll.noGp")
                    : result == "no_rerolls_left" ? Loc.T("ui.reroll.noneLeft")
                    : Loc.T("ui.reroll.failed");
                _notifs?.PushContractIntel(Loc.T("ui.reroll.confirmTitle"), why);
            }

            yield return StartCoroutine(FetchCoroutine());
        }

        /// <summary>Same as RerollChallengeCoroutine, for a daily challenge.</summary>
        private IEnumerator RerollDailyCoroutine(string challengeId)
        {
            var task = _stateService.RerollDailyAsync(challengeId);
            while (!task.IsCompleted) yield return null;

            var result = task.Result;
            _panel.CloseRerollConfirm();
            if (result == "ok")
            {
                SoundUtil.Play(new[] { "ButtonClick", "TabButton" });
                _notifs?.PushContractIntel(Loc.T("ui.reroll.confirmTitle"), Loc.T("ui.reroll.done"));
            }
            else
            {
                Log.LogWarning("[WeekendDrops] Daily reroll '" + challengeId + "' refused: " + (result ?? "no response"));
                var why = result == "insufficient_gp" ? Loc.T("ui.reroll.noGp")
                    : result == "no_rerolls_left" ? Loc.T("ui.reroll.noneLeft")
                    : Loc.T("ui.reroll.failed");
                _notifs?.PushContractIntel(Loc.T("ui.reroll.confirmTitle"), why);
            }

            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator FetchFriendsCoroutine()
        {
            var task = _stateService.FetchFriendsAsync();
            while (!task.IsCompleted) yield return null;
            _panel.SetFriends(task.Result);
        }

        private IEnumerator FetchSquadCoroutine()
        {
            var task = _stateService.FetchSquadAsync();
            while (!task.IsCompleted) yield return null;
            _panel.SetSquadState(_stateService.SquadState);
        }

        private IEnumerator SendGiftCoroutine(string toId, int amount)
        {
            var task = _stateService.SendGiftAsync(toId, amount);
            while (!task.IsCompleted) yield return null;
            var outcome = task.Result;
            if (outcome == "ok")
            {
                Log.LogInfo($"[WeekendDrops] Sent {amount} GP to {toId}");
                // Pull the debited GP balance before the panel is told.
                yield return StartCoroutine(FetchCoroutine());
                _panel.OnGiftComplete(true, amount, null, null);
            }
            else
            {
                Log.LogWarning("[WeekendDrops] Gift not sent: " + (outcome ?? "no response"));
                _panel.OnGiftComplete(false, 0, null, GiftErrorMessage(outcome));
            }
        }

        // Plain-language reason for a gift the server refused.
        private static string GiftErrorMessage(string outcome) => outcome switch
        {
            "insufficient_gp" => Loc.T("ui.gift.err.insufficient"),
            "bad_target" => Loc.T("ui.gift.err.badTarget"),
            "bad_amount" => Loc.T("ui.gift.err.badAmount"),
            _ => Loc.T("ui.gift.sendFailed"),
        };

        /// <summary>
        /// Static so patches can call it; the loot sample is taken before the Instance check, so it
        /// runs even with no plugin instance.
        /// </summary>
        public static void ReportRaidResult(bool survived, float seconds)
        {
            // One last loot-value sample before the report.
            InRaidProgressTracker.SampleLootValue(LootNetInterop.CurrentLootValue());
            if (Instance == null) return;
            Instance.StartCoroutine(Instance.ReportRaidResultCoroutine(survived, seconds));
        }

        private IEnumerator ReportRaidResultCoroutine(bool survived, float secondsInRaid)
        {
            var result = new RaidResultDto
            {
                RaidId = InRaidProgressTracker.RaidId,
                ScavKills = InRaidProgressTracker.ScavKills,
                PmcKills = InRaidProgressTracker.PmcKills,
                BossKills = InRaidProgressTracker.BossKills,
                CultistKills = InRaidProgressTracker.CultistKills,
                PriestKills = InRaidProgressTracker.PriestKills,
                RaiderKills = InRaidProgressTracker.RaiderKills,
                RogueKills = InRaidProgressTracker.RogueKills,
                MeleeKills = InRaidProgressTracker.MeleeKills,
                Headshots = InRaidProgressTracker.Headshots,
                GrenadeKills = InRaidProgressTracker.GrenadeKills,
                LegKills = InRaidProgressTracker.LegKills,
                ArmKills = InRaidProgressTracker.ArmKills,
                StomachKills = InRaidProgressTracker.StomachKills,
                ModifierKills = InRaidProgressTracker.ModifierKills,
                SuppressedKills = InRaidProgressTracker.SuppressedKills,
                OpticKills = InRaidProgressTracker.OpticKills,
                IronSightKills = InRaidProgressTracker.IronSightKills,
                KillDistances = new List<int>(InRaidProgressTracker.KillDistances),
                WeaponClassKills = new Dictionary<string, int>(InRaidProgressTracker.WeaponClassKills),
                BossRoles = new List<string>(InRaidProgressTracker.BossRoles),
                LootValue = InRaidProgressTracker.LootValue,
                LongestKill = InRaidProgressTracker.LongestKillMeters,
                Survived = survived,
                SurvivedSeconds = secondsInRaid,
                Location = InRaidProgressTracker.Location,
                IsScavRaid = InRaidProgressTracker.IsScavRaid,
            };
            Log.LogInfo(
                $"[WeekendDrops] Reporting raid result - survived={survived}, scavRaid={result.IsScavRaid}, " +
                $"scav={result.ScavKills} pmc={result.PmcKills} boss={result.BossKills} cult={result.CultistKills} priest={result.PriestKills} raider={result.RaiderKills} rogue={result.RogueKills} melee={result.MeleeKills} hs={result.Headshots} nade={result.GrenadeKills}, " +
                $"legs={result.LegKills} arms={result.ArmKills} stomach={result.StomachKills} modifier={result.ModifierKills}, " +
                $"suppressed={result.SuppressedKills} optic={result.OpticKills} irons={result.IronSightKills} distances={result.KillDistances.Count}, " +
                $"lootValue={result.LootValue} (lootNet={LootNetInterop.Available})");

            // The raid result is sent first; a contract result goes out only after it finished.
            var reportTask = _stateService.ReportRaidResultAsync(result);
            while (!reportTask.IsCompleted) yield return null;

            // Record beats queued by the report are shown now.
            DrainRecordBeats();

            // A contract completed in-raid is reported only here, after extract, together with
            // whether the player survived.
            if (!string.IsNullOrEmpty(_completedContractId))
            {
                var contractResult = new ContractResultDto
                {
                    ContractId = _completedContractId,
                    Location = InRaidProgressTracker.Location,
                    Survived = survived
                };
                var contractTask = _stateService.ReportContractResultAsync(contractResult);
                while (!contractTask.IsCompleted) yield return null;
                if (contractTask.Result == "ok")
                    Log.LogInfo($"[WeekendDrops] Contract '{_completedContractId}' completed and paid");
                else
                    Log.LogWarning($"[WeekendDrops] Contract '{_completedContractId}' not paid: {contractTask.Result ?? "no response"}");
                // Cleared whatever the server answered, so one contract is reported at most once.
                _completedContractId = null;
            }

            yield return StartCoroutine(FetchCoroutine());
        }

        // Live contract progress: your kill of one of the active contract's target roles. On the kill that
        // reaches the required count the contract completes in-raid; it is reported at extract.
        private void OnContractKillRole(string role)
        {
            if (!IsInRaid() || string.IsNullOrEmpty(role)) return;
            // A non-null _completedContractId means the contract already completed this raid; later
            // kills must not complete it again or re-summon the airdrop.
            if (_completedContractId != null) return; // already done this raid, awaiting extract

            var cs = _stateService.ContractsState;
            if (cs == null || string.IsNullOrEmpty(cs.ActiveContractId)) return;
            var active = cs.Contracts?.FirstOrDefault(c => c.Id == cs.ActiveContractId);
            if (active?.ObjectiveRoles == null || active.ObjectiveRoles.Count == 0) return;
            if (!active.ObjectiveRoles.Exists(r => string.Equals(r, role, System.StringComparison.OrdinalIgnoreCase))) return;

            _contractKills++;
            _crewDown++;

            // An ObjectiveCount of zero or less is treated as one required kill.
            var target = active.ObjectiveCount > 0 ? active.ObjectiveCount : 1;
            Log.LogInfo($"[WeekendDrops] Contract progress: you {_contractKills}, crew down {_crewDown}/{target} ({role}) for '{active.Id}'");
            TryCompleteContract(active, target);
        }

        /// <summary>A contract target died without being your kill. Only counts towards objectives of two or more
        /// targets (the crew contracts); a single target must be your own kill.</summary>
        private void OnContractCrewDeathOther(string role)
        {
            if (!IsInRaid() || string.IsNullOrEmpty(role)) return;
            if (_completedContractId != null) return; // already done this raid

            var cs = _stateService.ContractsState;
            if (cs == null || string.IsNullOrEmpty(cs.ActiveContractId)) return;
            var active = cs.Contracts?.FirstOrDefault(c => c.Id == cs.ActiveContractId);
            if (active?.ObjectiveRoles == null || active.ObjectiveRoles.Count == 0) return;
            var target = active.ObjectiveCount > 0 ? active.ObjectiveCount : 1;
            // Deaths that are not your kill are ignored for single-target contracts, so only a
            // bounty you killed yourself can complete it.
            if (target <= 1) return; // single-target contracts need your own kill
            if (!active.ObjectiveRoles.Exists(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase))) return;

            _crewDown++;
            Log.LogInfo($"[WeekendDrops] Contract crew down {_crewDown}/{target} ({role}, not your kill) for '{active.Id}'");
            TryCompleteContract(active, target);
        }

        /// <summary>
        /// Completes the contract once the count is reached. A Supply Run contract on its own map summons its
        /// airdrop; anything else shows the plain completion notification.
        /// </summary>
        private void TryCompleteContract(ContractDto active, int target)
        {
            // Crew contracts (target above 1) count every target down, yours or not; a
            // single-target contract counts only your own kills. Example: target 5, you killed 2
            // and 3 died to others, so crewDown is 5 and the contract completes.
            var reached = target > 1 ? _crewDown >= target : _contractKills >= target;
            if (!reached) return;
            // Set before any notification or airdrop, so both role handlers return early on every
            // later kill this raid.
            _completedContractId = active.Id; // report on extract

            if (RaidAirdrop.Active && RaidAirdrop.MapMatches(InRaidProgressTracker.Location))
            {
                // Drop where the crew actually is, when the hold zone knows it.
                if (_holdZoneActive && HoldZoneBridge.TryGetCrewCentroid(out var meetPoint))
                    RaidAirdrop.Set(RaidAirdrop.Map, meetPoint.x, meetPoint.y, meetPoint.z);
                var dropPoint = new Vector3(RaidAirdrop.X, RaidAirdrop.Y, RaidAirdrop.Z);

                // Announce the inbound drop and mark the point with a flare.
                var relayed = AirdropRelay.Relay?.Invoke(dropPoint, RaidAirdrop.Map) == true;
                // With neither a relay nor permission to change the raid world, no crate can
                // arrive, so the plain completion is shown instead of a supply-inbound toast.
                if (relayed || FikaCompat.CanMutateRaidWorld)
                {
                    _notifs.PushSupplyInbound(active.Name);
                    SignalFlare.Launch(dropPoint);
                    // When relayed, the relay reports the landing, so no local summon is started;
                    // a local summon here would drop a second crate.
                    if (relayed) RaidAirdrop.BeginLandingWatch(active.Name); // the relay reports actual arrival
                    else StartCoroutine(SummonSupplyDrop(active.Name));
                }
                else
                {
                    // No drop can be summoned here: show the plain completion instead.
                    _notifs.PushContractComplete(active.Name, active.GpReward);
                }
            }
            else
            {
                _notifs.PushContractComplete(active.Name, active.GpReward);
            }
        }

        private void DrainRecordBeats()
        {
            var beats = _stateService.PendingRecordBeats;
            if (beats == null) return;
            _stateService.PendingRecordBeats = null;
            foreach (var record in beats)
            {
                // A longest-kill beat that paid nothing is already shown by the in-raid toast.
                if (record.Id == RecordIds.LongestKill && record.GpEarned <= 0) continue;
                _notifs?.PushRecordBeaten(record);
            }
        }

        /// <summary>A new longest kill this raid: toast it.</summary>
        private void OnLongestShot(int meters, int previousBest)
        {
            if (!IsInRaid()) return;
            Log.LogInfo($"[WeekendDrops] New longest kill: {meters}m (previous {previousBest}m)");
            _notifs.PushLongestShot(meters, previousBest);
        }

        /// <summary>
        /// Summons the Supply Run airdrop at the recorded point after a short delay, then watches for it landing.
        /// </summary>
        private IEnumerator SummonSupplyDrop(string name)
        {
            // The delay runs in scaled time, so it stretches or stops if the game's time scale
            // changes.
            yield return new WaitForSeconds(3f);
            AirdropSummon.Trigger(new Vector3(RaidAirdrop.X, RaidAirdrop.Y, RaidAirdrop.Z));
            RaidAirdrop.BeginLandingWatch(name);
        }

        private void OnInRaidKill(string[] affectedTypes)
        {
            if (!IsInRaid()) return;
            // The widget slides in only when a kill touched a challenge not already past its
            // target.
            if (_autoShowWidget.Value && KillAdvancedSomething(affectedTypes)) _widget.ShowAuto();

            // A kill can push an in-progress challenge over its target in-raid (before the server
            // confirms at extract). Notify now.
            CheckLiveCompletions(_stateService.State?.Challenges,
                (c, live) => _notifs.PushChallengeComplete(new ChallengeDto
                {
                    Id = c.Id,
                    Type = c.Type,
                    Description = c.Description,
                    Current = live,
                    Target = c.Target,
                    Completed = true
                }));

            // Daily challenges too; the server still decides payout at extract.
            CheckLiveCompletions(_stateService.DailyState?.Challenges,
                (c, live) =>
                {
                    _notifs.PushDailyComplete(c.Description, c.GpReward);
                    // Count daily rewards toward this raid's GP.
                    Integration.RaidGpLedger.ChallengeGpThisRaid += c.GpReward;
                });
        }

        private bool KillAdvancedSomething(string[] affectedTypes)
        {
            foreach (var t in affectedTypes)
            {
                if (HasPendingOfType(_stateService.State?.Challenges, t)) return true;
                if (HasPendingOfType(_stateService.DailyState?.Challenges, t)) return true;
            }
            return false;
        }

        private static bool HasPendingOfType(IEnumerable<IChallengeProgress> list, string type)
        {
            if (list == null) return false;
            foreach (var c in list)
            {
                if (c == null) continue;
                if (c.Type != type) continue;
                if (c.Target <= 0) continue;
                // Skip challenges already past their target.
                if (c.Current + InRaidProgressTracker.DeltaFor(c) > c.Target) continue;
                return true;
            }
            return false;
        }

        private void CheckLiveCompletions<T>(IEnumerable<T> list, Action<T, int> onComplete)
            where T : IChallengeProgress
        {
            if (list == null) return;
            foreach (var c in list)
            {
                if (c == null) continue;
                if (c.Target <= 0) continue;
                // Each challenge notifies at most once per raid, because _liveCompleted is checked
                // before and filled on completion.
                if (_liveCompleted.Contains(c.Id)) continue;
                var live = c.Current + InRaidProgressTracker.DeltaFor(c);
                if (live >= c.Target)
                {
                    _liveCompleted.Add(c.Id);
                    onComplete(c, live);
                }
            }
        }

        // Challenges already complete at raid start are marked, so they never notify again this raid.
        private void SeedCompleted(IEnumerable<IChallengeProgress> list)
        {
            if (list == null) return;
            foreach (var c in list)
                if (c != null && c.Completed) _liveCompleted.Add(c.Id);
        }

        private IEnumerator DebugActionCoroutine(string action)
        {
            // testnotif:* fires a notification locally with a canned payload - no server,
            // no persisted state. Used for UI/sound testing.
            if (action != null && action.StartsWith("testnotif"))
            {
                if (action == "testnotif:daily")
                {
                    var d = _stateService.DailyState?.Challenges?.FirstOrDefault();
                    _notifs.PushDailyComplete(d?.Description ?? "Stash 3 found items", d?.GpReward ?? 45);
                }
                else if (action == "testnotif:contract")
                {
                    var c = _stateService.ContractsState?.Contracts?.FirstOrDefault();
                    _notifs.PushContractComplete(c?.Name ?? "Bounty: Reshala", c?.GpReward ?? 2500);
                }
                else if (action == "testnotif:gift")
                {
                    _notifs.PushGiftReceived("Nikita", 1500);
                }
                else if (action == "testnotif:prestige")
                {
                    // The set-completion fanfare, exactly as the collection panel plays it.
                    _ceremony.PlayPrestige(24, 6, 9600);
                }
                else if (action == "testnotif:trophy")
                {
                    var t = _stateService.DailyState?.ShopItems?.FirstOrDefault(s => s.Trophy);
                    _ceremony.Play(t?.Name ?? "Gamma Secure Container",
                        t?.TemplateId ?? "5857a8bc2459772bad15db29", t?.GpCost ?? 15000);
                }
                else
                {
                    var w = _stateService.State?.Challenges?.FirstOrDefault();
                    if (w == null)
                    {
                        w = new ChallengeDto { Description = "Kill 5 Scavs", Current = 5, Target = 5, Completed = true };
                    }
                    _notifs.PushChallengeComplete(w);
                }
                yield break;
            }

            var task = _stateService.DebugActionAsync(action);
            while (!task.IsCompleted) yield return null;
            if (task.Result)
                Log.LogInfo($"[WeekendDrops] Debug action '{action}' applied");
            else
                Log.LogWarning($"[WeekendDrops] Debug action '{action}' rejected (debugMode off?)");

            // State wiped: the panel's seen-unlock / shown-completion tracking
            // has to clear in lockstep, or tiers it already saw/animated never animate again.
            if (task.Result && action != null && action.StartsWith("reset"))
                _panel.ResetReachedTracking();

            // Re-fetch so the overlay reflects the new reset state immediately.
            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator ClaimTierCoroutine(int threshold)
        {
            var task = _stateService.ClaimTierAsync(threshold);
            while (!task.IsCompleted) yield return null;

            if (task.Result)
                Log.LogInfo($"[WeekendDrops] Claimed tier requiring {threshold} challenges");
            else
                Log.LogWarning($"[WeekendDrops] Tier claim ({threshold}) was rejected by the server");

            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator ClaimDailyCoroutine(string challengeId)
        {
            var task = _stateService.ClaimDailyRewardAsync(challengeId);
            while (!task.IsCompleted) yield return null;
            NativeAudio.RewardTask(task);
            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator AcceptContractCoroutine(string contractId)
        {
            var task = _stateService.AcceptContractAsync(contractId);
            while (!task.IsCompleted) yield return null;
            if (task.Result != "ok")
            {
                Log.LogWarning($"[WeekendDrops] Accept contract '{contractId}' not completed: {task.Result ?? "no response"}");
            }
            yield return StartCoroutine(FetchCoroutine());
            // The dialog is picked after the refresh, from the first active contract that has
            // dialog text.
            if (task.Result == "ok")
            {
                // After the refresh, show the meet-up dialog of the now active contract.
                var cs = _stateService.ContractsState;
                var c = cs?.Contracts?.FirstOrDefault(x => x.Active && !string.IsNullOrEmpty(x.Dialog));
                if (c != null)
                    _panel.ShowContractDialog(c.DialogSpeaker, c.Dialog, c.Map);
            }
        }

        private IEnumerator AbandonContractCoroutine()
        {
            var task = _stateService.AbandonContractAsync();
            while (!task.IsCompleted) yield return null;
            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator ClaimDailyBonusCoroutine()
        {
            var task = _stateService.ClaimDailyBonusAsync();
            while (!task.IsCompleted) yield return null;
            var ok = task.Result;
            NativeAudio.RewardResult(ok);
            if (ok) Log.LogInfo("[WeekendDrops] Claimed complete-all daily bonus");
            else Log.LogWarning("[WeekendDrops] Daily bonus claim was rejected by the server");
            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator BuyItemCoroutine(string itemId)
        {
            // The item is looked up before buying, because the refresh afterwards may drop it from
            // the shop list.
            var item = _stateService.DailyState?.ShopItems?.FirstOrDefault(s => s.Id == itemId);
            var task = _stateService.BuyShopItemAsync(itemId);
            while (!task.IsCompleted) yield return null;

            var result = task.Result;
            switch (result)
            {
                case "ok":
                    if (item != null)
                    {
                        if (item.Trophy)
                        {
                            _ceremony.Play(item.Name, item.TemplateId, item.GpCost);
                        }
                        else
                        {
                            _notifs.PushShopPurchase(item.Name, item.GpCost, item.TemplateId);
                        }
                    }
                    break;

                default:
                    Log.LogWarning($"[WeekendDrops] Buy '{itemId}' not completed: {result ?? "no response"}");
                    break;
            }

            yield return StartCoroutine(FetchCoroutine());
        }

        private IEnumerator TradeInCoroutine(string barterId)
        {
            var item = _stateService.DailyState?.ShopItems?.FirstOrDefault(s => s.Id == barterId);
            if (item == null || !item.IsBarter)
            {
                Log.LogWarning($"[WeekendDrops] Trade-in '{barterId}': no such barter entry");
                yield break;
            }

            var consumed = false;
            // The barter items leave the stash before the server hears of the trade, so a failed
            // take never claims a reward.
            yield return StartCoroutine(ItemBarter.Consume(item.BarterCost, ok => consumed = ok));

            // The items could not be taken: the server never hears of it and nothing is claimed.
            if (!consumed)
            {
                _notifs.PushTradeInFailed();
                yield return StartCoroutine(FetchCoroutine());
                yield break;
            }

            var task = _stateService.TradeInAsync(barterId);
            while (!task.IsCompleted) yield return null;

            if (task.Result == "ok")
            {
                _notifs.PushTradeIn(item.Name, item.TemplateId);
            }
            else
            {
                Log.LogWarning($"[WeekendDrops] Trade-in '{barterId}' server result: {task.Result ?? "no response"}");
            }

            yield return StartCoroutine(FetchCoroutine());
        }

        // True once the app menu is plausibly rendered: after the first raid, or once the startup
        // grace period has passed.
        private bool IsMenuReady()
        {
            if (_menuReady) return true;
            // Before the grace period ends the menu may not be rendered yet; once passed,
            // readiness is latched for good.
            if (Time.unscaledTime - _startupTime < MenuStartupGrace) return false;
            _menuReady = true;
            return true;
        }

        // RaidStatus is the single gate for being in a raid.
        private static bool IsInRaid() => RaidStatus.IsInRaid;

        // Is EFT's main menu on screen right now (not the post-raid results screen)?
        private static bool IsMainMenuVisible()
        {
            var menu = UnityEngine.Object.FindObjectOfType<MenuScreen>();
            if (menu == null || !menu.gameObject.activeInHierarchy) return false;
            // The results screen sits on an active MenuScreen too; while it is up the player does not see the menu.
            return UnityEngine.Object.FindObjectOfType<SessionResultExitStatus>() == null;
        }

        // Disables the game's UI raycasters while our panel is open, so clicks don't reach the menu behind it.
        private void DisableEftRaycasters()
        {
            // Only raycasters this call switched off are recorded, so RestoreEftRaycasters does not
            // enable ones that were off before.
            _hiddenRaycasters.Clear();
            foreach (var rc in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.GraphicRaycaster>())
            {
                if (rc.enabled)
                {
                    rc.enabled = false;
                    _hiddenRaycasters.Add(rc);
                }
            }
        }

        private void RestoreEftRaycasters()
        {
            // Returning on an empty list leaves _panelWasVisible as it is.
            if (_hiddenRaycasters.Count == 0) return;
            foreach (var rc in _hiddenRaycasters)
            {
                // Raycasters destroyed while hidden, by a scene change for example, compare equal
                // to null in Unity and are skipped.
                if (rc != null) rc.enabled = true;
            }
            _hiddenRaycasters.Clear();
            // Restoring here can happen outside the visibility check, so clearing the flag lets
            // the next frame detect the panel as newly shown.
            _panelWasVisible = false; // ensure next cycle re-detects the panel being shown
        }
    }
}
