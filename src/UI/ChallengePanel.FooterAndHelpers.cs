/*
 * Draws the lower parts of the challenge panel with Unity IMGUI: each barter card's cost slots and
 * its two-click trade button, the shop category chips, and the footer with its guide button, debug
 * controls, credit line and Esc hint. It also holds helpers that count completed challenges, map
 * difficulty to a label and colour, pick tier GP rewards, strip test tags, choose track textures,
 * ease animations and format durations. IMGUI code runs again on every GUI event, so the arm
 * state, filter, scroll and debug fold state are kept in fields between calls. Every method that
 * changes GUI.color or GUI.contentColor sets it back to white.
 */
using System;
using EFT.UI;
using ProjectBrainiac.WeekendTextLayout;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using WeekendDropsUI.Services;
using WeekendDropsUI.Models;

namespace WeekendDropsUI.UI
{
    public partial class ChallengePanel
    {
        /// <summary>
        /// Cost slots run left to right from cy+140, 70 px apart: three costs sit at cx+12, cx+82
        /// and cx+152. The trade button fills the card width, less 12 px on each side, 37 px above
        /// the card's bottom edge.
        /// </summary>
        private void DrawBarterFooter(
            float cx, float cy, float cardW, float cardH,
            ShopItemDto item, bool affordable)
        {
            // total barter cost slots: icon + have/required (green when met)
            float ix = cx + 12f;
            float iy = cy + 140f;
            foreach (ShopContentDto bc in item.BarterCost)
            {
                // A skipped entry uses no slot, so the slots after it move left.
                if (bc == null
                    || string.IsNullOrEmpty(bc.TemplateId)) continue;
                int have;
                // A template missing from _barterCounts leaves have at 0, so that cost shows as
                // unmet.
                _barterCounts.TryGetValue(
                    bc.TemplateId, out have);
                bool ok = have >= bc.Count;
                Rect slot = new Rect(ix, iy,
                    20f, 20f);
                GUI.DrawTexture(slot, _texItemArt);
                // The icon is requested and then read on every draw while the slot is visible.
                WdItemIconCache.Request(bc.TemplateId);
                Sprite bcIcon = WdItemIconCache.Get(bc.TemplateId);
                WdItemIconCache.Draw(slot, bcIcon, Color.white);
                // thin hairline outline
                GUI.color = ok
                    ? new Color(ColGreen.r, ColGreen.g,
                        ColGreen.b, 0.55f)
                    : new Color(0.66f, 0.34f, 0.26f, 0.6f);
                DrawRectOutline(ix, iy, 20f,
                    20f, 1f);
                GUI.color = Color.white;
                GUI.contentColor = ok
                    ? ColGreen
                    : new Color(0.8f, 0.45f, 0.36f, 1f);
                // Have is capped at the required count, so holding 5 of 3 shows "3/3".
                TextLayout.Label(
                    new Rect(ix + 24f, iy + 1f, 40f, 18f),
                    string.Format("{0}/{1}",
                        Mathf.Min(have, bc.Count),
                        bc.Count),
                    _sSub);
                ix += 70f;
            }
            GUI.contentColor = Color.white;
            Rect btnRect = new Rect(
                cx + 12f, cy + cardH - 37f,
                cardW - 24f, 27f);
            // 2-tap confirm: arm on first click, execute on second (3s window)
            bool armed = _barterArmedId == item.Id
                && Time.unscaledTime < _barterArmedUntil;
            // An unaffordable listing gets a plain label, not a button, and its arm state is left
            // as it was.
            if (!affordable)
            {
                TextLayout.Label(btnRect, Loc.T("ui.needItems"), _sBuyBtnOff);
            }
            else if (armed)
            {
                if (GUI.Button(btnRect,
                    Loc.T("ui.confirmTrade"),
                    _sBuyBtn))
                {
                    // The arm is cleared before the event fires, so the next draw shows the plain
                    // trade button again.
                    _barterArmedId = null;
                    _barterArmedUntil = -1f;
                    OnTradeIn?.Invoke(item.Id);
                }
            }
            else if (GUI.Button(btnRect,
                Loc.T("ui.tradeIn"), _sBuyBtn))
            {
                // Only one listing can be armed at a time, because arming one replaces the stored
                // id. The window uses unscaled time, so it ignores Time.timeScale and lapses back
                // to "trade in" after 3 s.
                _barterArmedId = item.Id;
                _barterArmedUntil = Time.unscaledTime + 3f;
                SoundUtil.Play("ButtonClick", "TabButton");
            }

        }

