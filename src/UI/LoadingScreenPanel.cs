/*
 * Draws a translucent, draggable loading-screen panel with IMGUI that rotates through pages of
 * weekly challenges, daily challenges and a rotating tip. Callers feed it data through SetState
 * and SetDailyState, call Show to restart the intro timer, and then call Draw from the GUI pass.
 * Draw rebuilds the page list on every call and picks the current page from elapsed unscaled time.
 * It eases the content height toward that page's measured height and lays out the header, section
 * title, content and an animated bar from fixed pixel constants. Position lives in static anchor
 * fractions, which dragging updates and OnMoved reports when a drag ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;
using ProjectBrainiac.WeekendTextLayout;

namespace WeekendDropsUI.UI
{
    public class LoadingScreenPanel
    {
        /// <summary>
        /// Each colour is used as a tint over a white texture, and its alpha is multiplied by the
        /// intro fade in Draw, so ColBg at 0.80 never becomes fully opaque.
        /// </summary>
        static readonly Color ColBg     = new Color(0.055f, 0.056f, 0.062f, 0.80f);
        static readonly Color ColBgTop  = new Color(0.090f, 0.082f, 0.070f, 0.82f);
        static readonly Color ColAccent = new Color(0.827f, 0.541f, 0.212f, 1.00f);
        static readonly Color ColSep    = new Color(0.255f, 0.255f, 0.265f, 0.65f);
        static readonly Color ColGreen  = new Color(0.494f, 0.706f, 0.400f, 1.00f);
        static readonly Color ColGrey   = new Color(0.680f, 0.680f, 0.695f, 1.00f);
        static readonly Color ColText   = new Color(0.895f, 0.895f, 0.905f, 1.00f);
        static readonly Color ColDim    = new Color(0.545f, 0.545f, 0.570f, 1.00f);
        static readonly Color ColBarBg  = new Color(0.135f, 0.135f, 0.143f, 1.00f);
        static readonly Color ColBorder = new Color(0.290f, 0.255f, 0.195f, 0.55f);

        /// <summary>
        /// Timings are in unscaled seconds, so the panel keeps animating while Time.timeScale is
        /// zero.
        /// </summary>
        const float IntroSeconds = 0.45f;
        const float CycleSeconds = 4.0f;
        const float FadeSeconds  = 0.35f;
        const float CometSeconds = 1.4f;

        /// <summary>
        /// Anchors are the panel's centre as fractions of the virtual view (UIScale.VW/VH) and are
        /// static, so every instance shares one position; dragging rewrites them.
        /// </summary>
        public static float AnchorCX = 0.66f;
        public const  float DefaultAnchorCX = 0.66f;
        public static float AnchorCY = 0.60f;
        public const  float DefaultAnchorCY = 0.60f;

        bool  _dragging;
        float _dragGrabX, _dragGrabY;
        /// <summary>
        /// Raised only when a drag ends, with the new centre fractions.
        /// </summary>
        public static event Action<float, float> OnMoved;

        /// <summary>
        /// Layout sizes are in the same units as UIScale.VW and VH; Draw adds them up to get the
        /// panel height.
        /// </summary>
        const float W      = 540f;
        const float PadX   = 24f;
        const float AccentH = 3f;
        const float PadTop = 13f;
        const float TitleH = 30f;
        const float SubH   = 15f;
        const float HdrGap = 12f;
        const float SepH   = 1f;
        const float SecPad = 14f;
        const float SecH   = 20f;
        const float SecGap = 9f;
        const float ContentPad = 16f;
        const float BarH   = 6f;
        const float PadBot = 14f;
        const float RowH   = 20f;
        const float MiniBarH = 4f;
        const float RowGap = 12f;
        const int   MaxRows = 4;                    // per-page row cap

        GUIStyle _titleStyle, _subStyle, _sectionStyle, _statStyle, _rowStyle, _countStyle, _tipStyle;
        Texture2D _texBg, _texTop, _texAccent, _texSep, _texWhite, _texBarBg, _texGreen,
                  _texComet, _texDot;
        bool _ready;
        /// <summary>
        /// Starts far in the past, so drawing before Show gives a large elapsed time and the intro
        /// fade is already finished.
        /// </summary>
        float _shownAt = -999f;

        WeekendStateDto _state;
        DailyStateDto   _dailyState;

        public void SetState(WeekendStateDto state) { _state = state; }
        public void SetDailyState(DailyStateDto state) { _dailyState = state; }
        /// <summary>
        /// Resetting the animated height to the -1 sentinel makes the first Draw snap to the
        /// measured height instead of easing from a stale value.
        /// </summary>
        public void Show() { _shownAt = Time.unscaledTime; _animContentH = -1f; }

        // ---------------- pages ----------------

        sealed class Page
        {
            /// <summary>
            /// A page is a title, an optional right-aligned stat, and two delegates that receive
            /// the panel so that the lambdas built in BuildPages can call its instance helpers.
            /// </summary>
            public string Title;
            public string Stat;
            public Func<LoadingScreenPanel, float, float> Measure;                         // (panel, contentWidth) -> height
            public Action<LoadingScreenPanel, float, float, float, float, float> Render;   // (panel, x, y, w, h, alpha)
        }

        const int TipCount = 8;
        /// <summary>
        /// Smoothed content height; a negative value means it is not yet set.
        /// </summary>
        float _animContentH = -1f;

        // ------------------------------------------------------------
        // Drawing
        // ------------------------------------------------------------

        public void Draw()
        {
            EnsureReady();
            // Example with n = 3 pages: at t = 9, cycle = 2, into = 1 and page = 2 % 3 = 2, so the
            // tip page shows at full content alpha.
            float t = Time.unscaledTime - _shownAt;
            float alpha = EaseOutCubic(Mathf.Clamp01(t / IntroSeconds));
            // At t = 0 the panel sits 18 units lower and fully transparent; the ease-out cubic
            // brings it up and in over 0.45 s.
            float slide = (1f - alpha) * 18f;                       // slides up into its resting spot

            var pages = BuildPages();
            int n = pages.Count;
            int cycle = Mathf.FloorToInt(t / CycleSeconds);
            float into = t - cycle * CycleSeconds;
            int page = n > 0 ? cycle % n : 0;
            float contentAlpha = PageFade(into);

            var current = n > 0 ? pages[page] : null;
            float contentW = W - PadX * 2f;
            float desiredH = current != null ? current.Measure(this, contentW) : 0f;
            // Frame-rate independent easing: at 60 fps the factor is 1 - exp(-0.2) ≈ 0.18 of the
            // remaining gap per frame, so page changes resize the panel smoothly.
            if (_animContentH < 0f) _animContentH = desiredH;
            else _animContentH = Mathf.Lerp(_animContentH, desiredH, 1f - Mathf.Exp(-12f * Time.unscaledDeltaTime));
            float contentH = _animContentH;

            // With every fixed term summed, panelH = 153 + contentH; three challenge rows
            // (contentH 96) give 249.
            float headerH = 45f;
            // The header block is sized by headerH rather than TitleH + SubH, so the separator
            // sits at ty + 45 + 12 regardless of title font height.
            float panelH = ContentPad + headerH + HdrGap + SepH + SecPad + SecH + SecGap
                         + contentH + ContentPad + BarH + PadBot;

            // The anchor gives the centre: with VW 1920 and AnchorCX 0.66, x = 1267.2 - 270 =
            // 997.2. Both axes are then clamped so the panel stays on screen, and the lower bound
            // stays at 0 when the view is smaller than the panel.
            float x = UIScale.VW * AnchorCX - W * 0.5f;
            float y = UIScale.VH * AnchorCY - panelH * 0.5f + slide;
            x = Mathf.Clamp(x, 0f, Mathf.Max(0f, UIScale.VW - W));
            y = Mathf.Clamp(y, 0f, Mathf.Max(0f, UIScale.VH - panelH));
            // Runs after clamping so that a drag can override the computed position on this same
            // event.
            HandleDrag(ref x, ref y, panelH);

            Draw(x, y, W, panelH, ColBg, _texBg, alpha);
            // The top band covers only the header height and is drawn at 60 % of the intro alpha
            // over the body.
            Draw(x, y, W, ContentPad + headerH, ColBgTop, _texTop, alpha * 0.6f);
            Draw(x, y, W, AccentH, ColAccent, _texAccent, alpha);
            DrawBorder(x, y, W, panelH, ColBorder, alpha);

            bool active = _state?.IsWeekendActive ?? false;
            float px = x + PadX;
            float pw = W - PadX * 2f;
            float ty = y + AccentH + PadTop;

            // The title turns accent-coloured while the weekend is active and grey otherwise.
            Label(new Rect(px, ty, pw, TitleH), Loc.T("ui.title"), _titleStyle,
                active ? ColAccent : ColGrey, alpha);
            Label(new Rect(px, ty + TitleH, pw, SubH), HeaderStatus(active), _subStyle, ColDim, alpha);
            // The dots are right-aligned to the content edge and vertically centred on the title
            // row.
            DrawPageDots(x + W - PadX, ty, TitleH, n, page, alpha);

            float sepY = ty + headerH + HdrGap;
            Draw(px, sepY, pw, SepH, ColSep, _texSep, alpha);

            float secY = sepY + SepH + SecPad;
            if (current != null)
            {
                // A thin accent bar, inset 3 units top and bottom, precedes the section title,
                // which is shifted 11 units right to clear it.
                Draw(px, secY + 3f, 3f, SecH - 6f, ColAccent, _texAccent, alpha);
                Label(new Rect(px + 11f, secY, pw - 11f, SecH), current.Title, _sectionStyle, ColAccent, alpha);
                // The stat shares the section title's rect but uses a right-aligned style, so the
                // two sit at opposite ends.
                if (!string.IsNullOrEmpty(current.Stat))
                    Label(new Rect(px, secY, pw, SecH), current.Stat, _statStyle, ColDim, alpha);
            }

            float contentY = secY + SecH + SecGap;
            if (current != null)
                current.Render(this, px, contentY, pw, contentH, alpha * contentAlpha);

            float barY = contentY + contentH + ContentPad;
            DrawComet(px, barY, pw, BarH, alpha);
        }

        /// <summary>
        /// Active weekends show a countdown when time is left, otherwise a plain live label;
        /// inactive ones pick a variant that depends on whether any daily challenges exist.
        /// </summary>
        string HeaderStatus(bool active)
        {
            if (active)
            {
                float remaining = LiveRemaining();
                return remaining > 0f
                    ? Loc.T("ui.weekendLiveEnds", FormatSpan(remaining))
                    : Loc.T("ui.weekendLive");
            }
            return (_dailyState?.Challenges is { Count: > 0 })
                ? Loc.T("ui.weekendOfflineDailies")
                : Loc.T("ui.weekendOffline");
        }

        /// <summary>
        /// Counts down locally from the last fetch: 3600 s remaining, fetched at 100 and now 160
        /// gives 3540. A FetchedAt of zero or less skips the adjustment, and the result never goes
        /// below zero.
        /// </summary>
        float LiveRemaining()
        {
            if (_state == null) return 0f;
            float r = (float)_state.TimeRemainingSeconds;
            if (_state.FetchedAt > 0f) r -= Time.unscaledTime - _state.FetchedAt;
            return Mathf.Max(0f, r);
        }

        /// <summary>
        /// Shows only the two largest units: 90061 s becomes "1d 1h", 3700 s becomes "1h 1m", and
        /// anything under a minute becomes "0m".
        /// </summary>
        static string FormatSpan(float seconds)
        {
            int total = Mathf.Max(0, Mathf.FloorToInt(seconds));
            int days = total / 86400;
            int hours = (total % 86400) / 3600;
            int minutes = (total % 3600) / 60;
            if (days > 0) return $"{days}d {hours}h";
            if (hours > 0) return $"{hours}h {minutes}m";
            return $"{minutes}m";
        }

        // ---------------- pages ----------------

        List<Page> BuildPages()
        {
            var pages = new List<Page>();

            // Challenge pages are added only when their list is non-empty, while the tip page is
            // always added last, so the list always has at least one page.
            var weekly = _state?.Challenges;
            if (weekly is { Count: > 0 })
                pages.Add(new Page
                {
                    Title   = Loc.T("ui.weeklyChallenges"),
                    Stat    = DoneStat(CountDone(weekly), weekly.Count),
                    Measure = (p, w) => p.RowsHeight(weekly.Count),
                    Render  = (p, x, y, w, h, a) => p.RenderChallengeRows(x, y, w, weekly, a),
                });

            var daily = _dailyState?.Challenges;
            if (daily is { Count: > 0 })
                pages.Add(new Page
                {
                    Title   = Loc.T("ui.dailyChallenges"),
                    Stat    = DoneStat(CountDone(daily), daily.Count),
                    Measure = (p, w) => p.RowsHeight(daily.Count),
                    Render  = (p, x, y, w, h, a) => p.RenderDailyRows(x, y, w, daily, a),
                });

            pages.Add(new Page
            {
                Title   = Loc.T("ui.fieldTip"),
                Stat    = "",
                Measure = (p, w) => p.TipHeight(w),
                Render  = (p, x, y, w, h, a) => p.RenderTip(x, y, w, h, a),
            });

            return pages;
        }

        /// <summary>
        /// Null entries are skipped, so they count toward the total in DoneStat but never toward
        /// done.
        /// </summary>
        static int CountDone<T>(List<T> list) where T : IChallengeProgress
        {
            int n = 0;
            foreach (var c in list) if (c != null && c.Completed) n++;
            return n;
        }

        static string DoneStat(int done, int total) => Loc.T("ui.doneStat", done, total);

        /// <summary>
        /// The last row's gap is dropped: 3 rows give 3 * 36 - 12 = 96. A count of 0 still reserves
        /// one row (24), and counts above MaxRows stop at 4 rows (132).
        /// </summary>
        float RowsHeight(int count)
        {
            int visible = Mathf.Clamp(count, 1, MaxRows);
            return visible * (RowH + MiniBarH + RowGap) - RowGap;
        }

        float TipHeight(float w)
        {
            string tip = CurrentTip();
            // Wrapped height for the content width, but never less than one row plus its mini bar
            // (24), so short tips do not shrink the panel.
            float h = _tipStyle.CalcHeight(new GUIContent(tip), w);
            return Mathf.Max(RowH + MiniBarH, h);
        }

        /// <summary>
        /// The tip changes every cycle whether or not the tip page is showing: at k = 9 it reads
        /// key "ui.tip.2", and keys run from 1 to TipCount.
        /// </summary>
        string CurrentTip()
        {
            float t = Time.unscaledTime - _shownAt;
            int k = Mathf.Max(0, Mathf.FloorToInt(t / CycleSeconds));
            return Loc.T("ui.tip." + ((k % TipCount) + 1));
        }

        void HandleDrag(ref float x, ref float y, float panelH)
        {
            // A hidden cursor cancels any drag in progress.
            if (!Cursor.visible) { _dragging = false; return; }
            Event e = Event.current;
            if (e == null) return;
            Rect body = new Rect(x, y, W, panelH);
            Vector2 m = e.mousePosition;
            // A left press inside the panel starts a drag and stores the grab offset, so the panel
            // keeps its position relative to the cursor instead of jumping to it.
            if (!_dragging && e.type == EventType.MouseDown && e.button == 0 && body.Contains(m))
            {
                _dragging = true;
                _dragGrabX = m.x - x;
                _dragGrabY = m.y - y;
                e.Use();
            }
            else if (_dragging && e.type == EventType.MouseDrag)
            {
                // Moves the panel within the view and writes the static anchors at once, so the
                // next Draw computes the same spot.
                x = Mathf.Clamp(m.x - _dragGrabX, 0f, Mathf.Max(0f, UIScale.VW - W));
                y = Mathf.Clamp(m.y - _dragGrabY, 0f, Mathf.Max(0f, UIScale.VH - panelH));
                SetAnchorFrom(x, y, panelH);
                e.Use();
            }
            else if (_dragging && (e.type == EventType.MouseUp || e.type == EventType.MouseLeaveWindow))
            {
                _dragging = false;
                SetAnchorFrom(x, y, panelH);
                OnMoved?.Invoke(AnchorCX, AnchorCY);
                e.Use();
            }
            else if (_dragging)
            {
                x = Mathf.Clamp(UIScale.VW * AnchorCX - W * 0.5f, 0f, Mathf.Max(0f, UIScale.VW - W));
                y = Mathf.Clamp(UIScale.VH * AnchorCY - panelH * 0.5f, 0f, Mathf.Max(0f, UIScale.VH - panelH));
            }
        }

        /// <summary>
        /// The inverse of the positioning in Draw: x 997.2 plus half width 270 gives 1267.2, which
        /// is 0.66 of 1920. A zero view size leaves the anchor unchanged.
        /// </summary>
        static void SetAnchorFrom(float x, float y, float panelH)
        {
            if (UIScale.VW > 0f) AnchorCX = Mathf.Clamp01((x + W * 0.5f) / UIScale.VW);
            if (UIScale.VH > 0f) AnchorCY = Mathf.Clamp01((y + panelH * 0.5f) / UIScale.VH);
        }

        /// <summary>
        /// Only the first MaxRows entries are drawn, which matches the height RowsHeight reserves
        /// for the page.
        /// </summary>
        void RenderChallengeRows(float x, float y, float w,
                                 List<ChallengeDto> list, float a)
        {
            float stride = RowH + MiniBarH + RowGap;
            int count = Mathf.Min(list.Count, MaxRows);
            for (int i = 0; i < count; i++)
            {
                var c = list[i];
                DrawRow(x, y, w, StripTestPrefix(c.Description), c.Current, c.Target, c.Completed, a);
                y += stride;
            }
        }
        void RenderDailyRows(float x, float y, float w,
                             List<DailyChallengeDto> list, float a)
        {
            float stride = RowH + MiniBarH + RowGap;
            int count = Mathf.Min(list.Count, MaxRows);
            for (int i = 0; i < count; i++)
            {
                var c = list[i];
                DrawRow(x, y, w, StripTestPrefix(c.Description), c.Current, c.Target, c.Completed, a);
                y += stride;
            }
        }

        void RenderTip(float x, float y, float w, float h, float a)
            => Label(new Rect(x, y, w, h), CurrentTip(), _tipStyle, ColText, a);

        /// <summary>
        /// The description is cut to 49 characters plus an ellipsis when longer than 50. Its label
        /// stops 66 units short of the right edge to leave a 4-unit gap before the 62-unit count
        /// column.
        /// </summary>
        void DrawRow(float x, float y, float w, string raw, int cur, int tgt, bool done, float a)
        {
            // A target of zero gives an empty bar instead of dividing by zero; the fraction is
            // clamped so overshoot fills the bar exactly once.
            float frac = tgt > 0 ? Mathf.Clamp01(cur / (float)tgt) : 0f;
            string desc = raw ?? "";
            if (desc.Length > 50) desc = desc.Substring(0, 49) + "…";

            Label(new Rect(x, y, w - 66f, RowH), desc, _rowStyle, done ? ColDim : ColText, a);

            // Overshoot shows as the target: current 7 of 5 reads "5/5". With a zero target the
            // raw current is shown.
            int shown = tgt > 0 ? Mathf.Min(cur, tgt) : cur;
            string count = done ? Loc.T("ui.doneCheck") : $"{shown}/{tgt}";
            Label(new Rect(x + w - 62f, y, 62f, RowH), count, _countStyle, done ? ColGreen : ColGrey, a);

            var fillTex = done ? _texGreen : _texAccent;
            var fillCol = done ? ColGreen : ColAccent;

            // The mini bar starts 2 units below the text row and so overlaps the top of the row
            // gap.
            float by = y + RowH + 2f;
            Draw(x, by, w, MiniBarH, ColBarBg, _texBarBg, a);
            if (frac > 0f) Draw(x, by, w * frac, MiniBarH, fillCol, fillTex, a);
        }

        void DrawComet(float x, float y, float w, float h, float a)
        {
            Draw(x, y, w, h, ColBarBg, _texBarBg, a);
            float len = w * 0.26f;
            // The comet loops every CometSeconds; head runs from 0 to w + len so the streak behind
            // it enters and leaves fully, and the group clips it to the track.
            float p = (Time.unscaledTime / CometSeconds) % 1f;
            float head = Mathf.Lerp(0f, w + len, p);
            // Inside the group, rects are relative to the track, and anything outside it is
            // clipped.
            GUI.BeginGroup(new Rect(x, y, w, h));
            GUI.color = new Color(1f, 1f, 1f, a);
            GUI.DrawTexture(new Rect(head - len, 0f, len, h), _texComet);
            GUI.color = Color.white;
            GUI.EndGroup();
        }

        void DrawPageDots(float rightX, float rowY, float rowH, int count, int active, float a)
        {
            // Dots appear only when there are at least two pages; three dots take 3 * 6 + 2 * 7 =
            // 32 units ending at rightX.
            if (count <= 1) return;
            const float dot = 6f, gap = 7f;
            float width = count * dot + (count - 1) * gap;
            float startX = rightX - width;
            float dotY   = rowY + (rowH - dot) * 0.5f;
            for (int i = 0; i < count; i++)
            {
                bool on = i == active;
                var c = on ? ColAccent : ColDim;
                Draw(startX + i * (dot + gap), dotY, dot, dot,
                     new Color(c.r, c.g, c.b, on ? 1f : 0.4f), _texDot, a);
            }
        }

        static void Draw(float x, float y, float w, float h, Color c, Texture2D tex, float a)
        {
            // The tint's own alpha is scaled by the fade, and GUI.color is restored to white so
            // later IMGUI drawing is not tinted.
            GUI.color = new Color(c.r, c.g, c.b, c.a * a);
            GUI.DrawTexture(new Rect(x, y, w, h), tex);
            GUI.color = Color.white;
        }

        static void Label(Rect r, string text, GUIStyle style, Color c, float a)
        {
            // Text tinting uses contentColor, which is reset afterwards in the same way as
            // GUI.color in Draw.
            GUI.contentColor = new Color(c.r, c.g, c.b, c.a * a);
            TextLayout.Label(r, text, style);
            GUI.contentColor = Color.white;
        }

        void DrawBorder(float x, float y, float w, float h, Color c, float a)
        {
            // Four one-unit lines drawn inside the panel rect, so the border does not enlarge its
            // footprint.
            Draw(x, y,         w, 1f, c, _texWhite, a);
            Draw(x, y + h - 1, w, 1f, c, _texWhite, a);
            Draw(x, y,         1f, h, c, _texWhite, a);
            Draw(x + w - 1, y, 1f, h, c, _texWhite, a);
        }

        static float EaseOutCubic(float t) { t = Mathf.Clamp01(t); return 1f - Mathf.Pow(1f - t, 3f); }

        /// <summary>
        /// Each 4 s cycle fades in over 0.35 s, holds, and fades out over the last 0.35 s: 0.1 s in
        /// gives about 0.29 and 3.8 s in gives about 0.57.
        /// </summary>
        static float PageFade(float intoCycle)
        {
            if (intoCycle < FadeSeconds) return Mathf.Clamp01(intoCycle / FadeSeconds);
            float holdEnd = CycleSeconds - FadeSeconds;
            if (intoCycle > holdEnd) return Mathf.Clamp01((CycleSeconds - intoCycle) / FadeSeconds);
            return 1f;
        }

        /// <summary>
        /// Trims the string and removes any repeated "[TEST]" and then "(TEST)" leading tags,
        /// ignoring case. Null becomes an empty string.
        /// </summary>
        static string StripTestPrefix(string s)
        {
            if (s == null) return "";
            s = s.Trim();
            while (s.StartsWith("[TEST]", StringComparison.OrdinalIgnoreCase)) s = s.Substring(6).TrimStart();
            while (s.StartsWith("(TEST)", StringComparison.OrdinalIgnoreCase)) s = s.Substring(6).TrimStart();
            return s;
        }

        void EnsureReady()
        {
            // Unity reports destroyed textures as null, so if the resources were lost the flag is
            // cleared and everything is rebuilt.
            if (_ready && _texBg == null) _ready = false;
            if (_ready) return;
            _ready = true;
            // Solid textures are plain white 1x1 pixels; the colour comes from the tint passed to
            // Draw.
            _texBg     = MakeTex(Color.white);
            _texTop    = MakeTex(Color.white);
            _texAccent = MakeTex(Color.white);
            _texSep    = MakeTex(Color.white);
            _texWhite  = MakeTex(Color.white);
            _texBarBg  = MakeTex(Color.white);
            _texGreen  = MakeTex(Color.white);
            _texComet  = MakeComet(ColAccent);
            _texDot    = MakeDot(12);

            // Each style copies the skin label from Loc so that font settings come from there, and
            // only size, weight, alignment and wrapping are overridden.
            _titleStyle   = new GUIStyle(Loc.SkinLabel()) { fontSize = 21, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            _subStyle     = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            _sectionStyle = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            _statStyle    = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
            _rowStyle     = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, alignment = TextAnchor.MiddleLeft };
            _countStyle   = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight };
            _tipStyle     = new GUIStyle(Loc.SkinLabel()) { fontSize = 14, alignment = TextAnchor.UpperLeft, wordWrap = true, fontStyle = FontStyle.Italic };
        }

        static Texture2D MakeTex(Color c) { var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); return t; }

        static Texture2D MakeDot(int s)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            // Centre and radius of a 12-pixel dot are both 5.5; alpha fades from opaque to clear
            // over the outer 1.5 pixels of the radius, giving a soft edge.
            float c = (s - 1) / 2f, r = s / 2f - 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((r - d) / 1.5f)));
                }
            t.wrapMode = TextureWrapMode.Clamp; t.Apply(); return t;
        }

        static Texture2D MakeComet(Color c)
        {
            const int TexW = 96;
            var t = new Texture2D(TexW, 1, TextureFormat.RGBA32, false);
            for (int x = 0; x < TexW; x++)
            {
                // Alpha rises as u^1.8 from the transparent tail at the left to the opaque head at
                // the right. The colour moves toward white only near the head, reaching 60 % white
                // at u = 1.
                float u = x / (float)(TexW - 1);
                float alpha = Mathf.Pow(u, 1.8f);
                Color head = Color.Lerp(c, Color.white, Mathf.Pow(u, 6f) * 0.6f);
                t.SetPixel(x, 0, new Color(head.r, head.g, head.b, alpha));
            }
            // Clamped, bilinear sampling stretches the 96-pixel strip smoothly over whatever
            // length DrawComet draws it at.
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear; t.Apply();
            return t;
        }
    }
}
