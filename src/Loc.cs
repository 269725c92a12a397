using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EFT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WeekendDropsUI
{
    public static class Loc
    {
        public const string FallbackLanguage = "en";

        // Language override: "fr", "auto", or "" (== auto).
        public static string Override = "auto";

        private static string _language;
        private static Dictionary<string, string> _active = new Dictionary<string, string>();
        private static Dictionary<string, string> _fallback = new Dictionary<string, string>();
        /// <summary>
        /// Case-insensitive, so "ZH-CN" and "zh-cn" both map to "ch".
        /// </summary>
        private static readonly Dictionary<string, string> Aliases =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // SPT server language codes vs game client codes.
                { "de", "ge" },
                { "zh", "ch" }, { "zh-cn", "ch" }, { "cn", "ch" },
                { "ja", "jp" },
                { "ko", "kr" },
                { "cs", "cz" },
                { "pt", "po" },
                { "tr", "tu" },
                { "es-mx", "es-mx" },
            };

        private static bool _loaded;
        private static bool _fallbackLoaded;
        private static float _nextResolveAttempt;
        private static readonly Dictionary<string, JObject> _localeMeta = new Dictionary<string, JObject>();

        // Translator credit from the active locale's _meta; null on the English fallback.
        public static string Credit
        {
            // The English file's _meta is never offered as credit, even when English is chosen on
            // purpose.
            get { return IsFallback ? null : Meta("credit"); }
        }
        public static string LanguageName
        {
            get { return Meta("name"); }
        }
        public static bool IsFallback { get { return (_language ?? FallbackLanguage) == FallbackLanguage; } }

        // ------------------------------------------------------------------
        // Lookups
        // ------------------------------------------------------------------

        /// <summary>Current language code, e.g. "en". Resolves on first use.</summary>
        public static string Language { get { EnsureLoaded(); return _language ?? FallbackLanguage; } }

        /// <summary>
        /// Translate a key. Falls back to English, then to the raw key, which is
        /// visibly wrong enough to be caught.
        /// </summary>
        public static string T(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;

            EnsureLoaded();

            string s;
            // Empty translations count as missing, so a blank entry in a locale file falls through
            // to English.
            if (_active.TryGetValue(key, out s) && !string.IsNullOrEmpty(s)) return s;
            if (_fallback.TryGetValue(key, out s) && !string.IsNullOrEmpty(s)) return s;
            return key;
        }

        /// <summary>
        /// Translate and substitute {0}, {1}, ... via String.Format. The format
        /// placeholders are part of the string, so translators get correct word
        /// order in their language.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            string fmt = T(key);
            // Without args the string is returned unformatted, so literal braces in it stay as
            // they are.
            if (args == null || args.Length == 0) return fmt;
            try
            {
                return string.Format(fmt, args);
            }
            catch (System.FormatException)
            {
                // Try English for a malformed translation of the same key.
                string en;
                if (_fallback.TryGetValue(key, out en))
                {
                    // Only a FormatException is caught; it is thrown for bad placeholders or for
                    // an index beyond the args given.
                    try { return string.Format(en, args); } catch (System.FormatException) { }
                }
                return fmt;
            }
        }

        /// <summary>
        /// Server text provides the fallback, so a feature can switch to keyed while
        /// locales/&lt;lang&gt;.json is still incomplete without showing raw keys.
        /// </summary>
        public static string Or(string key, string serverText)
        {
            if (string.IsNullOrEmpty(key)) return serverText;
            EnsureLoaded();

            string s;
            if (_active.TryGetValue(key, out s) && !string.IsNullOrEmpty(s)) return s;
            // English is used only when the server sent no text; otherwise server text wins over
            // English.
            if (string.IsNullOrEmpty(serverText) && _fallback.TryGetValue(key, out s)) return s;
            return serverText;
        }

        public static bool Has(string key)
        {
            EnsureLoaded();
            // True even when the stored value is empty, unlike T, which treats empty as missing.
            return _active.ContainsKey(key) || _fallback.ContainsKey(key);
        }

        /// <summary>
        /// Label style using the active locale's font, or the skin's own label style
        /// when no locale font is set.
        /// </summary>
        public static GUIStyle SkinLabel()
        {
            Font f = Font;
            if (f == null) return GUI.skin.label;
            // Styles are rebuilt when the font changes, since Invalidate may install a different
            // locale font.
            if (_skinLabel == null || _skinLabel.font != f)
                _skinLabel = new GUIStyle(GUI.skin.label) { font = f };
            return _skinLabel;
        }

        public static GUIStyle SkinButton()
        {
            Font f = Font;
            if (f == null) return GUI.skin.button;
            if (_skinButton == null || _skinButton.font != f)
                _skinButton = new GUIStyle(GUI.skin.button) { font = f };
            return _skinButton;
        }

        // Dynamic OS font for the active locale, or null when the locale names none.
        // Resolved once per language.
        private static Font _font;
        private static bool _fontResolved;
        private static GUIStyle _skinLabel, _skinButton;

        public static Font Font
        {
            // Reading the font loads the language, so a style asks for it only after the locale is
            // resolved.
            get { EnsureLoaded(); return _font; }
        }

        /// <summary>Force a re-read on next access (called after saving the language).</summary>
        public static void Invalidate()
        {
            _loaded = false;
            _fallbackLoaded = false;
            _language = null;
            _fontResolved = false;
            _font = null;
            _skinButton = null;
            _skinLabel = null;
            // Resetting the throttle lets the next lookup retry the game language at once.
            _nextResolveAttempt = 0f;
        }

        private static void EnsureLoaded()
        {
            // Once loaded, nothing reloads until Invalidate, even if the game's language setting
            // changes.
            if (_loaded) return;

            string lang = ResolveLanguage();
            if (lang == null)
            {
                // Game not at main menu yet. Use fallback for now, retry resolution
                // periodically so a late load picks up the real setting.
                if (!_fallbackLoaded)
                {
                    // Set before loading, so a missing en.json is warned about once, not on every
                    // call.
                    _fallbackLoaded = true;
                    if (!LoadInto(FallbackLanguage, _fallback))
                        Plugin.Log?.LogWarning("[WeekendDrops] locales/en.json missing - UI will show raw keys");
                }
                return;
            }

            _language = lang;
            // New dictionaries rather than Clear, because the fallback may already hold entries
            // from the pre-menu load.
            _fallback = new Dictionary<string, string>();
            _active = new Dictionary<string, string>();

            LoadInto(FallbackLanguage, _fallback);

            if (!string.Equals(lang, FallbackLanguage, StringComparison.OrdinalIgnoreCase))
            {
                if (!LoadInto(lang, _active))
                    Plugin.Log?.LogInfo("[WeekendDrops] No locale file for '" + lang + "', using English");
            }

            // Called after LoadInto so the _meta of the chosen language is already stored.
            ResolveFont();
            _loaded = true;
            Plugin.Log?.LogInfo($"[WeekendDrops] Language '{_language}' ({_active.Count} translated, {_fallback.Count} English keys)");
        }

        private static void ResolveFont()
        {
            if (_fontResolved) return;
            _fontResolved = true;
            _font = null;
            JObject meta;
            // The fallback language has _meta only if en.json provides one; otherwise no font is
            // set.
            if (!_localeMeta.TryGetValue(_language ?? "", out meta) || meta == null) return;
            string spec = (string)meta["font"];
            if (string.IsNullOrEmpty(spec)) return;

            string[] names = spec.Split(',');
            for (int i = 0; i < names.Length; i++) names[i] = names[i].Trim();
            try
            {
                // Several comma-separated names let the OS pick the first installed font; 16 is
                // the base size.
                Font f = Font.CreateDynamicFontFromOSFont(names, 16);
                if (f != null)
                {
                    _font = f;
                    // Kept across scene loads, since the font is held for the whole session.
                    UnityEngine.Object.DontDestroyOnLoad(f);
                }
                else Plugin.Log?.LogWarning("[WeekendDrops] Locale font '" + spec + "' not installed, glyphs may not render");
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Locale font '" + spec + "' failed: " + e.Message);
            }
        }

        // ------------------------------------------------------------------
        // Resolution
        // ------------------------------------------------------------------

        /// <summary>
        /// Override if set, else the game's own language, else English. Returns null
        /// when the game's language is not readable yet, so the caller leaves the
        /// loaded flag false and retries later.
        /// </summary>
        private static string ResolveLanguage()
        {
            if (!string.IsNullOrEmpty(Override) &&
                !string.Equals(Override, "auto", StringComparison.OrdinalIgnoreCase))
            {
                // An explicit override skips the game lookup and its throttle entirely.
                return Normalize(Override);
            }

            // Throttle lookups while the game's language is not readable yet.
            if (Time.unscaledTime < _nextResolveAttempt) return null;
            // At most one reflection lookup per second while the game language is unavailable.
            _nextResolveAttempt = Time.unscaledTime + 1f;

            string raw = GameLanguage();
            if (raw != null) return Normalize(raw);
            return null;
        }

        private static string Normalize(string code)
        {
            if (string.IsNullOrEmpty(code)) return FallbackLanguage;
            code = code.Trim().ToLowerInvariant();

            string aliased;
            if (Aliases.TryGetValue(code, out aliased)) return aliased;
            return code;
        }

        /// <summary>
        /// Finds the LocalizationManager's static accessor by return type, then the
        /// string property that holds the language by matching its value against the
        /// dictionary of available cultures.
        /// </summary>
        private static string GameLanguage()
        {
            try
            {
                Type mgrType = typeof(Player).Assembly.GetType("LocalizationManager");
                if (mgrType == null) return null;

                object mgr = null;
                foreach (PropertyInfo p in mgrType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    // The first static property returning the manager type is taken as its
                    // instance accessor.
                    if (p.PropertyType == mgrType) { mgr = p.GetValue(null); break; }
                }
                if (mgr == null) return null;

                // Cultures the game will actually accept, e.g. ch/cz/fr/ge/...
                HashSet<string> known = FindDictionary(mgrType, mgr);

                foreach (PropertyInfo p in mgrType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (p.PropertyType != typeof(string)) continue;
                    if (p.GetIndexParameters().Length > 0) continue;

                    string v = p.GetValue(mgr) as string;
                    if (string.IsNullOrEmpty(v)) continue;

                    if (known != null)
                    {
                        // Only a value that is a known culture key is accepted, so other string
                        // properties are not mistaken for the language.
                        if (known.Contains(v)) return v;
                    }
                    else
                    {
                        // No dictionary found. Any non-empty string-typed
                        // property is suspect, but it is the only candidate.
                        return v;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[WeekendDrops] Game language unavailable, defaulting to English: " + e.Message);
                // An exception yields English and stops the retries, since EnsureLoaded then marks
                // itself loaded.
                return FallbackLanguage;
            }

            return null;
        }

        private static HashSet<string> FindDictionary(Type type, object instance)
        {
            try
            {
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (!typeof(System.Collections.IDictionary).IsAssignableFrom(p.PropertyType)) continue;
                    if (p.GetIndexParameters().Length > 0) continue;

                    // Static getters are called with a null target, instance getters with the
                    // manager.
                    System.Collections.IDictionary dict = p.GetValue(p.GetGetMethod(true)?.IsStatic == true ? null : instance) as System.Collections.IDictionary;
                    if (dict == null) continue;

                    var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (object k in dict.Keys)
                    {
                        string ks = k as string;
                        if (ks != null) keys.Add(ks);
                    }
                    // The first dictionary with any string keys is taken as the culture list.
                    if (keys.Count > 0) return keys;
                }
            }
            catch { }
            return null;
        }

        private static string Meta(string field)
        {
            EnsureLoaded();
            JObject meta;
            if (!_localeMeta.TryGetValue(_language ?? "", out meta) || meta == null) return null;
            string value = (string)meta[field];
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string LocalesDir()
        {
            string asm = typeof(Loc).Assembly.Location;
            return Path.Combine(Path.GetDirectoryName(asm) ?? ".", "locales");
        }

        /// <summary>
        /// Skips "_"-prefixed metadata keys (_credit, _note, _meta) so a locale
        /// file may document itself without becoming a translatable string. The
        /// _meta object is kept separately for credit, name and font.
        /// </summary>
        private static bool LoadInto(string code, Dictionary<string, string> target)
        {
            try
            {
                string path = Path.Combine(LocalesDir(), code + ".json");
                if (!File.Exists(path)) return false;

                JObject obj = JObject.Parse(File.ReadAllText(path));
                foreach (JProperty prop in obj.Properties())
                {
                    // Names starting with an underscore are metadata, not strings to translate.
                    if (prop.Name.StartsWith("_")) continue;
                    // Non-string values such as nested objects or numbers are ignored.
                    if (prop.Value.Type != JTokenType.String) continue;
                    target[prop.Name] = (string)prop.Value;
                }
                // Stored even when _meta is absent, overwriting older meta for this code with
                // null.
                _localeMeta[code] = obj["_meta"] as JObject;
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning($"[WeekendDrops] Locale '{code}' failed to load: {e.Message}");
                return false;
            }
        }
    }
}
