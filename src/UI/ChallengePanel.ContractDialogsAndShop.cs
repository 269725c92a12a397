using System;
using System.Collections.Generic;
using ProjectBrainiac.WeekendTextLayout;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// The Weekend Drops challenge UI — dossier and shop.
    /// </summary>
    public partial class ChallengePanel
    {
        private void OpenAbandonConfirm(ContractDto c)
        {
            _abandonConfirm = true;
            _abandonName = c?.Name ?? Loc.T("ui.thisContract");
            SoundUtil.Play("ButtonClick");
        }

        private void CloseAbandonConfirm()
        {
            _abandonConfirm = false;
            _abandonName = null;
        }

        private void DrawAbandonConfirm(float sw, float sh)
        {
            // Stand-alone confirm prompt over a dimmed screen.
            GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(new Rect(0f, 0f, sw, sh), _texWhite);
            GUI.color = Color.white;

            float pw = Mathf.Min(440f, sw - 80f), ph = 230f;
            float px = (sw - pw) * 0.5f, py = (sh - ph) * 0.5f;
            DrawOutlineGlow(px, py, pw, ph, ColBounty, 0.45f);
            GUI.DrawTexture(new Rect(px, py, pw, ph), _texItemBg);
            GUI.color = ColBounty;
            GUI.DrawTexture(new Rect(px, py, pw, 3f), _texWhite);
            GUI.color = new Color(ColBounty.r, ColBounty.g, ColBounty.b, 0.5f);
            DrawRectOutline(px, py, pw, ph, 1f);
            GUI.color = Color.white;

            float ix = px + 26f, iw = pw - 52f;
            GUI.contentColor = ColBounty;
            TextLayout.Label(new Rect(ix, py + 22f, iw, 26f), Loc.T("ui.abandonConfirmTitle"), _sContractName);
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(ix, py + 58f, iw, 80f), Loc.T("ui.abandonConfirmBody", _abandonName), _sContractFlavor);
            GUI.contentColor = Color.white;

            float by = py + ph - 54f, bw = (iw - 14f) * 0.5f;
            if (GUI.Button(new Rect(ix, by, bw, 38f), Loc.T("ui.keepIt"), _sNeutralBtn))
            {
                SoundUtil.Play("ButtonClick", "TabButton");
                CloseAbandonConfirm();
            }
            if (GUI.Button(new Rect(ix + bw + 14f, by, bw, 38f), Loc.T("ui.abandon"), _sAcceptBtn))
            {
                SoundUtil.Play("ButtonClick");
                OnAbandonContract?.Invoke();
                CloseAbandonConfirm();
            }
        }

        /// <summary>Opens the info dialog for a contract's caller. `map` is the
        /// destination, so the line's {map} token resolves from data rather than
        /// being hardcoded into Loc. A null or empty line shows nothing.</summary>
        public void ShowContractDialog(string speaker, string line, string map)
        {
            // An empty line returns before any state changes, so a dialog already showing keeps
            // its speaker and text.
            if (string.IsNullOrEmpty(line)) return;
            _dialogSpeaker = string.IsNullOrEmpty(speaker) ? Loc.T("ui.interceptedComms") : speaker;
            // {map} is resolved once, when the dialog opens, and the result is stored. It is not
            // resolved again each frame.
            _dialogLine = line.Replace("{map}", MapLabel(map));
            _dialogStart = Time.unscaledTime;
            _dialogActive = true;
            SoundUtil.Play("ButtonClick", "TabButton");
        }

        private void DismissContractDialog()
        {
            _dialogActive = false;
            // A negative start makes elapsed time large if the dialog is drawn again before
            // ShowContractDialog resets it.
            _dialogStart = -1f;
        }

        /// <summary>The "interception" dialog: a transmission card that slides in
        /// near the bottom of the screen, holds, then falls away. It sits above the
        /// squad strip. A tap dismisses it early.</summary>
        private void DrawContractDialog(float sw, float sh)
        {
            // Timings: slide in, hold long enough to read, then fall away.
            float t = Time.unscaledTime - _dialogStart;
            // Past 6.63 s the card is gone: fade-out starts at 5.78 s (0.28 s slide-in plus 5.5 s
            // hold) and runs 0.85 s, so 5.78 + 0.85 = 6.63. Change these numbers together or the
            // card pops out before the fade ends.
            if (t >= 6.63f) { DismissContractDialog(); return; }

            // Visibility goes 0→1 over the first 0.28 s, holds at 1, then drops back to 0 by 6.63
            // s. The fade argument (t - 0.28 - 5.5) / 0.85 is 0 at 5.78 s and 1 at 6.63 s.
            float vis = t < 0.28f ? EaseOut(t / 0.28f)
                      : t < 5.78f ? 1f
                      : 1f - EaseOut((t - 0.28f - 5.5f) / 0.85f);

            float w = Mathf.Min(560f, sw - 100f);
            float h = 104f;
            float x = (sw - w) * 0.5f;
            // Resting position sits just above the squad strip; it slides in from a deeper drop.
            float restY = sh - h - 76f;
            // The drop uses the same 0.28 s ease as the fade-in, so the card finishes moving just
            // as it becomes fully opaque. At t = 0 it sits 22 px below rest.
            float dropY = Mathf.Lerp(22f, 0f, EaseOut(Mathf.Clamp01(t / 0.28f)));
            float y = restY + dropY;

            GUI.color = new Color(0f, 0f, 0f, 0.3f * vis);
            GUI.DrawTexture(new Rect(x - 2f, y - 2f, w + 4f, h + 4f), _texWhite);
            GUI.color = new Color(1f, 1f, 1f, vis);
            GUI.DrawTexture(new Rect(x, y, w, h), _texItemBg);
            GUI.color = new Color(ColBounty.r, ColBounty.g, ColBounty.b, vis);
            GUI.DrawTexture(new Rect(x, y, 4f, h), _texWhite);   // accent
            GUI.color = new Color(ColBounty.r, ColBounty.g, ColBounty.b, 0.5f * vis);
            DrawRectOutline(x, y, w, h, 1f);
            GUI.color = Color.white;

            const float iLeft = 24f, iTop = 13f;
            float iw = w - iLeft * 2f;
            GUI.contentColor = new Color(ColBounty.r, ColBounty.g, ColBounty.b, 0.9f * vis);
            TextLayout.Label(new Rect(x + iLeft, y + iTop, iw, 14f), Loc.T("ui.incomingTransmission"), _sSection);
            GUI.contentColor = new Color(ColBounty.r, ColBounty.g, ColBounty.b, vis);
            TextLayout.Label(new Rect(x + iLeft, y + iTop + 16f, iw, 22f), _dialogSpeaker, _sContractName);
            GUI.contentColor = new Color(ColText.r, ColText.g, ColText.b, vis);
            TextLayout.Label(new Rect(x + iLeft, y + iTop + 41f, iw, 42f), "\"" + _dialogLine + "\"", _sContractFlavor);
            GUI.contentColor = Color.white;

            // Tap anywhere on the card to dismiss it early.
            if (Event.current.type == EventType.MouseDown && new Rect(x, y, w, h).Contains(Event.current.mousePosition))
            {
                DismissContractDialog();
                // Use the event so the same click does not also reach controls drawn under the
                // card.
                Event.current.Use();
            }
        }

        // A string with `{map}` in it — flavor templates and intercept lines — becomes
        // the destination's display name, so no quest text can drift from its target.
        // When a contract's Zone resolves to a name, it shadows the coarse Map label.
        // A contract without a Zone keeps the Map label.
        private static string ResolveFlavor(ContractDto c)
        {
            // A null contract, or a missing or empty flavor, gives "" and never reaches c.Map or
            // c.Zone.
            if (string.IsNullOrEmpty(c?.Flavor)) return "";
            string place = MapLabel(c.Map);
            // A zone replaces the map label only when PrettyZone gives back a non-empty name;
            // otherwise the map label stays.
            if (!string.IsNullOrEmpty(c.Zone))
            {
                string zone = ContractIntel.PrettyZone(c.Zone);
                if (!string.IsNullOrEmpty(zone)) place = zone;
            }
            return c.Flavor.Replace("{map}", place);
        }

        // Scope-style target glyph — an optical ring, the center pip, a reticle that
        // sharpens on hover.
        private void DrawTargetGlyph(float cx, float cy, float size, Color col, float hv)
        {
            float r = size * 0.5f;
            if (hv > 0.01f) DrawGlow(cx, cy, size * 1.6f, col, 0.40f * hv);

            GUI.color = new Color(col.r, col.g, col.b, 0.9f);
            GUI.DrawTexture(new Rect(cx - r, cy - r, size, size), _texRing);   // the optic
            GUI.color = new Color(col.r, col.g, col.b, 0.95f);
            float pip = size * 0.18f;
            GUI.DrawTexture(new Rect(cx - pip * 0.5f, cy - pip * 0.5f, pip, pip), _texDisc);

            // Reticle — four ticks that extend toward the lens on hover.
            float gap = r * (0.62f + 0.16f * hv), len = r * 0.42f;
            GUI.DrawTexture(new Rect(cx - 1f, cy - gap - len, 2f, len), _texWhite);
            GUI.DrawTexture(new Rect(cx - 1f, cy + gap, 2f, len), _texWhite);
            GUI.DrawTexture(new Rect(cx - gap - len, cy - 1f, len, 2f), _texWhite);
            GUI.DrawTexture(new Rect(cx + gap, cy - 1f, len, 2f), _texWhite);
            GUI.color = Color.white;
        }

        // A location's display name, translated. Slugs are trimmed and lowercased
        // before matching; an unknown one is shown with its first letter capitalised.
        private static string MapLabel(string map)
        {
            // Matching uses the trimmed, lowercased slug; the fallback below capitalises the
            // trimmed slug.
            switch ((map ?? "").Trim().ToLowerInvariant())
            {
                case "bigmap": case "customs": return Loc.T("ui.map.customs");
                case "factory4_day": case "factory4_night": case "factory": return Loc.T("ui.map.factory");
                case "woods": return Loc.T("ui.map.woods");
                case "shoreline": return Loc.T("ui.map.shoreline");
                case "interchange": return Loc.T("ui.map.interchange");
                case "rezervbase": case "reserve": return Loc.T("ui.map.reserve");
                case "tarkovstreets": case "streets": return Loc.T("ui.map.streets");
                case "lighthouse": return Loc.T("ui.map.lighthouse");
                case "lab": case "laboratory": return Loc.T("ui.map.lab");
                case "sandbox_high": case "sandbox": case "groundzero": return Loc.T("ui.map.groundzero");
                default:
                    string fb = (map ?? "").Trim();
                    // A null, empty or blank slug shows the "any map" label.
                    if (fb.Length == 0) return Loc.T("ui.map.any");
                    return char.ToUpperInvariant(fb[0]) + fb.Substring(1);
            }
        }

        // Shop category from an item id: arena, barter goods, or storage (the default).
        private static int ShopCategory(string id)
        {
            if (string.IsNullOrEmpty(id)) return 0;
            // Matching is case-sensitive and checks "arena" first, so an id that holds both
            // "arena" and a barter word counts as arena (1).
            if (id.Contains("arena")) return 1;
            if (id.Contains("bitcoin") || id.Contains("keybar") || id.Contains("junkbox")) return 2;
            return 0;
        }

        private static string ShopFilterName(int cat)
        {
            string key;
            switch (cat)
            {
                // Category 3 (trade-in) is never returned by ShopCategory; it only gets a label
                // here.
                case CatTradeIn: key = "ui.shop.filterTradeIn"; break;
                case 2: key = "ui.shop.filterBarter"; break;
                case 1: key = "ui.shop.filterArena"; break;
                default: key = "ui.shop.filterStorage"; break;
            }
            return Loc.T(key);
        }

        private void DrawShopContent(float x, float y, float cw, float h)
        {
            // Centered column, at most 1200 wide.
            float inner = Mathf.Min(cw, 1200f);
            // Center the column by shifting x by half the unused width. On a 1400-wide area x
            // moves by 100 and cw becomes 1200.
            x += (cw - inner) * 0.5f;  cw = inner;

            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y, 100f, 18f), Loc.T("ui.gpShop"), _sSection);
            if (_dailyState != null && _dailyState.GlobalRestockSeconds > 0)
            {
                // Elapsed time counts from when the state was fetched. FetchedAt of 0 or less
                // means no elapsed time is subtracted, and the remainder is floored at 0.
                double elapsed = _dailyState.FetchedAt > 0 ? Time.unscaledTime - _dailyState.FetchedAt : 0;
                string rt = FormatTime(Math.Max(0, _dailyState.GlobalRestockSeconds - elapsed));
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(x + cw - 270f, y, 110f, 18f), Loc.T("ui.stockRefreshIn"), _sSub);
                GUI.contentColor = PulsePaleGold();
                TextLayout.Label(new Rect(x + cw - 160f, y - 1f, 160f, 20f), rt, _sTimerSm);
            }
            GUI.contentColor = Color.white;
            y += 24f; h -= 24f;

            if (_dailyState?.ShopItems == null || _dailyState.ShopItems.Count == 0)
            {
                DrawEmptyState(x, y, cw, h, "○", Loc.T("ui.shopEmpty"), Loc.T("ui.shopEmptySub"));
                return;
            }

            // Category strip: one pill per filter; the active one is highlighted.
            float cx = x;
            foreach (var ch in _shopChips)
                cx += DrawShopChip(cx, y, 22f, ch.label, ch.w, _shopFilter == ch.cat, ch.cat);
            y += 36f; h -= 36f;

            int gp = _state?.GpCoins ?? 0;
            // A filter of -1 means all categories. Any other value indexes _shopCatCounts
            // directly, so it has to be a valid category index.
            int visCount = _shopFilter == -1 ? _shopTotalCount : _shopCatCounts[_shopFilter];

            // Card grid: size it for the full width, check overflow, then reflow
            // when the scrollbar takes its gutter.
            int fullCols = cw >= 980f ? 4 : 3;
            // Ceiling division: 10 items in 4 columns give 3 rows. Each row is a 200 px card plus
            // a 12 px gap, and the last row has no trailing gap.
            int fullRows = (visCount + fullCols - 1) / fullCols;
            bool over = (fullRows > 0 ? fullRows * 212f - 12f : 0f) > h;

            float innerW = over ? cw - 16f : cw;
            int col = innerW >= 980f ? 4 : 3;
            int rows = (visCount + col - 1) / col;
            float content = rows > 0 ? rows * 212f - 12f : 0f;
            float cardW = (innerW - (col - 1) * 12f) / col;

            _shopScroll = GUI.BeginScrollView(new Rect(x, y, cw, h), _shopScroll, new Rect(0, 0, innerW, Mathf.Max(content, h)), GUIStyle.none, over ? GUI.skin.verticalScrollbar : GUIStyle.none);
            float viewTop = _shopScroll.y, viewBot = _shopScroll.y + h;   // bundle preview flips/clamps to stay inside this window
            _hoverBundle = null;
            for (int i = 0, si = 0; i < _shopRows.Count; i++)
            {
                var row = _shopRows[i];
                if (_shopFilter != -1 && row.Cat != _shopFilter) continue;
                int c = si % col, r = si / col; si++;
                float cardX = c * (cardW + 12f), cardY = r * 212f;
                // Cards fully outside the visible scroll window are skipped. The slot index si
                // still advances, so the grid positions stay the same.
                if (cardY + 200f < viewTop || cardY > viewBot) continue;
                DrawShopCard(cardX, cardY, cardW, 200f, row, gp, si - 1);
            }
            // The preview is drawn after every card so it stays on top. _hoverBundle is cleared
            // each frame before the loop, so the preview only shows while a bundle card is
            // hovered.
            if (_hoverBundle != null) DrawBundlePreview(_hoverBundle, _hoverBundleCard, innerW, viewTop, viewBot);
            GUI.EndScrollView();
            GUI.contentColor = Color.white;
        }

        // The pod is the item — a real icon where the client's cache has it, a dashed
        // placeholder while it loads.
        private void DrawShopCard(float cx, float cy, float cardW, float cardH, ShopRow row, int gp, int si)
        {
            var item = row.Item;
            bool isTradeIn = item.IsBarter;

            double el = _dailyState.FetchedAt > 0 ? Time.unscaledTime - _dailyState.FetchedAt : 0;
            double restockLeft = item.RestockSeconds - el;
            // Trade-in items never count as restocking, whatever their RestockSeconds value.
            bool restocking = !isTradeIn && restockLeft > 0;
            // A Stock of 0 is sold out. Negative stock never blocks a purchase.
            bool inStock = item.Stock != 0;              // stock < 0 = ∞, > 0 = N left
            bool available = inStock && !restocking;
            bool afford = (isTradeIn ? BarterAffordable(item) : gp >= item.GpCost) && inStock && !restocking;
            bool isBundle = row.BundleStr != null;

            GUI.DrawTexture(new Rect(cx, cy, cardW, cardH), _texItemBg);
            GUI.DrawTexture(new Rect(cx, cy, cardW, 3f), (available ? _texTopAmber : _texTopGrey)); // top accent
            GUI.color = new Color(0.225f, 0.215f, 0.205f, 1f);
            DrawRectOutline(cx, cy, cardW, cardH, 1f);
            GUI.color = Color.white;

            // ITEM POD — the item is the lead of this card, so it sits as a real icon tile:
            // the client's own icon when the cache has it, a dashed placeholder while it loads.
            const float PodX = 12f, PodY = 12f, PodS = 46f;
            Rect pod = new Rect(cx + PodX, cy + PodY, PodS, PodS);
            GUI.DrawTexture(pod, _texItemArt);
            WdItemIconCache.Request(item.TemplateId);
            // Request is called before Get so a missing icon starts loading; until it arrives Get
            // may return nothing and the placeholder shows.
            Sprite sp = WdItemIconCache.Get(item.TemplateId);
            WdItemIconCache.Draw(pod, sp, available ? Color.white : new Color(1f, 1f, 1f, .4f));
            GUI.color = new Color(0.3f, 0.285f, 0.26f, 1f);
            DrawRectOutline(pod.x, pod.y, pod.width, pod.height, 1f);
            GUI.color = Color.white;

            // A bundle wears its quantity ("X21") on its pod, amber-framed. Hovering the
            // card previews exactly what the pack delivers.
            if (isBundle)
            {
                DrawChip(cx + PodX + 3f, cy + PodY + PodS - 16f, 32f, 14f, row.BundleStr, new Color(0.16f, 0.11f, 0.04f, 0.92f), ColAmber, ColAmber, _sChip);
                Rect pr = new Rect(cx, cy, cardW, cardH);
                // The last bundle card under the mouse in draw order wins, and its rect is kept
                // for placing the preview.
                if (pr.Contains(Event.current.mousePosition)) { _hoverBundle = item; _hoverBundleCard = pr; }
            }

            // STATUS PILL top-right — bordered, colour-keyed: pale gold = takes it, muted = restocking (regular stock only).
            string pill;
            Color pillCol;
            if (isTradeIn)
            {
                pill = Loc.T("ui.pill.tradeIn"); pillCol = ColPaleGold;
            }
            else
            {
                pill = restocking ? Loc.T("ui.pill.restocking")
                     : item.Stock < 0 ? Loc.T("ui.pill.inStock")
                     : item.Stock == 0 ? Loc.T("ui.pill.soldOut")
                     : Loc.T("ui.pill.left", item.Stock);
                pillCol = restocking ? ColGrey
                        : item.Stock == 0 ? new Color(0.70f, 0.34f, 0.28f, 1f)
                        : (item.Stock > 0 && item.Stock <= 2 ? ColAmber : ColGreen);
            }
            // The pill width is estimated at about 6.4 px per character plus 24 px, capped so it
            // cannot overlap the 46 px pod.
            float pw = Mathf.Min(cardW - PodS - 32f, 24f + pill.Length * 6.4f);
            DrawChip(cx + cardW - 12f - pw, cy + 14f, pw, 16f, pill, new Color(pillCol.r, pillCol.g, pillCol.b, .14f), pillCol, pillCol, _sChip);

            // Item name below the pod.
            GUI.contentColor = available ? ColText : ColGrey;
            TextLayout.Label(new Rect(cx + 12f, cy + 64f, cardW - 24f, 40f), item.Name, _sItemLabel);

            // Description
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(cx + 12f, cy + 108f, cardW - 24f, 32f), row.DescStr, _sDesc);

            if (isTradeIn)
            {
                DrawBarterFooter(cx, cy, cardW, cardH, item, afford);
            }
            else
            {
                DrawBuyFooter(cx, cy, cardW, cardH, item, row, gp, restocking, restockLeft);
            }

            FadeInCard(cx, cy, cardW, cardH, si);
            GUI.contentColor = Color.white;
        }

        private void DrawBuyFooter(float cx, float cy, float cardW, float cardH, ShopItemDto item, ShopRow row, int gp, bool restocking, double restockLeft)
        {
            bool afford = gp >= item.GpCost;
            bool inStock = item.Stock != 0;
            // Unlike the card's own afford flag, this one ignores stock and restock. The price
            // still shows grey rather than red when the player can pay but the item is sold out.
            bool available = afford && inStock && !restocking;

            // Price line above the button
            GUI.DrawTexture(new Rect(cx + 12f, cy + 144f, 15f, 15f), _texCoin);
            GUI.contentColor = available ? ColAmber : (afford ? ColGrey : new Color(0.66f, 0.34f, 0.26f, 1f));
            TextLayout.Label(new Rect(cx + 33f, cy + 142f, cardW - 45f, 18f), row.PriceStr, _sPrice);
            GUI.contentColor = Color.white;

            // Footer: restocking item → status line; otherwise a buy button (or disabled variant).
            Rect btnR = new Rect(cx + 12f, cy + cardH - 37f, cardW - 24f, 27f);
            if (restocking)
            {
                TextLayout.Label(btnR, Loc.T("ui.restocksIn", FormatTime(restockLeft)), _sBuyBtnOff);
            }
            else if (GUI.Button(btnR, Loc.T(available ? "ui.buy" : (!inStock ? "ui.pill.soldOut" : "ui.notEnoughGp")), available ? _sBuyBtn : _sBuyBtnOff))
            {
                if (available) OnBuyShopItem?.Invoke(item.Id);
            }
        }

        // --- Weekend Drops: bundle preview (what a pack contains) ---

        // Group a pack's contents by item so the preview shows totals.
        private static List<ShopContentDto> MergeContents(List<ShopContentDto> contents)
        {
            var list = new List<ShopContentDto>();
            if (contents == null) return list;
            foreach (var ct in contents)
            {
                // Null entries and entries without a template id are dropped, not counted as
                // unknown items.
                if (ct == null || string.IsNullOrEmpty(ct.TemplateId)) continue;
                // Find is a linear scan, so merging is quadratic in the number of entries. Totals
                // are written to new DTOs, so the item's own Contents list is left unchanged.
                var existing = list.Find(m => m.TemplateId == ct.TemplateId);
                if (existing != null) existing.Count += ct.Count;
                else list.Add(new ShopContentDto { TemplateId = ct.TemplateId, Count = ct.Count });
            }
            return list;
        }

        // Floating manifest for a bundle — its real contents with each item's actual
        // icon, shown beside the hovered card. Drawn last so it sits above the grid.
        private void DrawBundlePreview(ShopItemDto item, Rect card, float innerW, float viewTop, float viewBot)
        {
            List<ShopContentDto> contents = MergeContents(item.Contents);
            if (contents.Count == 0) return;
            const float W = 232f, Pad = 10f, Row = 24f, Icon = 20f;
            // At most 8 rows are listed; the rest collapse into a 16 px "and more" line. Nine
            // items give a height of 26 + 192 + 16 + 8 = 242.
            int show = Mathf.Min(contents.Count, 8);
            float h = 26f + show * Row + (contents.Count > show ? 16f : 0f) + 8f;
            float px = card.x + card.width + 6f;                         // right of the card…
            // If there is no room on the right, the preview flips to the left of the card. The
            // clamp below still keeps it inside the grid width when neither side fits.
            if (px + W > innerW) px = card.x - W - 6f;                  // …or flip left
            px = Mathf.Clamp(px, 0f, Mathf.Max(0f, innerW - W));
            // Keep the preview within the visible scroll window with a 4 px margin. The Max keeps
            // the lower bound valid when the preview is taller than the window; it then pins to
            // the top.
            float py = Mathf.Clamp(card.y, viewTop + 4f, Mathf.Max(viewTop + 4f, viewBot - h - 4f));

            GUI.DrawTexture(new Rect(px, py, W, h), _texItemBg);
            GUI.color = ColAmber;                                        // bundle accent frame
            DrawRectOutline(px, py, W, h, 1f);
            GUI.color = Color.white;
            GUI.contentColor = ColAmber;
            TextLayout.Label(new Rect(px + Pad, py + 8f, W - 20f, 18f), Loc.T("ui.shop.contains"), _sChip);

            float ry = py + 8f + 18f;
            for (int i = 0; i < show; i++)
            {
                ShopContentDto ct = contents[i];
                Rect iconR = new Rect(px + Pad, ry + 2f, Icon, Icon);
                GUI.DrawTexture(iconR, _texItemArt);
                WdItemIconCache.Request(ct.TemplateId);
                WdItemIconCache.Draw(iconR, WdItemIconCache.Get(ct.TemplateId), Color.white);
                GUI.color = new Color(0.3f, 0.285f, 0.26f, 1f);
                DrawRectOutline(iconR.x, iconR.y, iconR.width, iconR.height, 1f);
                GUI.color = Color.white;
                string nm = WdItemNameCache.Get(ct.TemplateId);
                GUI.contentColor = ColText;
                TextLayout.Label(new Rect(px + Pad + Icon + 6f, ry + 2f, W - 2 * Pad - Icon - 40f, 20f),
                    string.IsNullOrEmpty(nm) ? Loc.T("ui.shop.unknownItem") : nm, _sSub);
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(px + W - Pad - 34f, ry + 2f, 34f, 20f), "x" + ct.Count, _sCount);
                ry += Row;
            }
            if (contents.Count > show)
            {
                GUI.contentColor = ColGrey;
                TextLayout.Label(new Rect(px + Pad, ry, W - 20f, 16f), Loc.T("ui.shop.andMore", contents.Count - show), _sSub);
            }
            GUI.contentColor = Color.white;
        }
    }
}
