using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EFT;
using EFT.InventoryLogic;
using UnityEngine;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Counting and submitting the coins (GP Coin, Tarcoin) that the deposit screen turns into GP.
    /// </summary>
    internal static class GpDeposit
    {
        public const string GpCoinTpl = "5d235b4d86f7742e017bc88a";
        public const string TarcoinTpl = "69dd0de23dfe95d9e70b5ebb";

        private static InventoryController GetController()
        {
            return InventoryAccess.GetController();
        }

        private static bool IsCoin(Item it, string tpl)
        {
            try
            {
                return it != null && it.StringTemplateId == tpl;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unique coin ITEMS whose stacks are addressable (CurrentAddress non-null); unaddressable stacks
        /// can't be removed. We collect the items themselves (not counts) so Take can submit them
        /// per item and never let one failure abort the rest.
        /// </summary>
        private static Dictionary<string, Item> CollectCoins(InventoryController ic, string tpl, out string diag)
        {
            // Keyed by item id so the same stack seen twice is counted and submitted only once.
            var found = new Dictionary<string, Item>();
            if (ic == null)
            {
                diag = "no-controller";
                return found;
            }

            Inventory inv = null;
            try
            {
                inv = ic.Inventory;
            }
            catch
            {
            }

            // Source 1: live player tree. Source 2 (only if the live tree found nothing addressable) is
            // the stash provider.
            string src = "real";
            int noAddr = 0;
            Scan(SafeRealItems(inv), tpl, found, ref noAddr);
            // The stash provider is used only when the live tree found no addressable coin; the
            // two sources are never merged, so no stack is counted from both.
            if (found.Count == 0)
            {
                src = "stash";
                // Reset so the diagnostics describe the stash pass alone.
                noAddr = 0;
                Scan(SafeStashItems(inv), tpl, found, ref noAddr);
            }

            // Coins are summed by stack size, e.g. stacks of 3 and 5 give 8.
            int total = found.Values.Sum(i => i.StackObjectsCount);
            diag = $"ctrl=ok src={src} noAddr={noAddr} -> {found.Count} stack(s), {total} coins";
            return found;
        }

        /// <summary>AllRealPlayerItems without the throw.</summary>
        private static IEnumerable<Item> SafeRealItems(Inventory inv)
        {
            try
            {
                return inv?.AllRealPlayerItems;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>All visible items of the stash provider, without the throw.</summary>
        private static IEnumerable<Item> SafeStashItems(Inventory inv)
        {
            try
            {
                return inv != null ? inv.Stash?.GetAllVisibleItems() : null;
            }
            catch
            {
                return null;
            }
        }

        private static void Scan(IEnumerable<Item> items, string tpl, Dictionary<string, Item> found, ref int noAddr)
        {
            if (items == null) return;
            try
            {
                foreach (var it in items)
                {
                    // A throw from the item enumerator ends the scan and logs it, keeping the
                    // coins found before it.
                    if (!IsCoin(it, tpl)) continue;
                    bool addressable;
                    try { addressable = it.CurrentAddress != null; } catch { addressable = false; }
                    if (!addressable)
                    {
                        noAddr++;
                        continue;
                    }

                    if (!found.ContainsKey(it.Id)) found[it.Id] = it;
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Deposit scan failed: " + e.Message);
            }
        }

        /// <summary>
        /// Returns 0 when the inventory is unreadable; use TryCountCoins to tell that apart from
        /// truly holding none.
        /// </summary>
        public static int CountCoins() => Count(GpCoinTpl);
        public static int CountTarcoins() => Count(TarcoinTpl);

        private static int Count(string tpl)
        {
            string diag;
            return CollectCoins(GetController(), tpl, out diag).Values.Sum(i => i.StackObjectsCount);
        }

        /// <summary>
        /// Non-throwing variant. Returns false (and count=0) when the inventory isn't accessible -
        /// the caller can then keep its cached count instead of flashing 0.
        /// </summary>
        public static bool TryCountCoins(out int count) => TryCount(GpCoinTpl, out count);
        public static bool TryCountTarcoins(out int count) => TryCount(TarcoinTpl, out count);

        private static bool TryCount(string tpl, out int count)
        {
            count = 0;
            InventoryController ic = GetController();
            if (ic == null) return false;
            Inventory inv = null;
            try
            {
                inv = ic.Inventory;
            }
            catch
            {
            }

            if (inv == null) return false;

            // If both sources are unavailable, return false so the caller can substitute the cached count.
            if (SafeRealItems(inv) == null && SafeStashItems(inv) == null) return false;
            string diag;
            count = CollectCoins(ic, tpl, out diag).Values.Sum(i => i.StackObjectsCount);
            return true;
        }

        /// <summary>Unique coin ITEMS (deduplicated by item id).</summary>
        private static List<Item> Stacks(InventoryController ic, string tpl)
        {
            string diag;
            return CollectCoins(ic, tpl, out diag).Values.ToList();
        }

        /// <summary>Submit `target` GP coins for a deposit. This removes the stash items it submits.</summary>
        public static IEnumerator DepositCoins(int target, Action<int> removed = null)
        {
            return Deposit(GpCoinTpl, target, removed);
        }
        /// <summary>Submit `target` Tarcoins for a deposit, the same way.</summary>
        public static IEnumerator DepositTarcoins(int target, Action<int> removed = null)
        {
            return Deposit(TarcoinTpl, target, removed);
        }

        private static IEnumerator Deposit(string tpl, int target, Action<int> removed)
        {
            InventoryController ic = GetController();
            List<Item> stacks = ic == null ? new List<Item>() : Stacks(ic, tpl);
            int have = stacks.Sum(s => s.StackObjectsCount);
            // The target is clamped to 0..have, e.g. asking for 10 while holding 8 submits 8.
            if (target < 0) target = 0;
            if (target > have) target = have;
            // With nothing to submit the callback still fires with 0, so the caller is never left
            // waiting.
            if (target == 0)
            {
                removed?.Invoke(0);
                yield break;
            }

            // All stacks are passed and Take decides how many units to pull from each up to the
            // target; removed reports the actual number taken.
            yield return StashConsume.Take(ic, stacks, target, removed);
        }
    }
}
