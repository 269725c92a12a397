using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Comfort.Common;
using Diz.LanguageExtensions;
using EFT.InventoryLogic;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Take a set number of a template from the given stacks.
    /// Stacks are removed whole while they fit the count; when the remaining stacks are all
    /// bigger than what is still owed, the smallest of them is split into a fresh stack in a
    /// free stash cell and that exact remainder removed.
    /// </summary>
    internal static class StashConsume
    {
        /// <summary>
        /// When the count cannot be read, the item is treated as a single piece.
        /// </summary>
        public static int Count(Item it)
        {
            try { return it.StackObjectsCount; } catch { return 1; }
        }

        private static bool Addressable(Item it)
        {
            try { return it?.CurrentAddress != null; } catch { return false; }
        }

        /// <summary>
        /// Removes <paramref name="count"/> of the template spread over <paramref name="stacks"/>,
        /// calling <paramref name="removed"/> with how many actually left.
        /// </summary>
        public static IEnumerator Take(InventoryController ic, List<Item> stacks, int count, Action<int> removed)
        {
            if (ic == null || stacks == null || count <= 0)
            {
                removed?.Invoke(0);
                yield break;
            }
            // Only stacks with an inventory address are used, largest first.
            List<Item> sources = stacks
                .Where(s => s != null && Addressable(s))
                .OrderByDescending(Count)
                .ToList();
            // Stacks not yet removed. Only these are split candidates.
            var untouched = new List<Item>(sources);
            int left = count;
            int took = 0;

            // whole stacks first, largest first, as long as they fit what is still owed
            foreach (Item stack in sources)
            {
                if (left <= 0) break;
                int stackCount = Count(stack);
                // Example: owing 7 from stacks of 5, 4 and 3, the 5 is removed (2 left), 4 and 3
                // are skipped, and 2 are then split off the 3.
                if (stackCount > left) continue;
                Task<IResult> task = RunRemove(ic, stack);
                // A refused remove leaves the stack in untouched and the amount owed unchanged.
                if (task == null) continue; // refused or failed
                while (!task.IsCompleted) yield return null;
                // So does a transaction that finishes with a failed result.
                if (!task.Result.Succeed) continue;
                untouched.Remove(stack);
                left -= stackCount;
                took += stackCount;
            }

            // then the smallest stack holding more than is still owed: split off the remainder
            if (left > 0)
            {
                // The donor must hold strictly more than is owed. An equal stack would have been
                // taken whole above, unless its remove was refused.
                Item donor = untouched.Where(s => Count(s) > left).OrderBy(Count).FirstOrDefault();
                if (donor != null)
                {
                    // The callback reports the split amount on top of the whole-stack total
                    // captured here.
                    int before = took;
                    yield return SplitOffAndRemove(ic, donor, left, n => took = before + n);
                }
            }
            // Can be below count when the stacks run short or the split path gives up.
            removed?.Invoke(took);
        }

        private static Task<IResult> RunRemove(InventoryController ic, Item item)
        {
            try
            {
                OperationResult<RemoveResult> removeOp = ItemManipulator.Remove(item, ic, true);
                if (!removeOp.Succeeded)
                {
                    Plugin.Log?.LogWarning($"[WeekendDrops] consume: remove refused ({removeOp.Error})");
                    return null;
                }
                return ic.TryRunNetworkTransaction(removeOp);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] consume: remove failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Splits <paramref name="count"/> off the donor into a free stash cell, waits for the
        /// new stack to appear and removes it. Any failure along the way removes nothing.
        /// </summary>
        private static IEnumerator SplitOffAndRemove(InventoryController ic, Item donor, int count, Action<int> removed)
        {
            // Reports 0 first, so every early exit leaves the caller with the whole-stack total
            // only.
            removed?.Invoke(0);
            string tpl;
            try { tpl = donor.StringTemplateId; } catch { yield break; }
            ItemAddress gridCell = null;
            // The cell is looked up with the donor item, not with a stack of the split size.
            try { gridCell = ic.Inventory?.Stash?.Grid?.FindLocationForItem(donor); } catch { }
            if (gridCell == null)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] consume: no free stash cell for the split, taking whole stacks only");
                yield break;
            }
            // Ids known before the split, so the new stack is recognised by an id not in this set.
            var known = new HashSet<string>(AllItems(ic).Select(SafeId).Where(id => id != null));
            Task<IResult> split = null;
            try
            {
                OperationResult<SplitResult> splitOp = ItemManipulator.SplitExact(donor, count, gridCell, ic, ic, true);
                if (splitOp.Succeeded)
                    split = ic.TryRunNetworkTransaction(splitOp);
                else
                    Plugin.Log?.LogWarning($"[WeekendDrops] consume: split refused ({splitOp.Error})");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] consume: split failed: " + ex.Message);
            }
            if (split == null) yield break;
            while (!split.IsCompleted) yield return null;

            Item fresh = null;
            // Polls for up to 60 frames for an unseen, addressable stack of the same template and
            // the exact split count.
            for (int tries = 0; tries < 60 && fresh == null; tries++)
            {
                fresh = AllItems(ic).FirstOrDefault(it =>
                    it != null && SafeTpl(it) == tpl && Addressable(it) && Count(it) == count && !known.Contains(SafeId(it)));
                if (fresh == null) yield return null;
            }
            if (fresh == null)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] consume: split stack never appeared, leaving it in the stash");
                yield break;
            }
            Task<IResult> remove = RunRemove(ic, fresh);
            // If removing the new stack is refused or fails, the split stays in the stash and 0 is
            // reported.
            if (remove == null) yield break;
            while (!remove.IsCompleted) yield return null;
            if (remove.Result.Succeed) removed?.Invoke(count);
        }

        private static IEnumerable<Item> AllItems(InventoryController ic)
        {
            IEnumerable<Item> items = null;
            try { items = ic?.Inventory?.AllRealPlayerItems; } catch { }
            return items ?? Enumerable.Empty<Item>();
        }

        private static string SafeId(Item it)
        {
            try { return it?.Id; } catch { return null; }
        }

        /// <summary>The item's template id, or null when it cannot be read.</summary>
        private static string SafeTpl(Item it)
        {
            try { return it?.StringTemplateId; } catch { return null; }
        }
    }
}
