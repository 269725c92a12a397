/*
 * Queues toast notifications and draws them each IMGUI pass as a stack of panels that slide in
 * from the right edge, hold, and slide out. Each public Push method fills one Notif record with a
 * flag, glyph, text, bar range and birth time, appends it to the queue and plays a sound. Draw
 * walks the queue every frame, removes expired entries, and derives position, scale pop and bar
 * fill from each entry's age. It then hands the entry to the renderer picked by its flags.
 * Textures and styles are built lazily on the first Draw that has something to show, and rebuilt
 * if the textures are destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProjectBrainiac.WeekendTextLayout;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI;

public class NotificationOverlay
{
    /// <summary>
    /// One queued toast. The first true flag in the order IsPurchase, IsContract, IsGift, IsClaim
    /// picks the renderer in Draw; with none set DrawNotif is used, and there IsTier only swaps the
    /// amber look for the green one.
    /// </summary>
    private class Notif
    {
        public bool IsTier;
        public bool IsPurchase;
        public bool IsContract;
        public bool IsGift;
        public bool IsClaim;
        public string? Icon;          // item templateId
        public string? Glyph;         // Unicode icon for challenge/tier
        public int GpCost;            // purchase GP (negative = refund)
        public string? PriceText;     // purchase sub-line (built from gpCost if null)
        public int GpReward;          // GP reward shown on the right
        public string? Title;
        public string? Body;
        public string? Sub;           // second body line
        public float HoldOverride;    // >0 stays on screen this long instead of HoldTime
        /// <summary>
        /// Bar fraction, from 0 to 1, at the start of the slide-in; Draw animates it toward FillEnd
        /// and keeps FillEnd afterwards.
        /// </summary>
        public float FillStart;
        public float FillEnd;
        /// <summary>
        /// Birth time on Time.unscaledTime, so the age-based animation keeps running when
        /// Time.timeScale is 0.
        /// </summary>
        public float Born;
    }

    /// <summary>
    /// Oldest entry first; Push methods append at the end, and only Draw removes entries once their
    /// lifetime has passed.
    /// </summary>
    private readonly List<Notif> _queue = new();

    private static readonly Color ColBg = new(0.092f, 0.090f, 0.096f, 0.97f);
    private static readonly Color ColBgTier = new(0.082f, 0.098f, 0.082f, 0.97f);
    private static readonly Color ColBgBuy = new(0.105f, 0.090f, 0.066f, 0.97f);
    private static readonly Color ColBgContract = new(0.115f, 0.073f, 0.066f, 0.97f);
    private static readonly Color ColBgGift = new(0.110f, 0.098f, 0.062f, 0.97f);
    private static readonly Color ColBgClaim = new(0.150f, 0.113f, 0.052f, 0.98f);

    private static readonly Color ColGold = new(0.902f, 0.741f, 0.310f, 1f);
    private static readonly Color ColBounty = new(0.820f, 0.330f, 0.270f, 1f);
    private static readonly Color ColIconBg = new(0.050f, 0.050f, 0.056f, 1f);  // item-icon inset
    private static readonly Color ColAmber = new(0.804f, 0.522f, 0.196f, 1f);
    private static readonly Color ColGreen = new(0.470f, 0.660f, 0.380f, 1f);
    private static readonly Color ColText = new(0.865f, 0.865f, 0.875f, 1f);
    private static readonly Color ColBarBg = new(0.150f, 0.150f, 0.160f, 1f);
    private static readonly Color ColBarFill = new(0.804f, 0.522f, 0.196f, 1f);
    private static readonly Color ColBarDone = new(0.470f, 0.660f, 0.380f, 1f);

    /// <summary>
    /// Panel size in GUI units; StackGap is H plus 8, so stacked panels keep an 8-unit gap.
    /// </summary>
    private const float W = 310f;
    private const float H = 74f;
    private const float AccentW = 4f;
    private const float SlideInTime = 0.32f;
    /// <summary>
    /// Default hold, giving a lifetime of 0.32 + 3.5 + 0.22 = 4.04 s when HoldOverride is not
    /// positive.
    /// </summary>
    private const float HoldTime = 3.5f;
    private const float SlideOutTime = 0.22f;
    private const float StackGap = 82f;

    private GUIStyle? _titleStyle;
    private GUIStyle? _bodyStyle;
    private GUIStyle? _priceStyle;
    private GUIStyle? _glyphStyle;
    private GUIStyle? _subStyle;
    private Texture2D? _texBg;
    private Texture2D? _texBgTier;
    private Texture2D? _texBgBuy;
    private Texture2D? _texBgContract;
    private Texture2D? _texBgGift;
    private Texture2D? _texBgClaim;
    private Texture2D? _texAccent;
    private Texture2D? _texAccentTier;
    private Texture2D? _texAccentBounty;
    private Texture2D? _texAccentGift;
    private Texture2D? _texBarBg;
    private Texture2D? _texBarFill;
    private Texture2D? _texBarDone;
    private Texture2D? _texBarBounty;
    private Texture2D? _texWhite;
    private Texture2D? _texIconBg;
    private Texture2D? _texDisc;
    private Texture2D? _texRing;
    /// <summary>
    /// Set by EnsureReady once textures and styles exist; cleared again there if the textures were
    /// destroyed.
    /// </summary>
    private bool _ready;

    private void Add(Notif n)
    {
        _queue.Add(n);
    }

    public void PushChallengeComplete(ChallengeDto c)
    {
        // FillStart is the progress before this completion: Current 3 of Target 5 gives (3 - 1) /
        // 5 = 0.4, so the bar grows from 0.4 to full. Max(Target, 1) avoids dividing by zero, and
        // Clamp01 keeps odd counts in range.
        Add(new Notif
        {
            IsTier = false,
            Glyph = "✓",
            Title = Loc.T("ui.notif.challengeComplete"),
            Body = c.Description,
            FillStart = Mathf.Clamp01((float)(c.Current - 1) / Mathf.Max(c.Target, 1)),
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestUpdated", "TaskMarkerFound", "ButtonClick" });
    }

    // Daily challenge completion.
    public void PushDailyComplete(string description, int gpReward)
    {
        Add(new Notif
        {
            IsTier = false,
            Glyph = "✓",
            Title = Loc.T("ui.notif.dailyComplete"),
            Body = gpReward > 0 ? Loc.T("ui.notif.dailyBody", description, gpReward) : description,
            FillStart = 0.60f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestUpdated", "TaskMarkerFound", "ButtonClick" });
    }

    public void PushShopPurchase(string itemName, int gpCost, string? templateId)
    {
        // DrawPurchase draws no progress bar, so the fill range has no visible effect here; GpCost
        // feeds the price line because PriceText stays null.
        Add(new Notif
        {
            IsTier = false,
            IsPurchase = true,
            Icon = templateId,
            Title = Loc.T("ui.notif.purchased"),
            Body = itemName,
            GpCost = gpCost,
            FillStart = 0f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "InsuranceItemReturnedToStash", "ButtonClick", "Ready" });
    }

    // Keycard/barter exchange confirmed by the server.
    public void PushTradeIn(string itemName, string? templateId)
    {
        // Reuses the purchase layout. Setting PriceText replaces the GP-cost line, so GpCost is
        // left at 0.
        Add(new Notif
        {
            IsPurchase = true,
            Icon = templateId,
            Title = Loc.T("ui.notif.tradeComplete"),
            Body = itemName,
            PriceText = Loc.T("ui.notif.redeemed"),
            FillStart = 0f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "InsuranceItemReturnedToStash", "ButtonClick", "Ready" });
    }

    public void PushTradeInFailed()
    {
        Add(new Notif
        {
            IsTier = false,
            Glyph = "○",
            Title = Loc.T("ui.notif.tradeFailed"),
            Body = Loc.T("ui.notif.tradeFailedBody"),
            FillStart = 0.5f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "ErrorMessage", "ButtonClick" });
    }

    // Manual GP deposit confirmed by the server.
    public void PushGpDeposited(int amount)
    {
        // Zero or negative amounts switch both title and body to the nothing-to-deposit texts.
        var some = amount > 0;
        Add(new Notif
        {
            IsTier = false,
            Glyph = "◈",
            Title = Loc.T(some ? "ui.notif.gpDeposited" : "ui.notif.nothingToDeposit"),
            Body = some ? Loc.T("ui.notif.gpDepositedBody", amount.ToString("N0")) : Loc.T("ui.notif.nothingToDepositBody"),
            FillStart = 0.5f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "InsuranceItemReturnedToStash", "ButtonClick", "Ready" });
    }

    // A bounty (contract) was completed → GP reward earned.
    public void PushContractComplete(string name, int gpReward)
    {
        // IsContract routes this to DrawContract, which shows GpReward as a right-hand pill only
        // when it is positive.
        Add(new Notif
        {
            IsContract = true,
            Glyph = "◎",
            Title = Loc.T("ui.notif.bountyComplete"),
            Body = string.IsNullOrEmpty(name) ? Loc.T("ui.notif.contractComplete") : name,
            GpReward = gpReward,
            FillStart = 0.25f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
    }

    // A supply pack was accepted and is inbound — lands shortly.
    public void PushSupplyInbound(string name)
    {
        Add(new Notif
        {
            IsTier = false,
            Glyph = "▼",
            Title = Loc.T("ui.notif.supplyInbound"),
            Body = string.IsNullOrEmpty(name) ? Loc.T("ui.notif.supplyInboundBody") : name,
            FillStart = 0.5f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
    }

    // New personal longest shot.
    public void PushLongestShot(int meters, int previousBest)
    {
        // FillStart equals FillEnd, so the bar is full from the first frame and does not animate.
        Add(new Notif
        {
            IsTier = false,
            Glyph = "◎",
            Title = Loc.T("ui.notif.longestShot", meters.ToString("N0")),
            Body = previousBest > 0 ? Loc.T("ui.notif.longestShotBeat", previousBest.ToString("N0")) : Loc.T("ui.notif.longestShotFirst"),
            FillStart = 1f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
    }

    // A personal record was beaten (or set for the first time).
    public void PushRecordBeaten(RecordDto r)
    {
        // Current and previous values go through the same unit formatting, so both figures read
        // alike in the body.
        var value = RecordIds.Format(r.Unit, r.Value);
        Add(new Notif
        {
            IsTier = false,
            Glyph = RecordIds.Glyph(r.Id),
            Title = Loc.T("ui.notif.recordBeaten", RecordIds.Label(r.Id)),
            Body = r.Previous > 0d ? Loc.T("ui.notif.recordBeat", value, RecordIds.Format(r.Unit, r.Previous)) : Loc.T("ui.notif.recordFirst", value),
            GpReward = r.GpEarned,
            FillStart = 1f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
    }

    // A supply pack landed.
    public void PushSupplyLanded(string name)
    {
        Add(new Notif
        {
            IsTier = false,
            Glyph = "▣",
            Title = Loc.T("ui.notif.supplyLanded"),
            Body = string.IsNullOrEmpty(name) ? Loc.T("ui.notif.supplyLandedBody") : name,
            FillStart = 1f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
    }

    // Post-raid reminder that unclaimed tier rewards await in the drop panel.
    public void PushClaimReminder(int dailyCount, int weeklyCount)
    {
        string body;
        // Counts pick the text: both positive gives the combined line, and a lone count picks
        // singular for 1 and plural otherwise. When both are 0 the last branch runs and uses the
        // weekly plural key with 0.
        if (dailyCount > 0 && weeklyCount > 0)
        {
            body = Loc.T("ui.notif.claimBoth", dailyCount, weeklyCount);
        }
        else if (dailyCount > 0)
        {
            body = Loc.T(dailyCount == 1 ? "ui.notif.claimDailyOne" : "ui.notif.claimDailyMany", dailyCount);
        }
        else
        {
            body = Loc.T(weeklyCount == 1 ? "ui.notif.claimWeeklyOne" : "ui.notif.claimWeeklyMany", weeklyCount);
        }

        // IsClaim routes to DrawClaim. HoldOverride 9 keeps it up for 0.32 + 9 + 0.22 = 9.54 s in
        // total.
        Add(new Notif
        {
            IsClaim = true,
            Glyph = "◈",
            Title = Loc.T("ui.notif.rewardsWaiting"),
            Body = body,
            Sub = Loc.T("ui.notif.rewardsWaitingSub"),
            HoldOverride = 9f,
            FillStart = 0f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "AchievementCompleted", "QuestCompleted", "QuestFinished", "ButtonClick" });
    }

    // A community reward modifier just went live. Same banner as the claim reminder.
    public void PushModifierActive(string name, string description, string rate)
    {
        // The rate string goes in Sub, so the renderer moves the body up to y+28 and adds the
        // italic third line at y+45.
        Add(new Notif
        {
            IsClaim = true,
            Glyph = "★",
            Title = string.IsNullOrEmpty(name) ? Loc.T("ui.notif.modifierActive") : name,
            Body = description ?? "",
            Sub = rate,
            HoldOverride = 9f,
            FillStart = 0f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "AchievementCompleted", "QuestCompleted", "QuestFinished", "ButtonClick" });
    }

    // Incoming intel line from a contact, shown as a contract-style toast.
    public void PushContractIntel(string? speaker, string line)
    {
        // IsContract sends this to DrawContract, which draws the reticle in the icon box and holds
        // the toast for 6 s.
        Add(new Notif
        {
            IsContract = true,
            Glyph = "!",
            Title = string.IsNullOrEmpty(speaker) ? Loc.T("ui.notif.incomingIntel") : speaker,
            Body = line ?? "",
            HoldOverride = 6f,
            FillStart = 1f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestUpdated", "TaskMarkerFound", "ButtonClick" });
    }

    public void PushGiftReceived(string fromNickname, int amount)
    {
        Add(new Notif
        {
            IsGift = true,
            Glyph = "◈",
            Title = Loc.T("ui.notif.giftReceived"),
            Body = string.IsNullOrEmpty(fromNickname) ? Loc.T("ui.notif.giftFromAnon") : Loc.T("ui.notif.giftFrom", fromNickname),
            GpReward = amount,
            HoldOverride = 5f,
            FillStart = 0.2f,
            FillEnd = 1f,
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "InsuranceItemReturnedToStash", "QuestTurnedIn", "Ready" });
    }

    public void PushTierClaimed(int required, int totalChallenges)
    {
        Add(new Notif
        {
            IsTier = true,
            Glyph = "◆",
            Title = Loc.T("ui.notif.dropUnlocked"),
            Body = Loc.T("ui.notif.dropUnlockedBody", required, totalChallenges),
            FillStart = Mathf.Clamp01((float)(required - 1) / Mathf.Max(totalChallenges, 1)),
            FillEnd = Mathf.Clamp01((float)required / Mathf.Max(totalChallenges, 1)),
            Born = Time.unscaledTime
        });
        SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
    }

    /// <summary>
    /// Must run during an OnGUI pass, since it issues IMGUI calls. Returning early on an empty
    /// queue also delays texture creation until the first toast.
    /// </summary>
    public void Draw()
    {
        if (_queue.Count == 0) return;
        EnsureReady();

        var now = Time.unscaledTime;
        // Sliding stack anchored bottom-right — top offset derived from the
        // shared UIScale edge so it stays on-canvas across aspect ratios.
        var slideTarget = UIScale.VW - W - 10;
        var offScreenX = UIScale.VW + 10;
        var topY = UIScale.VH - H - 14;

        // Walk backwards so expired entries can be removed in place
        for (var i = _queue.Count - 1; i >= 0; i--)
        {
            var n = _queue[i];
            var age = now - n.Born;
            // The lifetime is recomputed every frame from the entry's own hold, so toasts with
            // different holds can expire out of queue order.
            var hold = n.HoldOverride > 0f ? n.HoldOverride : HoldTime;
            var total = SlideInTime + hold + SlideOutTime;

            if (age >= total)
            {
                _queue.RemoveAt(i);
                continue;
            }

            // X position
            float x;
            // LerpUnclamped lets EaseOutBack's overshoot carry the panel about 10% past its
            // resting x (the curve reaches about 1.099 at t = 0.6) before it settles.
            if (age < SlideInTime)
                x = Mathf.LerpUnclamped(offScreenX, slideTarget, EaseOutBack(age / SlideInTime));
            else if (age < SlideInTime + hold)
                x = slideTarget;
            else
            {
                // t runs 0 to 1 over the slide-out. The cubic EaseIn starts slowly and speeds up
                // as the panel leaves.
                var t = (age - SlideInTime - hold) / SlideOutTime;
                x = Mathf.Lerp(slideTarget, offScreenX, EaseIn(t));
            }

            var y = topY - (_queue.Count - 1 - i) * StackGap;

            // Bar fill animation: fills during slide-in
            var barFill = age < SlideInTime
                ? Mathf.Lerp(n.FillStart, n.FillEnd, EaseOutBack(age / SlideInTime))
                : n.FillEnd;

            // Entry scale pop: grow 90→100% on centre during the slide-in.
            var pop = age < SlideInTime ? Mathf.Lerp(0.9f, 1f, EaseOutBack(age / SlideInTime)) : 1f;
            // ScaleAroundPivot multiplies into GUI.matrix, so the saved matrix must be restored
            // after each toast. Otherwise the scales would compound across the stack.
            var prevMatrix = GUI.matrix;
            // The pivot is the panel centre, so the 0.9-to-1 pop grows evenly in all directions
            // instead of from the top-left corner.
            GUIUtility.ScaleAroundPivot(new Vector2(pop, pop), new Vector2(x + W / 2f, y + H / 2f));

            if (n.IsPurchase)
                DrawPurchase(n, x, y, age);
            else if (n.IsContract)
                DrawContract(n, x, y, barFill, age);
            else if (n.IsGift)
                DrawGift(n, x, y, barFill, age);
            else if (n.IsClaim)
                DrawClaim(n, x, y, barFill, age);
            else
                DrawNotif(n, x, y, barFill, age);

            GUI.matrix = prevMatrix;
        }
    }

    /// <summary>
    /// Default layout used for challenge, daily, deposit, supply, record and tier toasts: glyph
    /// medallion, title, body, optional sub line and a bottom bar. Tier entries use green textures
    /// and the done-colour bar; all others use amber.
    /// </summary>
    private void DrawNotif(Notif n, float x, float y, float barFill, float age)
    {
        var accent = n.IsTier ? ColGreen : ColAmber;

        // Background (medal-progress toast panel)
        GUI.DrawTexture(new Rect(x, y, W, H), n.IsTier ? _texBgTier! : _texBg!);

        // Left accent bar
        GUI.DrawTexture(new Rect(x, y, AccentW, H), n.IsTier ? _texAccentTier! : _texAccent!);

        // Top accent line
        GUI.DrawTexture(new Rect(x, y, W, 2), n.IsTier ? _texAccentTier! : _texAccent!);

        // Border
        DrawBorder(x, y, W, H, new Color(accent.r, accent.g, accent.b, 0.55f));

        // Icon box — medallion bezel ring + faint backing disc
        const float iconPad = 13f;
        // With AccentW 4 and iconPad 13 the icon box starts 17 units into the panel. The text
        // block below then starts at 17 + 32 + 13 = 62 and is 310 - 62 - 12 = 236 wide.
        var iconX = x + AccentW + iconPad;
        var iconY = y + 12f;
        // Drawn before the disc and ring so the ping stays behind the medallion.
        DrawMedallionPing(iconX + 16f, iconY + 16f, 32f, accent, age);
        // The 1x1-free disc and ring textures are white shapes that take their colour from
        // GUI.color, so it is set before each draw and reset to white afterwards.
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.18f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texDisc!);
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.9f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texRing!);
        GUI.color = Color.white;
        GUI.contentColor = accent;
        TextLayout.Label(new Rect(iconX, iconY - 1, 32, 32), n.Glyph ?? "", _glyphStyle!);
        GUI.contentColor = Color.white;

        // Text block
        var textX = iconX + 32 + iconPad;
        var textW = x + W - textX - 12;

        // Title
        GUI.contentColor = accent;
        TextLayout.Label(new Rect(textX, y + 13, textW, 17), n.Title!, _titleStyle!);

        GUI.contentColor = ColText;
        var hasSub = !string.IsNullOrEmpty(n.Sub);
        // Without a sub line the body drops 3 units to sit more centrally in the panel.
        TextLayout.Label(new Rect(textX, y + (hasSub ? 28 : 31), textW, 16), n.Body!, _bodyStyle!);

        if (hasSub)
        {
            GUI.contentColor = new Color(accent.r, accent.g, accent.b, 0.85f);
            TextLayout.Label(new Rect(textX, y + 45, textW, 14), n.Sub!, _subStyle!);
        }

        // Progress bar
        var barY = y + H - 9;
        GUI.DrawTexture(new Rect(x + AccentW, barY, W - AccentW, 4), _texBarBg!);
        // Skips the fill draw at zero, so an empty bar shows only its background.
        if (barFill > 0f)
            GUI.DrawTexture(new Rect(x + AccentW, barY, (W - AccentW) * barFill, 4),
                n.IsTier ? _texBarDone! : _texBarFill!);

        GUI.contentColor = Color.white;

        DrawShine(x, y, age);
    }

    // Post-raid claim reminder. Warm, ambient — it lingers instead of flashing.
    private void DrawClaim(Notif n, float x, float y, float barFill, float age)
    {
        // Always amber, with a stronger border and ring alpha than DrawNotif (0.85 and 0.95). It
        // is used by both the claim reminder and the modifier banner.
        var accent = ColAmber;

        GUI.DrawTexture(new Rect(x, y, W, H), _texBgClaim!);
        GUI.DrawTexture(new Rect(x, y, AccentW, H), _texAccent!);
        GUI.DrawTexture(new Rect(x, y, W, 2), _texAccent!);
        DrawBorder(x, y, W, H, new Color(accent.r, accent.g, accent.b, 0.85f));

        const float iconPad = 13f;
        var iconX = x + AccentW + iconPad;
        var iconY = y + 12f;
        DrawMedallionPing(iconX + 16f, iconY + 16f, 32f, accent, age);
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.20f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texDisc!);
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.95f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texRing!);
        GUI.color = Color.white;
        GUI.contentColor = accent;
        TextLayout.Label(new Rect(iconX, iconY - 1, 32, 32), n.Glyph ?? "", _glyphStyle!);
        GUI.contentColor = Color.white;

        var textX = iconX + 32 + iconPad;
        var textW = x + W - textX - 12;

        GUI.contentColor = accent;
        TextLayout.Label(new Rect(textX, y + 13, textW, 17), n.Title!, _titleStyle!);

        GUI.contentColor = ColText;
        var hasSub = !string.IsNullOrEmpty(n.Sub);
        TextLayout.Label(new Rect(textX, y + (hasSub ? 28 : 31), textW, 16), n.Body!, _bodyStyle!);

        if (hasSub)
        {
            GUI.contentColor = new Color(accent.r, accent.g, accent.b, 0.9f);
            TextLayout.Label(new Rect(textX, y + 45, textW, 14), n.Sub!, _subStyle!);
        }

        var barY = y + H - 9;
        GUI.DrawTexture(new Rect(x + AccentW, barY, W - AccentW, 4), _texBarBg!);
        if (barFill > 0f)
            GUI.DrawTexture(new Rect(x + AccentW, barY, (W - AccentW) * barFill, 4), _texBarFill!);

        GUI.contentColor = Color.white;

        DrawShine(x, y, age);
    }

    /// <summary>
    /// Bounty-red layout. The icon box holds the reticle instead of the glyph text, and a positive
    /// GpReward adds a green pill at the right.
    /// </summary>
    private void DrawContract(Notif n, float x, float y, float barFill, float age)
    {
        var accent = ColBounty;

        GUI.DrawTexture(new Rect(x, y, W, H), _texBgContract!);
        GUI.DrawTexture(new Rect(x, y, AccentW, H), _texAccentBounty!);
        GUI.DrawTexture(new Rect(x, y, W, 2), _texAccentBounty!);
        DrawBorder(x, y, W, H, new Color(accent.r, accent.g, accent.b, 0.6f));

        const float iconPad = 13f;
        var iconX = x + AccentW + iconPad;
        var iconY = y + 12f;
        DrawMedallionPing(iconX + 16f, iconY + 16f, 32f, accent, age);
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.16f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texDisc!);
        GUI.color = Color.white;
        // The reticle is scaled to 0.92 of the 32-unit box, so its ring sits just inside the disc.
        DrawReticle(iconX + 16f, iconY + 16f, 32f * 0.92f, accent);

        var textX = iconX + 32 + iconPad;
        var textW = x + W - textX - 12;

        GUI.contentColor = accent;
        TextLayout.Label(new Rect(textX, y + 13, textW, 17), n.Title!, _titleStyle!);

        GUI.contentColor = ColText;
        // The body is narrowed by 72 only when the pill is drawn, so the text stops before the
        // pill's 68-wide rect at x + W - 80.
        TextLayout.Label(new Rect(textX, y + 31, textW - (n.GpReward > 0 ? 72f : 0f), 16), n.Body!, _bodyStyle!);

        // GP reward pill (right side)
        if (n.GpReward > 0)
        {
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(x + W - 80, y + 30, 68, 18), Loc.T("ui.gpPlus", n.GpReward.ToString("N0")), _priceStyle!);
        }

        GUI.contentColor = Color.white;

        var barY = y + H - 9;
        GUI.DrawTexture(new Rect(x + AccentW, barY, W - AccentW, 4), _texBarBg!);
        if (barFill > 0f)
            GUI.DrawTexture(new Rect(x + AccentW, barY, (W - AccentW) * barFill, 4), _texBarBounty!);

        GUI.contentColor = Color.white;

        DrawShine(x, y, age);
    }

    /// <summary>
    /// Gold variant of DrawNotif with the contract-style reward pill. Both the accent strips and
    /// the bar fill use the gold accent texture.
    /// </summary>
    private void DrawGift(Notif n, float x, float y, float barFill, float age)
    {
        var accent = ColGold;

        GUI.DrawTexture(new Rect(x, y, W, H), _texBgGift!);
        GUI.DrawTexture(new Rect(x, y, AccentW, H), _texAccentGift!);
        GUI.DrawTexture(new Rect(x, y, W, 2), _texAccentGift!);
        DrawBorder(x, y, W, H, new Color(accent.r, accent.g, accent.b, 0.6f));

        const float iconPad = 13f;
        var iconX = x + AccentW + iconPad;
        var iconY = y + 12f;
        DrawMedallionPing(iconX + 16f, iconY + 16f, 32f, accent, age);
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.18f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texDisc!);
        GUI.color = new Color(accent.r, accent.g, accent.b, 0.9f);
        GUI.DrawTexture(new Rect(iconX, iconY, 32, 32), _texRing!);
        GUI.color = Color.white;
        GUI.contentColor = accent;
        TextLayout.Label(new Rect(iconX, iconY - 1, 32, 32), n.Glyph ?? "", _glyphStyle!);
        GUI.contentColor = Color.white;

        var textX = iconX + 32 + iconPad;
        var textW = x + W - textX - 12;

        GUI.contentColor = accent;
        TextLayout.Label(new Rect(textX, y + 13, textW, 17), n.Title!, _titleStyle!);

        GUI.contentColor = ColText;
        // Same narrowing as DrawContract but with a wider pill: 78 units are reserved for a
        // 74-wide rect at x + W - 86.
        TextLayout.Label(new Rect(textX, y + 31, textW - (n.GpReward > 0 ? 78f : 0f), 16), n.Body!, _bodyStyle!);

        if (n.GpReward > 0)
        {
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(x + W - 86, y + 30, 74, 18), Loc.T("ui.gpPlus", n.GpReward.ToString("N0")), _priceStyle!);
        }

        GUI.contentColor = Color.white;

        var barY = y + H - 9;
        GUI.DrawTexture(new Rect(x + AccentW, barY, W - AccentW, 4), _texBarBg!);
        if (barFill > 0f)
            GUI.DrawTexture(new Rect(x + AccentW, barY, (W - AccentW) * barFill, 4), _texAccentGift!);

        GUI.contentColor = Color.white;

        DrawShine(x, y, age);
    }

    /// <summary>Four-terminal reticle on an accent ring, centred at (cx, cy).</summary>
    private void DrawReticle(float cx, float cy, float size, Color col)
    {
        // For size 29.44 the dot is about 4.7 across. Each arm starts 0.64 × 14.72 ≈ 9.4 from the
        // centre, runs about 5.9 long and is 1.6 thick, so the arms reach about 15.3 and cross the
        // ring.
        var half = size * 0.5f;
        GUI.color = new Color(col.r, col.g, col.b, 0.95f);
        GUI.DrawTexture(new Rect(cx - half, cy - half, size, size), _texRing!);
        var dotD = size * 0.16f;
        GUI.DrawTexture(new Rect(cx - dotD * 0.5f, cy - dotD * 0.5f, dotD, dotD), _texDisc!);
        var arm = half * 0.64f;
        var alen = half * 0.40f;
        GUI.DrawTexture(new Rect(cx - 0.8f, cy - arm - alen, 1.6f, alen), _texWhite!);
        GUI.DrawTexture(new Rect(cx - 0.8f, cy + arm, 1.6f, alen), _texWhite!);
        GUI.DrawTexture(new Rect(cx - arm - alen, cy - 0.8f, alen, 1.6f), _texWhite!);
        GUI.DrawTexture(new Rect(cx + arm, cy - 0.8f, alen, 1.6f), _texWhite!);
        GUI.color = Color.white;
    }

    /// <summary>One-shot glow ping behind the medallion: a ring that blooms
    /// outward from the disc and fades (~0.5s after slide-in).</summary>
    private void DrawMedallionPing(float cx, float cy, float baseDisc, Color accent, float age)
    {
        const float start = SlideInTime;
        const float dur = 0.5f;
        // t spans 0.5 s starting when the slide-in ends; outside that window nothing is drawn.
        var t = (age - start) / dur;
        if (t < 0f || t > 1f) return;
        // e falls from 1 to 0 as t rises. At t = 0.5, e = 0.125, the diameter is 32 × (0.9 + 1.2 ×
        // 0.875) = 62.4 and the alpha is about 0.07. At the end the ring is 67.2 wide and
        // invisible.
        var e = EaseIn(1f - t);
        var d = baseDisc * Mathf.Lerp(0.9f, 2.1f, 1f - e);
        var a = 0.55f * e;
        GUI.color = new Color(accent.r, accent.g, accent.b, a);
        GUI.DrawTexture(new Rect(cx - d * 0.5f, cy - d * 0.5f, d, d), _texRing!);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Four 1-unit lines made by tinting the white texture; the bottom and right lines sit inside
    /// the rect.
    /// </summary>
    private void DrawBorder(float x, float y, float w, float h, Color c)
    {
        GUI.color = c;
        GUI.DrawTexture(new Rect(x, y, w, 1), _texWhite!);
        GUI.DrawTexture(new Rect(x, y + h - 1, w, 1), _texWhite!);
        GUI.DrawTexture(new Rect(x, y, 1, h), _texWhite!);
        GUI.DrawTexture(new Rect(x + w - 1, y, 1, h), _texWhite!);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Purchase layout: a 50-unit item icon in a 54-unit inset with an amber outline, then title,
    /// item name and a large price line. It takes no bar fill, so no progress bar is drawn.
    /// </summary>
    private void DrawPurchase(Notif n, float x, float y, float age)
    {
        const float iconPad = 10f;

        // Background (purchase toast panel)
        GUI.DrawTexture(new Rect(x, y, W, H), _texBgBuy!);

        // Left accent + top accent + border
        GUI.DrawTexture(new Rect(x, y, AccentW, H), _texAccent!);
        GUI.DrawTexture(new Rect(x, y, W, 2), _texAccent!);
        DrawBorder(x, y, W, H, new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.55f));

        // Icon box (subtle border) — same look as market/drop panel,
        // drawn via WdItemIconCache.
        var iconX = x + AccentW + iconPad;
        var iconY = y + 12f;
        GUI.DrawTexture(new Rect(iconX - 2, iconY - 2, 54, 54), _texIconBg!);
        // With no template id only the dark inset and its outline are drawn. Otherwise the cache
        // is asked for the icon every frame before the draw.
        if (!string.IsNullOrEmpty(n.Icon))
        {
            WdItemIconCache.Request(n.Icon);
            WdItemIconCache.Draw(new Rect(iconX, iconY, 50, 50), WdItemIconCache.Get(n.Icon), Color.white);
        }
        GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.5f);
        GUI.DrawTexture(new Rect(iconX - 2, iconY - 2, 54, 1), _texWhite!);
        GUI.DrawTexture(new Rect(iconX - 2, iconY + 50 + 1, 54, 1), _texWhite!);
        GUI.DrawTexture(new Rect(iconX - 2, iconY - 2, 1, 54), _texWhite!);
        GUI.DrawTexture(new Rect(iconX + 50 + 1, iconY - 2, 1, 54), _texWhite!);
        GUI.color = Color.white;

        // Text block
        var textX = iconX + 50 + iconPad;
        var textW = x + W - textX - 12;

        // Title
        GUI.contentColor = ColAmber;
        TextLayout.Label(new Rect(textX, y + 9, textW, 18), n.Title!, _titleStyle!);

        // Item name
        GUI.contentColor = ColText;
        TextLayout.Label(new Rect(textX, y + 28, textW, 16), n.Body!, _bodyStyle!);

        // GP cost (big price style)
        GUI.contentColor = ColAmber;
        // PriceText wins when set, as for trade-ins; otherwise GpCost is formatted with thousands
        // separators into the minus-GP text.
        TextLayout.Label(new Rect(textX, y + 46, textW, 20), n.PriceText ?? Loc.T("ui.gpMinus", n.GpCost.ToString("N0")), _priceStyle!);

        GUI.contentColor = Color.white;

        DrawShine(x, y, age);
    }

    /// <summary>
    /// A diagonal light sweep across the panel for 0.55 s after the slide-in. Its alpha follows a
    /// sine arch that peaks at 0.22 midway.
    /// </summary>
    private void DrawShine(float x, float y, float age)
    {
        const float shineStart = SlideInTime;
        const float shineDur = 0.55f;
        var t = (age - shineStart) / shineDur;
        if (t < 0f || t > 1f) return;

        // The group clips the sweep to the panel and makes drawing coordinates local to it, which
        // is why shineX runs from -30 to W + 30.
        GUI.BeginGroup(new Rect(x, y, W, H));
        var prevMatrix = GUI.matrix;
        var shineX = Mathf.Lerp(-30f, W + 30f, t);
        GUIUtility.RotateAroundPivot(18f, new Vector2(shineX, H / 2f));
        GUI.color = new Color(1f, 1f, 1f, Mathf.Sin(t * Mathf.PI) * 0.22f);
        GUI.DrawTexture(new Rect(shineX - 9, -8, 18, H + 16), _texWhite!);
        // The matrix is restored before EndGroup so the 18° rotation does not leak into later
        // toasts.
        GUI.matrix = prevMatrix;
        GUI.color = Color.white;
        GUI.EndGroup();
    }

    /// <summary>
    /// Back-ease curve with the usual 1.70158 constant: 0 at t = 0, 1 at t = 1, overshooting above
    /// 1 in between. Input is clamped first, so ages past the window give exactly 1.
    /// </summary>
    private static float EaseOutBack(float t)
    {
        t = Mathf.Clamp01(t);
        const float c = 1.70158f;
        return 1f + (c + 1f) * Mathf.Pow(t - 1f, 3f) + c * Mathf.Pow(t - 1f, 2f);
    }

    /// <summary>
    /// Cubic ease-in, t³, on clamped input. For example, 0.5 gives 0.125.
    /// </summary>
    private static float EaseIn(float t)
    {
        t = Mathf.Clamp01(t);
        return t * t * t;
    }

    // Rebuild if the textures were destroyed (Unity's null check catches that).
    private void EnsureReady()
    {
        // Only _texBg is checked, standing in for the whole set. Clearing _ready rebuilds every
        // texture and style together.
        if (_ready && _texBg == null) _ready = false;
        if (_ready) return;
        // The flag is set before building, so a failure partway through is not retried on the next
        // frame.
        _ready = true;

        _texBg = MakeTex(ColBg);
        _texBgTier = MakeTex(ColBgTier);
        _texBgBuy = MakeTex(ColBgBuy);
        _texBgContract = MakeTex(ColBgContract);
        _texBgGift = MakeTex(ColBgGift);
        _texBgClaim = MakeTex(ColBgClaim);
        _texAccent = MakeTex(ColAmber);
        _texAccentTier = MakeTex(ColGreen);
        _texAccentBounty = MakeTex(ColBounty);
        _texAccentGift = MakeTex(ColGold);
        _texBarBg = MakeTex(ColBarBg);
        _texBarFill = MakeTex(ColBarFill);
        _texBarDone = MakeTex(ColBarDone);
        _texBarBounty = MakeTex(ColBounty);
        _texWhite = MakeTex(Color.white);
        _texIconBg = MakeTex(ColIconBg);
        _texDisc = MakeDiscTex(48);
        _texRing = MakeRingTex(48, 0.74f);

        // Every style copies Loc.SkinLabel(), so all toast text shares its font. Only size,
        // weight, wrapping and alignment change here.
        _titleStyle = new GUIStyle(Loc.SkinLabel())
        {
            fontSize = 12,
            fontStyle = FontStyle.Bold,
        };

        _bodyStyle = new GUIStyle(Loc.SkinLabel())
        {
            fontSize = 11,
            wordWrap = false,
            normal = { textColor = ColText }
        };

        // Secondary line under the body line
        _subStyle = new GUIStyle(Loc.SkinLabel())
        {
            fontSize = 10,
            fontStyle = FontStyle.Italic,
            wordWrap = false,
        };

        // GP amount line
        _priceStyle = new GUIStyle(Loc.SkinLabel())
        {
            fontSize = 13,
            fontStyle = FontStyle.Bold,
        };

        // Bold Unicode glyph in a square icon box
        _glyphStyle = new GUIStyle(Loc.SkinLabel())
        {
            fontSize = 15,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
        };
    }

    /// <summary>
    /// A 1x1 solid texture that DrawTexture stretches to any rect. Apply is needed to upload the
    /// pixel before the texture is drawn.
    /// </summary>
    private static Texture2D MakeTex(Color c)
    {
        var t = new Texture2D(1, 1);
        t.SetPixel(0, 0, c);
        t.Apply();
        return t;
    }

    // Soft-edged white disc (alpha-only shape) — used under the challenge glyph.
    private static Texture2D MakeDiscTex(int s)
    {
        var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
        // For s = 48 the centre is 23.5 and the radius 23.5. Alpha is 1 up to 22 from the centre
        // and falls to 0 at 23.5, giving a soft 1.5-pixel edge.
        var c = (s - 1) / 2f;
        var r = s / 2f - 0.5f;
        for (var y = 0; y < s; y++)
        {
            for (var x = 0; x < s; x++)
            {
                var d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((r - d) / 1.5f)));
            }
        }
        t.Apply();
        // Clamp wrapping stops edge pixels from bleeding in from the opposite side when the
        // texture is scaled.
        t.wrapMode = TextureWrapMode.Clamp;
        return t;
    }

    // Anti-aliased ring (annulus) with a gap between inner/outer edges.
    private static Texture2D MakeRingTex(int s, float innerFrac)
    {
        var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
        var c = (s - 1) / 2f;
        var r = s / 2f - 0.5f;
        // With innerFrac 0.74 and s = 48 the inner edge is at about 17.4, so the visible band runs
        // roughly from 17.4 to 23.5 from the centre.
        var rin = r * innerFrac;
        for (var y = 0; y < s; y++)
        {
            for (var x = 0; x < s; x++)
            {
                var d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                var outer = Mathf.Clamp01((r - d) / 1.5f);
                var inner = Mathf.Clamp01((d - rin) / 1.5f);
                // Taking the minimum of the two soft edges keeps alpha at 0 inside the hole and
                // outside the rim. For example, d = 20 gives 1 on both edges, so alpha is 1.
                t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Min(outer, inner)));
            }
        }
        t.Apply();
        t.wrapMode = TextureWrapMode.Clamp;
        return t;
    }
}
