/*
 * Draws the gift modal and the night market overlay for ChallengePanel with Unity IMGUI. Each is a
 * dark full-screen veil with a centred card that slides up as it opens, and the four strips around
 * the card are passed to ClickAway with the close method. The gift screen keeps the recipient
 * index, the amount and the busy, error and result values in panel fields. It clamps the amount to
 * the coin balance every frame and, on confirm, locks itself and hands the recipient id and amount
 * to OnSendGift. The market sizes its card from the card count through GridShape and draws a
 * loading, closed or card-grid body depending on _market. The helpers below draw currency icons,
 * balance rows, coin tiles and the repaint-only motes, glow and shine effects.
 */
using System;
using System.Collections.Generic;
using ProjectBrainiac.WeekendTextLayout;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI;

public partial class ChallengePanel
{
    // The gift page: black veil, themed box, recipient + quick-pick
    // amounts and a confirm, laid out top-down.
    private void DrawGiftScreen(float sw, float sh)
    {
        float now = Time.unscaledTime;
        // Dismiss once the success moment has passed.
        if (_giftResultAmt > 0 && now >= _giftResultUntil)
        {
            // Clearing the amount along with the open flag means the next opening starts on the
            // form rather than on a finished success view.
            _giftOpen = false;
            _giftResultAmt = 0;
            return;
        }
        // A negative open time counts as fully open. Otherwise progress runs from 0 to 1 over
        // TabAnimDur and is then eased, so halfway through TabAnimDur the raw value is 0.5 before
        // easing.
        float open = EaseOut(_giftOpenTime >= 0f ? Mathf.Clamp01((now - _giftOpenTime) / TabAnimDur) : 1f);
        FillRect(0f, 0f, sw, sh, new Color(0f, 0f, 0f, 0.82f));
        const float cw = 560f;
        const float ch = 470f;
        float cx = (sw - cw) * 0.5f;
        // The box starts 22 px lower and slides up to centre as the open value reaches 1.
        float cy = (sh - ch) * 0.5f + Mathf.Lerp(22f, 0f, open);
        DrawOutlineGlow(cx, cy, cw, ch, ColAmber, 0.30f);
        GUI.DrawTexture(new Rect(cx, cy, cw, ch), _texItemBg);
        GUI.DrawTexture(new Rect(cx, cy, cw, 4f), _texTopAmber);
        GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f);
        DrawRectOutline(cx, cy, cw, ch, 1f);
        GUI.color = Color.white;

        // The veil, frame and outline are already drawn at this point, so the success view
        // replaces only the card body.
        if (_giftResultAmt > 0)
        {
            DrawGiftSuccess(cx, cy, cw, ch, now);
            return;
        }

        float lx = cx + 36f;
        float w = cw - 36f * 2f;
        // A missing state counts as zero coins, which disables every amount control and the send
        // button.
        int coins = _state?.GpCoins ?? 0;
        bool any = _giftFriends != null && _giftFriends.Count > 0;
        bool canSend = coins > 0;
        // Clamping every frame pulls a stale choice back within the balance, for example a choice
        // of 500 drops to 300 once the balance falls to 300.
        _giftAmount = Mathf.Clamp(_giftAmount, 0, coins);
        int amount = _giftAmount;

