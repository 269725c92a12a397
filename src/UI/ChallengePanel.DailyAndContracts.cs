using System;
using UnityEngine;
using ProjectBrainiac.WeekendTextLayout;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    // Challenges tab (Daily Challenges + Bounty Board) content. No reflection dependencies.
    public partial class ChallengePanel
    {
        // ═════════════════════════════════ DAILY ══════════════════════════════════

        private void DrawDailyContent(float x, float y, float cw, float h)
        {
            // Cap the content width so the list and summary panels stay a comfortable 
            // reading width on ultrawide displays, centering the block instead of stretching to the far edge. 
            // On narrower screens cw is already below the cap.
            float maxCw = Mathf.Min(cw, 1060f);
            // The block is capped at 1060 px and centred in the width. For example, cw 1400 shifts
            // x right by (1400 - 1060) / 2 = 170 and narrows cw to 1060. At or below 1060, the
            // shift is zero.
            x += (cw - maxCw) * 0.5f;
            cw = maxCw;
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y, 200f, 18f), Loc.T("ui.dailyChallenges"), _sSection);

            // total and done count every challenge, claimed or not. They drive the header ratio
            // and the summary panel. When the state or list is null, both stay 0 and the ratio
            // label is skipped.
            int total = _dailyState?.Challenges?.Count ?? 0;
            int done = 0;
            if (_dailyState?.Challenges != null)
                foreach (var ch in _dailyState.Challenges) if (ch.Completed) done++;

            if (_dailyState != null)
            {
                // NextResetSeconds is relative to the fetch moment, so the unscaled time elapsed
                // since the fetch is subtracted. A FetchedAt of 0 means no fetch time is known,
                // and the server value is shown as is.
                double sinceFetch = _dailyState.FetchedAt > 0 ? Time.unscaledTime - _dailyState.FetchedAt : 0;
                // Clamped at 0 so a stale state never shows a negative countdown. For example, a
                // reset of 3600 s fetched 100 s ago shows 3500 s, and one fetched 4000 s ago shows
                // 0.
                string timer = FormatTime(Math.Max(0, _dailyState.NextResetSeconds - sinceFetch));

                if (total > 0)
                {
                    GUI.contentColor = done >= total ? ColGreen : ColGrey;
                    TextLayout.Label(new Rect(x + 150f, y, 80f, 18f),
                        string.Format("{0} / {1}", done, total), _sSection);
                }
                // The reroll counter only appears when rerolls are enabled and have a positive
                // limit. A zero maximum hides it instead of showing "0 / 0".
                if (_dailyState.RerollEnabled && _dailyState.RerollsMax > 0)
                {
                    GUI.contentColor = _dailyState.RerollAvailable ? ColGrey : ColDim;
                    TextLayout.Label(new Rect(x + 240f, y, 200f, 18f),
                        Loc.T("ui.rerollsUsed", _dailyState.RerollsUsed, _dailyState.RerollsMax), _sSection);
                }
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(x + cw - 240f, y, 80f, 18f), Loc.T("ui.resetsIn"), _sSub);
                GUI.contentColor = PulsePaleGold();
                TextLayout.Label(new Rect(x + cw - 160f, y - 1f, 160f, 20f), timer, _sTimerSm);
            }
            GUI.contentColor = Color.white;

            y += 26f;
            h -= 26f;

            int n = _dailyState?.Challenges?.Count ?? 0;
            // Both the null list and the empty list end in the empty state. Nothing below this
            // point runs without at least one challenge.
            if (_dailyState?.Challenges == null || n == 0)
            {
                DrawEmptyState(x, y, cw, h, "□", Loc.T("ui.noDailies"), Loc.T("ui.noDailiesSub"));
                return;
            }

            // Grouped by category
            int catN = _dailyCatCount;
            // The rows come from the pre-grouped _dailyByCat, not from _dailyState.Challenges. A
            // category header is drawn each time the category changes, so this sequence is
            // expected to be ordered by category.
            var byCat = _dailyByCat;

            // Content height for scroll decision + summary placement
            float contentH = catN * CatHeaderH + n * 78f - 12f;
            // The summary is shown only if the list content, one extra header-sized gap and the
            // 132 px summary all fit. Otherwise the list takes the whole height and the summary is
            // dropped.
            bool showSummary = h - contentH - 22f >= 132f; // reserve a full header pad so a header
            float listH = showSummary ? h - 132f - 22f : h; // + 1-3 rows can't collapse the list to nothing.
            // The scrollbar width is removed from the row width only when the content overflows.
            // This keeps rows from running under the bar.
            bool needScroll = contentH > listH;
            float w = needScroll ? cw - 16f : cw;

            // The view rect height is at least listH. A short list then still fills the visible
            // area instead of collapsing the scroll view.
            _dailyScroll = GUI.BeginScrollView(
                new Rect(x, y, cw, listH), _dailyScroll,
                new Rect(0, 0, w, Mathf.Max(contentH, listH)),
                GUIStyle.none,
                needScroll ? GUI.skin.verticalScrollbar : GUIStyle.none);

            float sy = 0f;
            const float accentW = 4f;        // narrow type-colour stripe
            const float rowH = 66f;          // taller rows — reward gets real room
            float ix = 46f;              // title column
            float rwW = 172f;                // right column — claim / progress stacked
            float rwX = w - rwW;
            float divX = rwX - 12f;          // hairline separator

            int drawIndex = 0;
            int lastCat = -1;

            // Each row advances sy by 78, matching the n * 78 used for contentH above.
            // Changing one without the other breaks the scroll extent.
            foreach (var c in byCat)
            {
                int cat = QuestCategory(c.Type);
                if (cat != lastCat) { DrawCategoryHeader(0f, ref sy, w, cat); lastCat = cat; }

                var rowRect = new Rect(0f, sy, w, rowH);

                // A zero or negative Target yields 0 instead of dividing by zero. For example,
                // Current 3 / Target 4 gives 0.75, and Current 6 / Target 4 clamps to 1.
                float pct = c.Target > 0 ? Mathf.Clamp01((float)c.Current / c.Target) : 0f;
                var disp = StripTestPrefix(c.Description);
                var tone = ChallengeAccent(c.Type, c.Completed);   // graph-type colour (green when done)

                // Done = whole slab carries a green wash + greener accent. Done + claimable also gets
                // the amber bloom pulled in around it so the row reads as "pick this up" rather than just
                // a finished state.
                if (c.Completed && !c.RewardClaimed)
                    DrawOutlineGlow(0f, sy, w, rowH, ColAmber, 0.58f);
                GUI.DrawTexture(rowRect, _texItemBg);
                if (c.Completed) FillRect(0f, sy, w, rowH, new Color(ColGreen.r, ColGreen.g, ColGreen.b, 0.05f));
                GUI.DrawTexture(new Rect(0f, sy, accentW, rowH), tone);

                // ── quiet status disc (✓ when done) ──
                float stripCx = sy + 19f;
                var dCol = c.Completed ? ColGreen : ColDim;
                GUI.color = new Color(dCol.r, dCol.g, dCol.b, 0.22f);
                GUI.DrawTexture(new Rect(20f, stripCx - 9f, 18f, 18f), _texDisc);
                GUI.color = dCol;
                GUI.DrawTexture(new Rect(20f, stripCx - 9f, 18f, 18f), _texRing);
                GUI.color = Color.white;
                GUI.contentColor = c.Completed ? ColGreen : ColGrey;
                TextLayout.Label(new Rect(20f, stripCx - 10f, 18f, 18f),
                    c.Completed ? "✓" : "", _sChip);
                GUI.contentColor = Color.white;

                // ── vertical hairline + description (capped so it never reaches the reward column) ──
                FillRect(divX, sy + 12f, 1f, 42f, new Color(1, 1, 1, 0.06f));
                GUI.contentColor = c.Completed ? new Color(0.52f, 0.52f, 0.55f, 1f) : ColText;
                TextLayout.Label(new Rect(ix, sy + 9f, divX - ix - 64f, 18f), disp, _sRow);

                // ── progress count, pinned top-right of the row ──
                GUI.contentColor = c.Completed ? ColGreen : ColGrey;
                TextLayout.Label(new Rect(divX - 58f, sy + 9f, 50f, 18f),
                    string.Format("{0}/{1}", Mathf.Min(c.Current, c.Target), c.Target), _sCount);
                GUI.contentColor = Color.white;

                // ── right column: reward, bottom-aligned (claim, progress, or reroll) ──
                float rx = divX + 12f;
                // Claimed, completed-but-unclaimed and incomplete rows are exclusive. Only
                // incomplete rows show the GP badge and can offer a reroll.
                if (c.RewardClaimed)
                {
                    DrawChip(rx + rwW - 112f, sy + 8f, 104f, 20f, Loc.T("ui.collected"),
                        new Color(ColGreen.r, ColGreen.g, ColGreen.b, 0.16f), ColGreen, ColGreen, _sChip);
                }
                else if (c.Completed)
                {
                    GUI.contentColor = Color.white;
                    // The claim is only raised through the event here. The row switches to
                    // "collected" once RewardClaimed comes back in a later state.
                    if (GUI.Button(new Rect(rx, sy + 6f, 164f, 24f), Loc.T("ui.collectGp", c.GpReward), _sCollectBtn))
                        OnClaimDailyReward?.Invoke(c.Id);
                }
                else
                {
                    GUI.DrawTexture(new Rect(rx + rwW - 86f, sy + 8f, 14f, 14f), _texCoin);
                    GUI.contentColor = new Color(0.62f, 0.50f, 0.24f, 1f);
                    TextLayout.Label(new Rect(rx + rwW - 68f, sy + 6f, 64f, 18f),
                        Loc.T("ui.gpPlus", c.GpReward), _sGpBadge);
                    GUI.contentColor = Color.white;
                    // Reroll for a still-incomplete challenge sits in the bottom-right corner of the row.
                    if (_dailyState.RerollEnabled)
                        DrawDailyRerollButton(rx + rwW - 100f, sy + rowH - 30f, 96f, 22f, c);
                }

                GUI.contentColor = Color.white;

                // ── progress bar across the bottom ──
                // Stops short of the hairline so it never runs under the reward column.
                float bx = ix;
                float bw = divX - 14f - ix;
                float barY = sy + rowH - 5f - 9f;
                GUI.DrawTexture(new Rect(bx, barY, bw, 5f), _texBarBg);
                // An empty bar skips the fill draw, so there is no zero-width texture call.
                if (pct > 0f)
                    GUI.DrawTexture(new Rect(bx, barY, bw * pct, 5f), c.Completed ? _texBarDone : tone);

                // drawIndex is the row's draw index across categories, used to stagger the card fade-in.
                FadeInCard(0f, sy, w, rowH, drawIndex);
                sy += 78f;
                drawIndex++;
            }

            GUI.EndScrollView();

            // The summary sits below the scroll view, with the same header-sized gap that was
            // reserved in the showSummary check.
            if (showSummary)
                DrawDailySummary(x, y + listH + 22f, cw, 132f, done, total);
        }

        private void DrawDailyRerollButton(float bx, float by, float bw, float bh, DailyChallengeDto c)
        {
            int cost = _dailyState.RerollCost;
            // A missing player state counts as 0 GP, so any positive cost disables the button.
            bool canAfford = (_state?.GpCoins ?? 0) >= cost;
            bool canReroll = _dailyState.RerollAvailable && canAfford;
            // GUI.enabled is saved and restored so this disabled button does not grey out the
            // controls drawn after it.
            bool prevEnabled = GUI.enabled;
            GUI.enabled = prevEnabled && canReroll;
            GUI.contentColor = canReroll ? ColAmber : ColDim;
            // canReroll is checked again with the press, so a click is ignored even if the button
            // still registers one.
            if (GUI.Button(new Rect(bx, by, bw, bh), Loc.T("ui.reroll", cost), _sRerollBtn) && canReroll)
            {
                // First press opens the warning modal instead of firing the request directly.
                _dailyRerollId = c.Id;
                _rerollConfirmId = c.Id;
                _rerollConfirmDesc = StripTestPrefix(c.Description);
                _rerollConfirmCost = cost;
                _rerollBusy = false;
                SoundUtil.Play("ButtonClick");
            }
            GUI.contentColor = Color.white;
            GUI.enabled = prevEnabled;
        }

        private void DrawDailySummary(float x, float y, float cw, float h, int done, int total)
        {
            float half = (cw - 16f) * 0.5f;
            int totalGp = 0, claimedGp = 0;
            if (_dailyState?.Challenges != null)
                foreach (var ch in _dailyState.Challenges) { totalGp += ch.GpReward; if (ch.RewardClaimed) claimedGp += ch.GpReward; }

            // pct is shared by both summary bars. With no challenges, it stays 0 and allDone stays
            // false.
            float pct = total > 0 ? (float)done / total : 0f;
            bool allDone = total > 0 && done >= total;
            // A positive server-provided bonus wins. Otherwise half of the day's total GP is
            // shown, rounded. For example, three 100 GP challenges give 150.
            int bonus = _dailyState?.DailyBonusGp > 0 ? _dailyState.DailyBonusGp : Mathf.RoundToInt(totalGp * 0.5f);
            // The local flag hides the claim button right after the click, until the server state
            // reports DailyBonusClaimed itself.
            bool bonusClaimed = _dailyBonusClaimed || (_dailyState?.DailyBonusClaimed ?? false);

            // ── Left: today's progress ──
            float xL = x;
            GUI.DrawTexture(new Rect(xL, y, half, h), _texItemBg);
            GUI.DrawTexture(new Rect(xL, y, half, 3f), _texTopAmber);
            GUI.color = new Color(0.240f, 0.225f, 0.190f, 1f);
            DrawRectOutline(xL, y, half, h, 1f);
            GUI.color = Color.white;
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(xL + SetPadX, y + 12f, half - 32f, 16f), Loc.T("ui.todaysProgress"), _sSection);
            GUI.contentColor = Color.white;

            GUI.contentColor = allDone ? ColGreen : ColText;
            TextLayout.Label(new Rect(xL + SetPadX, y + 32f, half - 32f, 26f),
                Loc.T("ui.challengesComplete", done, total), _sItemLabel);
            GUI.contentColor = Color.white;

            float barX = xL + SetPadX, barW = half - 32f, barY = y + 62f;
            GUI.DrawTexture(new Rect(barX, barY, barW, 8f), _texBarBg);
            if (pct > 0f) GUI.DrawTexture(new Rect(barX, barY, barW * pct, 8f), allDone ? _texBarDone : _texBarFill);

            GUI.DrawTexture(new Rect(xL + SetPadX, y + 86f, 15f, 15f), _texCoin);
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(xL + 36f, y + 84f, half - 52f, 18f),
                Loc.T("ui.gpAvailableToday", totalGp.ToString("N0")), _sItemSub);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(xL + 36f, y + 104f, half - 52f, 18f),
                Loc.T("ui.gpCollected", claimedGp.ToString("N0")), _sItemSub);
            GUI.contentColor = Color.white;

            // ── Right: daily bonus ──
            float xR = x + half + 16f;
            // The amber glow and outline appear only while the bonus can actually be claimed: all
            // done and not yet claimed.
            bool bonusUnlocked = allDone && !bonusClaimed;
            if (bonusUnlocked)
                DrawOutlineGlow(xR, y, half, h, ColAmber, 0.50f);   // outer bloom while it's claimable
            GUI.DrawTexture(new Rect(xR, y, half, h), _texItemBg);
            // Top strip colour: green once claimed, amber when claimable, grey while challenges
            // remain.
            GUI.DrawTexture(new Rect(xR, y, half, 3f), bonusClaimed ? _texTopGreen : (allDone ? _texTopAmber : _texTopGrey));
            GUI.color = bonusUnlocked ? new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.85f) : new Color(0.240f, 0.225f, 0.190f, 1f);
            DrawRectOutline(xR, y, half, h, 1f);
            GUI.color = Color.white;
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(xR + SetPadX, y + 12f, half - 32f, 16f), Loc.T("ui.completeAllBonus"), _sSection);
            GUI.contentColor = Color.white;

            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(xR + SetPadX, y + 32f, half - 120f, 26f), Loc.T("ui.finishEveryDaily"), _sItemLabel);
            GUI.DrawTexture(new Rect(xR + half - 96f, y + 34f, 15f, 15f), _texCoin);
            GUI.contentColor = allDone ? ColAmber : ColGrey;
            TextLayout.Label(new Rect(xR + half - 76f, y + 32f, 70f, 18f),
                Loc.T("ui.gpPlus", bonus.ToString("N0")), _sPrice);
            GUI.contentColor = Color.white;

            float bxR = xR + SetPadX, bwR = half - 32f, byR = y + 62f;
            GUI.DrawTexture(new Rect(bxR, byR, bwR, 8f), _texBarBg);
            if (pct > 0f) GUI.DrawTexture(new Rect(bxR, byR, bwR * pct, 8f), allDone ? _texBarDone : _texBarFill);

            var bonusStatus = new Rect(xR + SetPadX, y + 84f, half - 32f, 30f);
            if (bonusClaimed)
            {
                GUI.contentColor = ColGreen;
                TextLayout.Label(bonusStatus, Loc.T("ui.bonusCollected"), _sGpBadge);
                GUI.contentColor = Color.white;
            }
            else if (allDone)
            {
                if (GUI.Button(new Rect(xR + SetPadX, y + 86f, half - 32f, 26f),
                    Loc.T("ui.claimBonus", bonus.ToString("N0")), _sCollectBtn))
                {
                    // The flag is set before the event is raised, so the button is gone on the
                    // next frame even if the handler is slow or the state is not yet refreshed.
                    _dailyBonusClaimed = true;
                    OnClaimDailyBonus?.Invoke();
                }
            }
            else
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(bonusStatus,
                    Loc.T("ui.moreToUnlockBonus", total - done), _sItemSub);
                GUI.contentColor = Color.white;
            }
        }

        // ═════════════════════════════ CONTRACTS ══════════════════════════════════
        private void DrawContractsContent(float x, float y, float cw, float h)
        {
            // ── Header row ──
            GUI.contentColor = ColBounty;
            TextLayout.Label(new Rect(x, y, 320f, 18f), Loc.T("ui.bountyBoard"), _sSection);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y + 18f, cw, 18f),
                Loc.T("ui.bountyBoardSub"), _sSub);
            // ── Rotation countdown (top-right) ──
            double ctOff = _contractsState != null && _contractsState.FetchedAt > 0
                ? Time.unscaledTime - _contractsState.FetchedAt : 0;
            // Same countdown rule as the daily reset: the server value minus the time since the
            // fetch, clamped at 0. When it reaches 0, the label is hidden.
            double ctSecs = _contractsState != null ? Math.Max(0, _contractsState.NextRefreshSeconds - ctOff) : 0;
            if (ctSecs > 0)
            {
                GUI.contentColor = new Color(0.35f, 0.70f, 1f);
                TextLayout.Label(new Rect(x,
                    y, cw, 18f),
                    Loc.T("ui.newBoardIn", FormatTime(ctSecs)), _sCount);
            }
            GUI.contentColor = Color.white;

            // ── Cards ──
            float gridTop = y + 46f;
            float gridH = h - 46f;
            var contracts = _contractsState?.Contracts;
            if (contracts == null || contracts.Count == 0)
            {
                DrawEmptyState(x, gridTop, cw, gridH, "◎", Loc.T("ui.noBounties"), Loc.T("ui.noBountiesSub"));
                return;
            }

            // Fixed wide panels, centred as a block - the wider the panel, the better the
            // objective text and Accept button have room, so no empty void gets stretched
            // down the right hand side of the tab.
            int perRow = Mathf.Max(1, Mathf.FloorToInt((cw + 22f) / 252f));
            perRow = Mathf.Min(perRow, contracts.Count);
            // For example, 5 contracts at 3 per row give 2 rows, with the last row holding 2.
            int rows = Mathf.CeilToInt(contracts.Count / (float)perRow);
            // Panels are capped at 360 x 420 and shrink to fit the width and height minus the gaps
            // between them.
            float panelW = Mathf.Min(360f, (cw - 22f * (perRow - 1)) / perRow);
            float panelH = Mathf.Min(420f, (gridH - 22f * (rows - 1)) / rows);
            float stripW = panelW * perRow + 22f * (perRow - 1);
            float gridX = x + (cw - stripW) * 0.5f;
            float gridY = rows == 1                                                 // single row: centre it vertically
                ? gridTop + Mathf.Max(0f, (gridH - panelH) * 0.5f)
                : gridTop;

            // A non-empty ActiveContractId means a contract has been accepted. All other panels
            // then leave the board.
            bool anyActive = !string.IsNullOrEmpty(_contractsState.ActiveContractId);
            bool pickAvailable = _contractsState.PickAvailable;
            bool debugMode = _contractsState.DebugMode;
            // seconds elapsed since the state was fetched
            double sinceFetch = _contractsState.FetchedAt > 0
                ? Time.unscaledTime - _contractsState.FetchedAt
                : 0;
            float now = Time.unscaledTime;

            // Panels to recede when one is accepted = everything but the accepted one, which animates
            // to centre. Keyed on the contract Id so a re-layout mid-animation doesn't retrigger it.
            string activeId = _contractsState.ActiveContractId ?? "";
            // The first time the state is seen, the current id is only recorded. Opening the tab
            // with a contract already active therefore plays no exit animation.
            if (!_contractStateSeen) { _prevActiveContractId = activeId; _contractStateSeen = true; }
            else if (activeId != _prevActiveContractId)
            {
                // When the active id is cleared, the start is set to -1. Panels then return
                // without animating, and the active panel snaps to centre.
                _contractExitStart = string.IsNullOrEmpty(activeId) ? -1f : now;
                _prevActiveContractId = activeId;
            }
            float stripCx = gridX + stripW * 0.5f;   // horizontal centre of the strip

            for (int i = 0; i < contracts.Count; i++)
            {
                var c = contracts[i];
                int col = i % perRow;            // column within its row
                int row = i / perRow;            // which row it's on (0-based)
                float px = gridX + col * (panelW + 22f);
                float py = gridY + row * (panelH + 22f);

                if (_tabAnimStart >= 0f)
                {
                    // Each panel's drop-in starts 0.07 s after the previous one, easing up from 30
                    // px below.
                    float animT = Mathf.Clamp01(((now - _tabAnimStart) - i * 0.07f) / DealDur);
                    py += Mathf.Lerp(30f, 0f, EaseOut(animT));
                }

                bool isActive = c.Active;
                // CooldownSeconds is relative to the fetch, like the countdowns, so the time
                // elapsed since the fetch is subtracted.
                double cdLeft = c.CooldownSeconds - sinceFetch;
                bool onCooldown = cdLeft > 0;

                if (anyActive && !isActive)
                {
                    // Without a running exit animation, non-accepted panels are not drawn at all.
                    // Once ContractExitDur has passed, they are skipped too.
                    if (_contractExitStart < 0f) continue;
                    float xp = Mathf.Clamp01((now - _contractExitStart) / ContractExitDur);
                    if (xp >= 1f) continue;
                    // Panels left of the strip centre exit to the left, and the others exit to the
                    // right.
                    DrawContractExit(px, py, panelW, panelH, c, px < stripCx ? -1f : 1f, xp, onCooldown, cdLeft, anyActive, pickAvailable, debugMode);
                }
                else
                {
                    if (anyActive && isActive)
                    {
                        // Slide the accepted panel to the centre of the strip.
                        float animT = _contractExitStart < 0f ? 1f : Mathf.Clamp01((now - _contractExitStart) / ContractExitDur);
                        px = Mathf.Lerp(px, stripCx - panelW * 0.5f, EaseOut(animT));
                    }
                    var hr = new Rect(px, py, panelW, panelH);
                    // The index is used as the hover key when the contract has no Id.
                    float hv = HoverAmt(c.Id ?? i.ToString(), hr);
                    float lift = 6f * hv;
                    float gs = 1f + 0.025f * hv;
                    Matrix4x4 prevM = GUI.matrix;
                    // The scale is applied only when hovered, so idle panels keep the unmodified
                    // matrix. The matrix is restored afterwards either way.
                    if (hv > 0.001f) GUIUtility.ScaleAroundPivot(new Vector2(gs, gs), new Vector2(px + panelW * 0.5f, py - lift + panelH * 0.5f));
                    DrawContractPanel(px, py - lift, panelW, panelH, c, hv, isActive, onCooldown, cdLeft, anyActive, pickAvailable, debugMode);
                    FadeInCard(px, py - lift, panelW, panelH, i);
                    GUI.matrix = prevM;
                }
            }
            GUI.contentColor = Color.white;
        }

        // 0..1 hover amount, eased per panel so the raise blends out instead of snapping off.
        // Any open modal kills it - but the ease back down is applied regardless (MoveTowards
        // to 0), so a panel being faded out by the backdrop can't snap down as well.
        private float HoverAmt(string id, Rect r)
        {
            // Any open modal forces the hover target to 0, but the easing still runs, so a hovered
            // panel lowers smoothly instead of dropping.
            bool block = _abandonConfirm || _depositOpen || _giftOpen || _tutorialActive || _donateConfirmTpl != null;
            float v = _contractHover.TryGetValue(id, out float cur) ? cur : 0f;
            // The value is updated only on Repaint, once per frame. Layout and input events then
            // read the same value, and the easing does not advance several times per frame.
            if (Event.current.type == EventType.Repaint)
            {
                float target = !block && r.Contains(Event.current.mousePosition) ? 1f : 0f;
                // Frame-rate independent ease (cap dt so resuming from a long frame doesn't jump).
                float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                // The rate 1 / 0.1 s takes hover fully on or off in 0.1 s. Because dt is capped at
                // 0.05, a long frame moves the value by at most 0.5.
                v = Mathf.MoveTowards(v, target, dt / 0.1f);
                _contractHover[id] = v;   // main thread only, Repaint only
            }
            return v;
        }

        // Config-style panel (NAME bar / body / BOUNTY strip / button). Shared by the main pass and the
        // exit animation of the panels that were not accepted.
        // hv (0..1) is the smoothed hover amount: a soft bloom, a thicker top rule and a more-visible outline.
        // The exit animation calls with hv=0.
        private void DrawContractPanel(float px, float py, float pw, float ph, ContractDto c,
            float hv, bool active, bool onCooldown, double cdLeft, bool anyActive, bool pickAvail, bool debug)
        {
            // The accent priority is accepted (amber), then cooling down (grey), then the bounty
            // colour.
            Color accent = active ? ColAmber : (onCooldown ? ColGrey : ColBounty);
            if (active) DrawOutlineGlow(px, py, pw, ph, ColAmber, 0.55f);   // outer bloom while accepted
            else if (hv > 0.01f) DrawOutlineGlow(px, py, pw, ph, accent, 0.55f * hv);   // soft bloom while hovered
            GUI.DrawTexture(new Rect(px, py, pw, ph), _texItemBg);
            GUI.color = accent;
            GUI.DrawTexture(new Rect(px, py, pw, active ? 4f : 3f + hv), _texWhite);   // top rule thickens on hover
            GUI.color = Color.white;
            // While accepted, the outline is at least 0.85 opaque. Otherwise it rises from
            // 0.22 by up to 0.6 with hover.
            float oa = Mathf.Max(active ? 0.85f : 0f, 0.22f + 0.6f * hv);
            GUI.color = new Color(accent.r, accent.g, accent.b, oa);
            DrawRectOutline(px, py, pw, ph, 1f);
            GUI.color = Color.white;

            float cx = px + pw * 0.5f;
            DrawTargetGlyph(cx, py + 40f, 30f, accent, hv);

            GUI.contentColor = active ? ColAmber : ColText;
            TextLayout.Label(new Rect(px + 14f, py + 70f, pw - 28f, 44f), c.Name ?? Loc.T("ui.contract"), _sContractName);
            GUI.contentColor = Color.white;

            string map = c.Sealed ? Loc.T("ui.locationClassified") : MapLabel(c.Map);
            // The chip width is estimated from the character count, about 7.4 px per character
            // plus padding, and capped to fit inside the panel.
            float chipW = Mathf.Min(pw - 40f, map.Length * 7.4f + 8f + SetPadX);
            DrawChip(cx - chipW * 0.5f, py + 116f, chipW, 18f, map.ToUpperInvariant(),
                new Color(accent.r, accent.g, accent.b, 0.14f), accent, accent, _sChip);


            string flavor = ResolveFlavor(c);
            if (!string.IsNullOrEmpty(flavor))
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(px + SetPadX, py + 142f, pw - 32f, 50f), flavor, _sContractFlavor);
                GUI.contentColor = Color.white;
            }

            float stripY = py + ph - 116f;
            GUI.DrawTexture(new Rect(px + SetPadX, stripY, pw - 32f, 1f), _texSep);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(px + SetPadX, stripY + 8f, pw - 32f, 32f), string.IsNullOrEmpty(c.ObjectiveText) ? Loc.T("ui.clearObjective") : c.ObjectiveText, _sDesc);
            GUI.contentColor = Color.white;

            float bountyY = py + ph - 70f;
            GUI.DrawTexture(new Rect(px + SetPadX, bountyY + 4f, 22f, 22f), _texCoin);
            GUI.contentColor = ColBounty;
            TextLayout.Label(new Rect(px + 44f, bountyY, pw - 60f, 28f), string.Format("{0:N0}", c.GpReward), _sContractGp);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(px + 44f, bountyY + 24f, pw - 60f, 14f), Loc.T("ui.gpReward"), _sSection);
            GUI.contentColor = Color.white;

            var bRect = new Rect(px + SetPadX, py + ph - 38f, pw - 32f, 28f);
            // The button states are checked in order: active, debug, cooldown, another contract
            // active, pick used, accept. Debug skips the cooldown and pick limits.
            if (active)
            {
                // The method returns after raising the event, so nothing else is drawn for this
                // panel in the same frame.
                if (GUI.Button(bRect, Loc.T("ui.abandon"), _sBuyBtnOff)) { OpenAbandonConfirm(c); return; }
            }
            else if (debug)
            {
                if (GUI.Button(bRect, anyActive ? "SWITCH (DEBUG)" : "ACCEPT (DEBUG)", _sAcceptBtn)) { OnAcceptContract?.Invoke(c.Id); return; }
            }
            else if (onCooldown)
            {
                TextLayout.Label(bRect, Loc.T("ui.cooldown", FormatTime(cdLeft)), _sBuyBtnOff);
            }
            else if (anyActive)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(bRect, Loc.T("ui.finishActiveFirst"), _sBuyBtnOff);
                GUI.contentColor = Color.white;
            }
            else if (!pickAvail)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(bRect, Loc.T("ui.pickUsed"), _sBuyBtnOff);
                GUI.contentColor = Color.white;
            }
            else if (GUI.Button(bRect, Loc.T("ui.acceptBounty"), _sAcceptBtn)) { OnAcceptContract?.Invoke(c.Id); }
        }

        // A panel that was not accepted sliding off toward its side of the strip, shrinking as it goes,
        // while the dim backdrop fades in over it.
        private void DrawContractExit(float px, float py, float pw, float ph, ContractDto c, float dir,
            float xp, bool onCooldown, double cdLeft, bool anyActive, bool pickAvail, bool debug)
        {
            // A quadratic ease-in makes the exit start slowly and speed up. For example, xp 0.5
            // gives e 0.25: a 22.5 px shift, scale 0.95 and a 25 % dim overlay.
            float e = xp * xp;
            float dx = dir * 90f * e;
            float s = Mathf.Lerp(1f, 0.8f, e);
            float ex = px + dx;
            Matrix4x4 prevM = GUI.matrix;
            GUIUtility.ScaleAroundPivot(new Vector2(s, s), new Vector2(ex + pw * 0.5f, py + ph * 0.5f));
            // Exiting panels are drawn unhovered and not active, with the same state flags as the
            // main pass.
            DrawContractPanel(ex, py, pw, ph, c, 0f, false, onCooldown, cdLeft, anyActive, pickAvail, debug);
            GUI.color = new Color(1f, 1f, 1f, e);
            GUI.DrawTexture(new Rect(ex, py, pw, ph), _texBg);   // dim fades in over the panel as it leaves
            GUI.color = Color.white;
            GUI.matrix = prevM;
        }
    }
}
