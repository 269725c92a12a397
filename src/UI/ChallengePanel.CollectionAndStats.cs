/*
 * Draws two tabs of the challenge panel: the collection, where sets of item templates fill as
 * items are donated, and the stats, where each personal record is a card. The collection works in
 * a loop with a stash scan: CollectionTemplateIds hands out the templates still wanted,
 * SetCollectionAvailable stores what the scan found, and DrawPod offers Donate only for an item
 * found there. A Donate click stores the template, set name and quest flag for the confirm dialog,
 * and OnDonateComplete clears that state and posts a timed result line. Both tabs center a column
 * at most 1200 wide, scroll vertically and lay cards out with the shared constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ProjectBrainiac.WeekendTextLayout;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    // Collection tab (sets filled by donating items) and Stats tab (personal records).
    public partial class ChallengePanel
    {
        // Result line of the last donation, shown in the collection header until its timer runs out.
        private string _donateMsg;
        /// <summary>
        /// Picks green for a successful donation line and the bounty color for a failed one.
        /// </summary>
        private bool   _donateMsgOk;
        /// <summary>
        /// At -1 the line stays hidden, because unscaled time is never negative. OnDonateComplete
        /// moves it 2.5 seconds past the current time.
        /// </summary>
        private float  _donateMsgUntil = -1f;

        /// <summary>
        /// Sizes in GUI units: the narrowest a pod may be, the height of one milestone row, the
        /// minimum height of a set's header column, and the fixed record card size.
        /// </summary>
        private const float PodMinW = 200f, MilestoneH = 38f, SetIdH = 112f, RecordCardW = 260f, RecordCardH = 150f;

        /// <summary>The templates of every collection item not yet donated, for the stash scan.</summary>
        public List<string> CollectionTemplateIds()
        {
            // Each template is listed once even if several sets or items want it. The Contains
            // check keeps duplicates out.
            var ids = new List<string>();
            // With no collection loaded, an empty list is returned rather than null.
            if (_collection?.Sets == null) return ids;
            foreach (var set in _collection.Sets)
            {
                // Null sets, null items and items without a template are skipped. Donated items
                // are left out because they are no longer wanted.
                if (set?.Items == null) continue;
                foreach (var item in set.Items)
                    if (item != null && !item.Donated && !string.IsNullOrEmpty(item.TemplateId) && !ids.Contains(item.TemplateId))
                        ids.Add(item.TemplateId);
            }
            // The order is the order of first appearance across sets and items.
            return ids;
        }

        /// <summary>What the stash scan found: the items that can be donated right now.</summary>
        public void SetCollectionAvailable(HashSet<string> available)
        {
            // A null scan result is stored as an empty set, so later lookups see no items rather
            // than null. With no collection loaded the result is dropped.
            if (_collection != null) _collection.Available = available ?? new HashSet<string>();
        }

        /// <summary>The donation finished: the dialog closes, with the sound and the line of how it went.</summary>
        public void OnDonateComplete(bool ok)
        {
            // Clearing the busy flag and the pending template closes the confirm dialog whether
            // the donation worked or not.
            _donateBusy = false;
            _donateConfirmTpl = null;
            // On success the line names the set remembered from the Donate click.
            _donateMsg = ok ? Loc.T("ui.collection.donatedTo", _donateSetName) : Loc.T("ui.collection.donateFailed");
            _donateMsgOk = ok;
            // Unscaled time keeps the 2.5-second countdown running even when the game's time scale
            // is slowed or zero.
            _donateMsgUntil = Time.unscaledTime + 2.5f;
            if (ok) SoundUtil.Play(new[] { "QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready" });
            else SoundUtil.Play(new[] { "ErrorMessage", "ButtonClick" });
        }

        // ═══════════════════════════════ COLLECTION ═══════════════════════════════

        private void DrawCollectionContent(float x, float y, float cw, float h)
        {
            // The column is capped at 1200 and centered. On a 1600-wide area, x moves right by
            // 200.
            float inner = Mathf.Min(cw, 1200f);
            x += (cw - inner) * 0.5f; cw = inner;

            var sets = _collection?.Sets;
            // These totals over all non-null sets feed the header summary. Sets at 3/5 and 1/4
            // show 4 of 9.
            int donated = 0, total = 0;
            if (sets != null)
                foreach (var s in sets) if (s != null) { donated += s.Donated; total += s.Total; }

            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y, 150f, 18f), Loc.T("ui.collection.title"), _sSection);
            // When the totals sum to zero, no summary is drawn, so an empty collection never reads
            // 0 of 0.
            if (total > 0)
                TextLayout.Label(new Rect(x + 150f, y, 300f, 18f), Loc.T("ui.collection.summary", AmberBold + donated + BoldEnd, total), _sSub);
            // The result of a donation takes the right-hand slot for a moment, then the FiR rule returns.
            if (_donateMsg != null && Time.unscaledTime < _donateMsgUntil)
            {
                // The message shares the right-hand 400-wide slot with the FiR note, so only one
                // of them shows at a time.
                GUI.contentColor = _donateMsgOk ? ColGreen : ColBounty;
                TextLayout.Label(new Rect(x + cw - 400f, y, 400f, 18f), _donateMsg, _sCount);
            }
            else if (_collection != null && _collection.RequireFoundInRaid)
                TextLayout.Label(new Rect(x + cw - 400f, y, 400f, 18f), Loc.T("ui.collection.firOnly"), _sCount);
            GUI.contentColor = Color.white;
            // The 26-unit header row is taken off the top before the sets or the empty state are
            // laid out.
            y += 26f; h -= 26f;

            // A disabled collection gets its own message. A missing, null or empty list of sets
            // gets the generic empty text.
            if (_collection == null || !_collection.Enabled || sets == null || sets.Count == 0)
            {
                DrawEmptyState(x, y, cw, h, "◇",
                    Loc.T(_collection != null && !_collection.Enabled ? "ui.collection.disabled" : "ui.collection.empty"),
                    Loc.T("ui.collection.emptySub", AmberBold + "GP" + BoldEnd));
                return;
            }

            // Size for the full width first, then again without the scrollbar gutter if it overflows.
            bool over = SetsHeight(sets, cw) > h;
            // The 16-unit scrollbar gutter is reserved only on overflow. The height is then
            // measured again because the narrower width can drop a pod column, add rows and make
            // cards taller.
            float w = over ? cw - 16f : cw;
            float content = SetsHeight(sets, w);
            // The content rect is never shorter than the visible area, so a short list does not
            // scroll.
            _collectionScroll = GUI.BeginScrollView(new Rect(x, y, cw, h), _collectionScroll,
                new Rect(0, 0, w, Mathf.Max(content, h)), GUIStyle.none, over ? GUI.skin.verticalScrollbar : GUIStyle.none);
            float sy = 0f;
            for (int i = 0; i < sets.Count; i++)
            {
                if (sets[i] == null) continue;
                float sh = SetCardHeight(sets[i], w);
                // Cards wholly outside the visible window are skipped; the layout still advances.
                if (sy + sh >= _collectionScroll.y && sy <= _collectionScroll.y + h) DrawSetCard(0f, sy, w, sh, sets[i], i);
                // The 18-unit gap between cards matches the one in SetsHeight, so the scroll
                // height agrees with this loop.
                sy += sh + 18f;
            }
            GUI.EndScrollView();
            GUI.contentColor = Color.white;
        }

        // Width left for the pods between the set header and the milestone ladder.
        private static float PodZoneW(float w) => w - 2f * SetPadX - SetIdW - SetLadderW - 2f * SetZoneGap;

        /// <summary>
        /// This is how many pods of at least PodMinW fit with a gap between each pair, never fewer
        /// than one. Adding one PodGap before dividing covers n pods needing only n-1 gaps. With a
        /// gap of 10, a 620-wide zone gives floor(630 / 210) = 3.
        /// </summary>
        private static int PodCols(float w) => Mathf.Max(1, Mathf.FloorToInt((PodZoneW(w) + PodGap) / (PodMinW + PodGap)));

        private static float SetCardHeight(CollectionSetDto set, float w)
        {
            // The row count rounds up: 7 items in 3 columns give (7 + 2) / 3 = 3 rows.
            int items = set.Items?.Count ?? 0, cols = PodCols(w);
            int rows = (items + cols - 1) / cols;
            // Rows have a gap between them but none after the last. A set with no items adds no
            // pod height.
            float pods = rows > 0 ? rows * (PodSlot + PodGap) - PodGap : 0f;
            // An 18-unit heading plus one 38-unit row per milestone, the same steps DrawMilestones
            // takes.
            float ladder = 18f + (set.Milestones?.Count ?? 0) * MilestoneH;
            // The card takes the tallest of the header column, the pods and the ladder, plus the
            // padding above and below.
            return 2f * SetPadX + Mathf.Max(SetIdH, Mathf.Max(pods, ladder));
        }

        private static float SetsHeight(List<CollectionSetDto> sets, float w)
        {
            // Each non-null set adds its card height plus an 18-unit gap.
            float total = 0f;
            foreach (var s in sets) if (s != null) total += SetCardHeight(s, w) + 18f;
            // The last gap is taken off. A list holding only nulls measures 0.
            return total > 0f ? total - 18f : 0f;
        }

        // One set: its header (name, count, GP per item) | one pod per item | the milestone ladder.
        private void DrawSetCard(float px, float py, float w, float h, CollectionSetDto set, int index)
        {
            // A set with a Total of 0 never counts as complete, even though 0 >= 0.
            bool complete = set.Total > 0 && set.Donated >= set.Total;
            GUI.DrawTexture(new Rect(px, py, w, h), _texItemBg);
            GUI.DrawTexture(new Rect(px, py, w, 3f), complete ? _texTopGreen : _texTopAmber);
            GUI.color = new Color(0.225f, 0.215f, 0.205f, 1f);
            DrawRectOutline(px, py, w, h, 1f);
            GUI.color = Color.white;

            // ── header zone ──
            float ix = px + SetPadX, iy = py + SetPadX;
            GUI.contentColor = complete ? ColGreen : ColText;
            TextLayout.Label(new Rect(ix, iy, SetIdW, 22f), set.Name ?? "", _sItemLabel);
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(ix, iy + 24f, SetIdW, 32f), set.Description ?? "", _sDesc);
            GUI.contentColor = complete ? ColGreen : ColGrey;
            TextLayout.Label(new Rect(ix, iy + 58f, SetIdW, 18f), Loc.T("ui.collection.progress", set.Donated, set.Total), _sColLine);
            GUI.contentColor = Color.white;
            // The fraction is clamped to 1 if more items are counted as donated than the total. A
            // zero total gives an empty bar instead of a division by zero.
            float pct = set.Total > 0 ? Mathf.Clamp01((float)set.Donated / set.Total) : 0f;
            GUI.DrawTexture(new Rect(ix, iy + 78f, SetIdW, 5f), _texBarBg);
            // The fill is skipped at 0%, so only the background track shows.
            if (pct > 0f) GUI.DrawTexture(new Rect(ix, iy + 78f, SetIdW * pct, 5f), complete ? _texBarDone : _texBarFill);
            GUI.DrawTexture(new Rect(ix, iy + 92f, 14f, 14f), _texCoin);
            GUI.contentColor = ColAmber;
            TextLayout.Label(new Rect(ix + 18f, iy + 90f, SetIdW - 18f, 18f), Loc.T("ui.collection.gpPerItem", set.GpPerItem.ToString("N0")), _sGpBadge);
            GUI.contentColor = Color.white;
            // The chip sits at the right edge of the header column, beside the progress line.
            if (complete)
                DrawChip(ix + SetIdW - 90f, iy + 56f, 90f, 18f, Loc.T("ui.collection.complete"),
                    new Color(ColGreen.r, ColGreen.g, ColGreen.b, 0.16f), ColGreen, ColGreen, _sChip);

            // ── pods ──
            float zx = ix + SetIdW + SetZoneGap;
            // The pod zone's width comes from the same formula PodCols and SetCardHeight use, so
            // drawing and measuring agree.
            float zoneW = PodZoneW(w);
            // The separator stands in the middle of the gap between the header column and the
            // pods.
            FillRect(zx - SetZoneGap * 0.5f, iy, SepH, h - 2f * SetPadX, ColSep);
            int cols = PodCols(w);
            // The columns share the width left after the gaps, so each pod is at least PodMinW
            // unless the zone is narrower than one pod. In that case the single column takes the
            // whole zone.
            float podW = (zoneW - (cols - 1) * PodGap) / cols;
            if (set.Items != null)
                for (int i = 0; i < set.Items.Count; i++)
                {
                    if (set.Items[i] == null) continue;
                    // Item i goes in column i % cols and row i / cols. With 3 columns, item 4 sits
                    // in column 1 of row 1. A null item leaves its slot empty rather than shifting
                    // the rest.
                    DrawPod(new Rect(zx + (i % cols) * (podW + PodGap), iy + (i / cols) * (PodSlot + PodGap), podW, PodSlot), set.Items[i], set);
                }

            // ── milestone ladder ──
            float lx = px + w - SetPadX - SetLadderW;
            FillRect(lx - SetZoneGap * 0.5f, iy, SepH, h - 2f * SetPadX, ColSep);
            DrawMilestones(lx, iy, set);

            FadeInCard(px, py, w, h, index);
        }

        // An item of a set: its icon, its name and whether it is donated, held (Donate) or still missing.
        private void DrawPod(Rect r, CollectionItemDto item, CollectionSetDto set)
        {
            // An item is held only if it is not yet donated and its template is in the scan
            // result. Donated items never show Donate.
            bool held = !item.Donated && _collection.Available != null && _collection.Available.Contains(item.TemplateId);
            Rect icon = new Rect(r.x, r.y, PodSlot, PodSlot);
            GUI.DrawTexture(icon, _texItemArt);
            WdItemIconCache.Request(item.TemplateId);
            // Missing items draw their icon at 35% alpha. Donated and held ones draw at full
            // opacity.
            WdItemIconCache.Draw(icon, WdItemIconCache.Get(item.TemplateId), item.Donated || held ? Color.white : new Color(1f, 1f, 1f, 0.35f));
            GUI.color = item.Donated ? ColGreen : held ? ColAmber : new Color(0.3f, 0.285f, 0.26f, 1f);
            DrawRectOutline(icon.x, icon.y, icon.width, icon.height, 1f);
            if (item.Donated)
            {
                GUI.color = ColGreen;
                GUI.DrawTexture(new Rect(icon.xMax - 15f, icon.y + 1f, 14f, 14f), _texDisc);
                TextLayout.Label(new Rect(icon.xMax - 15f, icon.y + 1f, 14f, 14f), "✓", _sBadge);
            }
            GUI.color = Color.white;

            // Text begins 8 units right of the icon and uses the rest of the pod's width.
            float tx = r.x + PodSlot + 8f, tw = r.width - PodSlot - 8f;
            string name = WdItemNameCache.Get(item.TemplateId);
            GUI.contentColor = item.Donated ? ColGrey : ColText;
            TextLayout.Label(new Rect(tx, r.y + 2f, tw, 20f), string.IsNullOrEmpty(name) ? Loc.T("ui.shop.unknownItem") : name, _sColName);
            // The Donate button is at most 96 wide. The donated and missing labels use the full
            // text width.
            Rect status = new Rect(tx, r.y + 24f, Mathf.Min(tw, 96f), 20f);
            if (item.Donated)
            {
                GUI.contentColor = ColGreen;
                TextLayout.Label(new Rect(tx, status.y, tw, 20f), Loc.T("ui.collection.donated"), _sColLine);
            }
            else if (held)
            {
                GUI.contentColor = Color.white;
                // The dialog takes over from here: it names the item and set and warns for quest items.
                if (GUI.Button(status, Loc.T("ui.collection.donate"), _sGhostAmberSm))
                {
                    // These fields are what the confirm dialog reads. Nothing is sent until it is
                    // confirmed.
                    _donateConfirmTpl = item.TemplateId;
                    _donateSetName = set.Name ?? "";
                    _donateIsQuestItem = item.QuestItem;
                    SoundUtil.Play("ButtonClick", "TabButton");
                }
            }
            else
            {
                GUI.contentColor = ColDim;
                TextLayout.Label(new Rect(tx, status.y, tw, 20f), Loc.T("ui.collection.missing"), _sColLine);
            }
            GUI.contentColor = Color.white;
        }

        // Milestones in order: reached ones green, the next one amber, the rest grey.
        private void DrawMilestones(float lx, float ly, CollectionSetDto set)
        {
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(lx, ly, SetLadderW, 14f), Loc.T("ui.collection.milestones"), _sSection);
            GUI.contentColor = Color.white;
            if (set.Milestones == null) return;
            float my = ly + 18f;
            // Only the first unreached milestone is marked next.
            bool nextSeen = false;
            foreach (var m in set.Milestones)
            {
                if (m == null) continue;
                // This works per milestone rather than as a cutoff, so reached flags of yes, no,
                // yes, no draw green, amber, green, grey.
                bool next = !m.Reached && !nextSeen;
                if (next) nextSeen = true;
                Color col = m.Reached ? ColGreen : next ? ColAmber : ColGrey;
                GUI.color = new Color(col.r, col.g, col.b, 0.22f);
                GUI.DrawTexture(new Rect(lx, my + 2f, 18f, 18f), _texDisc);
                GUI.color = col;
                GUI.DrawTexture(new Rect(lx, my + 2f, 18f, 18f), _texRing);
                GUI.color = Color.white;
                GUI.contentColor = col;
                // The disc shows a check once the milestone is reached, otherwise the count it
                // requires.
                TextLayout.Label(new Rect(lx, my + 2f, 18f, 18f), m.Reached ? "✓" : m.Required.ToString(), _sChip);
                TextLayout.Label(new Rect(lx + 26f, my, SetLadderW - 100f, 18f), Loc.T("ui.collection.atCount", m.Required), _sColName);
                TextLayout.Label(new Rect(lx + SetLadderW - 74f, my, 74f, 18f), Loc.T("ui.gpPlus", m.GpReward.ToString("N0")), _sCount);
                // A GP-percent perk is worded here; any other perk is the server's own description.
                string perk = m.Perk == GpPercentPerk ? Loc.T("ui.collection.perkGpPercent", m.PerkValue.ToString("0.#")) : m.Description;
                GUI.contentColor = m.Reached ? ColGrey : ColDim;
                TextLayout.Label(new Rect(lx + 26f, my + 18f, SetLadderW - 26f, 16f), perk ?? "", _sColLine);
                GUI.contentColor = Color.white;
                // Each row takes MilestoneH, the same step SetCardHeight counts per milestone.
                my += MilestoneH;
            }
        }

        // ═════════════════════════════════ STATS ══════════════════════════════════

        private void DrawStatsContent(float x, float y, float cw, float h)
        {
            float inner = Mathf.Min(cw, 1200f);
            x += (cw - inner) * 0.5f; cw = inner;

            var recs = _records?.Records;
            GUI.contentColor = ColGrey;
            TextLayout.Label(new Rect(x, y, 150f, 18f), Loc.T("ui.record.title"), _sSection);
            if (recs != null && recs.Count > 0)
                TextLayout.Label(new Rect(x + cw - 500f, y, 500f, 18f),
                    Loc.T("ui.record.totals", GreenBold + _records.TotalBeats.ToString("N0") + BoldEnd, AmberBold + _records.TotalGpEarned.ToString("N0") + " GP" + BoldEnd), _sCount);
            GUI.contentColor = Color.white;
            y += 26f; h -= 26f;

            if (recs == null || recs.Count == 0)
            {
                DrawEmptyState(x, y, cw, h, "★", Loc.T("ui.record.empty"), Loc.T("ui.record.emptySub"));
                return;
            }

            // As many 260-wide cards with 18-unit gaps as fit, clamped to 1 through MaxCols. A
            // 1200-wide column fits floor(1218 / 278) = 4.
            int cols = Mathf.Clamp(Mathf.FloorToInt((cw + 18f) / (RecordCardW + 18f)), 1, MaxCols);
            int rows = (recs.Count + cols - 1) / cols;
            // The row count is taken from the full list, and the last row has no trailing gap.
            float content = rows * (RecordCardH + 18f) - 18f;
            bool over = content > h;
            // Card height is fixed, so taking the scrollbar gutter only narrows the cards. The row
            // count and content height stay the same.
            float w = over ? cw - 16f : cw;
            // The width left after the 18-unit gaps is shared equally by the columns.
            float cardW = (w - (cols - 1) * 18f) / cols;
            _statsScroll = GUI.BeginScrollView(new Rect(x, y, cw, h), _statsScroll,
                new Rect(0, 0, w, Mathf.Max(content, h)), GUIStyle.none, over ? GUI.skin.verticalScrollbar : GUIStyle.none);
            // si counts only the records drawn, so a null record leaves no hole in the grid.
            for (int i = 0, si = 0; i < recs.Count; i++)
            {
                if (recs[i] == null) continue;
                DrawRecordCard((si % cols) * (cardW + 18f), (si / cols) * (RecordCardH + 18f), cardW, recs[i], si);
                si++;
            }
            GUI.EndScrollView();
            GUI.contentColor = Color.white;
        }

        // A record: glyph, label and value; the previous best, where and when it was set; beats and GP.
        private void DrawRecordCard(float px, float py, float w, RecordDto r, int index)
        {
            // A value of zero or less counts as not yet set. The card is grey, shows the none text
            // and has no previous or location lines.
            bool hasValue = r.Value > 0;
            Color col = hasValue ? ColAmber : ColGrey;
            GUI.DrawTexture(new Rect(px, py, w, RecordCardH), _texItemBg);
            GUI.DrawTexture(new Rect(px, py, w, 3f), hasValue ? _texTopAmber : _texTopGrey);
            GUI.color = new Color(0.225f, 0.215f, 0.205f, 1f);
            DrawRectOutline(px, py, w, RecordCardH, 1f);
            GUI.color = new Color(col.r, col.g, col.b, 0.22f);
            GUI.DrawTexture(new Rect(px + SetPadX, py + SetPadX, 40f, 40f), _texDisc);
            GUI.color = Color.white;
            GUI.contentColor = col;
            TextLayout.Label(new Rect(px + SetPadX, py + SetPadX, 40f, 40f), RecordIds.Glyph(r.Id), _sTierIcon);

            float tx = px + SetPadX + 40f + 12f, tw = w - (tx - px) - SetPadX;
            GUI.contentColor = ColText;
            TextLayout.Label(new Rect(tx, py + 14f, tw, 20f), RecordIds.Label(r.Id), _sColName);
            GUI.contentColor = col;
            TextLayout.Label(new Rect(tx, py + 34f, tw, 26f), hasValue ? RecordIds.Format(r.Unit, r.Value) : Loc.T("ui.record.none"), _sGpValue);

            float lx = px + SetPadX, lw = w - 2f * SetPadX;
            GUI.contentColor = ColGrey;
            if (hasValue)
            {
                // A previous value of zero or less means this is the first time the record was
                // set.
                TextLayout.Label(new Rect(lx, py + 70f, lw, 18f),
                    r.Previous > 0 ? Loc.T("ui.record.previous", RecordIds.Format(r.Unit, r.Previous)) : Loc.T("ui.record.first"), _sColLine);
                TextLayout.Label(new Rect(lx, py + 88f, lw, 18f), Loc.T("ui.record.where", MapLabel(r.Location), RecordDate(r.DateUtc)), _sColLine);
            }
            // The footer separator sits 36 units above the card's bottom, above the beats and GP
            // line.
            FillRect(lx, py + RecordCardH - 36f, lw, SepH, ColSep);
            TextLayout.Label(new Rect(lx, py + RecordCardH - 28f, lw * 0.5f, 18f), Loc.T("ui.record.beats", r.Beats), _sColLine);
            GUI.contentColor = r.GpEarned > 0 ? ColAmber : ColGrey;
            TextLayout.Label(new Rect(lx + lw * 0.5f, py + RecordCardH - 28f, lw * 0.5f, 18f), Loc.T("ui.gpPlus", r.GpEarned.ToString("N0")), _sCount);
            GUI.contentColor = Color.white;

            FadeInCard(px, py, w, RecordCardH, index);
        }

        // The server sends the date as ISO-8601 UTC; what does not parse is shown as sent.
        private static string RecordDate(string utc)
        {
            // AdjustToUniversal keeps the parsed time in UTC rather than local time, so the
            // printed day is the UTC day. A null string fails to parse and shows as empty.
            return DateTime.TryParse(utc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out DateTime d)
                ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : utc ?? "";
        }
    }
}
