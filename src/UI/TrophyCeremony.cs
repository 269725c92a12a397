/*
 * Runs a short full-screen celebration drawn with immediate-mode GUI when a trophy is secured or a
 * set is completed. Play and PlayPrestige fill the shared state (text, icon, GP figures), stamp
 * the start time and reseed the confetti, and Draw has to be called from OnGUI every frame to show
 * it. Draw lazily builds its textures and styles through EnsureReady, measures elapsed unscaled
 * time against that stamp, and ends the ceremony itself after Total seconds or on the first click
 * or key press after 0.8 s. One envelope value fades every layer, which are painted back to front:
 * dim, sunburst, rings, halo, icon or glyph, words, then confetti.
 */
using System;
using HarmonyLib;
using UnityEngine;
using WeekendDropsUI.Services;
using Comfort.Common;
using EFT;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// The one-off fulfillment moment when a trophy is secured: a dim (clear, not opaque), a
    /// sting, a layered gold sunburst + burst rings + falling confetti, the item, the
    /// quip, the GP. Self-bounded.
    /// </summary>
    public class TrophyCeremony
    {
        /// <summary>
        /// Set by Play and PlayPrestige and cleared only inside Draw (time up or input), so
        /// IsPlaying stays true until Draw has run past the end.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Time.unscaledTime at start; because unscaled time ignores Time.timeScale, the animation
        /// keeps running at full speed even when the game's time scale is changed.
        /// </summary>
        private float _born;
        private string _itemName = "";
        private string _icon = "";
        /// <summary>
        /// Draw picks the bottom line from these two: a cost line when _gpCost &gt; 0, otherwise a
        /// counting GP line when _prestigeGp &gt; 0. A positive _prestigeGp also makes the title
        /// show the raw name without the obtained wording.
        /// </summary>
        private int _gpCost;
        private int _prestigeGp;
        /// <summary>
        /// Used with the int Random.Range, whose upper bound is exclusive, so quip keys run 1
        /// through 9.
        /// </summary>
        private const int QuipCount = 9;
        private string _quip = "";

        // confetti — one shot, falls the stage, fades; randomised once at play time
        private const int ConfettiCount = 54;
        /// <summary>
        /// Parallel arrays indexed by particle number; every entry is rewritten by SeedConfetti on
        /// each Play or PlayPrestige.
        /// </summary>
        private readonly float[] _cfX     = new float[ConfettiCount];
        private readonly float[] _cfDelay = new float[ConfettiCount];
        private readonly float[] _cfSpeed = new float[ConfettiCount];
        private readonly float[] _cfDrift = new float[ConfettiCount];
        private readonly float[] _cfSize  = new float[ConfettiCount];
        private readonly float[] _cfSpin  = new float[ConfettiCount];
        private readonly Color[] _cfCol   = new Color[ConfettiCount];

        private static readonly Color ColGold  = new Color(0.96f, 0.80f, 0.36f);
        private static readonly Color ColAmber = new Color(0.86f, 0.56f, 0.21f);
        private static readonly Color ColText  = new Color(0.96f, 0.945f, 0.91f);
        private static readonly Color ColGreen = new Color(0.56f, 0.76f, 0.43f);

        // phase: build (0.45) ▸ HOLD 3.6 (the trophy is the hero) ▸ fade 0.75
        private const float DimIn  = 0.45f;
        private const float Hold   = 3.60f;
        private const float FadeOut= 0.75f;
        /// <summary>
        /// 0.45 + 3.60 + 0.75 = 4.8 s; Draw switches itself off once elapsed time reaches this.
        /// </summary>
        private const float Total  = DimIn + Hold + FadeOut;   // 4.8

        private GUIStyle _titleStyle, _subStyle, _costStyle, _bigGpStyle, _glyphStyle;
        private Texture2D _texDim, _texWhite, _texDisc, _texRing, _texRay;
        /// <summary>
        /// Guards the one-time build in EnsureReady; it is reset there when the textures have gone.
        /// </summary>
        private bool _ready;

        public bool IsPlaying => _active;

        /// <summary>A trophy was just secured — target the icon, run the ceremony, play the sting.</summary>
        public void Play(string itemName, string templateId, int gpCost)
        {
            _active = true;
            _born = Time.unscaledTime;
            // A null or empty name falls back to a localized placeholder, so the title is never
            // blank.
            _itemName = string.IsNullOrEmpty(itemName) ? Loc.T("ui.trophy.fallbackName") : itemName;
            _icon = templateId;            // the base item's own icon — what the player sees going in
            _gpCost = gpCost;
            _prestigeGp = 0;
            // Range(1, 10) gives an int from 1 to 9, matching keys quip.1 to quip.9.
            _quip = Loc.T("ui.trophy.quip." + UnityEngine.Random.Range(1, QuipCount + 1));
            // Asked for up front so the sprite may be loaded before Draw needs it; until Get
            // returns one, Draw shows the glyph fallback.
            if (!string.IsNullOrEmpty(_icon)) WdItemIconCache.Request(_icon);

            SeedConfetti();

            // the fulfillment chime
            SoundUtil.Play("AchievementCompleted", "QuestCompleted", "QuestFinished", "ButtonClick");
        }

        /// <summary>
        /// The set-completion takeover. Same ceremony: the headline is the prestige title, the
        /// sub-line counts the pieces and sets, and the GP counts up beneath it.
        /// </summary>
        public void PlayPrestige(int pieces, int sets, int gp)
        {
            _active = true;
            _born = Time.unscaledTime;
            _itemName = Loc.T("ui.trophy.prestige.title");
            // An empty icon makes Draw skip the cache lookup and draw the gold glyph instead.
            _icon = "";                    // no single item: the glyph stands in
            _gpCost = 0;
            _prestigeGp = gp;
            // With zero sets the sub-line takes only the piece count, through a separate key.
            _quip = sets > 0
                ? Loc.T("ui.trophy.prestige.sub", pieces, sets)
                : Loc.T("ui.trophy.prestige.subNoSets", pieces);
            SeedConfetti();
            SoundUtil.Play("AchievementCompleted", "QuestCompleted", "QuestFinished", "ButtonClick");
        }

        private void SeedConfetti()
        {
            var palette = new[] { ColGold, ColAmber, ColText, ColGreen };
            for (int i = 0; i < ConfettiCount; i++)
            {
                // A fraction of screen width from 0 to 1; DrawConfetti multiplies it by the width
                // each frame, so it follows resolution changes.
                _cfX[i] = UnityEngine.Random.value;
                // Staggered starts up to 1.4 s keep the confetti falling through most of the hold.
                _cfDelay[i] = UnityEngine.Random.Range(0f, 1.4f);
                _cfSpeed[i] = UnityEngine.Random.Range(0.42f, 0.95f);
                _cfDrift[i] = UnityEngine.Random.Range(-0.05f, 0.05f);
                _cfSize[i] = UnityEngine.Random.Range(5f, 11f);
                _cfSpin[i] = UnityEngine.Random.Range(-260f, 260f);
                _cfCol[i] = palette[UnityEngine.Random.Range(0, palette.Length)];
            }
        }

        /// <summary>Called every OnGUI, no call means nothing shows.</summary>
        public void Draw()
        {
            if (!_active) return;
            EnsureReady();

            // Elapsed seconds since Play; every timed effect below keys off this single value.
            float t = Time.unscaledTime - _born;
            // Past the end, nothing is drawn this frame.
            if (t >= Total) { _active = false; return; }

            // Any click or key press rushes it once the pop has landed.
            var evt = Event.current;
            // Event.current can be null, hence the check. 0.8 s is after the 0.45 s build, and an
            // early exit skips the fade-out entirely.
            if (t > 0.8f && evt != null
                && (evt.type == EventType.MouseDown || evt.type == EventType.KeyDown))
            { _active = false; return; }

            float sw = UIScale.VW, sh = UIScale.VH;
            // The centre sits a little above mid-screen, leaving room below for the text lines.
            float cx = sw * 0.5f, cy = sh * 0.47f;

            // overall envelope: dim in, hold, dim out
            float env;
            // Example: t = 0.225 gives env 0.5 while dimming in; t = 4.425 gives 1 − (4.425 −
            // 4.05) / 0.75 = 0.5 while fading out.
            if (t < DimIn) env = t / DimIn;
            else if (t < DimIn + Hold) env = 1f;
            else env = 1f - (t - DimIn - Hold) / FadeOut;
            env = Mathf.Clamp01(env);

            // ---- dim overlay (~0.86 of near-black), not a black-out
            GUI.color = new Color(1f, 1f, 1f, 0.86f * env);
            // _texDim is a 1×1 opaque near-black pixel stretched over the screen; its visible
            // strength comes only from the alpha in GUI.color.
            GUI.DrawTexture(new Rect(0, 0, sw, sh), _texDim);
            GUI.color = Color.white;

            // Using the longer screen side lets the rays reach 62% of it from the centre whatever
            // the aspect ratio.
            DrawSunburst(cx, cy, Mathf.Max(sw, sh), t, env);
            DrawBurstRing(cx, cy, t, env);

            // ---- the item, scales in with a little overshoot (punchy pop)
            float pop = (t < DimIn)
                ? Mathf.Lerp(0.2f, 1f, EaseOutBack(t / DimIn))
                : 1f + 0.03f * Mathf.Sin((t - DimIn) * 2.4f);   // gentle breath while held
            float haloSize = 352.6f;
            // Oscillates between 0 and 1, so the halo's alpha pulses between 0.18 and 0.30, scaled
            // by env.
            float halo = 0.5f + 0.5f * Mathf.Sin(t * 2.2f);
            GUI.color = new Color(ColGold.r, ColGold.g, ColGold.b, (0.18f + 0.12f * halo) * env);
            GUI.DrawTexture(new Rect(cx - haloSize * 0.5f, cy - haloSize * 0.5f, haloSize, haloSize), _texDisc);
            GUI.color = Color.white;

            // ScaleAroundPivot multiplies into GUI.matrix; the saved matrix is put back after the
            // icon so the pop scale does not spill onto the text.
            var prevMat = GUI.matrix;
            GUIUtility.ScaleAroundPivot(new Vector2(pop, pop), new Vector2(cx, cy));
            Rect iconRect = new Rect(cx - 86f, cy - 86f, 172f, 172f);
            // Get can still return null while the sprite loads, which sends this frame to the
            // glyph branch.
            Sprite sp = string.IsNullOrEmpty(_icon) ? null : WdItemIconCache.Get(_icon);
            if (sp != null)
            {
                WdItemIconCache.Draw(iconRect, sp, new Color(1f, 1f, 1f, env));
            }
            else
            {
                // dark icon backing and gold border
                GUI.color = new Color(0.10f, 0.09f, 0.07f, 0.92f * env);
                // The disc texture gives a soft round backing, and the ring texture laid on top
                // gives the gold border.
                GUI.DrawTexture(iconRect, _texDisc);
                GUI.color = new Color(ColGold.r, ColGold.g, ColGold.b, env);
                GUI.DrawTexture(iconRect, _texRing);
                GUI.color = Color.white;
                _glyphStyle.normal.textColor = new Color(ColGold.r, ColGold.g, ColGold.b, env);
                ProjectBrainiac.WeekendTextLayout.TextLayout.Label(iconRect, "◈", _glyphStyle);
            }
            GUI.matrix = prevMat;

            // ---- words (fade with `env`)
            float wordsRise = 1f - Mathf.Clamp01((t - 0.27f) / 0.50f);
            // 86 is half the unscaled icon size, so text begins 26 px below the icon. It starts 18
            // px lower and rises into place between t = 0.27 and 0.77.
            float textY = cy + 86f + 26f + wordsRise * 18f;
            // The words' alpha ramps from 0 to 1 over that same 0.27 to 0.77 s window, then
            // follows env.
            _titleStyle.normal.textColor = new Color(ColGold.r, ColGold.g, ColGold.b,
                Mathf.Clamp01((t - 0.27f) / 0.5f) * env);
            // For prestige the headline is the title alone; a trophy name is wrapped in the
            // obtained phrase. Both are upper-cased.
            ProjectBrainiac.WeekendTextLayout.TextLayout.Label(new Rect(0, textY, sw, 40f),
                _prestigeGp > 0 ? _itemName.ToUpperInvariant() : Loc.T("ui.trophy.obtained", _itemName.ToUpperInvariant()), _titleStyle);
            _subStyle.normal.textColor = new Color(ColText.r, ColText.g, ColText.b,
                Mathf.Clamp01((t - 0.27f) / 0.5f) * env);
            ProjectBrainiac.WeekendTextLayout.TextLayout.Label(new Rect(0, textY + 40f, sw, 26f), _quip, _subStyle);
            // A trophy never sets _prestigeGp, and prestige sets _gpCost to 0, so at most one of
            // the two lines is shown.
            if (_gpCost > 0)
            {
                _costStyle.normal.textColor = new Color(ColAmber.r, ColAmber.g, ColAmber.b,
                    Mathf.Clamp01((t - 0.27f) / 0.5f) * env);
                ProjectBrainiac.WeekendTextLayout.TextLayout.Label(new Rect(0, textY + 68f, sw, 22f),
                    Loc.T("ui.trophy.cost", _gpCost.ToString("N0")), _costStyle);
            }
            else if (_prestigeGp > 0)
            {
                // the GP counts up to its total
                float p = Mathf.Clamp01((t - 0.36f) / 0.90f);
                // Ease-out cubic: at t = 0.81, p = 0.5 and ease = 0.875, so a 1000 GP total reads
                // 875.
                float ease = 1f - Mathf.Pow(1f - p, 3f);
                // The clamp keeps rounding from pushing the number past the total.
                int shown = Mathf.Clamp(Mathf.RoundToInt(_prestigeGp * ease), 0, _prestigeGp);
                // Only after the count finishes does the number take a ±2% pulse.
                float gpPop = p >= 1f ? 1f + 0.02f * Mathf.Sin((t - DimIn) * 3f) : 1f;
                var pm = GUI.matrix;
                GUIUtility.ScaleAroundPivot(new Vector2(gpPop, gpPop), new Vector2(sw * 0.5f, textY + 88f));
                _bigGpStyle.normal.textColor = new Color(ColGold.r, ColGold.g, ColGold.b,
                    Mathf.Clamp01((t - 0.27f) / 0.5f) * env);
                ProjectBrainiac.WeekendTextLayout.TextLayout.Label(new Rect(0, textY + 66f, sw, 46f), Loc.T("ui.trophy.prestige.gp", shown.ToString("N0")), _bigGpStyle);
                GUI.matrix = pm;
            }

            // ---- confetti (in front of everything)
            DrawConfetti(sw, sh, t, env);

            // Resets the colours so the tint from the last layer does not carry into other OnGUI
            // drawing.
            GUI.color = Color.white;
            GUI.contentColor = Color.white;
        }

        /// <summary>Warm radial rays easing out from the centre, slowly rotating.</summary>
        private void DrawSunburst(float cx, float cy, float reach, float age, float fade)
        {
            // Rays turn at 12 degrees per second and reach full length at 0.75 s.
            float rot = age * 12f;
            float grow = Mathf.Clamp01(age / 0.75f);
            float len = reach * 0.62f * grow;
            float thick = 26f;
            var prev = GUI.matrix;
            // Twenty rays 18 degrees apart cover the full circle, with alternating bright and
            // faint alpha.
            for (int i = 0; i < 20; i++)
            {
                float ang = rot + i * 18f;
                // The matrix is reset before each rotation so the angles do not stack from ray to
                // ray.
                GUI.matrix = prev;
                GUIUtility.RotateAroundPivot(ang, new Vector2(cx, cy));
                float a = (i % 2 == 0 ? 0.085f : 0.045f) * fade * grow;
                GUI.color = new Color(ColGold.r, ColGold.g, ColGold.b, a);
                // The rect runs from the centre out by len; the texture's top row, its widest and
                // brightest part, lands at the outer end.
                GUI.DrawTexture(new Rect(cx - thick * 0.5f, cy - len, thick, len), _texRay);
            }
            GUI.matrix = prev;
            GUI.color = Color.white;
        }

        /// <summary>Two expanding rings with staggered starts.</summary>
        private void DrawBurstRing(float cx, float cy, float age, float fade)
        {
            // The first ring starts at 0.2475 s, lasts 0.6 s, grows from 80 to 620 px with peak
            // alpha 0.5; the second starts later, lasts longer and grows wider but fainter.
            DrawOneRing(cx, cy, age, fade, 0.2475f, 0.6f, 80f, 620f, 0.50f);
            DrawOneRing(cx, cy, age, fade, 0.3875f, 0.7f, 60f, 780f, 0.30f);
        }

        private void DrawOneRing(float cx, float cy, float age, float fade,
            float start, float dur, float from, float to, float peakA)
        {
            // Normalised progress; outside 0 to 1 the ring has not started or is finished and
            // draws nothing.
            float u = (age - start) / dur;
            if (u < 0f || u > 1f) return;
            // Ease-out quadratic: at u = 0.5, e = 0.75, so the first ring is 80 + 0.75 × 540 = 485
            // px across with alpha 0.25 × fade.
            float e = 1f - (1f - u) * (1f - u);
            float d = Mathf.Lerp(from, to, e);
            float a = peakA * (1f - u) * fade;
            GUI.color = new Color(ColGold.r, ColGold.g, ColGold.b, a);
            GUI.DrawTexture(new Rect(cx - d * 0.5f, cy - d * 0.5f, d, d), _texRing);
            GUI.color = Color.white;
        }

        private void DrawConfetti(float sw, float sh, float age, float fade)
        {
            var prev = GUI.matrix;
            for (int i = 0; i < ConfettiCount; i++)
            {
                // Each particle runs on its own clock after its delay; fall is the fraction of the
                // fall done.
                float ownAge = age - _cfDelay[i];
                // Particles still inside their delay draw nothing.
                if (ownAge <= 0f) continue;
                float fall = ownAge * _cfSpeed[i];
                // At fall = 1 the particle is 20 px below the screen. The slowest (delay 1.4, speed
                // 0.42) reaches 1.15 at about 4.14 s, within Total.
                if (fall > 1.15f) continue;
                // Drift sways each particle sideways by at most 5% of screen width.
                float x = (_cfX[i] + _cfDrift[i] * Mathf.Sin(ownAge * 3f)) * sw;
                float y = -20f + fall * (sh + 40f);
                float s = _cfSize[i];
                // Full alpha until fall = 0.15, then a linear fade to 0 at 1.15.
                float alpha = Mathf.Clamp01(1.15f - fall) * fade;
                GUI.matrix = prev;
                // Each flake spins about its own centre at its own degrees-per-second rate.
                GUIUtility.RotateAroundPivot(ownAge * _cfSpin[i], new Vector2(x, y));
                var c = _cfCol[i];
                GUI.color = new Color(c.r, c.g, c.b, alpha);
                // The height is 0.7 of the width, so flakes are small rectangles rather than
                // squares.
                GUI.DrawTexture(new Rect(x - s * 0.5f, y - s * 0.35f, s, s * 0.7f), _texWhite);
            }
            GUI.matrix = prev;
            GUI.color = Color.white;
        }

        private void EnsureReady()
        {
            // In Unity a destroyed texture compares equal to null, so if _texWhite has been
            // destroyed everything is rebuilt.
            if (_ready && _texWhite == null) _ready = false;
            if (_ready) return;
            // Set before building, so the rebuild runs once and not on every frame.
            _ready = true;
            _texDim = MakeTex(new Color(0.020f, 0.020f, 0.03f, 1f));   // near-black; alpha set per frame
            _texWhite = MakeTex(Color.white);
            _texDisc = MakeDiscTex(64);
            _texRing = MakeRingTex(64, 0.86f);
            _texRay  = MakeRayTex(16, 64);
            // Each style is a copy of the skin label, so the per-frame textColor changes do not
            // touch the shared skin style.
            _titleStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize = 30, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
            };
            _subStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize = 18, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
            };
            _costStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
            };
            _bigGpStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize = 38, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
            };
            _glyphStyle = new GUIStyle(Loc.SkinLabel())
            {
                fontSize = 76, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
            };
        }

        /// <summary>
        /// EaseOutBack returns 0 at 0 and 1 at 1, with its input clamped to that range.
        /// </summary>
        private static float EaseOutBack(float t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f;
            float u = Mathf.Clamp01(t);
            return 1f + c3 * Mathf.Pow(u - 1f, 3f) + c1 * Mathf.Pow(u - 1f, 2f);
        }

        // ---- textures ------------------------------------------------------

        private static Texture2D MakeTex(Color c)
        {
            // A single-pixel texture; stretched and tinted through GUI.color it fills any rect.
            var t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }
        /// <summary>Soft radial disc, white with smooth alpha falloff to the edge.</summary>
        private static Texture2D MakeDiscTex(int s)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            // For s = 64, both the centre and the radius are 31.5; alpha falls linearly from 1 at
            // the centre to 0 at the edge.
            float cc = (s - 1) * 0.5f, r = s * 0.5f - 0.5f;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float d = Mathf.Sqrt((x - cc) * (x - cc) + (y - cc) * (y - cc));
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(1f - d / r)));
                }
            t.Apply();
            // Clamp wrapping stops filtered edge pixels from picking up colour from the opposite
            // side.
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }
        /// <summary>Hollow ring (annulus) with an antialiased edge.</summary>
        private static Texture2D MakeRingTex(int s, float innerFrac)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            // For s = 64, ri = 31.5 × 0.86 ≈ 27.1, giving a band about 4.4 px thick.
            float cc = (s - 1) * 0.5f, r = s * 0.5f - 0.5f, ri = r * innerFrac;
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    float d = Mathf.Sqrt((x - cc) * (x - cc) + (y - cc) * (y - cc));
                    // Each edge softens over 1.5 px, and taking the minimum makes the band fully
                    // opaque only well inside both edges.
                    float outer = Mathf.Clamp01((r - d) / 1.5f);
                    float inner = Mathf.Clamp01((d - ri) / 1.5f);
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Min(outer, inner)));
                }
            t.Apply();
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }
        /// <summary>Vertical ray texture, rotated to make rays: alpha rises towards the top row and the ray narrows towards the bottom.</summary>
        private static Texture2D MakeRayTex(int w, int h)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            float cc = (w - 1) * 0.5f;
            for (int y = 0; y < h; y++)
            {
                float along = y / (float)(h - 1);   // 0 at the bottom row, 1 at the top
                // Quadratic, so halfway up the texture the alpha is only 0.25.
                float fall = along * along;
                for (int x = 0; x < w; x++)
                {
                    // A pixel is non-zero only where its distance from the centre, over cc + 0.5,
                    // is below along; with w = 16 at along = 0.5 that means within 4 px of the
                    // centre column.
                    float side = Mathf.Clamp01(1f - Mathf.Abs(x - cc) / (cc + 0.5f) - (1f - along));
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, side * fall));
                }
            }
            t.Apply();
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }
    }
}
