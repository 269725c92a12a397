// Stand-in for the game's inventory (Assembly-CSharp): items and stacks, the stash grid, the player's
// inventory, its controller running remove and split transactions, the item factory and item icons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Diz.LanguageExtensions;
using UnityEngine;

namespace EFT.InventoryLogic
{
    /// <summary>
    /// Imitates an inventory where removals and splits are planned first and applied later.
    /// ItemManipulator checks the item and the target, then returns an OperationResult that holds
    /// either an error or a closure. Only InventoryController.TryRunNetworkTransaction runs that
    /// closure, right away, and returns a task that is already completed. An item sits either in a
    /// StashGrid, which holds one item per cell and fills the first free cell row by row, or in an
    /// equipment slot. CurrentAddress is set by Place, Take and Equip, and Contains and Remove go
    /// by it. A split takes count off the source stack and places a new item of the same template
    /// in the given free cell, so count must lie strictly between zero and the stack size.
    /// </summary>
    public class Item
    {
        private static int _nextId;

        public string Id { get; } = (++_nextId).ToString("x24");
        public string StringTemplateId { get; }
        public MongoID TemplateId => (MongoID)StringTemplateId;
        public int StackObjectsCount { get; set; } = 1;
        public bool MarkedAsSpawnedInSession { get; set; }
        public ItemAddress CurrentAddress { get; internal set; }

        public Item(string templateId, int count = 1)
        {
            StringTemplateId = templateId;
            StackObjectsCount = count;
        }

        public string ShortName => TemplateId.LocalizedShortName();
        public override string ToString() => $"{ShortName} x{StackObjectsCount}";
    }

    /// <summary>A firearm: its class ("assaultRifle", "pistol" ...) and what is mounted on it.</summary>
    public class Weapon : Item
    {
        public string WeapClass { get; set; }
        public bool HasSuppressor { get; set; }
        public bool HasOptic { get; set; }

        public Weapon(string templateId, string weapClass) : base(templateId) { WeapClass = weapClass; }
    }

    /// <summary>Where an item sits: a cell of a grid, or an equipment slot.</summary>
    public class ItemAddress
    {
        public StashGrid Grid { get; }
        public int X { get; }
        public int Y { get; }
        public string Slot { get; }

        public ItemAddress(StashGrid grid, int x, int y) { Grid = grid; X = x; Y = y; }
        public ItemAddress(string slot) { Slot = slot; }
    }

    /// <summary>A grid of one-cell items.</summary>
    public class StashGrid
    {
        private readonly Item[,] _cells;

        public int Width { get; }
        public int Height { get; }

        public StashGrid(int width, int height)
        {
            Width = width;
            Height = height;
            _cells = new Item[width, height];
        }

        public IEnumerable<Item> Items
        {
            get
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        if (_cells[x, y] != null) yield return _cells[x, y];
            }
        }

        /// <summary>The first free cell, or null when the grid is full.</summary>
        public ItemAddress FindLocationForItem(Item item)
        {
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    if (_cells[x, y] == null) return new ItemAddress(this, x, y);
            return null;
        }

        public bool Place(Item item, ItemAddress at)
        {
            if (at == null || at.Grid != this || _cells[at.X, at.Y] != null) return false;
            _cells[at.X, at.Y] = item;
            item.CurrentAddress = at;
            return true;
        }

        public bool Add(Item item) => Place(item, FindLocationForItem(item));

