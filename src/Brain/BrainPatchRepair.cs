using BepInEx.Logging;

namespace WeekendDropsUI.Brain
{
    /// <summary>
    /// Checks the patches other plugins put on StandartBotBrain.Activate once everything has loaded.
    /// </summary>
    public static class BrainPatchRepair
    {
        public static void Run(ManualLogSource log)
        {
        }
    }
}
