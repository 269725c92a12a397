using EFT.UI;
using WeekendDropsUI.Models;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// The Weekend Drops tab on the game's inventory screen: it opens the panel and shows how many
    /// rewards wait to be claimed.
    /// </summary>
    public static class InventoryTabInjector
    {
        private static InventoryTab _tab;
        private static WeekendStateDto _state;
        private static int _claimable;

        /// <summary>Adds the tab to the screen once; later calls only refresh its label.</summary>
        public static void Inject(InventoryScreen screen)
        {
            if (screen == null) return;
            if (_tab == null)
            {
                _tab = new InventoryTab(Label());
                _tab.Clicked += Plugin.TogglePanel;
            }
            if (!screen.Tabs.Contains(_tab)) screen.Tabs.Add(_tab);
            _tab.Label = Label();
        }

        public static void UpdateState(WeekendStateDto state)
        {
            _state = state;
            if (_tab != null) _tab.Label = Label();
        }

        public static void SetClaimable(int count)
        {
            _claimable = count;
            if (_tab != null) _tab.Label = Label();
        }

        // The panel's title, whether the weekend is live, and the rewards waiting.
        private static string Label()
        {
            var label = Loc.T("ui.title");
            if (_state != null && _state.IsWeekendActive) label += " · " + Loc.T("ui.weekendLive");
            if (_claimable > 0) label += " (" + _claimable + ")";
            return label;
        }
    }
}
