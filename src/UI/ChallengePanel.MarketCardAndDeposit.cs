/*
 * Draws three parts of the challenge panel with Unity's immediate-mode GUI: a single Night Market
 * card, the full-screen deposit dialog, and the panel's top-level Draw pass. Draw lays out the
 * header, tab bar, tab body and footer in one centered column and disables them while any popup
 * flag is set. It then draws the open overlays and tutorials on top. The card and deposit code
 * animate from stored start times and never perform a purchase, reveal or deposit themselves. A
 * click sets a busy flag, which blocks further clicks while set, and invokes OnRevealCard,
 * OnBuyCard or OnDeposit.
 */
using System;
using UnityEngine;
using Comfort.Common;
using ProjectBrainiac.WeekendTextLayout;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    public partial class ChallengePanel
    {
        /// <summary>
        /// Renders one market card inside slot, which gets rearranged by deal-in, hover, flip and
        /// burst animations. The card is either a back with a reveal button or a face with icon,
        /// text and a buy button. balance decides whether the buy button is live, and now drives
        /// all timing.
        /// </summary>
        private void DrawMarketCard(Rect slot, NightMarketCardDto card, int balance, float now)
        {
            NativeAudio.HoverKit(slot, card); // soft glow swell + hover/click game-sounds; the card's own scale-up lives in cardRect below
            // deal-in: fades in slightly early, rises, and settles with a small overshoot via the
            // same back-ease the panel uses - only once per open, not every frame a card is idle.
            float dealT = _marketOpenTime < 0 ? 1f : Mathf.Clamp01((now - (_marketOpenTime + 0.1f + card.Index * DealDelay)) / DealDur);
            // A card with Index 2 starts dealing at _marketOpenTime + 0.1 + 2 * DealDelay; until
            // then dealT is 0 and nothing is drawn. With no open time recorded, dealT is 1 and the
            // card is drawn fully settled.
            if (dealT <= 0f) return;
            float dealEase = EaseOutBack(dealT);
            // The card rises from 26 px below its slot to its slot position as EaseOut(dealT) goes
            // from 0 to 1.
            Rect cardRect = new Rect(slot.x, slot.y + Mathf.Lerp(26, 0, EaseOut(dealT)), slot.width, slot.height);
            // Bought cards and any card during a pending market request never count as hovered, so
            // they don't lift, glow or brighten.
            bool hovered = cardRect.Contains(Event.current.mousePosition) && !_marketBusy && !card.Bought;
            // Hover grows the rect by 4 px each way while shifting it 2 px left and 4 px up. It
            // stays horizontally centred, keeps its bottom edge and lifts its top edge.
            if (hovered) cardRect = new Rect(cardRect.x - 2f, cardRect.y - 4f, cardRect.width + 4f, cardRect.height + 4f);

            // flip progress: 0..1 over FlipDur, card shows the face once card.Revealed AND past the
            // 50% point of the flip.
            float flip = 1f;
            // Without a recorded flip start, flip stays 1, so whether the face shows depends on
            // card.Revealed alone.
            if (_cardFlip.TryGetValue(card.Index, out float flipStart))
                flip = Mathf.Clamp01((now - flipStart) / FlipDur);
            // Clicking the back records the flip start at once, but the face waits for
            // card.Revealed. If the reveal arrives after FlipDur has passed, flip is already 1 and
            // the card shows its face with no squish.
            bool showFace = card.Revealed && flip >= 0.5f;
            // visual-only flip squish, the widget is one button so there is no real card-back here
            float visualScale = card.Revealed && flip < 1f
                ? Mathf.Abs(Mathf.Cos(flip * Mathf.PI))
                : 1f;
            // |cos(flip·π)| is 1 at flip 0, 0 at 0.5 and 1 again at 1, and the deal-in factor
            // scales that from 0.86 toward 1. Because EaseOutBack overshoots, the card can briefly
            // be wider than its slot. Example: flip 0.4 gives about 0.31, times 1 once dealt.
            visualScale *= Mathf.Lerp(0.86f, 1f, dealEase); // combine the two without re-squishing between the flip and bounce
            // The narrowed rect is centred by offsetting x by half the lost width: a scale of 0.5
            // on a 200 px card gives width 100 at x + 50.
            Rect flipped = new Rect(cardRect.x + cardRect.width * (1f - visualScale) * 0.5f, cardRect.y, cardRect.width * visualScale, cardRect.height);

            Color tierColor = TierColor(card.Tier);
            // The reveal burst is timed from the flip midpoint, where the face first appears. Age
            // is -1 when no flip is recorded, and only ages in 0..1 draw.
            float burstAge = _cardFlip.ContainsKey(card.Index) ? (now - (_cardFlip[card.Index] + FlipDur * 0.5f)) / CardBurstDur : -1f;
            // The purchase burst is timed from the card's _cardBuy entry, with the same duration
            // and the same -1 sentinel.
            float buyAge = _cardBuy.TryGetValue(card.Index, out float buyStart) ? (now - buyStart) / CardBurstDur : -1f;
            if (burstAge >= 0f && burstAge <= 1f)
            {
                DrawExpandingRing(flipped.center.x, flipped.center.y, flipped.width * 0.55f, burstAge, tierColor);
                DrawGlow(flipped.center.x, flipped.center.y, flipped.width * (1.1f + burstAge), tierColor, 0.35f * (1f - burstAge));
            }
            if (buyAge >= 0f && buyAge <= 1f)
            {
                DrawExpandingRing(flipped.center.x, flipped.center.y, flipped.width * 0.5f, buyAge, ColGreen);
                // The spent line fades with alpha 1 - buyAge and rises 40 px over CardBurstDur. A
                // null Cost shows as 0.
                GUI.contentColor = new Color(ColGreen.r, ColGreen.g, ColGreen.b, 1f - buyAge);
                TextLayout.Label(new Rect(flipped.x, flipped.y + flipped.height * 0.34f - 40f * buyAge, flipped.width, 26),
                    Loc.T("ui.market.spent", ((card.Cost ?? 0)).ToString("N0")), _sCount);
                GUI.contentColor = Color.white;
            }

            if (hovered) DrawSoftGlow(flipped, tierColor, 0.16f, 30f);
            GUI.DrawTexture(flipped, _texItemArt);
            GUI.DrawTexture(new Rect(flipped.x, flipped.y, flipped.width, 3), showFace ? _texTopNight : _texTopGrey);
            // Border alpha is 1 when bought or hovered and 0.85 otherwise. A revealed epic card
            // instead pulses between 0.5 and 1, phase-shifted by Index so neighbouring epic cards
            // don't pulse in step. Only the face colour below uses this value.
            float border = card.Bought ? 1f : (showFace && card.Tier == "epic") ? 0.75f + 0.25f * Mathf.Sin(now * 2.6f + card.Index) : (hovered ? 1f : 0.85f);
            GUI.color = card.Bought ? new Color(0.3f, 0.3f, 0.32f, 1f)
                : showFace ? new Color(tierColor.r, tierColor.g, tierColor.b, border)
                : new Color(ColNight.r, ColNight.g, ColNight.b, hovered ? 0.75f : 0.45f);
            // The outline is 2 px thick when the face shows or the card is hovered, and 1 px
            // otherwise.
            DrawRectOutline(flipped.x, flipped.y, flipped.width, flipped.height, (showFace || hovered) ? 2f : 1f);
            GUI.color = Color.white;

            // mid-flip: while the card is squished narrow only the frame above is drawn,
            // the face/text/buttons below are skipped.
            if (visualScale < 0.35f) return;

            // Card back: a bobbing coin icon, a hidden label and an invisible full-card button.
            // The method returns before any face content.
            if (!showFace)
            {
                DrawShine(flipped, card.Index, now, ColNight);
                // The bob is ±3 px, with its phase offset by Index so the cards don't move in
                // unison.
                float floatY = Mathf.Sin(now * 1.6f + card.Index * 0.9f) * 3f;
                float bigSize = 76f + (hovered ? 6f : 0f);
                float cardCy = flipped.center.y - 14f + floatY;
                DrawSoftGlow(new Rect(flipped.center.x - bigSize * 0.5f, cardCy - bigSize * 0.5f, bigSize, bigSize), ColNight, hovered ? 0.2f : 0.11f, 22f);
                DrawCurrencyIcon(new Rect(flipped.center.x - bigSize * 0.5f, cardCy - bigSize * 0.5f, bigSize, bigSize), GpDeposit.TarcoinTpl, new Color(1f, 1f, 1f, hovered ? 0.9f : 0.6f));
                GUI.contentColor = hovered ? ColNight : ColGrey;
                TextLayout.Label(new Rect(flipped.x, cardCy + bigSize * 0.5f + 14f, flipped.width, 20), Loc.T("ui.market.hidden"), _sCardBack);
                GUI.contentColor = Color.white;
                // The back is clickable only while no market request is pending. The click stores
                // the flip start and sets _marketBusy before invoking OnRevealCard.
                if (!_marketBusy && GUI.Button(flipped, "", GUIStyle.none))
                { _cardFlip[card.Index] = now; _marketBusy = true; SoundUtil.Play("ButtonClick", "TabButton"); OnRevealCard?.Invoke(card.Index); }
                return;
            }

            // thin inset frame behind the item icon, so the art area doesn't read as empty/broken.
            Rect frame = new Rect(flipped.x + 10f, flipped.y + 12f, flipped.width - 20f, 108f);
            // The near-black fill sits under both the item icon and the mystery mark, so the art
            // area is never bare background.
            FillRect(frame.x, frame.y, frame.width, frame.height, new Color(0.078f, 0.078f, 0.086f, 1f));
            GUI.color = new Color(tierColor.r, tierColor.g, tierColor.b, 0.22f);
            DrawRectOutline(frame.x, frame.y, frame.width, frame.height, 1f);
            GUI.color = Color.white;
            // A card with a template id shows that item's icon when the icon cache has
            // one. Mystery cards without a template id get the ? placeholder.
            if (!string.IsNullOrEmpty(card.TemplateId))
            {
                // The icon is requested every frame, and Draw gets whatever Get returns at that
                // moment. A bought card's icon is drawn at 35% alpha.
                WdItemIconCache.Request(card.TemplateId);
                WdItemIconCache.Draw(new Rect(frame.x + 6f, frame.y + 6f, frame.width - 12f, frame.height - 12f), WdItemIconCache.Get(card.TemplateId), card.Bought ? new UnityEngine.Color(1f, 1f, 1f, 0.35f) : Color.white);
            }
            else if (card.Mystery)
            {
                // This branch is reached only when there is no TemplateId; a card with neither a
                // TemplateId nor Mystery gets only the empty frame.
                DrawSoftGlow(frame, tierColor, 0.14f, 10f);
                GUI.contentColor = new Color(tierColor.r, tierColor.g, tierColor.b, 0.75f + 0.25f * Mathf.Sin(now * 2.2f + card.Index));
                TextLayout.Label(frame, "?", _sMysteryMark);
                GUI.contentColor = Color.white;
            }

            // A null Extras list counts as no extras.
            int extraCount = card.Extras?.Count ?? 0;
            // A mystery card not yet bought gets counted as 0 here, so its face
            // can't reveal its own contents before purchase.
            if (card.Mystery && !card.Bought) extraCount = 0;
            if (extraCount > 0)
            {
                Rect countPill = new Rect(frame.xMax - 56f, frame.y + 6f, 50f, 18f);
                FillRect(countPill.x, countPill.y, countPill.width, countPill.height, new Color(0f, 0f, 0f, 0.72f));
                GUI.color = new Color(tierColor.r, tierColor.g, tierColor.b, 0.55f);
                DrawRectOutline(countPill.x, countPill.y, countPill.width, countPill.height, 1f);
                GUI.color = Color.white;
                GUI.contentColor = tierColor;
                // The pill counts the card's own item plus its extras, so 2 extras produce the
                // "+items" text with 3.
                TextLayout.Label(countPill, Loc.T("ui.market.plusItems", (extraCount + 1).ToString()), _sCount);
                GUI.contentColor = Color.white;
            }

            // Mystery reveal: a 'you got' header once bought.
            if (card.Mystery && card.Bought)
            {
                GUI.contentColor = tierColor;
                TextLayout.Label(new Rect(flipped.x + 12f, flipped.y + 122f, flipped.width - 24f, 14f), Loc.T("ui.market.youGot"), _sSectionTint);
                GUI.contentColor = Color.white;
            }

            // With an EntryId, the localized name is looked up under "market.<EntryId>.name" with
            // card.Name as the fallback. Without one, card.Name is used as is.
            string localizedName = card.EntryId is null ? card.Name : Loc.Or("market." + card.EntryId + ".name", card.Name);
            string localizedDesc = card.EntryId is null ? card.Description : Loc.Or("market." + card.EntryId + ".desc", card.Description);
            // Text block: name on top, description below it with its own room so the two can't collide.
            GUI.contentColor = card.Bought ? ColGrey : ColText;
            // Name and description get fixed 36 px boxes at y+134 and y+172, so long text stays
            // within its own box.
            TextLayout.Label(new Rect(flipped.x + 12f, flipped.y + 134f, flipped.width - 24f, 36f), localizedName ?? "", _sItemLabel);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(flipped.x + 12f, flipped.y + 172f, flipped.width - 24f, 36f), localizedDesc ?? "", _sItemSub);
            GUI.contentColor = Color.white;

            // A missing Cost counts as 0, so such a card is buyable whenever no request is pending
            // and balance is at least 0.
            int cost = card.Cost ?? 0;
            Rect btn = new Rect(flipped.x + 12f, flipped.y + flipped.height - 46f, flipped.width - 24f, 34f);
            // A bought card shows a static label where the button would be and stops here.
            if (card.Bought)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(btn, Loc.T("ui.market.bought"), _sCount);
                GUI.contentColor = Color.white;
                return;
            }
            // The buy button is live only when balance covers cost and no market request is
            // pending.
            bool canBuy = balance >= cost && !_marketBusy;
            if (canBuy) DrawSoftGlow(btn, ColGreen, hovered ? 0.26f : 0.16f, 16f);
            // The button is drawn even when unaffordable, in the off style. GUI.Button runs before
            // the canBuy check, so the click is consumed but does nothing.
            if (GUI.Button(btn, Loc.T("ui.market.buy", cost.ToString("N0")), canBuy ? _sDepositConfirmBtn : _sBuyBtnOff) && canBuy)
            { _marketBusy = true; SoundUtil.Play("ButtonClick", "TabButton"); OnBuyCard?.Invoke(card.Index); }
        }

        /// <summary>
        /// Maps the tier string to an accent colour. Any other tier, including null, falls to grey.
        /// </summary>
        private Color TierColor(string tier)
        {
            switch (tier)
            {
                case "epic": return ColNight;
                case "rare": return new Color(0.42f, 0.62f, 0.86f, 1f);
                case "common": return ColGreen;
                default: return ColGrey;
            }
        }

        // Format seconds as compact duration: 47m, 1h 5m.
        private static string FormatDuration(double seconds)
        {
            // Zero or negative durations read as "0m".
            if (seconds <= 0) return "0m";
            var ts = TimeSpan.FromSeconds(seconds);
            // Hours are truncated TotalHours, so days roll into hours, and leftover seconds are
            // dropped. 3900 s gives "1h 5m", 59 s gives "0m" and 90000 s gives "25h 0m".
            return ts.TotalHours >= 1 ? string.Format("{0}h {1}m", (int)ts.TotalHours, ts.Minutes) : string.Format("{0}m", ts.Minutes);
        }

        // Full-screen deposit dialog: GP / Tarcoin tiles, amount stepper, balance preview and confirm.
        private void DrawDepositScreen(float sw, float sh)
        {
            // after a successful deposit the success view shows until _depositResultUntil,
            // then the screen closes on its own.
            float now = Time.unscaledTime;
            // After a successful deposit, the first frame past _depositResultUntil closes the
            // dialog, clears the result and draws nothing.
            if (_depositResultAmt > 0 && now >= _depositResultUntil) { _depositOpen = false; _depositResultAmt = 0; return; }
            // The card eases in from 22 px lower over TabAnimDur after opening. With no open time,
            // it is drawn in place.
            float e = EaseOut(_depositOpenTime >= 0f ? Mathf.Clamp01((now - _depositOpenTime) / TabAnimDur) : 1f);
            FillRect(0, 0, sw, sh, new Color(0, 0, 0, 0.82f));
            // The dialog is a fixed 560×520 card centred on screen; everything below is positioned
            // from cx and cy.
            float cx = (sw - 560f) * 0.5f, cy = (sh - 520f) * 0.5f + Mathf.Lerp(22f, 0f, e);
            DrawOutlineGlow(cx, cy, 560f, 520f, ColAmber, 0.3f);
            GUI.DrawTexture(new Rect(cx, cy, 560, 520), _texItemBg);
            GUI.DrawTexture(new Rect(cx, cy, 560, 4), _texTopAmber);
            GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f);
            DrawRectOutline(cx, cy, 560, 520, 1f);
            GUI.color = Color.white;

            // While a result amount is set, the success view replaces the whole form.
            if (_depositResultAmt > 0)
            {
                DrawDepositSuccess(cx, cy, 560f, 520f, now);
                return;
            }

            float mx = cx + 36f; // 36 = same edge as the card's top/right padding
            float w = 488f;
            // With no state loaded, balances and rate all read 0, which also turns the Tarcoin
            // side off.
            int stashCoins = _stashCoins, balance = _state?.GpCoins ?? 0, tarcoins = _state?.Tarcoins ?? 0;
            int tarRate = _state?.TarcoinRate ?? 0;
            // A zero or negative rate treats the Tarcoin stash as empty, so no Tarcoins can be
            // selected.
            int stashTar = tarRate > 0 ? _stashTarcoins : 0;
            bool tarOn = tarRate > 0;
            // Both selections are re-clamped each frame to the current stash. For example, 400
            // selected from a stash that drops to 300 becomes 300.
            _depositAmount = Mathf.Clamp(_depositAmount, 0, stashCoins);
            _tarAmount = Mathf.Clamp(_tarAmount, 0, stashTar);
            // If the rate turns off while Tarcoins are selected, selection falls back to GP.
            if (_tarSelected && !tarOn) _tarSelected = false;
            GUI.contentColor = ColAmber;
            TextLayout.Label(new Rect(mx, cy + 26f, w, 32), Loc.T("ui.deposit.title"), _sTitle);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(mx, cy + 64f, w - 168f, 18), Loc.T("ui.deposit.sub"), _sSub);
            GUI.contentColor = Color.white;
            // The gift button is hidden while a deposit is in flight.
            if (!_depositBusy && GUI.Button(new Rect(cx + 560f - 194f, cy + 30f, 158f, 26f), Loc.T("ui.deposit.sendToFriend"), _sTutBtn)) OpenGiftScreen();
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(mx, cy + 98f, w, 16), Loc.T("ui.deposit.stashHeader"), _sSection);
            GUI.contentColor = Color.white;
            float rowY = cy + 118f;
            // GP-only display when the Tarcoin rate is off, side-by-side tiles with it on.
            float halfW = tarOn ? (w - 12f) * 0.5f : w;
            // Clicking either tile only changes which pool the stepper edits; the other pool keeps
            // its amount.
            if (DrawCoinTile(new Rect(mx, rowY, halfW, 72f), Loc.T("ui.deposit.gpCoins"), stashCoins, _depositAmount, !_tarSelected, null))
            { _tarSelected = false; SoundUtil.Play("ButtonClick", "TabButton"); }
            if (tarOn && DrawCoinTile(new Rect(mx + halfW + 12f, rowY, halfW, 72f), Loc.T("ui.deposit.tarcoins"), stashTar, _tarAmount, _tarSelected, GpDeposit.TarcoinTpl))
            { _tarSelected = true; SoundUtil.Play("ButtonClick", "TabButton"); }

            // stepper + none/half/all over whichever pool is currently selected (deposit only).
            int sel = _tarSelected ? _tarAmount : _depositAmount;
            // The stepper edits one pool at a time, working on a local copy that is written back
            // after all controls have run.
            int avail = _tarSelected ? stashTar : stashCoins;
            bool canAdjust = avail > 0;
            float selY = rowY + 72f + 20f;
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(mx, selY, 200f, 16), Loc.T("ui.deposit.amount"), _sSection);
            GUI.contentColor = Color.white;
            GUI.contentColor = sel > 0 ? ColGold : ColGrey;
            TextLayout.Label(new Rect(mx + w - 220f, selY - 4f, 160f, 26f), $"{sel:N0}", _sGpValue);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(mx + w - 56f, selY + 1f, 56f, 18f), $"/ {avail:N0}", _sItemSub);
            GUI.contentColor = Color.white;
            float stepY = selY + 30f;
            GUI.enabled = canAdjust && !_depositBusy;
            // With an empty pool, all stepper and quick buttons are disabled, as they are during a
            // deposit.
            if (GUI.Button(new Rect(mx, stepY, 34f, 22f), "−", _sTutBtn)) { sel = Mathf.Max(0, sel - 1); SoundUtil.Play("ButtonClick"); }
            float sliderX = mx + 34f + 12f, sliderW = w - 34f * 2f - 24f;
            // The slider returns a float that is rounded to a whole coin and clamped.
            int snapped = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(sliderX, stepY + 11f - 4f, sliderW, 12f), sel, 0f, avail));
            if (snapped != sel) sel = Mathf.Clamp(snapped, 0, avail);
            // Plus stops at the available amount, minus stops at 0.
            if (GUI.Button(new Rect(mx + w - 34f, stepY, 34f, 22f), "＋", _sTutBtn)) { sel = Mathf.Min(avail, sel + 1); SoundUtil.Play("ButtonClick"); }
            float quickY = stepY + 22f + 12f;
            float quickW = (w - 20f) / 3f;
            if (GUI.Button(new Rect(mx, quickY, quickW, 26f), Loc.T("ui.qty.none"), _sTutBtn)) { sel = 0; SoundUtil.Play("ButtonClick", "TabButton"); }
            // Half uses integer division, so 7 available gives 3.
            if (GUI.Button(new Rect(mx + quickW + 10f, quickY, quickW, 26f), Loc.T("ui.qty.half"), _sTutBtn)) { sel = avail / 2; SoundUtil.Play("ButtonClick", "TabButton"); }
            if (GUI.Button(new Rect(mx + 2f * (quickW + 10f), quickY, quickW, 26f), Loc.T("ui.qty.all"), _sTutBtn)) { sel = avail; SoundUtil.Play("ButtonClick", "TabButton"); }
            GUI.enabled = true;
            // Only the selected pool's amount changes. Both pools can therefore hold amounts and
            // be deposited together.
            if (_tarSelected) _tarAmount = sel; else _depositAmount = sel;

            // balance preview: GP amount plus the Tarcoin amount converted at the current rate.
            int amtGp = _depositAmount, amtTar = _tarAmount * tarRate;
            // The total mixes GP with Tarcoins converted at the rate: 100 GP plus 3 TC at rate 50
            // gives 250. It only decides emptiness and enablement.
            int amtTotal = amtGp + amtTar;
            float divY = quickY + 26f + 16f;
            GUI.DrawTexture(new Rect(mx, divY, w, 1), _texSep);
            divY += 14f;
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(mx, divY, 160f, 16), Loc.T("ui.balance"), _sSection);
            GUI.contentColor = Color.white;
            DrawBalanceRow(mx, divY + 20f, w, balance, amtGp, null);
            if (tarOn) DrawBalanceRow(mx, divY + 50f, w, tarcoins, amtTar, GpDeposit.TarcoinTpl);
            if (amtTotal == 0)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(mx + w - 170f, divY + 22f, 170f, 18), Loc.T("ui.nothingSelected"), _sCount);
                GUI.contentColor = Color.white;
            }

            // footer buttons at the card's bottom edge.
            float btnY = cy + 520f - 58f, btnW = (w - 14f) * 0.5f;
            // Cancel stays clickable even while a deposit is in flight.
            if (GUI.Button(new Rect(mx, btnY, btnW, 38), Loc.T("ui.cancel"), _sCloseBtn)) CloseDepositScreen();
            bool enabled = amtTotal > 0 && !_depositBusy;
            // The label checks in this order: in flight, both pools, GP only, Tarcoins only, then
            // nothing chosen.
            string depLabel = _depositBusy ? Loc.T("ui.deposit.depositing")
                : amtGp > 0 && amtTar > 0 ? Loc.T("ui.deposit.confirmBoth")
                : amtGp > 0 ? Loc.T("ui.deposit.confirm", amtGp.ToString("N0"))
                : amtTar > 0 ? Loc.T("ui.deposit.confirmTar", amtTar.ToString("N0"))
                : Loc.T("ui.chooseAmount");
            Rect depRect = new Rect(mx + btnW + 14f, btnY, btnW, 38);
            if (enabled) DrawOutlineGlow(depRect.x, depRect.y, depRect.width, depRect.height, ColGreen, 0.45f);
            // The callback gets raw counts: the GP amount and the Tarcoin count, not the converted
            // value.
            if (GUI.Button(depRect, depLabel, enabled ? _sDepositConfirmBtn : _sBuyBtnOff) && enabled)
            { _depositBusy = true; SoundUtil.Play("ButtonClick", "TabButton"); OnDeposit?.Invoke(_depositAmount, _tarAmount); }

            // full-screen dim around the card - a click there closes the screen.
            ClickAway(0, 0, sw, cy);
            ClickAway(0, cy + 520f, sw, sh - cy - 520f);
            // Top, bottom, left and right strips together cover the screen outside the card. A
            // strip with no area, when the card reaches an edge, is skipped.
            ClickAway(0, cy, cx, 520f);
            ClickAway(cx + 560f, cy, sw - cx - 560f, 520f);
        }

        private void ClickAway(float x, float y, float w, float h, Action onClick = null)
        {
            // A zero or negative size means the strip lies off-screen, so no button is made.
            if (w <= 0 || h <= 0) return;
            if (GUI.Button(new Rect(x, y, w, h), "", GUIStyle.none))
            {
                // Without an explicit action, the click closes the deposit screen.
                onClick = onClick ?? CloseDepositScreen;
                onClick();
            }
        }

        // burst halo + check + ring + GP-received / TC-received line + new balance, shown in place
        // of the normal deposit UI until DrawDepositScreen's auto-close elapses.
        private void DrawDepositSuccess(float cardX, float cardY, float cardW, float cardH, float now)
        {
            // The pop starts 1.7 s before the auto-close time and lasts 0.5 s. For example, 0.25 s
            // in gives an ease input of 0.5, and after 0.5 s pop stays at 1.
            float pop = EaseOutBack(Mathf.Clamp01((now - (_depositResultUntil - 1.7f)) / 0.5f));
            float cx = cardX + cardW * 0.5f, cy = cardY + cardH * 0.4f;
            // The badge grows from about 53 px to 96 px, with EaseOutBack overshooting slightly
            // before settling.
            float badgeSize = 96f * Mathf.Lerp(0.55f, 1f, pop);
            DrawGlow(cx, cy, badgeSize * 2f, ColGreen, 0.5f);
            GUI.color = ColGreen;
            GUI.DrawTexture(new Rect(cx - badgeSize * 0.5f, cy - badgeSize * 0.5f, badgeSize, badgeSize), _texRing);
            GUI.color = new Color(0.11f, 0.14f, 0.07f, 1f);
            GUI.DrawTexture(new Rect(cx - badgeSize * 0.42f, cy - badgeSize * 0.42f, badgeSize * 0.84f, badgeSize * 0.84f), _texDisc);
            GUI.color = Color.white;
            GUI.contentColor = ColGreen;
            TextLayout.Label(new Rect(cx - badgeSize, cy - badgeSize * 0.5f, badgeSize * 2f, badgeSize), "✓", _sEmptyGlyph);
            GUI.contentColor = Color.white;
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(cardX, cy + badgeSize * 0.5f + 18f, cardW, 26), Loc.T("ui.deposit.done"), _sEmptyTitle);
            GUI.contentColor = ColGold;
            // Both amounts show when both are positive, and TC alone when only Tarcoins were
            // deposited. Otherwise GP shows, so two zeros read "+0 GP".
            string amtLine = _depositResultGp > 0 && _depositResultTar > 0 ? $"+{_depositResultGp:N0} GP   +{_depositResultTar:N0} TC"
                : _depositResultTar > 0 ? $"+{_depositResultTar:N0} TC" : $"+{_depositResultGp:N0} GP";
            TextLayout.Label(new Rect(cardX, cy + badgeSize * 0.5f + 46f, cardW, 32), amtLine, _sDepositAmt);
            GUI.contentColor = Color.white;
            // The new balance is read from the current state, not computed from the deposited
            // amount.
            TextLayout.Label(new Rect(cardX, cy + badgeSize * 0.5f + 86f, cardW, 18), Loc.T("ui.deposit.newBalance", AmberBold + (_state?.GpCoins ?? 0).ToString("N0") + " GP" + BoldEnd), _sEmptySub);
            GUI.contentColor = Color.white;
        }

        /// <summary>
        /// Draws nothing unless the panel is visible. Otherwise it prepares resources, then draws
        /// the base panel, overlays and tutorials in that order.
        /// </summary>
        public void Draw()
        {
            if (!_visible) return;
            EnsureReady();
            float sw = UIScale.VW, sh = UIScale.VH;
            // zoom-up-and-unfold progress, distinct from _depositOpenTime (deposit screen's own
            // tween) - the main panel slides/fades in via _openTime instead.
            float openT = _openTime >= 0f ? Mathf.Clamp01((Time.unscaledTime - _openTime) / OpenAnimDur) : 1f;
            // panelY eases from MY to 0, so the content column starts at 2·MY and settles at MY.
            // The footer moves by the same offset.
            float panelY = Mathf.Lerp(MY, 0f, EaseOut(openT));
            // left amber stripe down the screen's actual left edge - detached from the content margins.
            GUI.DrawTexture(new Rect(0, 0, sw, sh), _texBg);
            GUI.DrawTexture(new Rect(0, 0, 4, sh), _texAccent);

            // The column is the screen width minus both margins, capped at MaxContentW.
            float maxCw = Mathf.Min(sw - 2f * MX, MaxContentW);
            float cx = (sw - maxCw) * 0.5f;
            float y = MY + panelY;
            // every actionable widget under the card gets dimmed and inert once a popup grabs focus.
            bool modal = _depositOpen || _giftOpen || _marketOpen || _abandonConfirm || _rerollConfirmId != null || _donateConfirmTpl != null;
            // The current enabled state is saved so the modal dimming can be undone before the
            // overlays, which must stay clickable.
            bool prevEnabled = GUI.enabled;
            if (modal) GUI.enabled = false;

            // Banner + tabs share one max-width content column, centered.
            DrawHeader(cx, y, maxCw);
            y += HeaderH;
            GUI.DrawTexture(new Rect(cx, y, maxCw, 1), _texSep);
            y += 13f;

            DrawTabBar(cx, y, maxCw);
            _rTabBar = new Rect(cx, y, 840f, TabBarH);
            y += TabBarH + 12f;
            GUI.DrawTexture(new Rect(cx, y, maxCw, 1), _texSep);
            y += 17f;

            float footerY = sh - FooterH - 14f + panelY;
            // The body fills the space between the tab bar and the footer, with an 8 px gap above
            // the footer.
            float bodyH = footerY - y - 8f;
            _rBody = new Rect(cx, y, maxCw, bodyH);
            // slide direction per tab change: a higher tab index slides in from the right, a lower
            // one from the left - both settle at offset 0 once the tween finishes.
            float tabAnimP = _tabAnimStart < 0f ? 1f : Mathf.Clamp01((Time.unscaledTime - _tabAnimStart) / TabAnimDur);
            // The offset starts at +28 px when moving to a tab whose index is at least
            // _tabAnimFrom, and at -28 px otherwise. It eases to 0 over TabAnimDur.
            float tabOffset = Mathf.Lerp(_tab >= _tabAnimFrom ? 28f : -28f, 0f, EaseOut(tabAnimP));
            float bx = cx + tabOffset;
            // The body's buttons under the open DEBUG palette, drawn before it, would take its clicks.
            bool bodyEnabled = GUI.enabled;
            // While the pointer is over the debug rows, the body is drawn disabled for this pass.
            // The line below restores the previous state.
            if (_debugOpen && _rDebugRows.Contains(Event.current.mousePosition)) GUI.enabled = false;
            switch (_tab)
            {
                case 0: DrawWeeklyContent(bx, y, maxCw, bodyH); break;
                case 1: DrawDailyContent(bx, y, maxCw, bodyH); break;
                case 2: DrawShopContent(bx, y, maxCw, bodyH); break;
                case 3: DrawContractsContent(bx, y, maxCw, bodyH); break;
                case 4: DrawCollectionContent(bx, y, maxCw, bodyH); break;
                case 5: DrawStatsContent(bx, y, maxCw, bodyH); break;
            }
            GUI.enabled = bodyEnabled;

            DrawFooter(cx, footerY, maxCw);
            // Restoring the state here keeps every overlay below interactive.
            GUI.enabled = prevEnabled;

            // Overlays draw in this fixed order, so when several flags are set, later ones such as
            // the contract dialog and tutorial appear on top.
            if (_marketOpen) DrawNightMarket(sw, sh);
            if (_depositOpen) DrawDepositScreen(sw, sh);
            if (_giftOpen) DrawGiftScreen(sw, sh);
            if (_abandonConfirm) DrawAbandonConfirm(sw, sh);
            if (_donateConfirmTpl != null) DrawDonateConfirm(sw, sh);
            if (_rerollConfirmId != null) DrawRerollConfirm(sw, sh);
            // Contract dialog.
            if (_dialogActive) DrawContractDialog(sw, sh);
            // first-visit tutorial - checked here rather than Open() so it lands after the hub's
            // own loading animation instead of under it.
            if (!_tutorialChecked) { _tutorialChecked = true; if (PlayerPrefs.GetInt(TutorialPrefKey, 0) == 0) StartTutorial(); }
            // The modifier tutorial request is consumed once, while no tutorial is running. It
            // starts only if the main tutorial's pref is set and the modifier pref is not, and is
            // otherwise dropped.
            if (_modifierTutorialWanted && !_tutorialActive)
            {
                // one-time modifier tutorial - only after the main tutorial has been seen,
                // same ordering as the first-visit one above.
                _modifierTutorialWanted = false;
                if (PlayerPrefs.GetInt(TutorialPrefKey, 0) != 0 && PlayerPrefs.GetInt(ModifierTutorialPrefKey, 0) == 0)
                    StartModifierTutorial();
            }
            // The tutorial draws last, above every overlay.
            if (_tutorialActive) DrawTutorial(sw, sh);
        }
    }
}
