using BepInEx.Bootstrap;
using BepInEx.Logging;
using EFT;
using HarmonyLib;

namespace WeekendDropsUI.Brain
{
    /// <summary>
    /// Checks the patches other plugins put on StandartBotBrain.Activate once everything has loaded.
    /// </summary>
    public static class BrainPatchRepair
    {
        private const string BigBrainGuid = "xyz.drakia.bigbrain";

        /// <summary>
        /// Puts BigBrain's patch on StandartBotBrain.Activate back when a plug-in unpatched the method after
        /// BigBrain loaded (an unpatch without an owner strips every owner's patches); without it no brain gets
        /// the custom layers. Nothing to do without BigBrain or with its patch in place.
        /// </summary>
        public static void Run(ManualLogSource log)
        {
            if (!Chainloader.PluginInfos.TryGetValue(BigBrainGuid, out var bigBrain) || bigBrain.Instance == null) return;
            var activate = AccessTools.Method(typeof(StandartBotBrain), nameof(StandartBotBrain.Activate));
            var owners = Harmony.GetPatchInfo(activate)?.Owners;
            if (owners != null && owners.Contains(BigBrainGuid)) return;

            // BigBrain's own patch classes for the method, applied again under its id.
            var harmony = new Harmony(BigBrainGuid);
            int restored = 0;
            foreach (var type in AccessTools.GetTypesFromAssembly(bigBrain.Instance.GetType().Assembly))
            {
                var target = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromType(type));
                if (target.declaringType != typeof(StandartBotBrain) || target.methodName != activate.Name) continue;
                harmony.CreateClassProcessor(type).Patch();
                restored++;
            }
            log.LogWarning($"[WeekendDrops] StandartBotBrain.Activate had lost BigBrain's patch; restored {restored}");
        }
    }
}
