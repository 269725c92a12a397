namespace WeekendDropsUI.Integration
{
    /// <summary>
    /// Whether the LootNET plugin is loaded; set once at startup and sent to the server with the
    /// client flags.
    /// </summary>
    public static class LootNetBridge
    {
        public static bool Active;
    }
}
