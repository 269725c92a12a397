using System.Collections.Generic;
using BepInEx.Configuration;
using Newtonsoft.Json;
using ProjectBrainiac.WeekendTextLayout;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI;

public partial class ChallengePanel
{
    private void DrawHeader(float x, float y, float cw)
    {
        GUI.contentColor = ColAmber;
        TextLayout.Label(new Rect(x, y + 4f, cw * 0.55f, 34f), Loc.T("ui.title"), _sTitle);
        if (_state?.IsWeekendActive ?? false)
        {
            // TimeRemainingSeconds is a snapshot taken at FetchedAt. The time elapsed since that
            // fetch is subtracted so the countdown keeps running between fetches. A FetchedAt of 0
            // or less means no timestamp, and the raw value is shown.
            double num = ((_state.FetchedAt > 0f) ? ((double)(Time.unscaledTime - _state.FetchedAt)) : 0.0);
            // Clamped at zero so a stale snapshot never shows a negative time.
            string text = FormatTime(System.Math.Max(0.0, (double)_state.TimeRemainingSeconds - num));
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(x, y + 38f, 16f, 22f), "●", _sSub);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x + 16f, y + 39f, 110f, 20f), Loc.T("ui.activeEndsIn"), _sSub);
            GUI.contentColor = PulseCyan();
            TextLayout.Label(new Rect(x + 122f, y + 36f, cw * 0.5f, 24f), text, _sTimer);
        }
        else
        {
            GUI.contentColor = ColDim;
            TextLayout.Label(new Rect(x, y + 38f, cw * 0.55f, 18f), Loc.T("ui.noWeekendGlyph"), _sSub);
        }
        int num2 = _state?.GpCoins ?? 0;
        float unscaledTime = Time.unscaledTime;
        // Seconds since the previous header draw, used to step the counter animation. It is zero
        // on the first draw and never negative.
        float num3 = ((_lastGpTime < 0f) ? 0f : Mathf.Max(0f, unscaledTime - _lastGpTime));
        _lastGpTime = unscaledTime;
        // A negative _gpDisplayed means the counter has not been set up yet. It starts at the
        // current balance so it does not count up from zero on first open.
        if (_gpDisplayed < 0f)
        {
            _gpDisplayed = num2;
            _gpPrev = num2;
        }
        // The purple flash only starts when the balance goes up. A drop still updates _gpPrev so a
        // later rise is measured from the new value.
        if (num2 != _gpPrev)
        {
            if (num2 > _gpPrev)
            {
                _gpFlashUntil = unscaledTime + 0.7f;
            }
            _gpPrev = num2;
        }
        // Exponential smoothing that does not depend on frame rate: each frame closes 1 -
        // e^(-9·dt) of the gap, so at 60 fps (dt ≈ 0.0167) about 14% of the gap is closed. Once
        // within half a coin it snaps to the exact value so the rounded display settles.
        _gpDisplayed = ((Mathf.Abs(_gpDisplayed - (float)num2) < 0.5f) ? ((float)num2) : Mathf.Lerp(_gpDisplayed, num2, 1f - Mathf.Exp((0f - num3) * 9f)));
        int num4 = Mathf.RoundToInt(_gpDisplayed);
        // Flash strength runs from 1 down to 0 over 0.7 s. For example, 0.35 s after a gain it is
        // 0.5, which tints the value halfway to purple and sets the glow alpha to 0.25.
        float num5 = Mathf.Clamp01((_gpFlashUntil - unscaledTime) / 0.7f);
        Color fg = Color.Lerp(Color.white, ColPurple, num5);
        // The chips are laid out right to left from the close button: 108 for the close button,
        // 148 for the GP chip, and a 10 gap. Every chip further left is placed relative to num6.
        float num6 = x + cw - 108f - 148f - 10f;
        if (num5 > 0f)
        {
            DrawGlow(num6 + 50f, y + 31f, 120f * (0.7f + 0.3f * num5), ColPurple, 0.5f * num5);
        }
        GUI.color = fg;
        GUI.DrawTexture(new Rect(num6, y + 22f, 18f, 18f), _texCoin);
        GUI.color = Color.white;
        GUI.contentColor = fg;
        TextLayout.Label(new Rect(num6 + 24f, y + 19f, 90f, 24f), string.Format("{0:N0}", num4), _sGpValue);
        GUI.contentColor = Color.white;
        // Stored so the tutorial can highlight the GP chip. It only holds a value after the header
        // has been drawn at least once.
        _rGpChip = new Rect(num6 - 6f, y + 18f, 130f, 26f);
        int num7 = _state?.TarcoinRate ?? 0;
        // The second currency chip takes up space only when its rate is positive. Otherwise the
        // deposit button moves right into its slot.
        float num8 = ((num7 > 0) ? 120f : 0f);
        float num9 = num6 - 10f - num8;
        if (num7 > 0)
        {
            int num10 = _state?.Tarcoins ?? 0;
            DrawCurrencyIcon(new Rect(num9, y + 22f, 18f, 18f), "69dd0de23dfe95d9e70b5ebb", Color.white);
            GUI.contentColor = ColNight;
            TextLayout.Label(new Rect(num9 + 24f, y + 19f, 90f, 24f), string.Format("{0:N0}", num10), _sGpValue);
            GUI.contentColor = Color.white;
        }
        if (num7 > 0)
        {
            // The market button sits left of the deposit button: its 132 width, 14 and 10 gaps,
            // then its own 148 width.
            float num11 = num9 - 14f - 132f - 10f - 148f;
            Rect rect = new Rect(num11, y + 18f, 148f, 26f);
            // The pulse strength swings between 0.35 and 0.65 on a period of about 3.3 s, and only
            // while the market is open.
            float num12 = ((_market?.Open ?? false) ? (0.35f + 0.3f * Mathf.PingPong(Time.unscaledTime * 0.6f, 1f)) : 0f);
            if (_market?.Open ?? false)
            {
                DrawGlow(rect.center.x, rect.center.y, rect.width * 1.15f, ColNight, 0.35f * num12);
                DrawOutlineGlow(rect.x, rect.y, rect.width, rect.height, ColNight, num12);
            }
            string text2 = ((_market?.Open ?? false) ? Loc.T("ui.market.openNow") : Loc.T("ui.market.open"));
            if (GUI.Button(rect, text2, _sNightBtn))
            {
                OpenMarketScreen();
            }
        }
        float num13 = num9 - 14f - 132f;
        Rect rect2 = new Rect(num13, y + 18f, 132f, 26f);
        // Stored for the deposit steps of the tutorial highlight.
        _rDeposit = rect2;
        // Second-currency stash coins count toward the deposit total only while that currency has
        // a rate, which matches when its chip is shown.
        int num14 = _stashCoins + ((num7 > 0) ? _stashTarcoins : 0);
        bool num15 = num14 > 0;
        if (num15)
        {
            DrawOutlineGlow(rect2.x, rect2.y, rect2.width, rect2.height, ColPurple, 0.5f);
        }
        GUI.contentColor = (num15 ? Color.white : ColDim);
        string text3 = (num15 ? Loc.T("ui.depositN", num14.ToString("N0")) : Loc.T("ui.depositGp"));
        if (GUI.Button(rect2, text3, _sGhostAmberSm))
        {
            OpenDepositScreen();
        }
        GUI.contentColor = Color.white;
        if (GUI.Button(new Rect(x + cw - 108f, y + 20f, 98f, 30f), Loc.T("ui.close"), _sCloseBtn))
        {
            _visible = false;
            SoundUtil.Play(new string[2] { "MenuEscape", "ButtonClick" });
        }
        GUI.contentColor = Color.white;
    }

    private void SwitchTab(int i)
    {
        // Clicking the tab that is already active does nothing. This avoids restarting the
        // animation, resetting scrolls and playing a sound.
        if (_tab != i)
        {
            _tabAnimFrom = _tab;
            _tab = i;
            _tabAnimStart = Time.unscaledTime;
            _challengeScroll = Vector2.zero;
            _dailyScroll = Vector2.zero;
            _contractsScroll = Vector2.zero;
            _collectionScroll = Vector2.zero;
            // Tab 4 is the collection tab. Its data is requested each time it is entered.
            if (i == 4)
            {
                this.OnRequestCollection?.Invoke();
            }
            SoundUtil.Play(new string[2] { "ButtonBottomBarClick", "TabButton" });
        }
    }

    private void DrawTabBar(float x, float y, float cw)
    {
        string[] array = new string[6]
        {
            Loc.T("ui.tab.weekly"),
            Loc.T("ui.tab.daily"),
            Loc.T("ui.tab.shop"),
            Loc.T("ui.tab.contracts"),
            Loc.T("ui.tab.collection"),
            Loc.T("ui.tab.stats")
        };
        // A negative _tabAnimStart means no switch has happened yet, so the animation counts as
        // finished. The active tab shrinks from 1.07 to 1.0 scale over 0.26 s.
        float num = ((_tabAnimStart < 0f) ? 1f : Mathf.Clamp01((Time.unscaledTime - _tabAnimStart) / 0.26f));
        float value = Mathf.Lerp(1.07f, 1f, EaseOut(num));
        for (int i = 0; i < array.Length; i++)
        {
            float x2 = x + (float)i * 140f;
            bool flag = _tab == i;
            Rect position = new Rect(x2, y, 132f, 42f);
            bool flag2;
            if (flag && num < 1f)
            {
                // The GUI matrix is saved and restored around the scaled button so the scale does
                // not leak into later widgets.
                Matrix4x4 matrix = GUI.matrix;
                GUIUtility.ScaleAroundPivot(new Vector2(value, value), new Vector2(x2 + 66f, y + 21f));
                flag2 = GUI.Button(position, array[i], _sTabActive);
                GUI.matrix = matrix;
            }
            else
            {
                flag2 = GUI.Button(position, array[i], flag ? _sTabActive : _sTabInactive);
            }
            if (flag2)
            {
                SwitchTab(i);
            }
        }
        // The underline slides from the old tab to the new one over 0.22 s, a little faster than
        // the tab's scale-in. Tabs are 140 apart and 132 wide.
        float num2 = ((_tabAnimStart < 0f) ? 1f : Mathf.Clamp01((Time.unscaledTime - _tabAnimStart) / 0.22f));
        float num3 = Mathf.Lerp(x + (float)_tabAnimFrom * 140f, x + (float)_tab * 140f, EaseOut(num2));
        if (num2 < 1f)
        {
            DrawGlow(num3 + 66f, y + 42f - 1f, 112.2f, ColAmber, 0.45f * (1f - num2));
        }
        GUI.DrawTexture(new Rect(num3, y + 42f - 2f, 132f, 2f), _texAccent);
    }

    /// <summary>
    /// Draws a fading background over the card, which gives the effect of the card fading in. Each
    /// index starts 45 ms later: card 3 begins at 0.135 s and is fully visible at 0.375 s.
    /// </summary>
    private void FadeInCard(float x, float y, float w, float h, int index)
    {
        if (!(_tabAnimStart < 0f))
        {
            float num = Mathf.Clamp01((Time.unscaledTime - _tabAnimStart - (float)index * 0.045f) / 0.24f);
            if (!(num >= 1f))
            {
                GUI.color = new Color(1f, 1f, 1f, 1f - num);
                GUI.DrawTexture(new Rect(x, y, w, h), _texBg);
                GUI.color = Color.white;
            }
        }
    }

    private void EnsureSquadStyles()
    {
        // The squad styles are built once, on the first draw. A non-null _sSquadName means all
        // five exist, because they are always created together.
        if (_sSquadName != null)
        {
            return;
        }
        // Uses the row style as the base when one exists, and otherwise the skin's label style.
        GUIStyle gUIStyle = _sRow ?? GUI.skin.label;
        _sSquadName = new GUIStyle(gUIStyle)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 15
        };
        _sSquadCell = new GUIStyle(gUIStyle)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 14
        };
        _sSquadCellR = new GUIStyle(gUIStyle)
        {
            alignment = TextAnchor.MiddleRight,
            fontSize = 14
        };
        _sSquadHead = new GUIStyle(gUIStyle)
        {
            alignment = TextAnchor.MiddleLeft,
            fontSize = 12
        };
        _sSquadHeadR = new GUIStyle(gUIStyle)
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

    private void DrawSquadStrip(float x, float y, float cw, float h)
    {
        EnsureSquadStyles();
        GUI.DrawTexture(new Rect(x, y, cw, 1f), _texSep);
        GUI.contentColor = ColAmber;
        TextLayout.Label(new Rect(x, y + 7f, 160f, 16f), Loc.T("ui.squad.team"), _sSquadHead);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y + 7f, cw, 16f), Loc.T("ui.squad.earned"), _sSquadHeadR);
        GUI.contentColor = Color.white;
        float num = y + 28f;
        List<SquadRowDto> list = _squadState?.Rows;
        // A null row list means no reply has arrived yet (loading). An empty list means the reply
        // had no rows.
        if (list == null || list.Count == 0)
        {
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, num, cw, 20f), Loc.T((list == null) ? "ui.squad.loading" : "ui.squad.empty"), _sSquadCell);
            GUI.contentColor = Color.white;
            return;
        }
        // At most three rows are shown, 22 apart, which fits the 100-high strip below its 28-high
        // header.
        int num2 = Mathf.Min(list.Count, 3);
        float num3 = 24f;
        float num4 = 92f;
        float num5 = 84f;
        // The name column takes whatever width is left after the rank (24), balance (92) and
        // earned (84) columns.
        float num6 = cw - num3 - num4 - num5;
        for (int i = 0; i < num2; i++)
        {
            SquadRowDto squadRowDto = list[i];
            float num7 = num + (float)i * 22f;
            if (squadRowDto.IsYou)
            {
                GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.1f);
                GUI.DrawTexture(new Rect(x, num7, cw, 20f), _texWhite);
                GUI.color = Color.white;
            }
            GUI.contentColor = (squadRowDto.IsYou ? ColAmber : ColGrey);
            TextLayout.Label(new Rect(x, num7, num3, 22f), (i + 1).ToString(), _sSquadCell);
            GUI.contentColor = (squadRowDto.IsYou ? ColAmber : ColText);
            TextLayout.Label(new Rect(x + num3, num7, num6, 22f), squadRowDto.IsYou ? Loc.T("ui.squad.you", squadRowDto.Nickname) : squadRowDto.Nickname, _sSquadCell);
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(x + num3 + num6, num7, num4, 22f), squadRowDto.GpBalance.ToString("N0"), _sSquadCellR);
            GUI.contentColor = ((squadRowDto.GpEarnedWeekend > 0) ? ColGreen : ColGrey);
            TextLayout.Label(new Rect(x + num3 + num6 + num4, num7, num5, 22f), "+" + squadRowDto.GpEarnedWeekend.ToString("N0"), _sSquadCellR);
        }
        GUI.contentColor = Color.white;
    }

    private float DrawModifierBanner(float x, float y, float cw)
    {
        WeekendModifierDto modifier = _state?.Modifier;
        // With no modifier, or one with an empty Id, no banner is drawn and zero is returned, so
        // the content below moves up.
        if (modifier == null || string.IsNullOrEmpty(modifier.Id))
        {
            return 0f;
        }
        GUI.DrawTexture(new Rect(x, y, cw, 36f), _texItemArt);
        GUI.DrawTexture(new Rect(x, y, cw, 3f), _texTopAmber);
        GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.75f);
        DrawRectOutline(x, y, cw, 36f, 1f);
        GUI.color = Color.white;
        // Uses the localized name and description when present, and falls back to the server text
        // otherwise.
        string text = Loc.Or("modifier." + modifier.Id + ".name", modifier.Name);
        string text2 = Loc.Or("modifier." + modifier.Id + ".desc", modifier.Description);
        GUI.contentColor = Color.white;
        TextLayout.Label(new Rect(x + 16f, y + 9f, cw * 0.34f, 20f), text, _sModName);
        string text3 = (modifier.IsPerKill ? Loc.T("ui.modifier.rate", modifier.GpPerKill.ToString("N0"), modifier.MaxKillsPerRaid.ToString("N0")) : Loc.T("ui.modifier.mult", modifier.Multiplier.ToString("0.##")));
        float num = x + 16f + cw * 0.34f;
        // The description fills the gap between the name column and the 260-wide rate column at
        // the right. It is clamped to zero on narrow panels.
        float width = Mathf.Max(0f, x + cw - 260f - 16f - num - 12f);
        TextLayout.Label(new Rect(num, y + 11f, width, 18f), text2, _sModDesc);
        TextLayout.Label(new Rect(x + cw - 260f - 16f, y + 9f, 260f, 20f), text3, _sModRate);
        _rModifier = new Rect(x, y, cw, 36f);
        // Returns the banner's 36 height plus a 10 gap, for the caller's layout.
        return 46f;
    }

    private void DrawWeeklyContent(float x, float y, float cw, float h)
    {
        if (!(_state?.IsWeekendActive ?? false))
        {
            string text = (string.IsNullOrEmpty(_state?.ScheduleText) ? Loc.T("ui.defaultSchedule") : _state.ScheduleText);
            DrawEmptyState(x, y, cw, h, "moon", Loc.T("ui.noWeekend"), Loc.T("ui.noWeekendSub", text));
            return;
        }
        float num = 0f;
        // When Fika is loaded, 110 at the bottom is kept for the squad strip. Squad data is
        // requested at most once every 8 s while this tab is drawn.
        if (FikaCompat.IsFikaLoaded)
        {
            num = 110f;
            if (Time.unscaledTime - _lastSquadReq > 8f)
            {
                _lastSquadReq = Time.unscaledTime;
                this.OnRequestSquad?.Invoke();
            }
        }
        float num2 = DrawModifierBanner(x, y, cw);
        float num3 = y + num2;
        DrawWeeklyHeroBand(x, num3, cw, 150f);
        _rTrack = new Rect(x, num3, cw, 150f);
        float num4 = num3 + 168f;
        DrawChallengesHeader(x, num4, cw);
        float num5 = num4 + 22f;
        GUI.DrawTexture(new Rect(x, num5, cw, 1f), _texSep);
        float y2 = num5 + 13f;
        // The challenge list gets the remaining height after the banner, hero band, header and
        // separator, minus the squad space.
        float h2 = h - num - (y2 - y);
        DrawWeeklyChallenges(x, y2, cw, h2);
        if (FikaCompat.IsFikaLoaded)
        {
            DrawSquadStrip(x, y + h - 100f, cw, 100f);
        }
    }

    private void DrawWeeklyHeroBand(float x, float y, float cw, float h)
    {
        GUI.DrawTexture(new Rect(x, y, cw, h), _texItemBg);
        GUI.DrawTexture(new Rect(x, y, cw, 3f), _texTopAmber);
        GUI.color = new Color(0.24f, 0.225f, 0.19f, 1f);
        DrawRectOutline(x, y, cw, h, 1f);
        GUI.color = Color.white;
        // The reward block takes 46% of the width, capped at 560. The tier track is drawn only
        // when more than 240 is left for it.
        float num = Mathf.Min(cw * 0.46f, 560f);
        float num2 = x + num + 24f;
        float num3 = cw - num - 40f;
        DrawNextRewardBlock(x + 22f, y, num - 32f, h);
        GUI.DrawTexture(new Rect(x + num + 4f, y + 18f, 1f, h - 36f), _texSep);
        if (num3 > 240f)
        {
            DrawTierTrack(num2, y + 6f, num3);
        }
    }

    private void DrawNextRewardBlock(float x, float y, float w, float h)
    {
        int num = CountDone();
        int num2 = _state?.TierThresholds?.Count ?? 0;
        int num3 = -1;
        // The next reward is the first threshold, in list order, that is not among the claimed
        // tiers. A null claimed list counts as none claimed.
        for (int i = 0; i < num2; i++)
        {
            int item = _state.TierThresholds[i];
            if (!(_state.ClaimedTiers?.Contains(item) ?? false))
            {
                num3 = i;
                break;
            }
        }
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y + 14f, 220f, 16f), Loc.T("ui.nextReward"), _sSection);
        GUI.contentColor = Color.white;
        // No unclaimed threshold, which includes an empty or missing threshold list, shows the
        // all-claimed message.
        if (num3 < 0)
        {
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(x, y + 44f, w, 24f), Loc.T("ui.allTiersClaimed"), _sItemLabel);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y + 72f, w, 34f), Loc.T("ui.allTiersClaimedSub"), _sItemSub);
            GUI.contentColor = Color.white;
            return;
        }
        int num4 = _state.TierThresholds[num3];
        bool flag = num >= num4 || _debugForceReady;
        long num5 = TierGpTemplate(num3);
        int num6 = Mathf.Max(0, num4 - num);
        // Progress ratio toward the threshold. For example, 3 done of 8 gives 0.375. A threshold
        // of 0 or less gives 0, so the division by zero is avoided.
        float num7 = ((num4 > 0) ? Mathf.Clamp01((float)num / (float)num4) : 0f);
        // Leaves 160 free for the claim button when the tier is ready.
        float num8 = w - 36f - (flag ? 160f : 0f);
        GUI.DrawTexture(new Rect(x, y + 40f, 28f, 28f), _texCoin);
        GUI.contentColor = (flag ? ColPurple : ColText);
        TextLayout.Label(new Rect(x + 36f, y + 36f, Mathf.Max(60f, num8), 28f), string.Format("{0:N0} GP", num5), _sGpValue);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y + 72f, w, 18f), Loc.T("ui.tierDropReward", num3 + 1), _sItemSub);
        GUI.contentColor = Color.white;
        float num9 = y + h - 44f;
        GUI.DrawTexture(new Rect(x, num9, w, 8f), _texBarBg);
        if (num7 > 0f)
        {
            GUI.DrawTexture(new Rect(x, num9, w * num7, 8f), flag ? _texTopPurple : _texBarFill);
        }
        GUI.contentColor = (flag ? ColPurple : ColGrey);
        TextLayout.Label(new Rect(x, num9 + 12f, w, 18f), flag ? Loc.T("ui.readyToClaim") : Loc.T("ui.heroPointsToGo", num, num4, num6), _sItemSub);
        GUI.contentColor = Color.white;
        if (flag && GUI.Button(new Rect(x + w - 150f, y + 34f, 150f, 32f), Loc.T("ui.claimTier", num3 + 1), _sCollectBtn))
        {
            // The claim passes the threshold value, not the tier index.
            this.OnClaimTier?.Invoke(num4);
        }
    }

    private void DrawChallengesHeader(float x, float y, float cw)
    {
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x, y, 220f, 18f), Loc.T("ui.challenges"), _sSection);
        int num = _state?.Challenges?.Count ?? 0;
        if (num > 0)
        {
            int num2 = CountCompleted();
            string text = Loc.T("ui.doneOf", num2, num);
            if (_state != null && _state.RerollEnabled)
            {
                // A RerollsMax of 0 or less is shown as unlimited rerolls.
                text += ((_state.RerollsMax > 0) ? ("   ·   " + Loc.T("ui.rerollsUsed", _state.RerollsUsed, _state.RerollsMax)) : ("   ·   " + Loc.T("ui.rerollsUsedUnlimited", _state.RerollsUsed)));
            }
            GUI.contentColor = ((num2 >= num) ? ColGreen : ColGrey);
            TextLayout.Label(new Rect(x + cw - 460f, y, 460f, 18f), text, _sCount);
        }
        GUI.contentColor = Color.white;
    }

    /// <summary>
    /// The modifier tutorial has 3 steps and the main tutorial has 13. GoToTutorialStep clamps to
    /// this range.
    /// </summary>
    private int TutorialStepCount => _tutorialIsModifier ? 3 : 13;

    public void StartTutorial()
    {
        _tutorialIsModifier = false;
        _tutorialActive = true;
        GoToTutorialStep(0);
    }

    /// <summary>
    /// This only sets a flag. The modifier tutorial starts later, through StartModifierTutorial.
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

    private void EndTutorial(bool markSeen)
    {
        _tutorialActive = false;
        if (markSeen)
        {
            // Must run before _tutorialIsModifier is cleared below, because the flag chooses which
            // seen key is written.
            PlayerPrefs.SetInt(_tutorialIsModifier ? "WeekendDrops_ModifierTutorialSeen_v1" : "WeekendDrops_TutorialSeen_v3", 1);
            PlayerPrefs.Save();
        }
        _tutorialIsModifier = false;
        SoundUtil.Play(new string[2] { "ButtonClick", "TabButton" });
    }

    private void GoToTutorialStep(int step)
    {
        _tutorialStep = Mathf.Clamp(step, 0, TutorialStepCount - 1);
        _tutorialStepTime = Time.unscaledTime;
        // The modifier tutorial always stays on tab 0. Main tutorial steps with no mapped tab (-1)
        // keep the current tab.
        int num = (_tutorialIsModifier ? 0 : TutorialTab(_tutorialStep));
        // Switching here sets _tab directly instead of calling SwitchTab, so no tab animation or
        // tab sound plays.
        if (num >= 0 && num != _tab)
        {
            _tab = num;
            _challengeScroll = Vector2.zero;
            _dailyScroll = Vector2.zero;
            _collectionScroll = Vector2.zero;
            if (num == 4)
            {
                this.OnRequestCollection?.Invoke();
            }
        }
        SoundUtil.Play(new string[2] { "ButtonClick", "TabButton" });
    }

    /// <summary>
    /// Maps a main-tutorial step to the tab it must show. Steps 0 to 4 and any unlisted step return
    /// -1, which leaves the tab as it is.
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

    private void TutorialContent(int step, out string title, out string body, out Rect highlight)
    {
        if (_tutorialIsModifier)
        {
            title = Loc.T(string.Format("ui.modtut.{0}.title", step));
            body = Loc.T(string.Format("ui.modtut.{0}.body", step));
            // Modifier tutorial: step 0 highlights the banner and later steps highlight the body.
            // The banner rect only has a value if a modifier was drawn.
            highlight = ((step == 0) ? _rModifier : _rBody);
            return;
        }
        title = Loc.T(string.Format("ui.tut.{0}.title", step));
        body = Loc.T(string.Format("ui.tut.{0}.body", step));
        switch (step)
        {
            case 0:
                // An empty rect for the intro step means nothing is highlighted.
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
            default:
                highlight = _rBody;
                break;
        }
    }
}
