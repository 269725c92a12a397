using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EFT;
using EFT.InventoryLogic;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// "Share what you've found". Scans EFT's inventory for specific item templates, FiR or not.
    /// Reads the live inventory tree (InventoryAccess) only. Both entry points are read-only except DonateOne,
    /// which removes the one consumed item through StashConsume.Take.
    /// </summary>
    internal static class CollectibleScan
    {
        private static InventoryController GetController()
        {
            return InventoryAccess.GetController();
        }

        private static IEnumerable<Item> AllItems(InventoryController ic)
        {
            IEnumerable<Item> items = null;
            try
            {
                // Reading the inventory tree can throw while it is being rebuilt; any failure is
                // treated as an empty inventory rather than aborting the scan.
                items = ic?.Inventory?.AllRealPlayerItems;
            }
            catch
            {
            }

            return items ?? Enumerable.Empty<Item>();
        }

        private static bool Addressable(Item it)
        {
            try
            {
                // An item with no current address is not placed in any container, so it cannot be
                // removed and is never offered.
                return it?.CurrentAddress != null;
            }
            catch
            {
                return false;
            }
        }

        private static bool FoundInRaid(Item it)
        {
            try
            {
                // A throwing getter counts as not found in raid, so a FiR requirement then skips
                // the item.
                return it.MarkedAsSpawnedInSession;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Which of the wanted template ids the live inventory can donate RIGHT NOW (addressable, and FiR when
        /// requireFir). Returns null when no controller exists - the caller then keeps the last known
        /// set instead of zeroing it.
        /// </summary>
        public static HashSet<string> Available(ICollection<string> templateIds, bool requireFir)
        {
            HashSet<string> found = new HashSet<string>();
            // No ids wanted means an empty set, not null, so the caller does not mistake it for a
            // missing controller.
            if (templateIds == null || templateIds.Count == 0)
            {
                return found;
            }

            // Copied into a HashSet so the per-item Contains check is constant time, whatever
            // collection the caller passed.
            HashSet<string> want = new HashSet<string>(templateIds);

            InventoryController ic = GetController();
            if (ic == null)
            {
                // Null, not empty, tells the caller the inventory was unreadable, as opposed to
                // holding none of the wanted items.
                return null;
            }

            try
            {
                foreach (Item it in AllItems(ic))
                {
                    if (it == null || !Addressable(it))
                    {
                        continue;
                    }

                    string tpl;
                    try
                    {
                        // A template id that throws skips only this item; the rest of the scan
                        // continues.
                        tpl = it.StringTemplateId;
                    }
                    catch
                    {
                        continue;
                    }

                    if (tpl == null || !want.Contains(tpl))
                    {
                        continue;
                    }

                    if (requireFir && !FoundInRaid(it))
                    {
                        continue;
                    }

                    // The set holds template ids, not counts, so several stacks of one template
                    // add a single entry.
                    found.Add(tpl);
                }
            }
            catch (Exception e)
            {
                // A failure mid-scan keeps whatever was found up to that point instead of
                // discarding it.
                Plugin.Log?.LogWarning(
                    "[WeekendDrops] Collection: scan failed: " + e.Message);
            }

            return found;
        }

        /// <summary>
        /// Donate ONE unit of templateId via StashConsume.Take. done(true) only when a unit was actually consumed -
        /// no matching addressable (and FiR) item means done(false), so nothing is recorded server-side.
        /// </summary>
        public static IEnumerator DonateOne(string templateId, bool requireFir, Action<bool> done)
        {
            InventoryController ic = GetController();
            if (ic == null || string.IsNullOrEmpty(templateId))
            {
                done?.Invoke(false);
                yield break;
            }

            Item found = null;
            try
            {
                // Only the first matching item is taken; one unit is all this method consumes.
                foreach (Item it in AllItems(ic))
                {
                    if (it == null || !Addressable(it))
                    {
                        continue;
                    }

                    string tpl;
                    try
                    {
                        tpl = it.StringTemplateId;
                    }
                    catch
                    {
                        continue;
                    }

                    if (tpl != templateId)
                    {
                        continue;
                    }

                    if (requireFir && !FoundInRaid(it))
                    {
                        continue;
                    }

                    found = it;
                    break;
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Collection: donate scan failed: " + e.Message);
            }

            // With no matching item, done(false) is reported before anything is submitted.
            if (found == null)
            {
                done?.Invoke(false);
                yield break;
            }

            // Submit the unit, read back what actually went through
            int taken = 0;
            yield return StashConsume.Take(ic, new List<Item> { found }, 1, n => taken = n);
            // Success is decided by what Take reports back, not by the scan having found an item.
            done?.Invoke(taken >= 1);
        }
    }
}
