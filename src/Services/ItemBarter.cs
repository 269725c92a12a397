/*
 * Counts and removes stash items by template id for trade-in purchases. The controller comes from
 * InventoryAccess, and each inventory read is wrapped so that a throwing getter yields null, false
 * or a skipped item instead of aborting the scan. Consume turns the cost lines into a need map,
 * checks it against CountItems before removing anything, then runs StashConsume.Take for one
 * template at a time as a coroutine and reports the outcome through its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Comfort.Common;
using UnityEngine;
using EFT;
using EFT.InventoryLogic;
using EFT.UI;
using EFT.UI.DragAndDrop;
using WeekendDropsUI.Models;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Trade-in support: counting stash stacks by template id and consuming them for a
    /// purchase.
    /// </summary>
    internal static class ItemBarter
    {
        // -------- Stash detection --------
        private static InventoryController GetController() => InventoryAccess.GetController();

        private static Inventory SafeInv(InventoryController ic)
        {
            try { return ic?.Inventory; } catch { return null; }
        }

        private static IEnumerable<Item> SafeReal(Inventory inv)
        {
            try { return inv?.AllRealPlayerItems; } catch { return null; }
        }

        /// <summary>
        /// Only items with a current address are counted or collected for removal; the rest are
        /// skipped.
        /// </summary>
        private static bool Addressable(Item it)
        {
            try { return it?.CurrentAddress != null; } catch { return false; }
        }

        /// <summary>Stash counts for the given template ids. Unowned ids map to 0.</summary>
        public static Dictionary<string, int> CountItems(ICollection<string> templateIds)
        {
            // Seeding a zero for each non-null id makes unowned ids report 0 and restricts the
            // scan to requested ids; duplicate ids collapse to one entry.
            var result = new Dictionary<string, int>();
            if (templateIds == null) return result;
            foreach (var t in templateIds)
                if (t != null) result[t] = 0;
            if (result.Count == 0) return result;

            InventoryController ic = GetController();
            if (ic == null) return result;
            IEnumerable<Item> items = SafeReal(SafeInv(ic));
            if (items == null) return result;

            // If the enumeration throws partway, the counts gathered so far are returned.
            try
            {
                foreach (var it in items)
                {
                    if (it == null || !Addressable(it)) continue;
                    string tid;
                    try { tid = it.StringTemplateId; } catch { continue; }
                    if (tid == null || !result.ContainsKey(tid)) continue;
                    int n;
                    // A stack whose count cannot be read counts as one item.
                    try { n = it.StackObjectsCount; } catch { n = 1; }
                    result[tid] += n;
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Trade-in: count scan failed: " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Removes stash stacks to cover cost. Yields, then reports whether every id was
        /// fully taken. Checks the counts first, so a shortfall reports done(false) before
        /// anything is removed.
        /// </summary>
        public static IEnumerator Consume(List<ShopContentDto> cost, Action<bool> done)
        {
            Dictionary<string, int> need = NeedMap(cost);
            InventoryController ic = GetController();
            // An empty or invalid cost, or no controller, reports failure without yielding a
            // removal step.
            if (need.Count == 0 || ic == null) { done?.Invoke(false); yield break; }

            var have = CountItems(need.Keys.ToList());
            // For example, a need of {A: 3} against a count of {A: 2} reports done(false) here,
            // before any stack is touched.
            if (need.Any(kv => !have.TryGetValue(kv.Key, out int c) || c < kv.Value))
            {
                done?.Invoke(false);
                yield break;
            }

            bool ok = true;
            foreach (var kv in need)
            {
                int taken = 0;
                // Stacks are rescanned for each template, so the list reflects removals made for
                // earlier templates; Take reports how many it removed through the callback.
                yield return StashConsume.Take(
                    ic, StacksOf(ic, kv.Key), kv.Value, n => taken = n);
                // A shortfall on one template marks the result failed but does not stop the
                // remaining templates from being taken.
                if (taken < kv.Value) ok = false;
            }
            done?.Invoke(ok);
        }

        private static Dictionary<string, int> NeedMap(List<ShopContentDto> cost)
        {
            var m = new Dictionary<string, int>();
            if (cost == null) return m;
            foreach (var c in cost)
            {
                if (c == null || string.IsNullOrEmpty(c.TemplateId) || c.Count <= 0) continue;
                // Repeated template ids are summed, so cost lines A×2 and A×3 become A: 5; lines
                // with no id or a count of zero or less are dropped.
                m[c.TemplateId] = m.TryGetValue(c.TemplateId, out int e) ? e + c.Count : c.Count;
            }
            return m;
        }

        private static List<Item> StacksOf(InventoryController ic, string templateId)
        {
            var list = new List<Item>();
            IEnumerable<Item> items = SafeReal(SafeInv(ic));
            if (items == null) return list;
            try
            {
                foreach (var it in items)
                {
                    if (it == null || !Addressable(it)) continue;
                    string tid;
                    try { tid = it.StringTemplateId; } catch { continue; }
                    if (tid == templateId) list.Add(it);
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Trade-in: remove scan failed: " + e.Message);
            }
            return list;
        }
    }
}
