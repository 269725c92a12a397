using System.Threading.Tasks;
using ProjectBrainiac.WeekendTextLayout;
using UnityEngine;
using WeekendDropsUI.Models;
using WeekendDropsUI.Services;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// The game's own sounds for panel moments (market open, card results, rewards), the Night
    /// Market card hover with its kit tooltip, and the throttle for sampling LootNET's value.
    /// </summary>
    public static class NativeAudio
    {
        private const float LootSampleInterval = 2f; // real seconds between loot-value samples

        private static float _nextLootSample;
        // The card under the mouse: the one of the last frame, and the one found in this frame's repaint.
        private static int _hoverIndex = -1;
        private static NightMarketCardDto _kitCard;
        private static Rect _kitRect;
        private static bool _hoverSeen;
        private static GUIStyle _sTip, _sTipHead;
        private static Texture2D _texTip;

        public static void Open() => SoundUtil.Play("MenuInspectorWindowOpen", "TabButton");

        public static void Click(params string[] names) => SoundUtil.Play(names);

        /// <summary>Reveal flips with a light sound, a purchase with the reward one, a refusal with the error one.</summary>
        public static void CardResult(string result, bool reveal)
        {
            if (result != "ok") SoundUtil.Play("ErrorMessage", "ButtonClick");
            else if (reveal) SoundUtil.Play("MenuInspectorWindowOpen", "TabButton");
            else SoundUtil.Play("QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready");
        }

        public static void RewardTask(Task<bool> task) => RewardResult(task != null && task.Status == TaskStatus.RanToCompletion && task.Result);

        public static void RewardResult(bool ok)
        {
            if (ok) SoundUtil.Play("QuestTurnedIn", "InsuranceItemReturnedToStash", "Ready");
            else SoundUtil.Play("ErrorMessage", "ButtonClick");
        }

        /// <summary>True at most once per interval, so LootNET's value is read a few times a minute, not every frame.</summary>
        public static bool ShouldSampleLoot()
        {
            if (Time.unscaledTime < _nextLootSample) return false;
            _nextLootSample = Time.unscaledTime + LootSampleInterval;
            return true;
        }

        /// <summary>Starts a frame: no card is hovered until one of this frame's cards says so.</summary>
        public static void BeginKitFrame()
        {
            if (Event.current.type != EventType.Repaint) return;
            _hoverSeen = false;
            _kitCard = null;
        }

        /// <summary>Called for each market card as it draws: a hover sound as the mouse comes onto a card,
        /// and a kit card under the mouse keeps its contents for the tooltip.</summary>
        public static void HoverKit(Rect slot, NightMarketCardDto card)
        {
            if (card == null || Event.current.type != EventType.Repaint) return;
            if (!slot.Contains(Event.current.mousePosition)) return;
            _hoverSeen = true;
            if (_hoverIndex != card.Index)
            {
                _hoverIndex = card.Index;
                SoundUtil.Play("ButtonBottomBarClick", "TabButton");
            }
            // A mystery card keeps its contents hidden until bought.
            if (card.Revealed && card.Kit && !(card.Mystery && !card.Bought) && card.Extras != null && card.Extras.Count > 0)
            {
                _kitCard = card;
                _kitRect = slot;
            }
        }

        /// <summary>Draws the hovered kit's contents beside its card, after everything else so nothing covers it.</summary>
        public static void DrawKitTooltip()
        {
            if (Event.current.type != EventType.Repaint) return;
            if (!_hoverSeen) _hoverIndex = -1;
            if (_kitCard == null) return;
            EnsureStyles();

            float w = 240f, row = 18f, h = 30f + row * (_kitCard.Extras.Count + 1);
            float x = _kitRect.xMax + 8f;
            if (x + w > UIScale.VW) x = _kitRect.x - w - 8f;
            var box = new Rect(x, _kitRect.y, w, h);
            GUI.DrawTexture(box, _texTip);
            TextLayout.Label(new Rect(box.x + 10f, box.y + 6f, w - 20f, row), Loc.T("ui.market.kitContents"), _sTipHead);
            float y = box.y + 28f;
            TextLayout.Label(new Rect(box.x + 10f, y, w - 20f, row), "1× " + ItemName(_kitCard.TemplateId, _kitCard.Name), _sTip);
            foreach (var extra in _kitCard.Extras)
            {
                y += row;
                TextLayout.Label(new Rect(box.x + 10f, y, w - 20f, row), extra.Count + "× " + ItemName(extra.TemplateId, extra.TemplateId), _sTip);
            }
        }

        private static string ItemName(string templateId, string fallback)
        {
            var n = WdItemNameCache.Get(templateId);
            return string.IsNullOrEmpty(n) ? fallback ?? "" : n;
        }

        private static void EnsureStyles()
        {
            if (_sTip != null && _texTip != null) return;
            _texTip = new Texture2D(1, 1);
            _texTip.SetPixel(0, 0, new Color(0.05f, 0.05f, 0.07f, 0.94f));
            _texTip.Apply();
            _sTip = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, wordWrap = false, clipping = TextClipping.Clip, normal = { textColor = new Color(0.86f, 0.86f, 0.82f) } };
            _sTipHead = new GUIStyle(_sTip) { fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.95f, 0.72f, 0.3f) } };
        }
    }
}
