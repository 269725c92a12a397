/*
 * Draws a small in-raid panel near the top-right of the screen with the weekly challenges and,
 * once daily data exists, a daily section. Each row shows live progress: the server's Current plus
 * InRaidProgressTracker.DeltaFor. SetState and SetDailyState only store references, and ShowAuto,
 * Toggle and Hide only change the animation phase. Draw, which uses IMGUI calls and so belongs in
 * OnGUI, advances the phase by unscaled time, eases the panel's x position, sizes the panel from
 * the layout constants and paints every row. EnsureReady builds the textures and styles on the
 * first visible Draw and rebuilds them if Unity destroys them.
 */
using System;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;
using ProjectBrainiac.WeekendTextLayout;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// Every layout value is in UIScale pixels, and each frame is laid out again from the current
    /// DTOs, so no geometry is cached between frames.
    /// </summary>
    public class InRaidWidget
    {
        // ── State ──────────────────────────────────────────────────────────
        private WeekendStateDto _state;
        /// <summary>
        /// Stays null until daily data is set; Draw then leaves out the daily section and its
        /// height.
        /// </summary>
        private DailyStateDto _dailyState;
        /// <summary>
        /// The cycle is Hidden, SlideIn, Active, SlideOut and back to Hidden. Only Draw moves from
        /// SlideIn or Active to the next phase, so the timers advance only on frames where Draw
        /// runs.
        /// </summary>
        private enum Phase { Hidden, SlideIn, Active, SlideOut }
        private Phase _phase = Phase.Hidden;
        /// <summary>
        /// Unscaled time at which the current slide ends; it is checked against now at the top of
        /// Draw.
        /// </summary>
        private float _phaseEnd;
        /// <summary>
        /// Start of the current slide, used to turn elapsed time into an easing parameter t from 0
        /// to 1.
        /// </summary>
        private float _slideStart;
        /// <summary>
        /// Set to true each time a slide-in starts, through either ShowAuto or Toggle.
        /// </summary>
        private bool _autoHide;
        /// <summary>
        /// Set when SlideIn completes. A ShowAuto call during Active moves it later, so repeated
        /// events keep the panel open.
        /// </summary>
        private float _autoHideEnd;

        /// <summary>
        /// Both durations use Time.unscaledTime, so the animation keeps running while timeScale is
        /// 0.
        /// </summary>
        private const float SlideSeconds = 0.4f;
        private const float AutoShowSeconds = 6f;

        // ── Layout (UIScale px) — every height derived from these constants ─
        private const float W = 270f;          // panel width
        private const float AccentH = 2f;      // orange accent strip
        private const float TitleH = 28f;      // header band
        private const float SepH = 1f;         // separator
        private const float RowH = 20f;        // per-challenge label line
        private const float MiniBarH = 3f;     // per-challenge mini progress bar
        private const float RowGap = 4f;       // vertical gap between challenges
        private const float PadX = 10f;        // horizontal inset
        private const float PadTop = 6f;       // inset below the separator
        private const float PadBot = 8f;       // inset above panel bottom
        private const float X_MARGIN = 4f;     // distance from right screen edge
        private const float Y_TOP = 56f;       // distance from top screen edge

        // ── Styles/textures ────────────────────────────────────────────────
        private GUIStyle _titleStyle, _countStyle, _rowStyle, _glyphStyle, _chipStyle;
        /// <summary>
        /// 1x1 solid-colour textures stretched over rectangles. _texWhite is tinted through
        /// GUI.color for borders and the chip fill.
        /// </summary>
        private Texture2D _texBg, _texAccent, _texSep, _texBarBg, _texBarDone, _texWhite;
        /// <summary>
        /// White anti-aliased circle textures, tinted when drawn.
        /// </summary>
        private Texture2D _texDisc, _texRing;
        private Texture2D _texKill, _texObtain, _texAmber, _texGreen, _texGrey;
        /// <summary>
        /// Set at the start of EnsureReady's build and cleared again when _texBg has been
        /// destroyed.
        /// </summary>
        private bool _ready;

        // Sub-header height for the daily strip (no separate band, just a label).
        private const float SubHdrH = 18f;     // "DAILY" section label height
        private const float SectionGap = 6f;   // gap between weekly and daily stacks

        // Colors
        static readonly Color ColBg      = new Color(0.078f, 0.077f, 0.083f, 0.95f);
        /// <summary>
        /// ColAccent and ColAmber hold the same value, as do ColGreen and ColBarDone, so the header
        /// strip matches amber rows.
        /// </summary>
        static readonly Color ColAccent  = new Color(0.804f, 0.522f, 0.196f, 1f);
        static readonly Color ColSep     = new Color(0.195f, 0.195f, 0.205f, 1f);
        static readonly Color ColAmber   = new Color(0.804f, 0.522f, 0.196f, 1f);
        static readonly Color ColGreen   = new Color(0.47f,  0.66f,  0.38f,  1f);
        static readonly Color ColGrey    = new Color(0.66f,  0.66f,  0.675f, 1f);
        static readonly Color ColText    = new Color(0.865f, 0.865f, 0.875f, 1f);
        static readonly Color ColDim     = new Color(0.56f,  0.56f,  0.585f, 1f);
        static readonly Color ColBarBg   = new Color(0.135f, 0.135f, 0.142f, 1f);
        static readonly Color ColBarDone = new Color(0.47f,  0.66f,  0.38f,  1f);
        static readonly Color ColBorder  = new Color(0.24f,  0.225f, 0.19f,  1f);
        static readonly Color ColKill    = new Color(0.72f, 0.28f, 0.18f, 1f);
        static readonly Color ColObtain  = new Color(0.45f, 0.52f, 0.62f, 1f);

        // ── Public API ────────────────────────────────────────────────────
        public void SetState(WeekendStateDto state)
        {
            // Only the reference is stored; Draw reads it on every frame, so new data shows on the
            // next repaint.
            _state = state;
        }

        public void SetDailyState(DailyStateDto state)
        {
            _dailyState = state;
        }

        // ───────── Reveal: slide in, auto-hide after a few seconds ─────────
        public void ShowAuto()
        {
            // A hidden panel starts a slide-in. An active auto-hiding panel only restarts its 6 s
            // countdown. During SlideIn or SlideOut the call does nothing.
            float now = Time.unscaledTime;
            if (_phase == Phase.Hidden)
            {
                _autoHide = true;
                _slideStart = now;
                _phaseEnd = now + SlideSeconds;
                _phase = Phase.SlideIn;
            }
            else if (_phase == Phase.Active && _autoHide)
            {
                _autoHideEnd = now + AutoShowSeconds;
            }
        }

        // ───────── Toggle: slide in (auto-hiding) or slide out ─────────
        public void Toggle()
        {
            // Any phase other than Hidden starts SlideOut, including partway through SlideIn.
            // Because SlideOut lerps from endX with t reset to 0, the panel is placed at its
            // resting position first.
            float now = Time.unscaledTime;
            if (_phase == Phase.Hidden)
            {
                _autoHide = true;
                _slideStart = now;
                _phaseEnd = now + SlideSeconds;
                _phase = Phase.SlideIn;
                // Both branches play the same click.
                SoundUtil.Play("ButtonClick", "TabButton");
            }
            else
            {
                _slideStart = now;
                _phaseEnd = now + SlideSeconds;
                _phase = Phase.SlideOut;
                SoundUtil.Play("ButtonClick", "TabButton");
            }
        }

        public void Hide()
        {
            // Hides at once with no animation; the timers are left as they are, and the next
            // ShowAuto or Toggle resets them.
            _phase = Phase.Hidden;
        }

        public void Draw()
        {
            // Returning before EnsureReady means nothing is built until the panel is first shown.
            if (_phase == Phase.Hidden) return;

            EnsureReady();

            float now = Time.unscaledTime;

            // Advance phase
            switch (_phase)
            {
                case Phase.SlideIn:
                    if (now >= _phaseEnd)
                    {
                        _phase = Phase.Active;
                        // The countdown starts when the slide ends, so an automatic reveal stays
                        // on screen for about 0.4 + 6 s before it starts sliding out.
                        if (_autoHide) { _autoHideEnd = now + AutoShowSeconds; }
                    }
                    break;
                case Phase.Active:
                    if (_autoHide && now >= _autoHideEnd)
                    {
                        _slideStart = now;
                        _phaseEnd = now + SlideSeconds;
                        _phase = Phase.SlideOut;
                    }
                    break;
                case Phase.SlideOut:
                    // On the frame the slide-out finishes, nothing is drawn.
                    if (now >= _phaseEnd) { _phase = Phase.Hidden; return; }
                    break;
            }

            // Compute panel rect
            float endX = UIScale.VW - W - X_MARGIN;
            // EaseOutBack overshoots past 1 near the end, so the panel briefly passes endX before
            // settling. Starting 10 px beyond the right screen edge keeps even the first frame
            // fully hidden.
            float startX = UIScale.VW + 10f; // off-screen so slide reads cleanly
            float x;
            if (_phase == Phase.SlideIn)
            {
                // On the last frame before the phase switch, t can slightly exceed 1; both easing
                // functions clamp it.
                float t = (now - _slideStart) / SlideSeconds;
                x = Mathf.Lerp(startX, endX, EaseOutBack(t));
            }
            else if (_phase == Phase.SlideOut)
            {
                float t = (now - _slideStart) / SlideSeconds;
                // The cubic ease-in starts slowly and speeds up as the panel leaves.
                x = Mathf.Lerp(endX, startX, EaseIn(t));
            }
            else x = endX;

            // Data
            bool active = _state?.IsWeekendActive ?? false;
            // No state or a null list counts as waiting for data, which is shown as a connecting
            // line. An empty list instead shows the no-weekly line.
            bool awaiting = _state?.Challenges == null;
            int total = _state?.Challenges?.Count ?? 0;
            // Uses the same LiveDone test as the row ticks, so the chip count and the rows agree.
            int completed = 0;
            if (_state?.Challenges != null)
                foreach (var c in _state.Challenges)
                    if (LiveDone(c)) completed++;

            var daily = _dailyState?.Challenges;
            int dailyTotal = daily?.Count ?? 0;
            int dailyDone = 0;
            if (daily != null)
                foreach (var d in daily)
                    if (LiveDone(d)) dailyDone++;
            // hasDaily is true only when the list is non-empty; an empty daily list hides the
            // section entirely.
            bool hasDaily = dailyTotal > 0;

            // Height math — always derived from the same constants the per-row
            // drawing uses, so shrinking RowH shrinks the panel. No magic
            // numbers hide here.
            float weeklyRowsH = (awaiting || total == 0 ? 1 : total) * (RowH + MiniBarH + RowGap);
            float dailyBlockH = hasDaily ? (SectionGap + SubHdrH + dailyTotal * (RowH + MiniBarH + RowGap)) : 0f;
            float h = AccentH + TitleH + SepH + PadTop + weeklyRowsH + dailyBlockH + PadBot;

            float y = Y_TOP;

            // Panel
            GUI.DrawTexture(new Rect(x, y, W, h), _texBg);
            GUI.DrawTexture(new Rect(x, y, W, AccentH), _texAccent);
            // The border is drawn after the accent strip, so its 1 px top line lies over the
            // strip.
            DrawBorder(x, y, W, h, ColBorder);

            float titleY = y + AccentH;

            // Title
            GUI.contentColor = active ? ColAmber : ColGrey;
            // Width W - 66 keeps the title clear of the chip (44 px chip, 10 px inset and a 12 px
            // gap).
            TextLayout.Label(new Rect(x + PadX, titleY, W - 66f, TitleH), Loc.T("ui.title"), _titleStyle);

            // Chip
            string countText = active ? $"{completed}/{total}" : "-";
            // The chip turns green only when every weekly challenge is done and there is at least
            // one; 0/0 stays amber.
            Color chipCol = !active ? ColGrey : (completed >= total && total > 0 ? ColGreen : ColAmber);
            // The chip sits at x + W - 54. Its 18 px height with a 5 px offset centres it in the
            // 28 px title band.
            DrawCountChip(x + W - 44f - PadX, titleY + 5f, 44f, 18f, countText, chipCol);

            // Separator
            float sepY = titleY + TitleH;
            GUI.DrawTexture(new Rect(x + PadX, sepY, W - 2 * PadX, SepH), _texSep);

            // Challenge rows
            float cy = sepY + SepH + PadTop;
            if (awaiting || total == 0)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(x + PadX, cy, W - 2 * PadX, RowH),
                    Loc.T(awaiting ? "ui.connecting" : "ui.noWeekly"), _rowStyle);
                GUI.contentColor = Color.white;
                // The advance matches the single row that weeklyRowsH counts for this case.
                cy += RowH + MiniBarH + RowGap;
            }
            else
            {
                foreach (var c in _state.Challenges)
                {
                    // cur can exceed the target; DrawRow clamps only the displayed count and the
                    // bar fill.
                    int cur = c.Current + InRaidProgressTracker.DeltaFor(c);
                    DrawRow(x, cy, StripTestPrefix(c.Description), c.Type, cur, c.Target, LiveDone(c));
                    cy += RowH + MiniBarH + RowGap;
                }
            }

            // Daily strip (only when daily data has arrived)
            if (hasDaily)
            {
                cy += SectionGap;
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(x + PadX, cy, 120f, SubHdrH), Loc.T("ui.daily"), _titleStyle);
                // dailyTotal is at least 1 here, so green means every daily challenge is done.
                GUI.contentColor = dailyDone >= dailyTotal ? ColGreen : ColGrey;
                // Uses the same column as the per-row counts, so the numbers line up.
                TextLayout.Label(new Rect(x + W - 50f, cy, 44f, SubHdrH), $"{dailyDone}/{dailyTotal}", _countStyle);
                GUI.contentColor = Color.white;
                cy += SubHdrH;

                foreach (var c in daily)
                {
                    int cur = c.Current + InRaidProgressTracker.DeltaFor(c);
                    DrawRow(x, cy, StripTestPrefix(c.Description), c.Type, cur, c.Target, LiveDone(c));
                    cy += RowH + MiniBarH + RowGap;
                }
            }
        }

        // ---- Draw helpers -------------------------------------------

        private void DrawCountChip(float cx, float cy, float w, float h, string text, Color col)
        {
            // Background fill — a translucent fill of the accent for chip
            GUI.color = new Color(col.r, col.g, col.b, 0.14f);
            // The fill is tinted through GUI.color and reset right after, so later draws are not
            // tinted.
            GUI.DrawTexture(new Rect(cx, cy, w, h), _texWhite);
            GUI.color = Color.white;
            DrawBorder(cx, cy, w, h, new Color(col.r, col.g, col.b, 0.6f));

            // Label (bold, right-aligned)
            GUI.contentColor = col;
            // Raised 1 px, and 6 px narrower so right-aligned text does not touch the border.
            TextLayout.Label(new Rect(cx, cy - 1f, w - 6f, h), text, _chipStyle);
            GUI.contentColor = Color.white;
        }

        private void DrawRow(float x, float ry, string raw, string type, int cur, int tgt, bool completed)
        {
            float glyphW = 14f;
            // textX = x + 10 + 3 + 8 + 14 + 6 = x + 41.
            float textX = x + PadX + 3f + 8f + glyphW + 6f; // accent + glyph + gap
            // Example: cur 3 of target 4 gives 0.75; cur 9 of 4 clamps to 1; target 0 gives 0.
            float fillPct = tgt > 0 ? Mathf.Clamp01((float)cur / tgt) : 0f;

            Texture2D acc = RowAccent(type, completed);
            // Left accent bar — full row height (RowH + MiniBarH = 23) at x+10, 3px wide
            GUI.DrawTexture(new Rect(x + PadX, ry + 1f, 3f, RowH + MiniBarH), acc);

            // Completion disc
            float dsz = 14f;
            float dcx = x + PadX + 3f + 8f;
            // The 14 px disc starts 3 px into the 20 px row, which roughly centres it.
            float dcy = ry + 3f;
            Color discColor = completed ? ColGreen : ColDim;
            // A 20 % alpha fill under a full-strength ring.
            GUI.color = new Color(discColor.r, discColor.g, discColor.b, 0.2f);
            GUI.DrawTexture(new Rect(dcx, dcy, dsz, dsz), _texDisc);
            GUI.color = discColor;
            GUI.DrawTexture(new Rect(dcx, dcy, dsz, dsz), _texRing);
            GUI.color = Color.white;

            // Green ✓ inside the disc
            if (completed)
            {
                GUI.contentColor = ColGreen;
                TextLayout.Label(new Rect(dcx, dcy - 1f, dsz, dsz), "✓", _glyphStyle);
                GUI.contentColor = Color.white;
            }

            // Label — width stops short of the right-aligned count label
            string label = ShortenDesc(raw);
            // Labels longer than 26 characters become 25 characters plus an ellipsis, so 26 in
            // total.
            if (label.Length > 26) label = label.Substring(0, 25) + "…";
            GUI.contentColor = completed ? ColDim : ColText;
            // Width = W - 41 - 52 = 177 px, which ends before the count column at x + W - 50.
            TextLayout.Label(new Rect(textX, ry, x + W - textX - 52f, RowH), label, _rowStyle);

            // Count right
            GUI.contentColor = completed ? ColGreen : ColGrey;
            TextLayout.Label(new Rect(x + W - 50f, ry, 44f, RowH),
                $"{Mathf.Min(cur, tgt)}/{tgt}", _countStyle);
            GUI.contentColor = Color.white;

            // Mini bar — from the label start to the right inset
            float barY = ry + RowH;
            float barX = textX;
            // barW = 270 - 41 - 10 = 219 px, so a bar at 0.75 fills about 164 px.
            float barW = x + W - textX - PadX;
            GUI.DrawTexture(new Rect(barX, barY, barW, MiniBarH), _texBarBg);
            // Skips the fill draw when there is no progress.
            if (fillPct > 0f)
            {
                // Completed rows already get green from RowAccent, so the fill is green either way
                // when a row is done.
                GUI.DrawTexture(new Rect(barX, barY, barW * fillPct, MiniBarH),
                    completed ? _texBarDone : acc);
            }
        }

        // Live progress = server value plus the in-raid delta from InRaidProgressTracker.
        static bool LiveDone(IChallengeProgress c) =>
            c.Target > 0 && (c.Current + InRaidProgressTracker.DeltaFor(c)) >= c.Target;

        // ---- Easing helpers ----
        static float EaseOutBack(float t)
        {
            // f(0) = 1 - 2.70158 + 1.70158 = 0 and f(1) = 1. It peaks at about 1.10 near t ≈ 0.58,
            // so over a 284 px travel the panel passes endX by about 28 px before settling.
            t = Mathf.Clamp01(t);
            float c1 = 1.70158f;
            float c3 = c1 + 1f;
            return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
        }

        static float EaseIn(float t)
        {
            t = Mathf.Clamp01(t);
            // Example: t = 0.5 gives 0.125, so half the time covers only an eighth of the travel.
            return t * t * t;
        }

        // Cut everything from the first "(" and shorten time units,
        // e.g. "Obtain: EFLCharg... (1pc)" -> "Obtain: EFLCharg..."
        static string ShortenDesc(string s)
        {
            // Null or empty input gives "".
            if (string.IsNullOrEmpty(s)) return "";
            int paren = s.IndexOf('(');
            // The test is paren > 0, not >= 0, so a description that begins with "(" is kept
            // whole.
            if (paren > 0) s = s.Substring(0, paren);
            s = s.Trim();
            // Shorten common time units so the row stays on one line
            s = s.Replace(" minutes", " min").Replace(" minute", " min")
                 .Replace(" seconds", " sec").Replace(" second", " sec");
            return s.Trim();
        }

        // Demo challenges may arrive prefixed "[TEST]"/"(TEST)" (an old persisted run may have
        // saved one); strip it so the row renders clean.
        static string StripTestPrefix(string s)
        {
            // Null gives "", so ShortenDesc never receives null from this path.
            if (s == null) return "";
            s = s.Trim();
            // 6 is the length of both markers. Each loop removes repeats, and "[TEST] (TEST) x"
            // becomes "x" because the square-bracket loop runs first.
            while (s.StartsWith("[TEST]", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(6).TrimStart();
            while (s.StartsWith("(TEST)", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(6).TrimStart();
            return s;
        }

        private void EnsureReady()
        {
            // Textures can be destroyed by Unity (e.g. on a scene load). That shows
            // as the C# wrapper going Unity-null (_texBg == null below), so re-arm
            // the one-time build in that case.
            if (_ready && _texBg == null) { _ready = false; }
            if (_ready) return;
            // Set before building, so an exception partway through is not retried on the next
            // frame unless _texBg is still null.
            _ready = true;

            _texBg       = MakeTex(ColBg);
            _texAccent   = MakeTex(ColAccent);
            _texSep      = MakeTex(ColSep);
            _texBarBg    = MakeTex(ColBarBg);
            _texBarDone  = MakeTex(ColBarDone);
            _texWhite    = MakeTex(Color.white);
            _texKill     = MakeTex(ColKill);
            _texObtain   = MakeTex(ColObtain);
            _texAmber    = MakeTex(ColAmber);
            _texGreen    = MakeTex(ColGreen);
            // Darker than ColGrey; it is the accent for kinds with no colour of their own.
            _texGrey     = MakeTex(new Color(0.30f, 0.30f, 0.32f, 1f));
            // Built at 36 px and drawn at 14 px, so the soft edge scales down smoothly.
            _texDisc = MakeDiscTex(36);
            _texRing = MakeRingTex(36, 0.72f);

            // GUIStyle's copy constructor gives each style its own copy, so these settings leave
            // Loc.SkinLabel()'s style unchanged.
            _titleStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize  = 11,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleLeft,
            };
            _countStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize  = 12,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleRight,
            };
            _rowStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize = 11,
                alignment = TextAnchor.MiddleLeft,
            };
            _glyphStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize  = 11,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
            };
            _chipStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize  = 11,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleRight,
            };
        }

        private static Texture2D MakeTex(Color c)
        {
            var t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            // Apply uploads the pixel to the GPU; without it the texture would not show the
            // colour.
            t.Apply();
            return t;
        }

        private Texture2D RowAccent(string type, bool done)
        {
            // Completed rows are green whatever their kind.
            if (done) return _texGreen;
            // Kill rows are red, Survive amber, Loot blue-grey, and any other kind dark grey.
            switch (ChallengeKinds.Of(type))
            {
                case ChallengeKind.Kill: return _texKill;
                case ChallengeKind.Survive: return _texAmber;
                case ChallengeKind.Loot: return _texObtain;
                default: return _texGrey;
            }
        }

        private void DrawBorder(float x, float y, float w, float h, Color c)
        {
            GUI.color = c;
            // All four 1 px lines lie inside the rectangle, so the border does not enlarge it.
            GUI.DrawTexture(new Rect(x, y, w, 1), _texWhite);
            GUI.DrawTexture(new Rect(x, y + h - 1, w, 1), _texWhite);
            GUI.DrawTexture(new Rect(x, y, 1, h), _texWhite);
            GUI.DrawTexture(new Rect(x + w - 1, y, 1, h), _texWhite);
            GUI.color = Color.white;
        }

        private static Texture2D MakeDiscTex(int s)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            // For s = 36: mid = 17.5 and r = 17.5, so the circle reaches the texture edge.
            float mid = (s - 1) / 2f;
            float r = s / 2f - 0.5f;
            for (int yy = 0; yy < s; yy++)
                for (int xx = 0; xx < s; xx++)
                {
                    float d = Mathf.Sqrt((xx - mid) * (xx - mid) + (yy - mid) * (yy - mid));
                    // Alpha is 1 where d ≤ r - 1.5 and fades to 0 at d = r, giving a 1.5 px soft
                    // edge.
                    float a = Mathf.Clamp01((r - d) / 1.5f);
                    t.SetPixel(xx, yy, new Color(1f, 1f, 1f, a));
                }
            t.Apply();
            // Clamp stops filtering from wrapping pixels from the opposite edge into the border.
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }

        private static Texture2D MakeRingTex(int s, float innerFrac)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            float mid = (s - 1) / 2f;
            float rOuter = s / 2f - 0.5f;
            // For s = 36 and 0.72: rInner = 17.5 × 0.72 = 12.6.
            float rInner = rOuter * innerFrac;
            for (int yy = 0; yy < s; yy++)
                for (int xx = 0; xx < s; xx++)
                {
                    float d = Mathf.Sqrt((xx - mid) * (xx - mid) + (yy - mid) * (yy - mid));
                    float outer = Mathf.Clamp01((rOuter - d) / 1.5f);
                    float inner = Mathf.Clamp01((d - rInner) / 1.5f);
                    // Taking the smaller of the two ramps leaves an opaque band between about 14.1
                    // and 16.0 px, with soft edges on both sides.
                    t.SetPixel(xx, yy, new Color(1f, 1f, 1f, Mathf.Min(outer, inner)));
                }
            t.Apply();
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }
    }
}
