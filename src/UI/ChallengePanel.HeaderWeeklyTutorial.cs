/*
 * Draws the top of the challenge panel and drives its guided tutorial, using Unity's
 * immediate-mode GUI, so every draw method here runs again on each GUI pass. DrawHeader,
 * DrawTabBar and the weekly-tab methods read the shared _state, _market and _squadState objects
 * and draw from them. While drawing they store the rects of key elements in _rGpChip, _rDeposit,
 * _rModifier and _rTrack. TutorialContent later returns those rects as highlight targets, so a
 * highlight is only correct after a pass has drawn that element. SwitchTab records the tab
 * animation start, which DrawTabBar and FadeInCard read to animate. The tutorial starts in
 * StartTutorial or StartModifierTutorial, moves through GoToTutorialStep (which may switch tabs)
 * and stops in EndTutorial, which can store a seen flag in PlayerPrefs.
 */
using System.Collections.Generic;
using ProjectBrainiac.WeekendTextLayout;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI;

public partial class ChallengePanel
{
    /// <summary>
    /// Draws the title, the weekend countdown and a row of chips laid out right to left: GP
    /// balance, Tarcoins, market, deposit and close. The shown GP value eases toward the real
    /// balance and flashes gold after a gain.
    /// </summary>
    private void DrawHeader(float x, float y, float cw)
    {
        GUI.contentColor = ColAmber;
        TextLayout.Label(new Rect(x, y + 4f, cw * 0.55f, 34f), Loc.T("ui.title"), _sTitle);
        if (_state?.IsWeekendActive ?? false)
        {
            // The remaining time comes from the fetch, so the time since FetchedAt is subtracted;
            // a FetchedAt of 0 means no stamp and nothing is subtracted. For example, 3600 s
            // remaining fetched 100 s ago shows 3500 s, and the Max below stops it at 0 instead of
            // going negative.
            double elapsed = ((_state.FetchedAt > 0f) ? ((double)(Time.unscaledTime - _state.FetchedAt)) : 0.0);
            string timeLeft = FormatTime(System.Math.Max(0.0, _state.TimeRemainingSeconds - elapsed));
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(x, y + 38f, 16f, 22f), "●", _sSub);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x + 16f, y + 39f, 110f, 20f), Loc.T("ui.activeEndsIn"), _sSub);
            GUI.contentColor = PulsePaleGold();
            TextLayout.Label(new Rect(x + 122f, y + 36f, cw * 0.5f, 24f), timeLeft, _sTimer);
        }
        else
        {
            GUI.contentColor = ColDim;
            TextLayout.Label(new Rect(x, y + 38f, cw * 0.55f, 18f), Loc.T("ui.noWeekendGlyph"), _sSub);
        }
        int gp = _state?.GpCoins ?? 0;
        float unscaledTime = Time.unscaledTime;
        // On the first pass _lastGpTime is negative, so dt is 0 and the counter doesn't jump. The
        // Max guards against time going backwards.
        float dt = ((_lastGpTime < 0f) ? 0f : Mathf.Max(0f, unscaledTime - _lastGpTime));
        _lastGpTime = unscaledTime;
        // A negative _gpDisplayed marks the counter as not set up yet. Snapping it to the balance
        // stops the first open from counting up from zero.
        if (_gpDisplayed < 0f)
        {
            _gpDisplayed = gp;
            _gpPrev = gp;
        }
        // The gold flash only starts when the balance goes up. A drop still updates _gpPrev so a
        // later rise is measured from the new value.
        if (gp != _gpPrev)
        {
            if (gp > _gpPrev)
            {
                _gpFlashUntil = unscaledTime + 0.7f;
            }
            _gpPrev = gp;
        }
        // Exponential smoothing scaled by frame time keeps the speed the same at any frame rate.
        // At 60 fps, dt ≈ 0.0167 gives a step of about 0.14 of the gap. The value snaps to the
        // exact balance once within 0.5, so the eased value always ends on the exact figure.
        _gpDisplayed = ((Mathf.Abs(_gpDisplayed - gp) < 0.5f) ? gp : Mathf.Lerp(_gpDisplayed, gp, 1f - Mathf.Exp((0f - dt) * 9f)));
        int shownGp = Mathf.RoundToInt(_gpDisplayed);
        // Flash strength runs from 1 down to 0 over 0.7 s. For example, 0.35 s after a gain it is
        // 0.5, which tints the value halfway to gold and sets the glow alpha to 0.25.
        float flash = Mathf.Clamp01((_gpFlashUntil - unscaledTime) / 0.7f);
        Color fg = Color.Lerp(Color.white, ColGold, flash);
        // The chips are laid out right to left from the close button: 108 for the close button,
        // 148 for the GP chip, and a 10 gap. Every chip further left is placed relative to gpChipX.
        float gpChipX = x + cw - 108f - 148f - 10f;
        if (flash > 0f)
        {
            // The glow shrinks as the flash fades, from a size of 120 at full strength to 84 near
            // the end, while its alpha falls from 0.5 to 0.
            DrawGlow(gpChipX + 50f, y + 31f, 120f * (0.7f + 0.3f * flash), ColGold, 0.5f * flash);
        }
        GUI.color = fg;
        GUI.DrawTexture(new Rect(gpChipX, y + 22f, 18f, 18f), _texCoin);
        GUI.color = Color.white;
        GUI.contentColor = fg;
        TextLayout.Label(new Rect(gpChipX + 24f, y + 19f, 90f, 24f), string.Format("{0:N0}", shownGp), _sGpValue);
        GUI.contentColor = Color.white;
        // The chip rect is stored for the tutorial highlight and is a bit wider than the drawn
        // coin and value.
        _rGpChip = new Rect(gpChipX - 6f, y + 18f, 130f, 26f);
        int tarRate = _state?.TarcoinRate ?? 0;
        // With no Tarcoin rate the chip width is 0, so tarChipX sits 10 left of the GP chip and
        // the deposit button moves up beside it.
        float tarChipW = ((tarRate > 0) ? 120f : 0f);
        float tarChipX = gpChipX - 10f - tarChipW;
        if (tarRate > 0)
        {
            int tarcoins = _state?.Tarcoins ?? 0;
            DrawCurrencyIcon(new Rect(tarChipX, y + 22f, 18f, 18f), GpDeposit.TarcoinTpl, Color.white);
            GUI.contentColor = ColNight;
            TextLayout.Label(new Rect(tarChipX + 24f, y + 19f, 90f, 24f), string.Format("{0:N0}", tarcoins), _sGpValue);
            GUI.contentColor = Color.white;
        }
        if (tarRate > 0)
        {
            // The market button sits left of the deposit button: 14 gap, 132 deposit width, 10
            // gap, then its own 148 width.
            float marketX = tarChipX - 14f - 132f - 10f - 148f;
            Rect marketRect = new Rect(marketX, y + 18f, 148f, 26f);
            // While the market is open, the pulse swings between 0.35 and 0.65. PingPong at 0.6×
            // speed makes one full cycle take about 3.3 s.
            float pulse = ((_market?.Open ?? false) ? (0.35f + 0.3f * Mathf.PingPong(Time.unscaledTime * 0.6f, 1f)) : 0f);
            if (_market?.Open ?? false)
            {
                DrawGlow(marketRect.center.x, marketRect.center.y, marketRect.width * 1.15f, ColNight, 0.35f * pulse);
                DrawOutlineGlow(marketRect.x, marketRect.y, marketRect.width, marketRect.height, ColNight, pulse);
            }
            string marketLabel = ((_market?.Open ?? false) ? Loc.T("ui.market.openNow") : Loc.T("ui.market.open"));
            if (GUI.Button(marketRect, marketLabel, _sNightBtn))
            {
                OpenMarketScreen();
            }
        }
        // The deposit button is always drawn 14 left of the Tarcoin chip's slot, which has zero
        // width when Tarcoins are hidden.
        float depositX = tarChipX - 14f - 132f;
        Rect depositRect = new Rect(depositX, y + 18f, 132f, 26f);
        _rDeposit = depositRect;
        // Stashed Tarcoins only count toward the deposit badge when the Tarcoin rate is active.
        int stashTotal = _stashCoins + ((tarRate > 0) ? _stashTarcoins : 0);
        bool hasStash = stashTotal > 0;
        if (hasStash)
        {
            DrawOutlineGlow(depositRect.x, depositRect.y, depositRect.width, depositRect.height, ColGold, 0.5f);
        }
        GUI.contentColor = (hasStash ? Color.white : ColDim);
        string depositLabel = (hasStash ? Loc.T("ui.depositN", stashTotal.ToString("N0")) : Loc.T("ui.depositGp"));
        if (GUI.Button(depositRect, depositLabel, _sGhostAmberSm))
        {
            OpenDepositScreen();
        }
        GUI.contentColor = Color.white;
        // The close button fills the 108-wide slot kept at the right edge when gpChipX was
        // computed.
        if (GUI.Button(new Rect(x + cw - 108f, y + 20f, 98f, 30f), Loc.T("ui.close"), _sCloseBtn))
        {
            _visible = false;
            SoundUtil.Play(new string[2] { "MenuEscape", "ButtonClick" });
        }
        GUI.contentColor = Color.white;
    }

    /// <summary>
    /// Clicking the tab that is already active does nothing, so its animation and sound don't
    /// restart. A real switch resets every list's scroll and starts the slide and scale animation
    /// from the old tab. Tab 4 asks for fresh collection data.
    /// </summary>
    private void SwitchTab(int i)
    {
        if (_tab != i)
        {
            _tabAnimFrom = _tab;
            _tab = i;
            _tabAnimStart = Time.unscaledTime;
            _challengeScroll = Vector2.zero;
            _dailyScroll = Vector2.zero;
            _contractsScroll = Vector2.zero;
            _collectionScroll = Vector2.zero;
            if (i == 4)
            {
                this.OnRequestCollection?.Invoke();
            }
            SoundUtil.Play(new string[2] { "ButtonBottomBarClick", "TabButton" });
        }
    }

    /// <summary>
    /// Draws six tabs in 140-wide slots with 132-wide buttons. The active tab shrinks from 1.07 to
    /// normal scale over 0.26 s, and an underline slides from the previous tab to the current one.
    /// </summary>
    private void DrawTabBar(float x, float y, float cw)
    {
        string[] labels = new string[6]
        {
            Loc.T("ui.tab.weekly"),
            Loc.T("ui.tab.daily"),
            Loc.T("ui.tab.shop"),
            Loc.T("ui.tab.contracts"),
            Loc.T("ui.tab.collection"),
            Loc.T("ui.tab.stats")
        };
        // A negative _tabAnimStart means no switch has happened yet, so the animation counts as
        // finished.
        float scaleT = ((_tabAnimStart < 0f) ? 1f : Mathf.Clamp01((Time.unscaledTime - _tabAnimStart) / 0.26f));
        float scale = Mathf.Lerp(1.07f, 1f, EaseOut(scaleT));
        for (int i = 0; i < labels.Length; i++)
        {
            float tabX = x + i * 140f;
            bool active = _tab == i;
            Rect position = new Rect(tabX, y, 132f, TabBarH);
            bool clicked;
            if (active && scaleT < 1f)
            {
                // GUI.matrix is saved and restored around the scaled button so the scaling doesn't
                // affect any controls drawn after it.
                Matrix4x4 matrix = GUI.matrix;
                // The pivot x is the button's centre, tabX plus half of 132.
                GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), new Vector2(tabX + 66f, y + 21f));
                clicked = GUI.Button(position, labels[i], _sTabActive);
                GUI.matrix = matrix;
            }
            else
            {
                clicked = GUI.Button(position, labels[i], active ? _sTabActive : _sTabInactive);
            }
            if (clicked)
            {
                SwitchTab(i);
            }
        }
        // The underline slide has its own length, TabAnimDur, separate from the 0.26 s scale pop.
        float slideT = ((_tabAnimStart < 0f) ? 1f : Mathf.Clamp01((Time.unscaledTime - _tabAnimStart) / TabAnimDur));
        float underlineX = Mathf.Lerp(x + _tabAnimFrom * 140f, x + _tab * 140f, EaseOut(slideT));
        if (slideT < 1f)
        {
            // The trailing glow is 85% of the tab width (132 × 0.85 = 112.2) and fades out as the
            // slide ends.
            DrawGlow(underlineX + 66f, y + TabBarH - 1f, 112.2f, ColAmber, 0.45f * (1f - slideT));
        }
        GUI.DrawTexture(new Rect(underlineX, y + TabBarH - 2f, 132f, 2f), _texAccent);
    }

    /// <summary>
    /// Covers a card with the background texture that fades from opaque to clear, so cards appear
    /// one after another after a tab switch. Each index starts 0.045 s later and fades over 0.24 s;
    /// index 3 starts at 0.135 s and is fully shown at 0.375 s.
    /// </summary>
    private void FadeInCard(float x, float y, float w, float h, int index)
    {
        if (!(_tabAnimStart < 0f))
        {
            float progress = Mathf.Clamp01((Time.unscaledTime - _tabAnimStart - index * 0.045f) / 0.24f);
            // Once the fade is complete nothing is drawn, so settled cards cost no extra draw.
            if (!(progress >= 1f))
            {
                GUI.color = new Color(1f, 1f, 1f, 1f - progress);
                GUI.DrawTexture(new Rect(x, y, w, h), _texBg);
                GUI.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Creates the five squad styles once. A non-null _sSquadName is the sign that all five exist,
    /// because they are always created together. When _sRow isn't set yet, the styles copy the
    /// skin's label style instead.
    /// </summary>
    private void EnsureSquadStyles()
    {
        if (_sSquadName != null)
        {
            return;
        }
        GUIStyle baseStyle = _sRow ?? GUI.skin.label;
        _sSquadName = new GUIStyle(baseStyle)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 15
        };
        _sSquadCell = new GUIStyle(baseStyle)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 14
        };
        _sSquadCellR = new GUIStyle(baseStyle)
        {
            alignment = TextAnchor.MiddleRight,
            fontSize = 14
        };
        _sSquadHead = new GUIStyle(baseStyle)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 12
        };
        _sSquadHeadR = new GUIStyle(baseStyle)
        {
            alignment = TextAnchor.MiddleRight,
            fontSize = 12
        };
        _sSquadName.normal.textColor = Color.white;
        _sSquadCell.normal.textColor = Color.white;
        _sSquadCellR.normal.textColor = Color.white;
        _sSquadHead.normal.textColor = Color.white;
        _sSquadHeadR.normal.textColor = Color.white;
    }

    /// <summary>
    /// Draws up to three squad rows below a separator, with rank, name, GP balance and weekend
    /// earnings. The player's own row is tinted amber.
    /// </summary>
    private void DrawSquadStrip(float x, float y, float cw, float h)
    {
        EnsureSquadStyles();
        GUI.DrawTexture(new Rect(x, y, cw, 1f), _texSep);
        GUI.contentColor = ColAmber;
        TextLayout.Label(new Rect(x, y + 7f, 160f, 16f), Loc.T("ui.squad.team"), _sSquadHead);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y + 7f, cw, 16f), Loc.T("ui.squad.earned"), _sSquadHeadR);
        GUI.contentColor = Color.white;
        float rowsY = y + 28f;
        List<SquadRowDto> rows = _squadState?.Rows;
        // A null list means the squad data hasn't arrived yet, while an empty list means there is
        // no squad. Each case shows its own message.
        if (rows == null || rows.Count == 0)
        {
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, rowsY, cw, 20f), Loc.T((rows == null) ? "ui.squad.loading" : "ui.squad.empty"), _sSquadCell);
            GUI.contentColor = Color.white;
            return;
        }
        int shown = Mathf.Min(rows.Count, 3);
        float rankW = 24f;
        float balanceW = 92f;
        float earnedW = 84f;
        // The name column takes the width left over; for cw = 800 that is 800 − 24 − 92 − 84 =
        // 600.
        float nameW = cw - rankW - balanceW - earnedW;
        for (int i = 0; i < shown; i++)
        {
            SquadRowDto row = rows[i];
            float rowY = rowsY + i * 22f;
            if (row.IsYou)
            {
                GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.1f);
                GUI.DrawTexture(new Rect(x, rowY, cw, 20f), _texWhite);
                GUI.color = Color.white;
            }
            GUI.contentColor = (row.IsYou ? ColAmber : ColGrey);
            TextLayout.Label(new Rect(x, rowY, rankW, 22f), (i + 1).ToString(), _sSquadCell);
            GUI.contentColor = (row.IsYou ? ColAmber : ColText);
            TextLayout.Label(new Rect(x + rankW, rowY, nameW, 22f), row.IsYou ? Loc.T("ui.squad.you", row.Nickname) : row.Nickname, _sSquadCell);
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(x + rankW + nameW, rowY, balanceW, 22f), row.GpBalance.ToString("N0"), _sSquadCellR);
            GUI.contentColor = ((row.GpEarnedWeekend > 0) ? ColGreen : ColGrey);
            TextLayout.Label(new Rect(x + rankW + nameW + balanceW, rowY, earnedW, 22f), "+" + row.GpEarnedWeekend.ToString("N0"), _sSquadCellR);
        }
        GUI.contentColor = Color.white;
    }

    /// <summary>
    /// Draws the weekend modifier banner and returns the height it used. That is 0 when there is no
    /// modifier id, so the hero band moves up, or 46 (36 banner plus a 10 gap) when the banner is
    /// shown.
    /// </summary>
    private float DrawModifierBanner(float x, float y, float cw)
    {
        WeekendModifierDto modifier = _state?.Modifier;
        if (modifier == null || string.IsNullOrEmpty(modifier.Id))
        {
            return 0f;
        }
        GUI.DrawTexture(new Rect(x, y, cw, 36f), _texItemArt);
        GUI.DrawTexture(new Rect(x, y, cw, 3f), _texTopAmber);
        GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.75f);
        DrawRectOutline(x, y, cw, 36f, 1f);
        GUI.color = Color.white;
        // The modifier's own Name and Description are passed to Loc.Or as the alternatives to the
        // localisation keys built from its id.
        string name = Loc.Or("modifier." + modifier.Id + ".name", modifier.Name);
        string desc = Loc.Or("modifier." + modifier.Id + ".desc", modifier.Description);
        GUI.contentColor = Color.white;
        TextLayout.Label(new Rect(x + 16f, y + 9f, cw * 0.34f, 20f), name, _sModName);
        // Per-kill modifiers show GP per kill and the kill cap per raid. Others show a multiplier
        // trimmed to at most two decimals, so 1.5 shows as "1.5".
        string rate = (modifier.IsPerKill ? Loc.T("ui.modifier.rate", modifier.GpPerKill.ToString("N0"), modifier.MaxKillsPerRaid.ToString("N0")) : Loc.T("ui.modifier.mult", modifier.Multiplier.ToString("0.##")));
        float descX = x + 16f + cw * 0.34f;
        // The description fills the gap between the name column (34% of the width) and the
        // 260-wide rate column at the right. On narrow panels its width is held at 0.
        float width = Mathf.Max(0f, x + cw - 260f - 16f - descX - 12f);
        TextLayout.Label(new Rect(descX, y + 11f, width, 18f), desc, _sModDesc);
        TextLayout.Label(new Rect(x + cw - 260f - 16f, y + 9f, 260f, 20f), rate, _sModRate);
        _rModifier = new Rect(x, y, cw, 36f);
        return 46f;
    }

    /// <summary>
    /// Shows an empty state with the schedule when no weekend is active. Otherwise it stacks the
    /// modifier banner, the hero band, the challenges header, a separator and the challenge list,
    /// with the squad strip pinned to the bottom when Fika is loaded.
    /// </summary>
    private void DrawWeeklyContent(float x, float y, float cw, float h)
    {
        if (!(_state?.IsWeekendActive ?? false))
        {
            string schedule = (string.IsNullOrEmpty(_state?.ScheduleText) ? Loc.T("ui.defaultSchedule") : _state.ScheduleText);
            DrawEmptyState(x, y, cw, h, "moon", Loc.T("ui.noWeekend"), Loc.T("ui.noWeekendSub", schedule));
            return;
        }
        float squadReserve = 0f;
        if (FikaCompat.IsFikaLoaded)
        {
            // Fika mode keeps 110 px at the bottom for the squad strip and asks for squad data at
            // most once every 8 s.
            squadReserve = 110f;
            if (Time.unscaledTime - _lastSquadReq > 8f)
            {
                _lastSquadReq = Time.unscaledTime;
                this.OnRequestSquad?.Invoke();
            }
        }
        float bannerH = DrawModifierBanner(x, y, cw);
        float heroY = y + bannerH;
        DrawWeeklyHeroBand(x, heroY, cw, HeroBandH);
        _rTrack = new Rect(x, heroY, cw, HeroBandH);
        // The challenges header sits a fixed 168 below the hero band's top and does not use
        // HeroBandH.
        float headerY = heroY + 168f;
        DrawChallengesHeader(x, headerY, cw);
        float sepY = headerY + 22f;
        GUI.DrawTexture(new Rect(x, sepY, cw, 1f), _texSep);
        float listY = sepY + 13f;
        // The list gets whatever height is left after the content above it and the squad space.
        float listH = h - squadReserve - (listY - y);
        DrawWeeklyChallenges(x, listY, cw, listH);
        if (FikaCompat.IsFikaLoaded)
        {
            DrawSquadStrip(x, y + h - SquadStripH, cw, SquadStripH);
        }
    }

    /// <summary>
    /// Splits the hero band into a reward block on the left (46% of the width, at most 560) and a
    /// tier track on the right. For cw = 1000, rewardW is 460 and trackW is 540. The track is
    /// skipped when it would be 240 wide or less.
    /// </summary>
    private void DrawWeeklyHeroBand(float x, float y, float cw, float h)
    {
        GUI.DrawTexture(new Rect(x, y, cw, h), _texItemBg);
        GUI.DrawTexture(new Rect(x, y, cw, 3f), _texTopAmber);
        GUI.color = new Color(0.24f, 0.225f, 0.19f, 1f);
        DrawRectOutline(x, y, cw, h, 1f);
        GUI.color = Color.white;
        float rewardW = Mathf.Min(cw * 0.46f, 560f);
        float trackX = x + rewardW + 24f;
        float trackW = cw - rewardW - 40f;
        DrawNextRewardBlock(x + 22f, y, rewardW - 32f, h);
        GUI.DrawTexture(new Rect(x + rewardW + 4f, y + 18f, 1f, h - 36f), _texSep);
        if (trackW > 240f)
        {
            DrawTierTrack(trackX, y + 6f, trackW);
        }
    }

    /// <summary>
    /// The next reward is the first threshold, in list order, that isn't in ClaimedTiers. If every
    /// threshold is claimed, or there are none, an all-claimed message is shown instead.
    /// </summary>
    private void DrawNextRewardBlock(float x, float y, float w, float h)
    {
        int done = CountDone();
        int tierCount = _state?.TierThresholds?.Count ?? 0;
        int nextIdx = -1;
        for (int i = 0; i < tierCount; i++)
        {
            int t = _state.TierThresholds[i];
            if (!(_state.ClaimedTiers?.Contains(t) ?? false))
            {
                nextIdx = i;
                break;
            }
        }
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y + 14f, 220f, 16f), Loc.T("ui.nextReward"), _sSection);
        GUI.contentColor = Color.white;
        if (nextIdx < 0)
        {
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(x, y + 44f, w, 24f), Loc.T("ui.allTiersClaimed"), _sItemLabel);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y + 72f, w, 34f), Loc.T("ui.allTiersClaimedSub"), _sItemSub);
            GUI.contentColor = Color.white;
            return;
        }
        int threshold = _state.TierThresholds[nextIdx];
        // The debug flag shows a tier as ready whatever the progress.
        bool ready = done >= threshold || _debugForceReady;
        long rewardGp = TierGpTemplate(nextIdx);
        int remaining = Mathf.Max(0, threshold - done);
        // A zero threshold gives 0 progress instead of dividing by zero. For done = 7 and
        // threshold = 10, the bar fills 70% and the label shows 3 to go.
        float progress = ((threshold > 0) ? Mathf.Clamp01((float)done / threshold) : 0f);
        // When ready, the GP amount narrows by 160 to leave room for the claim button, but never
        // below 60.
        float amountW = w - 36f - (ready ? 160f : 0f);
        GUI.DrawTexture(new Rect(x, y + 40f, 28f, 28f), _texCoin);
        GUI.contentColor = (ready ? ColGold : ColText);
        TextLayout.Label(new Rect(x + 36f, y + 36f, Mathf.Max(60f, amountW), 28f), string.Format("{0:N0} GP", rewardGp), _sGpValue);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y + 72f, w, 18f), Loc.T("ui.tierDropReward", nextIdx + 1), _sItemSub);
        GUI.contentColor = Color.white;
        float barY = y + h - 44f;
        GUI.DrawTexture(new Rect(x, barY, w, 8f), _texBarBg);
        if (progress > 0f)
        {
            GUI.DrawTexture(new Rect(x, barY, w * progress, 8f), ready ? _texTopGold : _texBarFill);
        }
        GUI.contentColor = (ready ? ColGold : ColGrey);
        TextLayout.Label(new Rect(x, barY + 12f, w, 18f), ready ? Loc.T("ui.readyToClaim") : Loc.T("ui.heroPointsToGo", done, threshold, remaining), _sItemSub);
        GUI.contentColor = Color.white;
        if (ready && GUI.Button(new Rect(x + w - 150f, y + 34f, 150f, 32f), Loc.T("ui.claimTier", nextIdx + 1), _sCollectBtn))
        {
            // The claim event carries the threshold value, not the tier index.
            this.OnClaimTier?.Invoke(threshold);
        }
    }

    /// <summary>
    /// Shows how many challenges are done out of the total and, when rerolls are enabled, how many
    /// rerolls are used. A RerollsMax of 0 or less shows the unlimited form. The summary turns
    /// green once every challenge is done.
    /// </summary>
    private void DrawChallengesHeader(float x, float y, float cw)
    {
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y, 220f, 18f), Loc.T("ui.challenges"), _sSection);
        int total = _state?.Challenges?.Count ?? 0;
        if (total > 0)
        {
            int completed = CountCompleted();
            string summary = Loc.T("ui.doneOf", completed, total);
            if (_state != null && _state.RerollEnabled)
            {
                summary += ((_state.RerollsMax > 0) ? ("   ·   " + Loc.T("ui.rerollsUsed", _state.RerollsUsed, _state.RerollsMax)) : ("   ·   " + Loc.T("ui.rerollsUsedUnlimited", _state.RerollsUsed)));
            }
            GUI.contentColor = ((completed >= total) ? ColGreen : ColGrey);
            TextLayout.Label(new Rect(x + cw - 460f, y, 460f, 18f), summary, _sCount);
        }
        GUI.contentColor = Color.white;
    }

    /// <summary>
    /// The step count depends on which tutorial is running, and GoToTutorialStep clamps to it.
    /// </summary>
    private int TutorialStepCount => _tutorialIsModifier ? ModifierTutorialStepCount : MainTutorialStepCount;

    /// <summary>
    /// Sets the mode to the main tutorial, so a modifier tutorial that was running is replaced.
    /// </summary>
    public void StartTutorial()
    {
        _tutorialIsModifier = false;
        _tutorialActive = true;
        GoToTutorialStep(0);
    }

    /// <summary>
    /// This only sets a flag and does not start the modifier tutorial.
    /// </summary>
    public void RequestModifierTutorial()
    {
        _modifierTutorialWanted = true;
    }

    public void StartModifierTutorial()
    {
        _tutorialIsModifier = true;
        _tutorialActive = true;
        GoToTutorialStep(0);
    }

    /// <summary>
    /// The PlayerPrefs key is chosen before _tutorialIsModifier is reset, so this order matters:
    /// resetting first would always mark the main tutorial as seen.
    /// </summary>
    private void EndTutorial(bool markSeen)
    {
        _tutorialActive = false;
        if (markSeen)
        {
            PlayerPrefs.SetInt(_tutorialIsModifier ? ModifierTutorialPrefKey : TutorialPrefKey, 1);
            PlayerPrefs.Save();
        }
        _tutorialIsModifier = false;
        SoundUtil.Play(new string[2] { "ButtonClick", "TabButton" });
    }

    /// <summary>
    /// Clamps the step into range and records when it started. The modifier tutorial always uses
    /// tab 0, while the main tutorial uses TutorialTab, where -1 keeps the current tab. Unlike
    /// SwitchTab, this changes _tab without starting the tab animation.
    /// </summary>
    private void GoToTutorialStep(int step)
    {
        _tutorialStep = Mathf.Clamp(step, 0, TutorialStepCount - 1);
        _tutorialStepTime = Time.unscaledTime;
        int tab = (_tutorialIsModifier ? 0 : TutorialTab(_tutorialStep));
        if (tab >= 0 && tab != _tab)
        {
            _tab = tab;
            _challengeScroll = Vector2.zero;
            _dailyScroll = Vector2.zero;
            _collectionScroll = Vector2.zero;
            if (tab == 4)
            {
                this.OnRequestCollection?.Invoke();
            }
        }
        SoundUtil.Play(new string[2] { "ButtonClick", "TabButton" });
    }

    /// <summary>
    /// Maps main-tutorial steps to the tab they explain: 5–7 weekly, 8 daily, 9 shop, 10 contracts,
    /// 11–12 collection. Any other step returns -1 and leaves the tab as it is.
    /// </summary>
    private static int TutorialTab(int step)
    {
        switch (step)
        {
            case 5:
            case 6:
            case 7:
                return 0;
            case 8:
                return 1;
            case 9:
                return 2;
            case 10:
                return 3;
            case 11:
            case 12:
                return 4;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Text for each step comes from keys built from the step number. Highlight rects are the ones
    /// stored by the last draw pass, so a rect is only current once that element has been drawn.
    /// </summary>
    private void TutorialContent(int step, out string title, out string body, out Rect highlight)
    {
        if (_tutorialIsModifier)
        {
            title = Loc.T(string.Format("ui.modtut.{0}.title", step));
            body = Loc.T(string.Format("ui.modtut.{0}.body", step));
            // Modifier tutorial step 0 points at the banner rect; every later step points at the
            // body.
            highlight = ((step == 0) ? _rModifier : _rBody);
            return;
        }
        title = Loc.T(string.Format("ui.tut.{0}.title", step));
        body = Loc.T(string.Format("ui.tut.{0}.body", step));
        switch (step)
        {
            case 0:
                // A default Rect has zero size, so the first step has no highlight.
                highlight = default(Rect);
                break;
            case 1:
                highlight = _rTabBar;
                break;
            case 2:
                highlight = _rGpChip;
                break;
            case 3:
                highlight = _rDeposit;
                break;
            case 4:
                highlight = _rDeposit;
                break;
            case 5:
                highlight = _rBody;
                break;
            case 6:
                highlight = _rTrack;
                break;
            case 7:
                highlight = _rBody;
                break;
            case 8:
                highlight = _rBody;
                break;
            case 9:
                highlight = _rBody;
                break;
            case 11:
                highlight = _rBody;
                break;
            case 12:
                highlight = _rGpChip;
                break;
            // Step 10 and any step not listed highlight the body.
            default:
                highlight = _rBody;
                break;
        }
    }
}
