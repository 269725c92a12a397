/*
 * Overwrites server-supplied text in place with client locale strings after deserialisation. Each
 * field goes through Loc.Or, so an active-locale entry wins, otherwise the server's text is kept,
 * and the English entry is used only when the server sent nothing. The three Apply overloads skip
 * a null state, null lists and null entries.
 */
using WeekendDropsUI.Models;

namespace WeekendDropsUI
{
    // Applies client translations over server state after deserialisation.
    // Server text is the fallback.
    public static class LocContent
    {
        public static void Apply(WeekendStateDto state)
        {
            if (state == null || state.Challenges == null) return;
            foreach (var c in state.Challenges)
            {
                if (c == null) continue;
                // Weekend and daily challenges share the "challenge." prefix, so one translation
                // covers an id in either state.
                c.Description = Loc.Or("challenge." + c.Id, c.Description);
            }
        }

        public static void Apply(DailyStateDto state)
        {
            if (state == null) return;
            if (state.Challenges != null)
                foreach (var c in state.Challenges)
                {
                    if (c == null) continue;
                    c.Description = Loc.Or("challenge." + c.Id, c.Description);
                }
            if (state.ShopItems != null)
                foreach (var s in state.ShopItems)
                {
                    if (s == null) continue;
                    // Shop items take ".name" and ".desc" suffixes after the id, each translated
                    // and falling back independently.
                    s.Name = Loc.Or("shop." + s.Id + ".name", s.Name);
                    s.Description = Loc.Or("shop." + s.Id + ".desc", s.Description);
                }
        }

        public static void Apply(ContractsStateDto state)
        {
            if (state == null || state.Contracts == null) return;
            foreach (var c in state.Contracts)
            {
                if (c == null) continue;
                // All six contract fields share the id prefix and differ only by suffix, so a
                // locale may translate some fields and leave the rest to the server.
                string k = "contract." + c.Id;
                c.Name = Loc.Or(k + ".name", c.Name);
                c.Description = Loc.Or(k + ".desc", c.Description);
                c.ObjectiveText = Loc.Or(k + ".objective", c.ObjectiveText);
                c.Flavor = Loc.Or(k + ".flavor", c.Flavor);
                c.Dialog = Loc.Or(k + ".dialog", c.Dialog);
                c.DialogSpeaker = Loc.Or(k + ".speaker", c.DialogSpeaker);
            }
        }
    }
}