        internal void Take(Item item)
        {
            var a = item.CurrentAddress;
            if (a?.Grid == this && _cells[a.X, a.Y] == item) _cells[a.X, a.Y] = null;
            item.CurrentAddress = null;
        }
    }

    public class StashItem : Item
    {
        public StashGrid Grid { get; } = new StashGrid(10, 30);

        public StashItem() : base("stash") { }

        public IEnumerable<Item> GetAllVisibleItems() => Grid.Items;
    }

    public class Inventory
    {
        public StashItem Stash { get; } = new StashItem();

        /// <summary>What the player wears and carries, by slot.</summary>
        public Dictionary<string, Item> Equipment { get; } = new Dictionary<string, Item>();

        public IEnumerable<Item> AllRealPlayerItems => Equipment.Values.Concat(Stash.Grid.Items).ToList();

        public void Equip(string slot, Item item)
        {
            Equipment[slot] = item;
            item.CurrentAddress = new ItemAddress(slot);
        }

        internal bool Contains(Item item) => item?.CurrentAddress != null && AllRealPlayerItems.Contains(item);

        internal void Remove(Item item)
        {
            if (item.CurrentAddress?.Grid != null) item.CurrentAddress.Grid.Take(item);
            else if (item.CurrentAddress?.Slot != null)
            {
                Equipment.Remove(item.CurrentAddress.Slot);
                item.CurrentAddress = null;
            }
        }
    }

    public class RemoveResult
    {
        public Item Item { get; internal set; }
    }

    public class SplitResult
    {
        public Item Source { get; internal set; }
        public Item Created { get; internal set; }
    }

    /// <summary>An operation planned against the inventory; it changes nothing until the controller runs it.</summary>
    public class OperationResult<T> : IResult where T : class
    {
        internal Func<T> Apply;

        public T Value { get; private set; }
        public bool Succeeded => Error == null;
        public bool Succeed => Succeeded;
        public string Error { get; }

        internal OperationResult(Func<T> apply) { Apply = apply; }
        internal OperationResult(string error) { Error = error; }

        internal IResult Run()
        {
            Value = Apply();
            return this;
        }
    }

    public static class ItemManipulator
    {
        public static OperationResult<RemoveResult> Remove(Item item, InventoryController controller, bool simulate)
        {
            if (item == null || controller == null || !controller.Inventory.Contains(item))
                return new OperationResult<RemoveResult>("item is not in the inventory");
            return new OperationResult<RemoveResult>(() =>
            {
                controller.Inventory.Remove(item);
                return new RemoveResult { Item = item };
            });
        }

        public static OperationResult<SplitResult> SplitExact(Item item, int count, ItemAddress to, InventoryController from, InventoryController toController, bool simulate)
        {
            if (item == null || from == null || !from.Inventory.Contains(item))
                return new OperationResult<SplitResult>("item is not in the inventory");
            if (count <= 0 || count >= item.StackObjectsCount)
                return new OperationResult<SplitResult>($"cannot split {count} off a stack of {item.StackObjectsCount}");
            if (to?.Grid == null || to.Grid.Items.Any(i => i.CurrentAddress.X == to.X && i.CurrentAddress.Y == to.Y))
                return new OperationResult<SplitResult>("no free cell");
            return new OperationResult<SplitResult>(() =>
            {
                var created = new Item(item.StringTemplateId, count) { MarkedAsSpawnedInSession = item.MarkedAsSpawnedInSession };
                item.StackObjectsCount -= count;
                to.Grid.Place(created, to);
                return new SplitResult { Source = item, Created = created };
            });
        }
    }

    public class InventoryController
    {
        public Inventory Inventory { get; }

        public InventoryController(Inventory inventory) { Inventory = inventory; }

        /// <summary>Runs a planned operation; the task ends when the change is made.</summary>
        public Task<IResult> TryRunNetworkTransaction<T>(OperationResult<T> operation) where T : class
        {
            if (operation == null || !operation.Succeeded) return Task.FromResult<IResult>(operation);
            return Task.FromResult(operation.Run());
        }
    }
}

namespace EFT
{
    using EFT.InventoryLogic;

    public class ItemFactory
    {
        /// <summary>A fresh item of a template the game knows, or null.</summary>
        public Item GetPresetItem(string templateId) => ItemNames.Table.ContainsKey(templateId ?? "") ? new Item(templateId) : null;
    }
}

namespace EFT.UI.DragAndDrop
{
    using EFT.InventoryLogic;

    public static class ItemViewFactory
    {
        /// <summary>The item's icon: a blank placeholder image named after its template.</summary>
        public static Task<Sprite> GetItemSpriteAsync(Item item, int scale)
        {
            var tex = new Texture2D(64, 64) { name = "icon:" + item.StringTemplateId };
            return Task.FromResult(Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)));
        }
    }
}
