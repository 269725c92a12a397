// Stand-in for the Fika co-op plug-in: it is listed under its GUID, and FikaBackendUtils tells which side
// of a co-op raid this game is on. The host (or a test) sets the flags before the plug-in loads.
using BepInEx;

namespace Fika.Core
{
    [BepInPlugin("com.fika.core", "Fika.Core", "1.0.0")]
    public class FikaPlugin : BaseUnityPlugin
    {
    }
}

namespace Fika.Core.Main.Utils
{
    public static class FikaBackendUtils
    {
        /// <summary>This game is a headless client: it hosts raids for others and has no player at the screen.</summary>
        public static bool IsHeadless { get; set; }

        /// <summary>This game hosts the raid; the others join it.</summary>
        public static bool IsServer { get; set; }
    }
}