        /// <summary>
        /// This uses the same skip rule as the footer, so an entry with an empty template id never
        /// blocks a trade. A list made only of such entries counts as affordable.
        /// </summary>
        private bool BarterAffordable(ShopItemDto item)
        {
            // no barter cost → not a barter listing
            if (item.BarterCost == null
                || item.BarterCost.Count == 0)
                return false;
            foreach (ShopContentDto bc in item.BarterCost)
            {
                if (bc == null
                    || string.IsNullOrEmpty(bc.TemplateId)) continue;
                int have;
                _barterCounts.TryGetValue(
                    bc.TemplateId, out have);
                if (have < bc.Count) return false;
            }
            return true;
        }

        // Category chip (shop tabs) — active = raised gold-tint fill + gold border + gold text
        private float DrawShopChip(
            float rx, float ry, float rh, string text,
            float w, bool active, int cat)
        {
            // Active = gold stroke/text + gold-tint fill;
            // inactive = muted outline + muted text on earth panel fill.
            Color fill = active
                ? new Color(0.102f, 0.078f, 0.031f, 1f)
                : new Color(0.086f, 0.086f, 0.094f, 1f);
            Color border = active
                ? new Color(0.541f, 0.392f, 0.125f, 1f)
                : ColSep;
            Color txt = active ? ColAmber : ColGrey;
            DrawChip(rx, ry, w, rh, text, fill, border, txt, _sChip);
            // An invisible button laid over the chip catches the click. Clicking the chip that is
            // already active plays no sound and keeps the scroll position.
            if (GUI.Button(new Rect(rx, ry, w, rh),
                GUIContent.none, GUIStyle.none))
            {
                if (_shopFilter != cat)
                {
                    _shopFilter = cat;
                    // The scroll is reset so the newly filtered list starts at the top.
                    _shopScroll = Vector2.zero;
                    SoundUtil.Play("ButtonClick", "TabButton");
                }
            }
            // Returns the chip width plus an 8 px gap, so the caller can move to the next x.
            return w + 8f;
        }