        GUI.contentColor = ColAmber;
        TextLayout.Label(new Rect(lx, cy + 36f - 10f, w, 32f), Loc.T("ui.gift.title"), _sTitle);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(lx, cy + 64f, w, 18f), Loc.T("ui.gift.sub"), _sSub);
        GUI.contentColor = Color.white;

        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(lx, cy + 98f, w, 16f), Loc.T("ui.gift.recipient"), _sSection);
        GUI.contentColor = Color.white;
        float recY = cy + 118f;
        GUI.DrawTexture(new Rect(lx, recY, w, 60f), _texItemArt);
        GUI.DrawTexture(new Rect(lx, recY, w, 3f), any ? _texTopGold : _texTopGrey);
        GUI.color = any ? new Color(ColGold.r, ColGold.g, ColGold.b, 0.9f) : new Color(0.26f, 0.26f, 0.28f, 1f);
        DrawRectOutline(lx, recY, w, 60f, 1f);
        GUI.color = Color.white;
        // The arrows are disabled with zero or one friend and while a send is running. A disabled
        // GUI.Button never returns true, so the modulo below never runs on an empty list.
        GUI.enabled = any && _giftFriends.Count > 1 && !_giftBusy;
        if (GUI.Button(new Rect(lx + 8f, recY + 15f, 44f, 30f), "◄", _sTutBtn))
        {
            // Adding Count before the modulo keeps the index non-negative when wrapping backwards,
            // for example index 0 of 3 gives (0 - 1 + 3) % 3 = 2.
            _giftRecipientIndex = (_giftRecipientIndex - 1 + _giftFriends.Count) % _giftFriends.Count;
            SoundUtil.Play("ButtonClick");
        }

        if (GUI.Button(new Rect(lx + w - 44f - 8f, recY + 15f, 44f, 30f), "►", _sTutBtn))
        {
            _giftRecipientIndex = (_giftRecipientIndex + 1) % _giftFriends.Count;
            SoundUtil.Play("ButtonClick");
        }

        GUI.enabled = true;
        // The index is clamped only for this read, so a list that shrank since the index was
        // picked still yields a valid friend.
        string recipient = any ? _giftFriends[Mathf.Clamp(_giftRecipientIndex, 0, _giftFriends.Count - 1)].Nickname ?? Loc.T("ui.unknown") : Loc.T("ui.gift.noPlayers");
        GUI.contentColor = any ? ColText : ColGrey;
        TextLayout.Label(new Rect(lx + 44f + 16f, recY, w - 120f, 60f), recipient, _sRecipient);
        if (any && _giftFriends.Count > 1)
        {
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(lx, recY + 60f - 18f, w, 14f),
                $"{_giftRecipientIndex + 1} / {_giftFriends.Count}", _sPageDots);
        }

        GUI.contentColor = Color.white;

        float y = recY + 60f + 18f;
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(lx, y, 200f, 16f), Loc.T("ui.gift.amount"), _sSection);
        GUI.contentColor = amount > 0 ? ColGold : ColGrey;
        TextLayout.Label(new Rect(lx + w - 220f, y - 4f, 160f, 26f), $"{amount:N0}", _sGpValue);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(lx + w - 56f, y + 1f, 56f, 18f), $"/ {coins:N0}", _sItemSub);
        GUI.contentColor = Color.white;
        float stepY = y + 30f;
        GUI.enabled = canSend && !_giftBusy;
        if (GUI.Button(new Rect(lx, stepY, 34f, 22f), "−", _sTutBtn))
        {
            _giftAmount = Mathf.Max(0, _giftAmount - 1);
            SoundUtil.Play("ButtonClick");
        }

        float sliderX = lx + 34f + 12f;
        float sliderW = w - (34f + 12f) * 2f;
        // The slider's maximum is at least 1 so a zero balance never gives an empty range. The
        // float result is rounded, and it is stored only when it differs, clamped to the balance.
        int sliderValue = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(sliderX, stepY + 22f * 0.5f - 4f, sliderW, 12f), _giftAmount, 0f, Mathf.Max(1, coins)));
        if (sliderValue != _giftAmount)
        {
            _giftAmount = Mathf.Clamp(sliderValue, 0, coins);
        }

        if (GUI.Button(new Rect(lx + w - 34f, stepY, 34f, 22f), "＋", _sTutBtn))
        {
            _giftAmount = Mathf.Min(coins, _giftAmount + 1);
            SoundUtil.Play("ButtonClick");
        }

        float quickY = stepY + 22f + 12f;
        float quickW = (w - 20f) / 3f;
        GUI.enabled = canSend && !_giftBusy;
        if (GUI.Button(new Rect(lx, quickY, quickW, 26f), Loc.T("ui.qty.none"), _sTutBtn))
        {
            _giftAmount = 0;
            SoundUtil.Play("ButtonClick", "TabButton");
        }

        if (GUI.Button(new Rect(lx + quickW + 10f, quickY, quickW, 26f), Loc.T("ui.qty.half"), _sTutBtn))
        {
            // Integer division rounds down, so a balance of 7 gives 3.
            _giftAmount = coins / 2;
            SoundUtil.Play("ButtonClick", "TabButton");
        }

        if (GUI.Button(new Rect(lx + 2f * (quickW + 10f), quickY, quickW, 26f), Loc.T("ui.qty.all"), _sTutBtn))
        {
            _giftAmount = coins;
            SoundUtil.Play("ButtonClick", "TabButton");
        }

        GUI.enabled = true;
        // Reading the field again picks up any change made by the buttons this frame, so the label
        // and the sent amount match what is shown.
        amount = _giftAmount;
        if (!string.IsNullOrEmpty(_giftError))
        {
            GUI.contentColor = ColBounty;
            TextLayout.Label(new Rect(lx, quickY + 30f, w, 18f), _giftError, _sSub);
            GUI.contentColor = Color.white;
        }

        float by = cy + ch - 58f;
        float half = (w - 14f) * 0.5f;
        if (GUI.Button(new Rect(lx, by, half, 38f), Loc.T("ui.cancel"), _sCloseBtn))
        {
            CloseGiftScreen();
        }

        // Sending needs a positive amount, at least one friend, coins and no send in flight.
        bool doable = amount > 0 && any && canSend && !_giftBusy;
        string lbl = _giftBusy ? Loc.T("ui.gift.sending") : amount > 0 ? Loc.T("ui.gift.send", amount.ToString("N0")) : Loc.T("ui.chooseAmount");
        Rect sendR = new Rect(lx + half + 14f, by, half, 38f);
        if (doable)
        {
            DrawOutlineGlow(sendR.x, sendR.y, sendR.width, sendR.height, ColGreen, 0.45f);
        }

        // The button is drawn even when it cannot send, only with the off style, and the trailing
        // check keeps such clicks from doing anything.
        if (GUI.Button(sendR, lbl, doable ? _sDepositConfirmBtn : _sBuyBtnOff) && doable)
        {
            // The same clamped index as the label is used, so the payload goes to the friend whose
            // name is shown.
            GiftFriendDto target = _giftFriends[Mathf.Clamp(_giftRecipientIndex, 0, _giftFriends.Count - 1)];
            // Busy is set before the callback so the controls stay locked until something clears
            // it. The error is cleared before sending so an old message does not linger.
            _giftBusy = true;
            _giftError = null;
            // An empty nickname makes the success view fall back to the generic delivered text.
            _giftResultNick = target.Nickname ?? "";
            SoundUtil.Play("ButtonClick", "TabButton");
            OnSendGift?.Invoke(target.Id, amount);
        }

        // The four strips cover the whole screen except the card: the area above it, below it, and
        // to its left and right at card height.
        ClickAway(0f, 0f, sw, cy, CloseGiftScreen);
        ClickAway(0f, cy + ch, sw, sh - cy - ch, CloseGiftScreen);
        ClickAway(0f, cy, cx, ch, CloseGiftScreen);
        ClickAway(cx + cw, cy, sw - cx - cw, ch, CloseGiftScreen);
    }

    private void DrawGiftSuccess(float cardX, float cardY, float cardW, float cardH, float now)
    {
        // The pop starts 1.7 s before _giftResultUntil and lasts 0.5 s with overshoot easing. A
        // quarter second in, the easing input is 0.5.
        float sent = EaseOutBack(Mathf.Clamp01((now - (_giftResultUntil - 1.7f)) / 0.5f));
        float cx = cardX + cardW * 0.5f;
        // Placing the centre 42% of the way down leaves room below for the three text lines offset
        // from the ring.
        float cy = cardY + cardH * 0.42f;
        // The ring grows from 92 × 0.55 = 50.6 px toward 92 px, briefly passing it while the ease
        // overshoots.
        float r = 92f * Mathf.Lerp(0.55f, 1f, sent);
        DrawGlow(cx, cy, r * 2f, ColGreen, 0.5f);
        GUI.color = ColGreen;
        GUI.DrawTexture(new Rect(cx - r * 0.5f, cy - r * 0.5f, r, r), _texRing);
        GUI.color = new Color(0.11f, 0.14f, 0.07f, 1f);
        GUI.DrawTexture(new Rect(cx - r * 0.42f, cy - r * 0.42f, r * 0.84f, r * 0.84f), _texDisc);
        GUI.color = Color.white;
        GUI.contentColor = ColGreen;
        TextLayout.Label(new Rect(cx - r, cy - r * 0.5f, r * 2f, r), "✓", _sEmptyGlyph);
        GUI.contentColor = Color.white;
        GUI.contentColor = ColText;
        TextLayout.Label(new Rect(cardX, cy + r * 0.5f + 18f, cardW, 26f), Loc.T("ui.gift.sent"), _sEmptyTitle);
        GUI.contentColor = ColGold;
        TextLayout.Label(new Rect(cardX, cy + r * 0.5f + 46f, cardW, 32f), $"{_giftResultAmt:N0} GP", _sDepositAmt);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(cardX, cy + r * 0.5f + 86f, cardW, 18f),
            string.IsNullOrEmpty(_giftResultNick) ? Loc.T("ui.gift.delivered") : Loc.T("ui.gift.deliveredTo", _giftResultNick), _sEmptySub);
        GUI.contentColor = Color.white;
    }

    // The item's game icon, or the coin glyph while the icon is queued.
    private void DrawCurrencyIcon(Rect r, string iconTpl, Color tint)
    {
        Sprite icon = null;
        if (iconTpl != null)
        {
            // The icon is requested on every call and then read back. Until the cache yields a
            // sprite, the coin texture is drawn with the same tint, and a null template always
            // gets the coin.
            WdItemIconCache.Request(iconTpl);
            icon = WdItemIconCache.Get(iconTpl);
        }

        if (icon != null)
        {
            WdItemIconCache.Draw(r, icon, tint);
            return;
        }

        GUI.color = tint;
        GUI.DrawTexture(r, _texCoin);
        GUI.color = Color.white;
    }

    // The standard balance banner: current -> new, plus the gain while picking.
    private void DrawBalanceRow(float x, float y, float w, int current, int gain, string iconTpl)
    {
        DrawCurrencyIcon(new Rect(x, y + 2f, 18f, 18f), iconTpl, Color.white);
        GUI.contentColor = ColText;
        TextLayout.Label(new Rect(x + 26f, y, 120f, 24f), $"{current:N0}", _sGpValue);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(x + 146f, y, 28f, 24f), "→", _sGpValue);
        GUI.contentColor = gain > 0 ? ColGold : ColText;
        // The right-hand value is current plus gain, for example 1,200 and 300 show 1,200 → 1,500,
        // and it turns gold only when the gain is positive.
        TextLayout.Label(new Rect(x + 182f, y, 160f, 24f), $"{current + gain:N0}", _sGpValue);
        if (gain > 0)
        {
            GUI.contentColor = ColGold;
            TextLayout.Label(new Rect(x + w - 170f, y + 2f, 170f, 18f), Loc.T("ui.gpPlus", gain.ToString("N0")), _sCount);
        }

        GUI.contentColor = Color.white;
    }

    // One currency choice tile, plate style; returns whether clicked.
    private bool DrawCoinTile(Rect r, string label, int count, int amount, bool selected, string iconTpl)
    {
        bool avail = count > 0;
        GUI.DrawTexture(r, _texItemArt);
        GUI.DrawTexture(new Rect(r.x, r.y, r.width, 3f), avail ? _texTopGold : _texTopGrey);
        // There are three outline states: full gold when selected and available, faint gold when
        // available, and flat grey when the count is zero.
        GUI.color = selected && avail ? ColGold : avail ? new Color(ColGold.r, ColGold.g, ColGold.b, 0.45f) : new Color(0.26f, 0.26f, 0.28f, 1f);
        DrawRectOutline(r.x, r.y, r.width, r.height, selected ? 2f : 1f);
        GUI.color = Color.white;
        Rect icon = new Rect(r.x + SetPadX, r.y + (r.height - 44f) * 0.5f, 44f, 44f);
        Color tint = avail ? Color.white : new Color(1f, 1f, 1f, 0.4f);
        DrawCurrencyIcon(icon, iconTpl, tint);
        float tx = icon.xMax + 14f;
        float tw = r.xMax - tx - 12f;
        GUI.contentColor = avail ? ColText : ColGrey;
        TextLayout.Label(new Rect(tx, r.y + 14f, tw, 22f), label, _sItemLabel);
        GUI.contentColor = amount > 0 ? ColGold : ColGrey;
        TextLayout.Label(new Rect(tx, r.y + 40f, tw, 18f),
            amount > 0 ? Loc.T("ui.deposit.selected", amount.ToString("N0")) : avail ? Loc.T("ui.deposit.available", count.ToString("N0")) : Loc.T("ui.deposit.noneInStash"), _sItemSub);
        GUI.contentColor = Color.white;
        // A selected tile, or any tile while a deposit is in flight, gets no button at all, so it
        // cannot be re-picked.
        if (selected || _depositBusy)
        {
            return false;
        }

        // The invisible button is drawn after the visuals, so the whole tile is the hit area.
        return GUI.Button(r, "", GUIStyle.none);
    }

    // A grid of cards, up to four per row: rows first, then columns, so
    // 2 cards are 2x1, 4 are 4x1, 6 are 3x2.
    private static void GridShape(int count, out int cols, out int rows)
    {
        // Clamping to 1 gives zero cards a 1x1 shape, so the card still has a positive size. Five
        // cards give rows = ceil(5/4) = 2 and cols = ceil(5/2) = 3.
        count = Mathf.Max(1, count);
        rows = Mathf.CeilToInt(count / 4f);
        cols = Mathf.CeilToInt((float)count / rows);
    }

    // --- Market ambience: motes drifting through the dark, soft glows, shines ---

    private static void EnsureMotes()
    {
        if (_motes != null)
        {
            return;
        }

        // A fixed seed gives the same mote pattern every run. The array is static and built once,
        // then shared by every panel.
        System.Random rng = new System.Random(20250831);
        _motes = new Vector4[MoteCount];
        for (int i = 0; i < MoteCount; i++)
        {
            // x and y are a position normalised to 0–1, z is a drift speed of 6–20 px per second,
            // and w is a twinkle rate of 0.6–2.0.
            _motes[i] = new Vector4((float)rng.NextDouble(), (float)rng.NextDouble(), 6f + (float)rng.NextDouble() * 14f, 0.6f + (float)rng.NextDouble() * 1.4f);
        }
    }

    private void DrawMarketAmbience(float sw, float sh, float now)
    {
        // Drawing only on Repaint skips the layout and input passes, which need nothing from these
        // decorations.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        EnsureMotes();
        for (int i = 0; i < MoteCount; i++)
        {
            Vector4 m = _motes[i];
            float mx = m.x * sw;
            // y falls by z pixels per second, which moves the mote up the screen, and Repeat wraps
            // it back into 0 to sh.
            float my = Mathf.Repeat(m.y * sh - now * m.z, sh);
            // The sine keeps the brightness between 0.25 and 1, and adding i offsets each mote's
            // phase. The final alpha is at most 0.18.
            float a = 0.25f + 0.75f * Mathf.Abs(Mathf.Sin(now * m.w + i));
            GUI.color = new Color(ColNight.r, ColNight.g, ColNight.b, 0.18f * a);
            GUI.DrawTexture(new Rect(mx, my, 3f, 3f), _texDisc);
        }

        GUI.color = Color.white;
    }

    private void DrawSoftGlow(Rect r, Color c, float alpha, float spread = 26f)
    {
        if (Event.current.type != EventType.Repaint || alpha <= 0f)
        {
            return;
        }

        GUI.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(alpha));
        // The glow texture extends past the rect by the spread on each side. Alpha is clamped to
        // 0–1, and nothing is drawn at zero or below.
        GUI.DrawTexture(new Rect(r.x - spread, r.y - spread, r.width + spread * 2f, r.height + spread * 2f), _texGlow);
        GUI.color = Color.white;
    }

    private void DrawNightMarket(float sw, float sh)
    {
        float now = Time.unscaledTime;
        float open = EaseOut(_marketOpenTime >= 0f ? Mathf.Clamp01((now - _marketOpenTime) / TabAnimDur) : 1f);
        FillRect(0f, 0f, sw, sh, new Color(0f, 0f, 0f, 0.88f));
        DrawMarketAmbience(sw, sh, now);
        // A missing market counts as no cards, so the loading card still gets a 1x1 grid size.
        List<NightMarketCardDto> cards = _market?.Cards ?? new List<NightMarketCardDto>();

        int cols;
        int rows;
        GridShape(cards.Count, out cols, out rows);
        float gridW = cols * CardW + (cols - 1) * CardGap;
        float gridH = rows * CardH + (rows - 1) * CardGap;
        // The card is the grid plus 48 px each side, and never narrower than 620 px.
        float cw = Mathf.Max(gridW + 96f, 620f);
        // The 236 px hold the header, since the grid starts 132 px down, plus the message line and
        // close button at the bottom.
        float ch = gridH + 236f;
        float cx = (sw - cw) * 0.5f;
        float cy = (sh - ch) * 0.5f + Mathf.Lerp(22f, 0f, open);
        // The glow's strength breathes 0.1 around 0.3, so the night frame pulses slowly.
        DrawOutlineGlow(cx, cy, cw, ch, ColNight, 0.30f + 0.1f * Mathf.Sin(now * 1.1f));
        GUI.DrawTexture(new Rect(cx, cy, cw, ch), _texItemBg);
        GUI.DrawTexture(new Rect(cx, cy, cw, 4f), _texTopNight);
        GUI.color = new Color(ColNight.r, ColNight.g, ColNight.b, 0.8f);
        DrawRectOutline(cx, cy, cw, ch, 1f);
        GUI.color = Color.white;
        float lx = cx + 40f;
        float w = cw - 80f;
        TextLayout.Label(new Rect(lx, cy + 28f, w, 34f), Loc.T("ui.market.title"), _sTitleNight);
        GUI.contentColor = ColGrey;
        TextLayout.Label(new Rect(lx, cy + 68f, w - 220f, 18f), Loc.T("ui.market.sub"), _sSub);
        GUI.contentColor = Color.white;
        // Balance banner top-right: the live tarcoin balance, ticking.
        int tcNow = _market?.Tarcoins ?? _state?.Tarcoins ?? 0;
        // The formatted label is rebuilt only when the value changes, not every frame.
        if (tcNow != _tcShown)
        {
            _tcShown = tcNow;
            _tcLabel = tcNow.ToString("N0");
        }

        DrawCurrencyIcon(new Rect(cx + cw - 200f, cy + 32f, 20f, 20f), GpDeposit.TarcoinTpl, Color.white);
        GUI.contentColor = ColNight;
        TextLayout.Label(new Rect(cx + cw - 174f, cy + 29f, 140f, 26f), _tcLabel, _sGpValue);
        GUI.contentColor = Color.white;
        // A forced-open notice takes the place of the closing countdown.
        if (_market?.ForceOpen ?? false)
        {
            GUI.contentColor = ColBounty;
            TextLayout.Label(new Rect(lx, cy + 94f, w, 16f), Loc.T("ui.market.forced"), _sSectionTint);
            GUI.contentColor = Color.white;
        }
        else if (_market != null && _market.Open && _market.SecondsRemaining > 0)
        {
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(lx, cy + 94f, w, 16f), Loc.T("ui.market.closes", FormatDuration(_market.SecondsRemaining)), _sSectionTint);
            GUI.contentColor = Color.white;
        }

        float gy = cy + 132f;
        if (_market == null)
        {
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(lx, gy + 40f, w, 24f), Loc.T("ui.market.loading"), _sSub);
            GUI.contentColor = Color.white;
        }
        else if (!_market.Open)
        {
            GUI.contentColor = ColGrey;
            // With no time to opening, the generic closed text is shown instead of a countdown.
            TextLayout.Label(new Rect(lx, gy + 30f, w, 24f), _market.SecondsUntilOpen > 0 ? Loc.T("ui.market.opensIn", FormatDuration(_market.SecondsUntilOpen)) : Loc.T("ui.market.closed"), _sSub);
            if (!string.IsNullOrEmpty(_market.ScheduleText))
            {
                TextLayout.Label(new Rect(lx, gy + 58f, w, 20f), _market.ScheduleText, _sItemSub);
            }

            GUI.contentColor = Color.white;
        }
        else
        {
            for (int i = 0; i < cards.Count; i++)
            {
                // Cards fill rows left to right. Each row is centred on its own width, so with 5
                // cards and 3 columns the second row of 2 sits in the middle.
                int r = i / cols;
                int c = i % cols;
                int rowCount = Mathf.Min(cols, cards.Count - r * cols);
                float rowW = rowCount * CardW + (rowCount - 1) * CardGap;
                float rowX = lx + (w - rowW) * 0.5f;
                Rect cr = new Rect(rowX + c * (CardW + CardGap), gy + r * (CardH + CardGap), CardW, CardH);
                DrawMarketCard(cr, cards[i], tcNow, now);
            }
        }

        // A short-lived market message above the close button.
        if (_marketMsg != null && now < _marketMsgUntil)
        {
            GUI.contentColor = ColBounty;
            TextLayout.Label(new Rect(lx, cy + ch - 96f, w, 20f), _marketMsg, _sCount);
            GUI.contentColor = Color.white;
        }

        if (GUI.Button(new Rect(lx, cy + ch - 62f, w, 40f), Loc.T("ui.close"), _sCloseBtn))
        {
            CloseMarketScreen();
        }

        ClickAway(0f, 0f, sw, cy, CloseMarketScreen);
        ClickAway(0f, cy + ch, sw, sh - cy - ch, CloseMarketScreen);
        ClickAway(0f, cy, cx, ch, CloseMarketScreen);
        ClickAway(cx + cw, cy, sw - cx - cw, ch, CloseMarketScreen);
    }

    private void DrawShine(Rect r, int index, float now, Color c)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        // One cycle is 3.4 units of now × 0.5, about 6.8 s. The index × 0.37 staggers neighbouring
        // cards, and the shine shows only in the first 34% of the cycle.
        float cyc = Mathf.Repeat(now * 0.5f + index * 0.37f, 3.4f) / 3.4f;
        if (cyc > 0.34f)
        {
            return;
        }

        float sweep = cyc / 0.34f;
        float sweepX = Mathf.Lerp(r.x - r.width * 0.4f, r.xMax + r.width * 0.15f, sweep);
        // The sine makes the bands fade in and out, peaking at 0.15 alpha halfway through the
        // sweep.
        float alpha = Mathf.Sin(sweep * Mathf.PI) * 0.15f;
        // The group clips the bands to the card, and inside it coordinates are relative to the
        // card, hence sweepX - r.x.
        GUI.BeginGroup(r);
        GUI.color = new Color(c.r, c.g, c.b, alpha);
        for (int i = 0; i < 3; i++)
        {
            // Three 11 px bands start 7 px apart and overlap into one soft streak. They run 20 px
            // past the top and bottom so the clipping hides their ends.
            GUI.DrawTexture(new Rect(sweepX - r.x + i * 7f, -20f, 11f, r.height + 40f), _texWhite);
        }

        GUI.color = Color.white;
        GUI.EndGroup();
    }
}
