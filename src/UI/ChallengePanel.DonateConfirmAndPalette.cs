/*
 * Draws a modal confirmation dialog for donating a collectible item to a set, and declares the
 * panel's shared state fields, colour palette, debug action table and shop row type. The dialog
 * first measures every text block, adds the heights into one box height, and then draws the blocks
 * top to bottom in the same order, moving a running cursor down. The Donate button sets a busy
 * flag and raises OnDonateCollectible with the pending template. Cancel clears that template. The
 * fields below hold timers, caches and lookup tables that other parts of the partial class read
 * and write.
 */
using System.Collections.Generic;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    public partial class ChallengePanel
    {
        /// <summary>
        /// Each text block is measured with its own style at width w - 52, which leaves 26px of
        /// padding on each side. The drawing code further down must use the same gaps as the height
        /// sum, or the content and the buttons will overlap or leave empty space.
        /// </summary>
        private void DrawDonateConfirm(float sw, float sh)
        {
            // Dims the whole screen to 72% black behind the dialog.
            FillRect(0, 0, sw, sh, new Color(0, 0, 0, 0.72f));
            float w = 460f;

            var head      = new GUIContent(Loc.T("ui.collection.confirmTitle"));
            // The cached name can be empty. In that case itemH stays 0 and both the name row and
            // its 6px gap are left out.
            var itemLabel = new GUIContent(WdItemNameCache.Get(_donateConfirmTpl));
            var body      = new GUIContent(Loc.T("ui.collection.confirmBody", _donateSetName));
            var warn      = new GUIContent(Loc.T("ui.collection.confirmWarn"));
            // The quest warning is built only for quest items. A null value here removes both its
            // height and its row.
            var quest     = _donateIsQuestItem ? new GUIContent(Loc.T("ui.collection.questWarn")) : null;

            float headH  = _sDlgTitle.CalcHeight(head, w - 52);
            float itemH  = itemLabel.text.Length > 0 ? _sDlgItem.CalcHeight(itemLabel, w - 52) : 0;
            float bodyH  = _sDlgBody.CalcHeight(body, w - 52);
            float warnH  = _sDlgBody.CalcHeight(warn, w - 52);
            float questH = quest != null ? _sDlgBody.CalcHeight(quest, w - 52) : 0;

            // The sum is 22 top padding, the title, a 10 gap, the 72px icon, a 10 gap, the
            // optional name plus 6, the body plus 10, the optional quest line plus 6, the warning,
            // an 18 gap, the 32px buttons and 22 bottom padding. For example, head 24, name 20,
            // body 40, no quest and warn 20 give a height of 306.
            float h = 22f + headH + 10 + 72 + 10
                + (itemH > 0 ? itemH + 6 : 0)
                + bodyH + 10
                + (quest != null ? questH + 6 : 0) + warnH + 18f + 32 + 22f;

            float x = (sw - w) * 0.5f;
            // Centred vertically, but never closer to the top than 20px; a dialog taller
            // than the screen runs off the bottom rather than the top.
            float y = Mathf.Max(20f, (sh - h) * 0.5f);

            GUI.DrawTexture(new Rect(x, y, w, h), _texItemBg);
            // Draws a 4px amber strip along the top edge.
            GUI.DrawTexture(new Rect(x, y, w, 4), _texTopAmber);
            // The outline takes its tint from GUI.color, so the colour is reset to white straight
            // after. Without the reset, every later draw would also be tinted.
            GUI.color = new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f);
            DrawRectOutline(x, y, w, h, 1);
            GUI.color = Color.white;

            float cx = x + 26;
            float cy = y + 22f;

            GUI.contentColor = ColAmber;
            GUI.Label(new Rect(cx, cy, w - 52, headH), head, _sDlgTitle);
            cy += headH + 10;

            // The icon cache is asked for the template on every repaint, before the icon is read
            // back and drawn.
            WdItemIconCache.Request(_donateConfirmTpl);
            // Centres the 72px icon. With w = 460 it starts 194px in from the dialog's left edge.
            float iconX = x + (w - 72) / 2;
            WdItemIconCache.Draw(new Rect(iconX, cy, 72, 72),
                WdItemIconCache.Get(_donateConfirmTpl), Color.white);
            cy += 72 + 10;

            // Every label sets GUI.contentColor before drawing, because the previous row may have
            // left it amber or grey.
            if (itemH > 0)
            {
                GUI.contentColor = ColText;
                GUI.Label(new Rect(cx, cy, w - 52, itemH), itemLabel, _sDlgItem);
                cy += itemH + 6;
            }
            GUI.contentColor = ColText;
            GUI.Label(new Rect(cx, cy, w - 52, bodyH), body, _sDlgBody);
            cy += bodyH + 10;
            if (quest != null)
            {
                GUI.contentColor = ColAmber;
                GUI.Label(new Rect(cx, cy, w - 52, questH), quest, _sDlgBody);
                cy += questH + 6;
            }
            GUI.contentColor = ColGrey;
            GUI.Label(new Rect(cx, cy, w - 52, warnH), warn, _sDlgBody);
            GUI.contentColor = Color.white;

            // The buttons are anchored to the bottom of the box, not to cy. They line up with the
            // text only while the height formula matches what is drawn.
            float btnY = y + h - 22f - 32;
            // Two equal buttons share the inner width with a 14px gap between them: (460 - 52 -
            // 14) / 2 = 197.
            float btnW = (w - 52 - 14) / 2;
            // While a donation is in flight, both buttons are disabled. GUI.enabled is set back to
            // true at the end so later controls are not affected.
            GUI.enabled = !_donateBusy;
            if (GUI.Button(new Rect(cx, btnY, btnW, 32), Loc.T("ui.cancel"), _sNeutralBtn))
            {
                _donateConfirmTpl = null;
                SoundUtil.Play("ButtonClick");
            }
            if (GUI.Button(new Rect(cx + btnW + 14, btnY, btnW, 32),
                _donateBusy ? Loc.T("ui.collection.donating") : Loc.T("ui.collection.donate"),
                _sCollectBtn))
            {
                // The busy flag is set before the event fires, so the label switches to the
                // donating text and the buttons lock even when there are no subscribers.
                _donateBusy = true;
                OnDonateCollectible?.Invoke(_donateConfirmTpl);
            }
            GUI.enabled = true;
        }

        private float _marketOpenTime = -1f;
        private readonly Dictionary<int, float> _cardFlip = new Dictionary<int, float>();
        private float _marketMsgUntil = -1f;
        private float _depositOpenTime = -1f, _depositResultUntil = -1f;
        private float _giftOpenTime = -1f;
        private List<GiftFriendDto> _giftFriends = new List<GiftFriendDto>();
        private string _giftResultNick = "";
        private float _giftResultUntil = -1f;
        private float _lastSquadReq = -99f;

        private readonly List<ShopRow> _shopRows = new List<ShopRow>();
        private int _shopFilter = -1;
        /// <summary>
        /// Holds one counter for each of four shop categories. _shopFilter starts at -1.
        /// </summary>
        private readonly int[] _shopCatCounts = new int[4];
        /// <summary>
        /// Each chip stores a category, its caption and a width.
        /// </summary>
        private readonly List<(int cat, string label, float w)> _shopChips = new List<(int, string, float)>();
        private Dictionary<string, int> _barterCounts = new Dictionary<string, int>();
        private float _barterArmedUntil = -1f;
        private string _rerollConfirmDesc = "";

        private float _dialogStart = -1f, _openTime = -1f;
        private float _tabAnimStart = -1f;
        private string _prevActiveContractId = "";
        private float _contractExitStart = -1f;
        private readonly HashSet<int> _knownReached = new HashSet<int>();
        private readonly Dictionary<int, float> _nodeBurst = new Dictionary<int, float>();
        private readonly List<int> _pendingBursts = new List<int>();
        private float _animFill = -1f, _lastFillTime = -1f;
        private float _gpDisplayed = -1f;
        private int _gpPrev = -1;
        private float _gpFlashUntil = -1f, _lastGpTime = -1f;
        private readonly Dictionary<string, float> _contractHover = new Dictionary<string, float>();
        private readonly Dictionary<int, float> _cardBuy = new Dictionary<int, float>();
        private int _tcShown = int.MinValue;
        private string _tcLabel = "0";

        /// <summary>
        /// Holds the panel's fixed RGBA palette. ColBarFill has the same values as ColAmber, and
        /// ColBarDone has the same values as ColGreen.
        /// </summary>
        private static readonly Color ColBg = new Color(0.066f, 0.066f, 0.068f, 1f);
        private static readonly Color ColAmber = new Color(0.804f, 0.522f, 0.196f, 1f);
        private static readonly Color ColGold = new Color(0.87f, 0.62f, 0.255f, 1f);
        private static readonly Color ColGreen = new Color(0.42f, 0.64f, 0.38f, 1f);
        private static readonly Color ColPaleGold = new Color(0.85f, 0.69f, 0.36f, 1f);
        private static readonly Color ColGrey = new Color(0.640f, 0.640f, 0.655f, 1f);
        private static readonly Color ColDim = new Color(0.48f, 0.48f, 0.495f, 1f);
        private static readonly Color ColText = new Color(0.865f, 0.865f, 0.875f, 1f);
        private static readonly Color ColSep = new Color(0.195f, 0.195f, 0.205f, 1f);
        private static readonly Color ColBarBg = new Color(0.135f, 0.135f, 0.142f, 1f);
        private static readonly Color ColBarFill = new Color(0.804f, 0.522f, 0.196f, 1f);
        private static readonly Color ColBarDone = new Color(0.42f, 0.64f, 0.38f, 1f);
        private static readonly Color ColItemBg = new Color(0.11f, 0.11f, 0.116f, 1f);
        private static readonly Color ColItemArt = new Color(0.152f, 0.152f, 0.16f, 1f);
        private static readonly Color ColNodeOff = new Color(0.145f, 0.145f, 0.152f, 1f);
        private static readonly Color ColTrack = new Color(0.19f, 0.19f, 0.2f, 1f);
        private static readonly Color ColBounty = new Color(0.78f, 0.29f, 0.235f, 1f);
        /// <summary>
        /// Three purple shades: a bright one, a dimmer one, and a dark one for backgrounds.
        /// </summary>
        private static readonly Color ColNight = new Color(0.643f, 0.478f, 0.898f, 1f);
        private static readonly Color ColNightDim = new Color(0.400f, 0.298f, 0.58f, 1f);
        private static readonly Color ColNightBg = new Color(0.098f, 0.078f, 0.145f, 1f);

        private string _donateSetName = "";

        /// <summary>
        /// Each entry holds a button caption, an action string and a button width in pixels. One
        /// action begins with "@", and three use a "testnotif:" prefix followed by a suffix.
        /// </summary>
        private static readonly (string btn, string action, float w)[] DebugButtons = new[]
        {
            ("Wk: Cmplt +1",     "completeone",          110f),
            ("Wk: Cmplt All",    "completeall",           110f),
            ("Wk: Rst Claims",   "resetclaims",           110f),
            ("Wk: Reset",        "resetprogress",         100f),
            ("Reroll All",       "reroll",                100f),
            ("Day: Cmplt All",   "daily_completeall",     115f),
            ("Day: Reset",       "daily_resetprogress",   100f),
            ("Ctr: Cmplt Active","contract_completeactive",120f),
            ("Ctr: Reset",       "contract_reset",         100f),
            ("Ctr: Real Board",  "contract_realboard",     150f),
            ("Force Claim",      "@forceclaim",            130f),
            ("Mkt: Force Open",  "market_forceopen",       120f),
            ("Mkt: Reroll",      "market_reroll",          100f),
            ("Mkt: Reveal All",  "market_revealall",       115f),
            ("Mkt: +1000 TC",    "market_grant",           110f),
            ("Mkt: Clear",       "market_clear",            95f),
            ("Notif: Weekly",    "testnotif:challenge",    110f),
            ("Notif: Daily",     "testnotif:daily",        100f),
            ("Prestige pay",     "testnotif:prestige",     110f),
        };

        /// <summary>
        /// Holds a shop item with its category number and its price, description and bundle text
        /// already turned into strings.
        /// </summary>
        private sealed class ShopRow
        {
            public ShopItemDto Item;
            public int Cat;
            public string PriceStr;
            public string DescStr;
            public string BundleStr;
        }
    }
}