        /// <summary>
        /// Footer buttons are 96 px wide and placed 106 px apart from the left edge. The text on
        /// the right is laid out from the far edge, x + cw.
        /// </summary>
        private void DrawFooter(float x, float y, float cw)
        {
            float cx = x; float cy = y + 4f;
            if (GUI.Button(new Rect(cx, cy, 96f, 28f),
                Loc.T("ui.guide"), _sTestBtn))
            {
                StartTutorial();
            }
            cx += 106f;
            // DEBUG toggle (only in DebugMode). Folded by default, so the developer buttons do not
            // take over the centre column; a click unfolds the rows.
            if (!(_state?.DebugMode ?? false)) _debugOpen = false;
            bool dbg = _state?.DebugMode ?? false;
            if (dbg)
            {
                if (GUI.Button(new Rect(cx, cy, 96f, 28f),
                    (_debugOpen ? "▾ " : "▸ ") + "DEBUG",
                    _sTestBtn))
                {
                    _debugOpen = !_debugOpen;
                    SoundUtil.Play("ButtonClick", "TabButton");
                }
                cx += 106f;
            }
            if (_debugOpen) DrawDebugRows(x, y, cw);
            // bottom-right co-credit line (only when set) — left of the Esc hint
            string credit = Loc.Credit;
            if (!string.IsNullOrEmpty(credit))
            {
                GUI.contentColor = ColDim;
                // The credit ends 150 px from the right edge, which leaves room for the 130 px Esc
                // hint at cw-140.
                TextLayout.Label(new Rect(x + cw - 500f, y + 8f, 350f, 20f),
                    Loc.T(
                        "ui.translatedBy",
                        Loc.LanguageName ?? Loc.Language,
                        credit),
                    _sCreditLine);
                GUI.contentColor = Color.white;
            }
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x + cw - 140f, y + 8f, 130f, 20f), Loc.T("ui.escClose"), _sSub);
            GUI.contentColor = Color.white;
        }

        // DEBUG button rows: folded by default; unfolded, they wrap and stack so they never
        // overflow the form width (the palette grows upward with the row count, its anchor stays).
        private void DrawDebugRows(float x, float y, float cw)
        {
            // This first pass counts rows with the same wrap rule the drawing pass uses. The first
            // button on a row is always placed, even if it is wider than rowW. Example: with rowW
            // 400 and 150 px buttons, acc goes 158, 316, and the third button wraps to row 2.
            float rowW = Mathf.Max(200f, cw - 150f);
            int rows = 1;
            float acc = 0f;
            foreach (var b in DebugButtons)
            {
                if (acc > 0f && acc + b.w > rowW) { rows++; acc = 0f; }
                acc += b.w + 8f;
            }
            // The block grows upward by 32 per row so the bottom row sits just above the footer's
            // buttons, which are drawn first and would take its clicks.
            float top = y - rows * 32f;
            FillRect(x - 8f, top - 2f, rowW + 16f, rows * 32f + 4f,
                new Color(0.04f, 0.04f, 0.05f, 0.88f));
            // The backdrop rectangle is stored in _rDebugRows with the same bounds that were just
            // filled.
            _rDebugRows = new Rect(x - 8f, top - 2f, rowW + 16f, rows * 32f + 4f);
            float cx = x;
            float cy = top;
            foreach (var b in DebugButtons)
            {
                // Checking cx > x matches acc > 0 in the counting pass, so both passes agree on
                // where rows break.
                if (cx > x && cx + b.w > x + rowW)
                {
                    cx = x;
                    cy += 32f;
                }
                DrawDebugButton(cx, cy, b.w, b.btn, b.action);
                cx += b.w + 8f;
            }
        }

        private void DrawDebugButton(
            float bx, float by, float w, string label, string action)
        {
            // @forceclaim shows _debugForceReady. contract_realboard shows as on when contract
            // state exists and its DebugMode is off. Other actions get no ●/○ marker.
            bool toggled = action == "@forceclaim"
                ? _debugForceReady
                : action == "contract_realboard" && _contractsState != null
                    && !_contractsState.DebugMode;
            bool showToggle = action == "@forceclaim" || action == "contract_realboard";
            string lbl = showToggle
                ? (toggled ? "● " : "○ ") + label
                : label;
            if (GUI.Button(new Rect(bx, by + 4f, w, 28f),
                lbl, _sTestBtn))
            {
                if (action == "@forceclaim")
                {
                    // visual-only ready toggle: no server state → works without DEBUG MODE
                    _debugForceReady = !_debugForceReady;
                }
                else
                {
                    // Every action except @forceclaim is passed out by its string name.
                    OnDebugAction?.Invoke(action);
                }
                SoundUtil.Play("ButtonClick", "TabButton");
            }
        }

        // Completed challenges weighted by difficulty (at least 1 each); compared against the tier thresholds.
        private int CountDone()
        {
            // A difficulty of zero or less counts as 1. Completed challenges of difficulty 3, 0
            // and 2 give 6.
            int done = 0;
            if (_state?.Challenges != null)
                foreach (var c in _state.Challenges)
                    if (c.Completed) done += c.Difficulty > 0 ? c.Difficulty : 1;
            return done;
        }

        /// <summary>
        /// Unlike CountDone, this counts each completed challenge once, whatever its difficulty.
        /// </summary>
        private int CountCompleted()
        {
            int count = 0;
            if (_state?.Challenges != null)
                foreach (var c in _state.Challenges)
                    if (c.Completed) count++;
            return count;
        }

        // Difficulty label and colour: easy green, medium amber, hard red.
        private static string DifficultyName(int pts)
        {
            // Thresholds: 3 or more is hard, exactly 2 is medium, and anything else, including 0
            // or a negative value, is easy.
            return Loc.T(pts >= 3
                ? "ui.diff.hard"
                : pts == 2 ? "ui.diff.medium"
                : "ui.diff.easy");
        }

        /// <summary>
        /// These use the same thresholds as DifficultyName, so a label and its colour always agree.
        /// </summary>
        private static Color DifficultyColor(int pts)
        {
            return pts >= 3
                ? new Color(0.88f, 0.46f, 0.46f, 1f)   // hard → red
                : pts == 2
                    ? new Color(0.92f, 0.74f, 0.42f, 1f) // medium → amber
                    : new Color(0.56f, 0.79f, 0.6f, 1f); // easy → green
        }

        // TierGp = actual template reward (authority), with fixed fallback values.
        private long TierGpTemplate(int tierIndex)
        {
            // The template value is used only when the index is within the list and the value is
            // positive. Otherwise the fixed table applies.
            var rw = _state?.TierGpRewards;
            if (rw != null && tierIndex >= 0 && tierIndex < rw.Count && rw[tierIndex] > 0)
                return rw[tierIndex];
            long[] fb = { 150L, 300L, 500L, 750L };
            // Past the table, the reward grows by 200 per tier: index 5 gives (5+1)*200 = 1200.
            return tierIndex < fb.Length ? fb[tierIndex] : (tierIndex + 1) * 200L;
        }

        private static string StripTestPrefix(string s)
        {
            // Null becomes an empty string, so callers always get text back.
            if (s == null) return "";
            s = s.Trim();
            // The loop strips repeated tags in any case, so "[test] (TEST) Name" becomes "Name".
            // Both tags are 6 characters long.
            while (true)
            {
                if (s.StartsWith("[TEST]", StringComparison.OrdinalIgnoreCase))
                    s = s.Substring(6).TrimStart();
                else if (s.StartsWith("(TEST)", StringComparison.OrdinalIgnoreCase))
                    s = s.Substring(6).TrimStart();
                else break;
            }
            return s;
        }

        // type → track Fill texture
        private Texture2D ChallengeAccent(string type, bool done)
        {
            // A completed challenge always gets the green texture, whatever its type.
            if (done) return _texTopGreen;
            switch (ChallengeKinds.Of(type))
            {
                case ChallengeKind.Kill: return _texBarKill;
                case ChallengeKind.Survive: return _texTopAmber;
                case ChallengeKind.Loot: return _texBarObtain;
                default: return _texNodeBorder;
            }
        }

        // --- Motion (ease-out curves; claim pulse colour) ---
        private static float EaseOut(float t)
        {
            // Cubic ease-out: t = 0.5 gives 1 - 0.5³ = 0.875. Input outside 0–1 is clamped.
            float x = Mathf.Clamp01(t);
            return 1f - Mathf.Pow(1f - x, 3f);
        }

        private static float EaseOutBack(float t)
        {
            // ease-out with a soft overshoot
            float x = Mathf.Clamp01(t);
            const float c1 = 1.70158f;
            // The curve starts at 0 and ends at 1 but rises above 1 on the way: x = 0.8 gives
            // about 1.047, which is the overshoot.
            return 1f + 2.70158f * Mathf.Pow(x - 1f, 3f) + c1 * Mathf.Pow(x - 1f, 2f);
        }

        private static Color PulsePaleGold()
        {
            // ColPaleGold ×0.92
            return new Color(ColPaleGold.r * 0.92f, ColPaleGold.g * 0.92f, ColPaleGold.b * 0.92f, 1f);
        }

        private static string FormatTime(double secs)
        {
            // At one day or more it shows whole days and leftover hours: 93784 s gives 1 and 2.
            // Otherwise it shows hours and zero-padded minutes, or minutes and zero-padded
            // seconds: 65 s gives 1 and "05".
            var ts = TimeSpan.FromSeconds(secs);
            if (ts.TotalDays >= 1) return Loc.T("ui.time.dh", (int)ts.TotalDays, ts.Hours);
            if (ts.TotalHours >= 1) return Loc.T("ui.time.hm", ts.Hours, ts.Minutes.ToString("D2"));
            return Loc.T("ui.time.ms", ts.Minutes, ts.Seconds.ToString("D2"));
        }
    }
}
