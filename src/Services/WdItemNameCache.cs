using System;
using System.Collections.Generic;
using EFT;
using EFT.InventoryLogic;

namespace WeekendDropsUI.Services
{
    /// <summary>
    /// Resolves a shop template id to its display name, short name first.
    /// Results are cached per template id.
    /// </summary>
    internal static class WdItemNameCache
    {
        private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        /// <summary>
        /// Localized short name for a template id, falling back to the full name, or "" if
        /// the lookup fails.
        /// </summary>
        public static string Get(string templateId)
        {
            if (string.IsNullOrEmpty(templateId)) return "";
            // Misses are cached as "" too, so a failed lookup is not repeated for that id.
            if (_cache.TryGetValue(templateId, out string cached)) return cached;
            string name = "";
            try
            {
                var mongo = (MongoID)templateId;
                name = mongo.LocalizedShortName();
                // A lookup that returns the id itself has no translation, so the full name is
                // tried next.
                if (string.IsNullOrEmpty(name) || name == templateId)
                    name = mongo.LocalizedName();
                if (name == templateId) name = "";
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Name lookup failed for " + templateId + ": " + e.Message);
            }
            // Results stay cached for the session; a language change does not clear them.
            _cache[templateId] = name;
            return name;
        }
    }
}
