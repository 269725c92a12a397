using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Comfort.Common;
using UnityEngine;
using EFT;
using EFT.InventoryLogic;
using EFT.UI.DragAndDrop;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Generic item icon provider for the UI. Used for things the player does not own,
    /// such as shop rewards and contract order lines, where only the template is known.
    ///
    /// Sprites are built once per template through ItemViewFactory and kept for the
    /// session. Failed builds are retried a limited number of times with a delay.
    /// </summary>
    internal static class WdItemIconCache
    {
        private static readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();
        private static readonly HashSet<string> _loading = new HashSet<string>();
        // Miss bookkeeping, so a template that cannot be resolved is not rebuilt on every
        // request.
        private static readonly Dictionary<string, Miss> _misses = new Dictionary<string, Miss>();
        /// <summary>
        /// Five failed builds at four seconds apart stops retrying after roughly sixteen seconds
        /// past the first miss.
        /// </summary>
        private const int MaxAttempts = 5;
        private const float RetryDelay = 4f; // real seconds between retries

        private struct Miss { public int Attempts; public float LastTry; }

        /// <summary>A cached live sprite, or null if none is cached.</summary>
        public static Sprite Get(string templateId)
        {
            if (string.IsNullOrEmpty(templateId)) return null;
            if (_cache.TryGetValue(templateId, out Sprite s))
            {
                if (s != null) return s;        // cached hit
                // Unity sprites compare equal to null once destroyed, so a cached reference can go
                // stale without the dictionary knowing.
                _cache.Remove(templateId);      // drop stale destroyed entry
            }
            return null;
        }

        /// <summary>Starts an async build if nothing is cached and none is in flight.</summary>
        public static void Request(string templateId)
        {
            if (string.IsNullOrEmpty(templateId)) return;
            // Only one build per template runs at a time; the id leaves _loading on every exit
            // path of Load.
            if (_loading.Contains(templateId)) return;

            if (_cache.TryGetValue(templateId, out Sprite s))
            {
                if (s != null) return;          // already valid
                _cache.Remove(templateId);      // stale, request a new one below
            }

            // Back off after a failed build. Only misses are recorded, so a slow success
            // never stalls and the first real attempt is always immediate.
            if (_misses.TryGetValue(templateId, out Miss m))
            {
                if (m.Attempts >= MaxAttempts) return;
                if (Time.unscaledTime - m.LastTry < RetryDelay) return;
            }

            Plugin p = Plugin.Instance;
            if (p == null) return;

            // Marked before the coroutine starts, so a second Request in the same frame returns
            // early.
            _loading.Add(templateId);
            p.StartCoroutine(Load(templateId));
        }

        /// <summary>Drops all cached sprites and miss records.</summary>
        public static void Invalidate()
        {
            _cache.Clear();
            _misses.Clear();
        }

        private static void NoteMiss(string templateId)
        {
            // A missing entry yields a zeroed Miss, so the first failure records Attempts as 1.
            _misses.TryGetValue(templateId, out Miss m);
            m.Attempts++;
            m.LastTry = Time.unscaledTime;
            _misses[templateId] = m;
        }

        private static IEnumerator Load(string templateId)
        {
            Sprite sprite = null;
            {
                Task<Sprite> task;
                try
                {
                    ItemFactory factory = Singleton<ItemFactory>.Instance;
                    // A missing factory is not counted as a miss, so this case does not use up
                    // retry attempts.
                    if (factory == null) { _loading.Remove(templateId); yield break; }

                    Item item = factory.GetPresetItem(templateId);
                    if (item == null) { _loading.Remove(templateId); NoteMiss(templateId); yield break; }

                    task = ItemViewFactory.GetItemSpriteAsync(item, 1);
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogWarning("[WeekendDrops] Icon load failed for " + templateId + ": " + e.Message);
                    _loading.Remove(templateId);
                    NoteMiss(templateId);
                    yield break;
                }

                while (task != null && !task.IsCompleted) yield return null;

                // Reading the result of a faulted task throws, so it is guarded separately.
                sprite = null;
                // task is null only if an exception skipped its assignment, which already returned
                // above.
                try { sprite = task?.Result; }
                catch (System.Exception e)
                { Plugin.Log.LogWarning("[WeekendDrops] Icon result failed for " + templateId + ": " + e.Message); }
            }

            // A success clears the miss record, so a later stale entry is rebuilt without backoff.
            if (sprite != null) { _cache[templateId] = sprite; _misses.Remove(templateId); }
            else NoteMiss(templateId);
            _loading.Remove(templateId);
        }

        /// <summary>
        /// Draws the sprite into a rect at its own aspect ratio, centred in the slot.
        /// </summary>
        public static void Draw(Rect area, Sprite sprite, Color tint)
        {
            if (sprite == null) return;
            Texture2D tex = sprite.texture;
            if (tex == null) return;

            Rect r = sprite.textureRect;
            // UVs are normalised to 0..1 of the atlas texture, e.g. x 256 on a 1024 wide texture
            // gives 0.25.
            Rect uv = new Rect(r.x / tex.width, r.y / tex.height,
                               r.width / tex.width, r.height / tex.height);

            // A zero-height rect uses an aspect of 1 to avoid division by zero.
            float aspect = r.height > 0 ? r.width / r.height : 1f;
            // Fit by slot height first.
            float drawH = area.height;
            float drawW = drawH * aspect;
            if (drawW > area.width)
            {
                // Too wide for the slot: fit by width at the sprite's own aspect, stays centred.
                drawW = area.width;
                // Example: 200 by 100 sprite in a 50 by 50 slot gives width 50 and height 25,
                // centred vertically.
                drawH = drawW / aspect;
            }
            Rect dst = new Rect(
                area.x + (area.width - drawW) * 0.5f,
                area.y + (area.height - drawH) * 0.5f,
                drawW, drawH);

            Color saved = GUI.color;
            GUI.color = tint;
            GUI.DrawTextureWithTexCoords(dst, tex, uv);
            // GUI.color is global IMGUI state, so it is restored for the controls drawn after
            // this.
            GUI.color = saved;
        }
    }
}
