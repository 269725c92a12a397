/*
 * Draws the challenge panel's tutorial spotlight, tier track, weekly challenge list and reroll
 * confirmation dialog, plus the small IMGUI drawing helpers they share. It all runs through Unity
 * IMGUI each time the GUI is drawn, so anything that must last between calls is kept in panel
 * fields: _tutorialStep, _animFill, _lastFillTime, _nodeBurst, _pendingBursts and the _reroll*
 * fields. The helpers tint GUI.color or GUI.contentColor and set them back to white, so the next
 * draw starts untinted. Claims and rerolls are not applied here: buttons raise OnClaimTier,
 * OnRerollChallenge or OnRerollDaily, or fill in the fields that DrawRerollConfirm reads.
 */
using ProjectBrainiac.WeekendTextLayout;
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
        /// <summary>
        /// Dims everything outside the current step's focus rectangle, outlines that rectangle, and
        /// places the step card beside it; sw and sh are the width and height of the area being
        /// drawn.
        /// </summary>
        void DrawTutorial(float sw, float sh)
        {
            TutorialContent(_tutorialStep, out var tTitle, out var tBody, out var tFocus);
            // A focus rect of 1 px or less in either direction counts as no focus, so the whole
            // area is dimmed and the card is centred.
            bool hasFocus = tFocus.width > 1f && tFocus.height > 1f;
            // prog runs from 0 to 1 over TabAnimDur seconds after the step changed. Unscaled time
            // keeps the animation running even when the time scale is zero.
            float prog = Mathf.Clamp01((Time.unscaledTime - _tutorialStepTime) / TabAnimDur);
            float easeOut = EaseOut(prog);
            Color dim = new Color(0f, 0f, 0f, 0.62f);
            if (hasFocus)
            {
                // Four strips that do not overlap: full-width bands above and below, then left and
                // right bands only across the focus rows. Because corners are never covered twice,
                // the dim alpha stays even around the hole.
                FillRect(0, 0, sw, tFocus.y, dim);
                FillRect(0, tFocus.yMax, sw, sh - tFocus.yMax, dim);
                FillRect(0, tFocus.y, tFocus.x, tFocus.height, dim);
                FillRect(tFocus.xMax, tFocus.y, sw - tFocus.xMax, tFocus.height, dim);
                DrawOutlineGlow(tFocus.x, tFocus.y, tFocus.width, tFocus.height, ColAmber, 0.55f);
                GUI.color = ColAmber; DrawRectOutline(tFocus.x - 1, tFocus.y - 1, tFocus.width + 2, tFocus.height + 2, 2f); GUI.color = Color.white;
                if (prog < 1f)
                {
                    // The ring pushes out from 0 to 18 px while its alpha fades from 0.6 to 0; at
                    // prog 0.5 the alpha is 0.3.
                    float inflate = 18f * easeOut; float ringAlpha = (1f - prog) * 0.6f;
                    GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, ringAlpha);
                    DrawRectOutline(tFocus.x - inflate, tFocus.y - inflate, tFocus.width + inflate * 2, tFocus.height + inflate * 2, 2f);
                    GUI.color = Color.white;
                }
            }
            else FillRect(0, 0, sw, sh, dim);
            float w = 460f, h = 200f, px = (sw - w) * 0.5f, py;
            // The card goes below the focus when the focus centre is in the upper half, otherwise
            // above it, kept 24 px from the edge. Example with sh 1080 and a focus from y 100 to
            // 300: centre 200 is in the upper half, so py = min(324, 856) = 324.
            if (!hasFocus) py = (sh - h) * 0.5f;
            else if (tFocus.center.y < sh * 0.5f) py = Mathf.Min(tFocus.yMax + 24f, sh - h - 24f);
            else py = Mathf.Max(tFocus.y - h - 24f, 24f);
            // The card slides up 14 px into place as easeOut reaches 1.
            py += Mathf.Lerp(14f, 0f, easeOut);
            DrawOutlineGlow(px, py, w, h, ColAmber, 0.35f);
            GUI.DrawTexture(new Rect(px, py, w, h), _texItemBg);
            GUI.DrawTexture(new Rect(px, py, w, 4f), _texTopAmber);
            GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f); DrawRectOutline(px, py, w, h, 1f); GUI.color = Color.white;
            float tx = px + 24f, tw = w - 48f;
            GUI.contentColor = ColAmber;
            TextLayout.Label(new Rect(tx, py + 18f, tw, 16f), Loc.T("ui.tut.step", _tutorialStep + 1, TutorialStepCount), _sTutStep);
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(tx, py + 36f, tw, 28f), tTitle, _sTutTitle);
            GUI.contentColor = Color.white;
            TextLayout.Label(new Rect(tx, py + 72f, tw, 64f), tBody, _sTutBody);
            GUI.contentColor = Color.white;
            // Skip calls EndTutorial(true), the same call made by the last step's button.
            if (GUI.Button(new Rect(px + w - 70f, py + 14f, 56f, 22f), Loc.T("ui.tut.skip"), _sTutSkip)) EndTutorial(true);
            float by = py + h - 42f; const float btnW = 140f;
            // Back is drawn only after the first step, so the index never goes below zero.
            if (_tutorialStep > 0) if (GUI.Button(new Rect(tx, by, 100f, 30f), Loc.T("ui.tut.back"), _sTutBtn)) GoToTutorialStep(_tutorialStep - 1);
            // On the last step the main button changes to the gotIt label and ends the tutorial
            // instead of advancing.
            bool last = _tutorialStep >= TutorialStepCount - 1;
            if (GUI.Button(new Rect(px + w - 24f - btnW, by, btnW, 30f), Loc.T(last ? "ui.tut.gotIt" : "ui.tut.next"), _sCollectBtn))
            { if (last) EndTutorial(true); else GoToTutorialStep(_tutorialStep + 1); }
        }

        /// <summary>
        /// Draws tier nodes along a horizontal line that is at most 760 px wide and centred in cw.
        /// A 70 px pad on each side leaves room for the labels under the end nodes.
        /// </summary>
        void DrawTierTrack(float x, float y, float cw)
        {
            // With no thresholds there is nothing to lay out, so a message is shown and the method
            // returns.
            if (_state?.TierThresholds == null || _state.TierThresholds.Count == 0) { GUI.contentColor = ColGrey; TextLayout.Label(new Rect(x, y + 36, cw, 24), Loc.T("ui.noTierData"), _sSub); GUI.contentColor = Color.white; return; }
            int done = CountDone();
            int count = _state.TierThresholds.Count;
            float trackW = Mathf.Min(cw, 760f), trackX = x + (cw - trackW) / 2f;
            float pad = 70f;
            float lineW = trackW - pad * 2f;
            // Nodes are spaced evenly, and a single node sits in the middle. Example: trackW 760
            // gives lineW 620; with 3 tiers the nodes sit 0, 310 and 620 px past trackX + 70.
            float NodeX(int i) => trackX + pad + (count <= 1 ? lineW * 0.5f : i * lineW / (count - 1));
            float nodeY = y + 34f;
            // Queued bursts become start times only on Repaint, because OnGUI runs for several
            // events per frame. Each burst is staggered by 0.18 s so several newly reached tiers
            // pop in turn. Keys are threshold values, which DrawTierNode looks up by req.
            if (_pendingBursts.Count > 0 && Event.current.type == EventType.Repaint)
            {
                float now = Time.unscaledTime;
                for (int k = 0; k < _pendingBursts.Count; k++)
                    _nodeBurst[_pendingBursts[k]] = now + k * 0.18f;
                _pendingBursts.Clear();
                NativeAudio.Click("QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready");
            }
            float target = ComputeTrackFill(done, count);
            float curT = Time.unscaledTime;
            // On the first call _lastFillTime is negative, so dt is 0 and the fill does not jump.
            float dt = _lastFillTime < 0f ? 0f : Mathf.Max(0f, curT - _lastFillTime);
            _lastFillTime = curT;
            // A negative _animFill means not yet set, so it snaps to the target rather than
            // animating up from empty.
            if (_animFill < 0f) _animFill = target;
            const float springK = 7f;
            // Exponential easing that does not depend on frame rate: each call closes 1 -
            // e^(-7·dt) of the remaining gap. At 60 fps (dt ≈ 0.0167) that is about 11% per frame.
            _animFill = Mathf.Lerp(_animFill, target, 1f - Mathf.Exp(-dt * springK));
            GUI.DrawTexture(new Rect(trackX + pad, nodeY - 2.5f, lineW, 5f), _texTrack);
            // Near-zero fill skips both the bar and the glowing head.
            if (_animFill > 0.001f)
            {
                GUI.DrawTexture(new Rect(trackX + pad, nodeY - 2.5f, lineW * _animFill, 5f), _texTrackFill);
                var headX = trackX + pad + lineW * _animFill;
                DrawGlow(headX, nodeY, 26f, ColAmber, 0.5f);
            }
            const float nodeSize = 34f;
            for (int i = 0; i < count; i++)
            {
                int req = _state.TierThresholds[i];
                // Claimed state is matched by threshold value, not by index, so two tiers with
                // equal thresholds share it.
                bool isClaimed = _state.ClaimedTiers != null && _state.ClaimedTiers.Contains(req);
                // _debugForceReady makes every unclaimed tier claimable whatever the point total.
                bool isReady = !isClaimed && (done >= req || _debugForceReady);
                float cx = NodeX(i);
                Color col = isClaimed ? ColGreen : isReady ? ColAmber : ColGrey;
                DrawTierNode(i, cx, nodeY, nodeSize, req, isClaimed, isReady, done);
                GUI.contentColor = col; TextLayout.Label(new Rect(cx - 50, nodeY + nodeSize / 2 + 8, 100, 18), Loc.T("ui.tierN", i + 1), _sTierLabel);
                if (isReady)
                {
                    GUI.contentColor = Color.white;
                    // The node stays ready and keeps its button until _state.ClaimedTiers contains
                    // req.
                    if (GUI.Button(new Rect(cx - 38, nodeY + nodeSize / 2 + 26, 76, 22), Loc.T("ui.claim"), _sClaimBtn))
                        OnClaimTier?.Invoke(req);
                }
                else
                {
                    string sub = isClaimed ? Loc.T("ui.claimed") : Loc.T("ui.lockedPts", done, req);
                    GUI.contentColor = isClaimed ? ColGreen : ColGrey; TextLayout.Label(new Rect(cx - 50, nodeY + nodeSize / 2 + 26, 100, 16), sub, _sTierSub);
                }
                GUI.contentColor = Color.white;
            }
        }

        /// <summary>
        /// Turns a point total into the fraction of the line to fill, so the fill reaches each node
        /// exactly at its threshold and moves linearly in between. Example with thresholds 10, 20,
        /// 40 and done = 30: reached = 2, posA = 0.5, posB = 1, lo = 20, hi = 40, frac = 0.5,
        /// result 0.75. With one tier the fill runs from 0 to 1 as done goes from 0 to the
        /// threshold.
        /// </summary>
        float ComputeTrackFill(int done, int count)
        {
            int reached = 0;
            for (int i = 0; i < count; i++)
            {
                // The loop does not stop at the first unmet threshold, so reached ends as one past
                // the last threshold met.
                if (done >= _state.TierThresholds[i]) reached = i + 1;
            }
            if (reached >= count) return 1f;
            float posA = reached == 0 ? 0f : (count <= 1 ? 0f : (reached - 1f) / (count - 1f));
            // When no tier is reached and there are several tiers, posB is 0 (the first node sits
            // at the start), so the fill stays empty until the first threshold is met.
            float posB = count <= 1 ? 1f : (reached / (count - 1f));
            int lo = reached == 0 ? 0 : _state.TierThresholds[reached - 1];
            int hi = _state.TierThresholds[reached];
            // Equal neighbouring thresholds give hi == lo, so frac is 0 instead of a division by
            // zero.
            float frac = hi > lo ? Mathf.Clamp01((done - lo) / (float)(hi - lo)) : 0f;
            return posA + (posB - posA) * frac;
        }

        /// <summary>
        /// Draws one node (glow, ring, disc and icon) and plays its burst if _nodeBurst has a start
        /// time for req; finished bursts are removed from the map.
        /// </summary>
        void DrawTierNode(int i, float nx, float ny, float nodeSize, int req, bool claimed, bool ready, int done)
        {
            Color c = claimed ? ColGreen : ready ? ColGold : ColGrey;
            float scale = 1f; float flash = 0f;
            if (_nodeBurst.TryGetValue(req, out float t0))
            {
                float el = Time.unscaledTime - t0;
                // A negative elapsed time is a staggered burst that has not started yet, so the
                // node draws normally.
                if (el < 0f) { }
                else if (el <= BurstDur)
                {
                    float p = el / BurstDur;
                    DrawExpandingRing(nx, ny, nodeSize, p, c);
                    // The second ring trails the first by 22% of the burst; DrawExpandingRing
                    // ignores it while its t is negative.
                    DrawExpandingRing(nx, ny, nodeSize, p - 0.22f, c);
                    // Pop-in uses overshoot easing over the first PopDur, from 55% to full size.
                    scale = el < PopDur ? Mathf.Lerp(0.55f, 1f, EaseOutBack(el / PopDur)) : 1f;
                    // A white flash over the disc fades from 0.8 to 0 across the first 45% of
                    // BurstDur.
                    flash = Mathf.Clamp01(1f - el / (BurstDur * 0.45f)) * 0.8f;
                }
                else _nodeBurst.Remove(req);
            }
            if (ready)
            {
                DrawGlow(nx, ny, nodeSize * 2f, ColGold, 0.6f);
            }
            else if (claimed)
                DrawGlow(nx, ny, nodeSize * 1.7f, ColGreen, 0.28f);
            // The ring is 34% wider than the disc, and the pop scale shrinks both together.
            float inner = nodeSize * scale, ring = inner * 1.34f;
            GUI.color = c; GUI.DrawTexture(new Rect(nx - ring / 2, ny - ring / 2, ring, ring), _texRing);
            GUI.color = claimed ? new Color(0.11f, 0.14f, 0.07f, 1f) : ready ? new Color(0.2f, 0.14f, 0.05f, 1f) : new Color(0.13f, 0.122f, 0.108f, 1f);
            GUI.DrawTexture(new Rect(nx - inner / 2, ny - inner / 2, inner, inner), _texDisc);
            GUI.color = Color.white;
            GUI.contentColor = c;
            // Icon order: a check mark when claimed, a triangle when ready, otherwise the tier's
            // 1-based number.
            string icon = claimed ? "✓" : ready ? "▲" : (i + 1) + "";
            // The label rect is twice the node's width so wider text is centred without clipping.
            TextLayout.Label(new Rect(nx - inner, ny - inner / 2, inner * 2, inner), icon, _sTierIcon);
            GUI.contentColor = Color.white;
            if (flash > 0f)
            {
                GUI.color = new Color(1f, 1f, 1f, flash);
                GUI.DrawTexture(new Rect(nx - inner / 2, ny - inner / 2, inner, inner), _texDisc);
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// t runs from 0 to 1 and anything outside that range draws nothing. The ring grows from
        /// 1.2 to 3.2 node sizes along the ease curve while its alpha falls linearly from 0.7 to 0.
        /// </summary>
        void DrawExpandingRing(float nx, float ny, float nodeSize, float t, Color c)
        {
            if (t < 0f || t > 1f) return;
            float e = EaseOut(t);
            float s = nodeSize * (1.2f + 2.0f * e);
            float a = (1f - t) * 0.7f;
            GUI.color = new Color(c.r, c.g, c.b, a);
            GUI.DrawTexture(new Rect(nx - s / 2, ny - s / 2, s, s), _texRing);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Alpha is clamped to 0..1, and the glow texture is centred on (cx, cy).
        /// </summary>
        void DrawGlow(float cx, float cy, float diameter, Color c, float alpha)
        {
            GUI.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(alpha));
            GUI.DrawTexture(new Rect(cx - diameter / 2, cy - diameter / 2, diameter, diameter), _texGlow);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Tints the plain white texture to make a solid rectangle, then resets GUI.color.
        /// </summary>
        void FillRect(float rx, float ry, float rw, float rh, Color c)
        {
            GUI.color = c; GUI.DrawTexture(new Rect(rx, ry, rw, rh), _texWhite); GUI.color = Color.white;
        }

        /// <summary>
        /// Builds a pill from two squashed discs cap wide at the ends and a rectangle running
        /// between the discs' centres, then centres the text through the given style.
        /// </summary>
        void DrawChip(float rx, float ry, float rw, float rh, string text, Color bg, Color border, Color fg, GUIStyle style)
        {
            float cap = rh / 2f;
            GUI.color = bg;
            GUI.DrawTexture(new Rect(rx, ry, cap, rh), _texDisc);
            GUI.DrawTexture(new Rect(rx + rw - cap, ry, cap, rh), _texDisc);
            GUI.DrawTexture(new Rect(rx + cap / 2f, ry, rw - cap, rh), _texWhite);
            GUI.color = Color.white;
            GUI.contentColor = fg;
            TextLayout.Label(new Rect(rx, ry, rw, rh), text, style);
            GUI.contentColor = Color.white;
        }

        /// <summary>
        /// The medallion sits at 32% of the height, but never more than 150 px below y. The glyph
        /// "moon" draws a crescent; any other string is drawn as text.
        /// </summary>
        void DrawEmptyState(float x, float y, float w, float h, string glyph, string title, string sub)
        {
            float cx = x + w / 2f, cy = y + Mathf.Min(h * 0.32f, 150f);
            Color carve = new Color(0.14f, 0.128f, 0.108f, 1f);
            Color mc = ColAmber;
            DrawGlow(cx, cy, 74f * 1.85f, mc, 0.12f);
            GUI.color = carve; GUI.DrawTexture(new Rect(cx - 37, cy - 37, 74, 74), _texDisc); GUI.color = Color.white;
            if (glyph == "moon") DrawCrescent(cx, cy, 22.2f, mc, carve);
            else { GUI.contentColor = new Color(mc.r, mc.g, mc.b, 0.9f); TextLayout.Label(new Rect(cx - 37, cy - 37, 74, 74), glyph, _sEmptyGlyph); GUI.contentColor = Color.white; }
            GUI.contentColor = Color.white;
            TextLayout.Label(new Rect(x, cy + 37 + 12, w, 22), title, _sEmptyTitle);
            TextLayout.Label(new Rect(x, cy + 37 + 36, w, 18), sub, _sEmptySub);
            GUI.contentColor = Color.white;
        }

        /// <summary>
        /// Draws a full disc, then covers it with a disc in the medallion colour shifted right by
        /// 0.62r and up by 0.3r, which leaves a crescent on the left. carve must match the
        /// background for the crescent to show.
        /// </summary>
        void DrawCrescent(float cx, float cy, float r, Color moon, Color carve)
        {
            GUI.color = moon;
            GUI.DrawTexture(new Rect(cx - r, cy - r, r * 2, r * 2), _texDisc);
            GUI.color = carve;
            GUI.DrawTexture(new Rect(cx - r + r * 0.62f, cy - r - r * 0.3f, r * 2, r * 2), _texDisc);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Four bars t thick drawn inside the rect, in whatever GUI.color the caller has set.
        /// </summary>
        void DrawRectOutline(float rx, float ry, float rw, float rh, float t)
        {
            GUI.DrawTexture(new Rect(rx, ry, rw, t), _texWhite);
            GUI.DrawTexture(new Rect(rx, ry + rh - t, rw, t), _texWhite);
            GUI.DrawTexture(new Rect(rx, ry, t, rh), _texWhite);
            GUI.DrawTexture(new Rect(rx + rw - t, ry, t, rh), _texWhite);
        }

        /// <summary>
        /// Seven 1 px outlines drawn from 7 px out to 1 px out, with alpha rising toward the rect:
        /// at intensity 1, i = 7 gives about 0.07 and i = 1 gives 0.5.
        /// </summary>
        void DrawOutlineGlow(float rx, float ry, float rw, float rh, Color c, float intensity)
        {
            const int steps = 7;
            for (int i = steps; i >= 1; i--)
            {
                float inflate = i;
                float a = Mathf.Clamp01(intensity) * (1f - (i - 1f) / steps) * 0.5f;
                GUI.color = new Color(c.r, c.g, c.b, a);
                DrawRectOutline(rx - inflate, ry - inflate, rw + inflate * 2f, rh + inflate * 2f, 1f);
            }
            GUI.color = Color.white;
        }

        /// <summary>
        /// Category 1 covers types starting with "Scav" (ordinal, so case-sensitive); null, empty
        /// and all other types are category 0.
        /// </summary>
        static int QuestCategory(string type) =>
            !string.IsNullOrEmpty(type) && type.StartsWith("Scav", StringComparison.Ordinal) ? 1 : 0;

        static string QuestCategoryLabel(int cat) => Loc.T(cat == 1 ? "ui.cat.scavRuns" : "ui.cat.asPmc");

        /// <summary>
        /// OrderBy is a stable sort, so challenges keep their original order within each category.
        /// catCount is the number of distinct categories, which callers use to size the header
        /// space.
        /// </summary>
        static List<T> ByCategory<T>(IEnumerable<T> items, out int catCount) where T : IChallengeProgress
        {
            var ordered = items.OrderBy(i => QuestCategory(i.Type)).ToList();
            catCount = ordered.Select(i => QuestCategory(i.Type)).Distinct().Count();
            return ordered;
        }

        /// <summary>
        /// Draws the section label and a 1 px separator, then moves ry down by CatHeaderH for the
        /// next row.
        /// </summary>
        void DrawCategoryHeader(float x, ref float ry, float w, int cat)
        {
            GUI.contentColor = ColAmber;
            TextLayout.Label(new Rect(x, ry + 4, 160, 16), QuestCategoryLabel(cat), _sSection);
            GUI.contentColor = Color.white;
            FillRect(x, ry + 18f, w, 1f, ColSep);
            ry += CatHeaderH;
        }

        /// <summary>
        /// Reads the cached _weeklyByCat and _weeklyCatCount rather than regrouping on every call.
        /// Rows are 50 px tall with 6 px gaps, so n rows need n·56 − 6 px; for example 5 rows need
        /// 274 px plus one header per category.
        /// </summary>
        void DrawWeeklyChallenges(float x, float y, float w, float h)
        {
            int count = _state?.Challenges?.Count ?? 0;
            int catCount = _weeklyCatCount;
            var ordered = _weeklyByCat;
            float listH = count > 0 ? count * 56 - 6 : 50;
            float total = catCount * CatHeaderH + listH;
            // A scrollbar appears only when the content is taller than h, and the content width
            // shrinks by its 16 px.
            bool needsScroll = total > h; const float scrollBarW = 16f;
            float innerW = needsScroll ? w - scrollBarW : w;
            // The content rect is at least h tall, so short lists do not scroll.
            _challengeScroll = GUI.BeginScrollView(new Rect(x, y, w, h), _challengeScroll, new Rect(0, 0, innerW, Mathf.Max(total, h)), GUIStyle.none, needsScroll ? GUI.skin.verticalScrollbar : GUIStyle.none);
            float ry = 0;
            // The early return must still call EndScrollView, because every BeginScrollView needs
            // a matching EndScrollView.
            if (_state?.Challenges == null || count == 0)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(14, ry, innerW - 14, 50), Loc.T("ui.connectingServer"), _sSub);
                GUI.contentColor = Color.white;
                GUI.EndScrollView();
                return;
            }
            bool canReroll = _state.RerollEnabled && _state.RerollAvailable;
            int cost = _state.RerollCost;
            float textX = 18f;
            // Columns are laid out from the right edge: a 104 px reroll button 14 px from the
            // edge, a 96 px count pill, a 120 px difficulty label, and the description takes what
            // is left.
            float rbW = 104f, rbX = innerW - rbW - 14f;
            float pillW = 96f, pillX = rbX - 12f - pillW;
            float diffX = pillX - 12f - 120f;
            float textW = diffX - textX - 12f;
            int lastCat = -1;
            foreach (var c in ordered)
            {
                int cat = QuestCategory(c.Type);
                if (cat != lastCat) { DrawCategoryHeader(0, ref ry, innerW, cat); lastCat = cat; }
                // A target of 0 or less gives a ratio of 0 instead of dividing by it.
                float pct = c.Target > 0 ? Mathf.Clamp01((float)c.Current / c.Target) : 0;
                string desc = StripTestPrefix(c.Description);
                Texture2D accent = ChallengeAccent(c.Type, c.Completed);
                GUI.DrawTexture(new Rect(0, ry, innerW, 50), _texItemBg);
                GUI.DrawTexture(new Rect(0, ry, 4, 50), accent);
                const float descTopOff = 8f, descH = 18f;
                GUI.contentColor = c.Completed ? new Color(0.5f, 0.5f, 0.53f, 1f) : ColText; TextLayout.Label(new Rect(textX, ry + descTopOff, textW, descH), desc, _sRow);
                // A difficulty of 0 or less is shown as 1, and difficulty 1 uses the singular key.
                int diff = c.Difficulty > 0 ? c.Difficulty : 1;
                GUI.contentColor = c.Completed ? new Color(0.5f, 0.5f, 0.53f, 1f) : DifficultyColor(diff);
                TextLayout.Label(new Rect(diffX, ry + 16f, 120f, 16f), Loc.T(diff == 1 ? "ui.diffPtsOne" : "ui.diffPts", DifficultyName(diff), diff), _sCount);
                GUI.contentColor = c.Completed ? ColGreen : ColGrey;
                // The count text caps Current at Target, so overshooting shows as, for example, 10
                // / 10.
                TextLayout.Label(new Rect(pillX, ry + 16f, pillW, 18f), c.Completed ? Loc.T("ui.doneCheck") : $"{Mathf.Min(c.Current, c.Target)} / {c.Target}", _sCount);
                GUI.contentColor = Color.white;
                // The button appears for every incomplete challenge when reroll is enabled;
                // canReroll only controls whether it is clickable.
                if (_state.RerollEnabled && !c.Completed) DrawRerollButton(rbX, ry + 13, rbW, 24f, c, canReroll, cost);
                // The progress bar sits 8 px above the bottom of the 50 px row.
                float barX = textX, barW = textW, barY = ry + 50 - 5 - 8;
                GUI.DrawTexture(new Rect(barX, barY, barW, 5), _texBarBg);
                if (pct > 0) GUI.DrawTexture(new Rect(barX, barY, barW * pct, 5), c.Completed ? _texBarDone : accent);
                ry += 56;
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// The button is clickable only when a reroll is available and GpCoins covers the cost,
        /// with missing state counting as 0 coins. A click records the target and cost for
        /// DrawRerollConfirm, and GUI.enabled is put back afterwards.
        /// </summary>
        void DrawRerollButton(float bx, float by, float bw, float bh, ChallengeDto c, bool canReroll, int cost)
        {
            int gp = _state?.GpCoins ?? 0;
            bool affordable = gp >= cost;
            bool can = canReroll && affordable;
            bool prevEnabled = GUI.enabled; GUI.enabled = prevEnabled && can;
            GUI.contentColor = can ? ColAmber : ColDim;
            if (GUI.Button(new Rect(bx, by, bw, bh), Loc.T("ui.reroll", cost), _sRerollBtn) && can)
            { _rerollConfirmId = c.Id; _rerollConfirmDesc = StripTestPrefix(c.Description); _rerollConfirmCost = cost; _rerollBusy = false; SoundUtil.Play("ButtonClick"); }
            GUI.contentColor = Color.white; GUI.enabled = prevEnabled;
        }

        /// <summary>
        /// Clears both the weekly and daily reroll targets and the busy flag together.
        /// </summary>
        public void CloseRerollConfirm()
        {
            _rerollConfirmId = null; _dailyRerollId = null; _rerollBusy = false;
        }

        /// <summary>
        /// A modal dialog over a 72% black cover, with Cancel and Confirm buttons.
        /// </summary>
        void DrawRerollConfirm(float sw, float sh)
        {
            FillRect(0, 0, sw, sh, new Color(0f, 0f, 0f, 0.72f));
            float dw = 470f, dh = 218f, dx = (sw - dw) / 2f, dy = (sh - dh) / 2f;
            GUI.DrawTexture(new Rect(dx, dy, dw, dh), _texItemBg);
            GUI.DrawTexture(new Rect(dx, dy, dw, 4f), _texTopAmber);
            GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f);
            DrawRectOutline(dx, dy, dw, dh, 1f); GUI.color = Color.white;
            float px = dx + 24f, pw = dw - 48f;
            GUI.contentColor = ColAmber;
            TextLayout.Label(new Rect(px, dy + 20f, pw, 24f), Loc.T("ui.reroll.confirmTitle"), _sTitle);
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(px, dy + 54f, pw, 40f), Loc.T("ui.reroll.confirmBody", _rerollConfirmDesc, _rerollConfirmCost), _sSub);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(px, dy + 108f, pw, 34f), Loc.T("ui.reroll.confirmWarn"), _sItemSub);
            GUI.contentColor = Color.white;
            float by = dy + dh - 46f;
            // While a reroll is in progress both buttons are disabled, so a second request cannot
            // be sent before the dialog is closed.
            GUI.enabled = !_rerollBusy;
            if (GUI.Button(new Rect(px, by, 140f, 32f), Loc.T("ui.cancel"), _sNeutralBtn)) { CloseRerollConfirm(); SoundUtil.Play("ButtonClick"); }
            // A set _dailyRerollId sends the request to the daily handler, otherwise to the weekly
            // one; both are passed _rerollConfirmId. The busy flag stays set until
            // CloseRerollConfirm clears it.
            if (GUI.Button(new Rect(dx + dw - 24f - 170f, by, 170f, 32f), _rerollBusy ? Loc.T("ui.reroll.working") : Loc.T("ui.reroll.confirmBtn"), _sCollectBtn))
            { _rerollBusy = true; if (_dailyRerollId != null) OnRerollDaily?.Invoke(_rerollConfirmId); else OnRerollChallenge?.Invoke(_rerollConfirmId); }
            // GUI.enabled is set to true here rather than put back to its earlier value.
            GUI.enabled = true;
        }
    }
}
