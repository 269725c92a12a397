using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using EFT;
using EFT.InventoryLogic;
using EFT.UI;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Finds the player inventory used by the bank and the crafting bench.
    ///
    /// The controller is read from the InventoryScreen when one exists in the scene, and
    /// from ItemUiContext otherwise. Both fields are located by reflection.
    /// </summary>
    internal static class InventoryAccess
    {
        /// <summary>
        /// Resolved once at type load; a null result stays null for the session, and SafeGet then
        /// returns null for this path.
        /// </summary>
        private static readonly FieldInfo FiScreenCtrl = FindController(typeof(InventoryScreen));

        private static readonly FieldInfo FiUiInvCtrl = FindController(typeof(ItemUiContext));

        /// <summary>
        /// Both Public and NonPublic are needed because the controller fields are not expected to
        /// be public.
        /// </summary>
        private const BindingFlags Inst = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private static InventoryScreen _screen;
        private static float _nextScan;
        private const float RescanCooldown = 2f;

        /// <summary>
        /// Tries the known field names first, then falls back to the first field declared as
        /// InventoryController, so a renamed field still resolves. When no field is found the
        /// failure is logged and null is returned.
        /// </summary>
        private static FieldInfo FindController(System.Type owner)
        {
            FieldInfo c = owner.GetField("_inventoryController", Inst)
                       ?? owner.GetField("inventoryController_0", Inst)
                       ?? owner.GetFields(Inst)
                               .FirstOrDefault(f => f.FieldType == typeof(InventoryController));
            if (c == null)
                Plugin.Log?.LogError(
                    "[WeekendDrops] No InventoryController field on " + owner.Name +
                    "; GP deposit and barter will not see the stash.");
            return c;
        }

        public static InventoryController GetController()
        {
            // A cached screen that Unity has destroyed compares equal to null, so a scene change
            // triggers a fresh scan once the cooldown allows.
            if (_screen == null && Time.unscaledTime >= _nextScan)
            {
                _screen = Object.FindObjectOfType<InventoryScreen>(true);
                // Miss cooldown: the scan walks the whole scene hierarchy, so it is not
                // repeated every call while the screen does not exist yet.
                if (_screen == null) _nextScan = Time.unscaledTime + RescanCooldown;
            }

            if (_screen != null)
            {
                // The screen can exist before its controller is assigned; a null here falls
                // through to ItemUiContext instead of returning null.
                InventoryController c = SafeGet(FiScreenCtrl, _screen);
                if (c != null) return c;
            }

            ItemUiContext ctx = ItemUiContext.Instance;
            return ctx != null ? SafeGet(FiUiInvCtrl, ctx) : null;
        }

        private static InventoryController SafeGet(FieldInfo fi, object target)
        {
            try { return fi?.GetValue(target) as InventoryController; }
            catch { return null; }
        }
    }
}
