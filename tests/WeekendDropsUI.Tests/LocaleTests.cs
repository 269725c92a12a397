/*
 * Checks the English locale file against the code that reads it, and checks the language setting.
 * The first test scans every .cs file under src for Loc.T, Loc.Has and Loc.Or calls and splits out
 * their arguments with Split. It takes the key literals, or the literals assigned to a key
 * variable in the same file, and expands families built at run time through the Built table and
 * Steps. Each key must have non-empty English text whose placeholders are exactly 0..n-1 for its n
 * format arguments, and any English key no call reaches is reported as unused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using Newtonsoft.Json.Linq;
using WeekendDropsUI.Services;
using WeekendDropsUI.UI;
using Xunit;

namespace WeekendDropsUI.Tests
{
    public class LocaleTests
    {
        // Keys the code builds at run time: the literal part of the call and the values that complete it.
        private static readonly Dictionary<string, IEnumerable<string>> Built = new Dictionary<string, IEnumerable<string>>
        {
            ["ui.tut.{0}.title"] = Steps(typeof(ChallengePanel), "MainTutorialStepCount", 0),
            ["ui.tut.{0}.body"] = Steps(typeof(ChallengePanel), "MainTutorialStepCount", 0),
            ["ui.modtut.{0}.title"] = Steps(typeof(ChallengePanel), "ModifierTutorialStepCount", 0),
            ["ui.modtut.{0}.body"] = Steps(typeof(ChallengePanel), "ModifierTutorialStepCount", 0),
            ["ui.tip."] = Steps(typeof(LoadingScreenPanel), "TipCount", 1),
            ["ui.trophy.quip."] = Steps(typeof(TrophyCeremony), "QuipCount", 1),
            ["ui.record."] = typeof(RecordIds).GetFields().Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()),
            // The result codes the server answers a Night Market reveal or buy with.
            ["ui.market.err."] = new[] { "market_closed", "bad_index", "already_revealed", "not_revealed", "already_bought", "insufficient_tarcoins", "failed" },
            // Zone names fall back to the client's own table (Loc.Or), so they need no entry.
            ["ui.zone."] = new string[0],
        };

        [Fact]
        public void EveryKeyTheCodeLooksUpHasAnEnglishEntryWithItsPlaceholders()
        {
            // Walks up from the test's output folder to the folder holding WeekendDrops.sln; if
            // none is found, GetDirectoryName finally returns null and Path.Combine throws.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "WeekendDrops.sln"))) root = Path.GetDirectoryName(root);
            var en = new Dictionary<string, string>();
            foreach (JProperty p in JObject.Parse(File.ReadAllText(Path.Combine(root, "src", "locales", "en.json"))).Properties())
            {
                // Properties starting with an underscore, and values that are not strings, are
                // left out, so they are neither checked nor reported as unused.
                if (!p.Name.StartsWith("_") && p.Value.Type == JTokenType.String) en[p.Name] = (string)p.Value;
            }

            var used = new HashSet<string>();
            var problems = new List<string>();
            foreach (string file in Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories))
            {
                string code = File.ReadAllText(file);
                // Matches Loc.T(, Loc.Has( or Loc.Or( as a whole word, with the method's name in
                // group 1.
                foreach (Match call in Regex.Matches(code, @"\bLoc\.(T|Has|Or)\("))
                {
                    // Splitting starts just past the opening bracket. For example,
                    // Loc.T("ui.claimTier", 2) gives the two arguments "ui.claimTier" (quotes
                    // kept) and 2.
                    List<string> args = Split(code, call.Index + call.Length);
                    // Loc.Or shows server text when a key is missing, so only built families are checked there.
                    bool orCall = call.Groups[1].Value == "Or";
                    // For T and Has every argument after the key is a format argument, so the
                    // example above gives argCount 1; for Or, no placeholder is expected.
                    int argCount = orCall ? 0 : args.Count - 1;
                    // A lone new object[] { a, b } argument is counted by its elements, here 2, by
                    // splitting from just past its brace.
                    if (argCount == 1 && args[1].StartsWith("new object[]")) argCount = Split(args[1], args[1].IndexOf('{') + 1).Count;
                    // A key held in a variable: the literals assigned to it in the same file.
                    string keyExpr = Regex.IsMatch(args[0], @"^\w+$")
                        ? string.Join(" ", Regex.Matches(code, @"\b" + args[0] + @"\s*=\s*""[^""]*""").Select(m => m.Value))
                        : args[0];
                    // Labels each problem with the file name and a 1-based line, found by counting
                    // the newlines before the call.
                    string where = Path.GetFileName(file) + ":" + (code.Take(call.Index).Count(c => c == '\n') + 1);
                    // Every quoted literal in the key expression is tried; for a key variable this
                    // means every literal assigned to it in the file.
                    foreach (Match lit in Regex.Matches(keyExpr, @"""([^""]*)"""))
                    {
                        string key = lit.Groups[1].Value;
                        // Only keys starting with ui. are checked; other literals in the call are
                        // skipped.
                        if (!key.StartsWith("ui.")) continue;
                        IEnumerable<string> keys = new[] { key };
                        // A built family is expanded by replacing {0}, or else by appending each
                        // value. For example, ui.tip. with a TipCount of 3 starting at 1 would
                        // give ui.tip.1 to ui.tip.3.
                        if (Built.TryGetValue(key, out var values)) keys = values.Select(v => key.Contains("{0}") ? key.Replace("{0}", v) : key + v);
                        else if (key.EndsWith(".") || key.Contains("{")) { problems.Add(where + ": unknown built key " + key); continue; }
                        else if (orCall) continue;
                        foreach (string k in keys)
                        {
                            used.Add(k);
                            // A missing entry and an empty entry are both reported.
                            if (!en.TryGetValue(k, out string text) || text.Length == 0) { problems.Add(where + ": no English entry for " + k); continue; }
                            // Collects the indices of placeholders such as {0} or {1:N0}, without
                            // duplicates and in order, so "{0} of {0}" gives [0].
                            var found = Regex.Matches(text, @"\{(\d+)[^{}]*\}").Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(i => i);
                            // The indices must be exactly 0..argCount-1: text with only {1} for
                            // one argument fails, because [1] is not [0].
                            if (!found.SequenceEqual(Enumerable.Range(0, argCount)))
                                problems.Add($"{where}: {k} has placeholders [{string.Join(",", found)}] for {argCount} argument(s)");
                        }
                    }
                }
            }
            // Any English key that no call reached is reported as unused.
            problems.AddRange(en.Keys.Where(k => !used.Contains(k)).Select(k => "en.json: " + k + " is not used"));
            // Every problem is joined into a single failure message, so one run lists them all.
            Assert.True(problems.Count == 0, string.Join("\n", problems));
        }

        [Fact]
        public void LanguageSettingFallsBackToEnglishAndAutoFollowsTheGame()
        {
            using var host = new TestHost();
            var language = (ConfigEntry<string>)host.Plugin.Config.Entries.Single(e => e.Definition.Section == "UI" && e.Definition.Key == "Language");
            try
            {
                // An unknown language code is kept as Loc.Language, yet the text falls back to the
                // English entry.
                language.Value = "xx";
                Assert.Equal("xx", Loc.Language);
                Assert.Equal("CLAIM TIER 2", Loc.T("ui.claimTier", 2));

                // With auto, Loc.Language follows the game's current culture, here fr.
                LocalizationManager.Instance.CurrentCulture = "fr";
                language.Value = "auto";
                Assert.Equal("fr", Loc.Language);
                Assert.Equal("Weekend Drops", Loc.T("ui.title"));
            }
            finally
            {
                // The culture is put back to en and Loc is invalidated, so later tests do not
                // start from this test's language.
                LocalizationManager.Instance.CurrentCulture = "en";
                Loc.Invalidate();
            }
        }

        private static IEnumerable<string> Steps(Type type, string constant, int first)
        {
            // Reads a private static constant through reflection, taking its compiled value with
            // GetRawConstantValue.
            int count = (int)type.GetField(constant, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            // Gives count values starting at first, so first 0 and count 4 give "0" to "3".
            return Enumerable.Range(first, count).Select(i => i.ToString());
        }

        // The arguments of a call from `start` up to its closing bracket, split at top-level commas.
        private static List<string> Split(string code, int start)
        {
            var args = new List<string>();
            int depth = 0, from = start;
            for (int i = start; i < code.Length; i++)
            {
                char c = code[i];
                // String and char literals are skipped as a whole, stepping past each escaped
                // character, so commas and brackets inside them are not counted.
                if (c == '"' || c == '\'')
                {
                    for (i++; code[i] != c; i++) if (code[i] == '\\') i++;
                }
                else if ("([{".IndexOf(c) >= 0) depth++;
                else if (")]}".IndexOf(c) >= 0 && depth-- == 0 || c == ',' && depth == 0)
                {
                    // A cut is made at a top-level comma or at the bracket that closes the call;
                    // depth is compared before it is decremented. For example, "a", f(b, c))
                    // splits into "a" (quotes kept) and f(b, c).
                    args.Add(code.Substring(from, i - from).Trim());
                    // Only a comma goes on to the next argument; the closing bracket ends the
                    // scan.
                    if (c != ',') break;
                    from = i + 1;
                }
            }
            return args;
        }
    }
}
