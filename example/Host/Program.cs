// The host example: it plays the loader (loads the plug-in into a GameObject and lists it), the game
// (runs the stand-in engine's frames in real time around the stand-in game) and the player (reads typed
// commands from standard input, one a line).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using EFT;
using UnityEngine;

namespace WeekendDrops.Host
{
    /// <summary>
    /// Two threads meet here. A background reader fills Commands, and the main loop takes at most
    /// one command per frame, so commands run only on the main thread between engine frames.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// One frame at 30 per second, about 0.033 s. It is the sleep between frames, the smallest
        /// delta handed to the engine, and the unit for input commands, which wait two frames
        /// (about 0.067 s).
        /// </summary>
        private const float FrameSeconds = 1f / 30f;

        /// <summary>
        /// A thread-safe queue. The reader thread adds lines and calls CompleteAdding at end of
        /// input; once the queue is then empty, IsCompleted turns true and Main returns.
        /// </summary>
        private static readonly BlockingCollection<string> Commands = new BlockingCollection<string>();

        // Under --fika=host or --fika=client a raid is a co-op raid.
        private static bool _coop;

        /// <summary>
        /// Returns 0 on quit, on any negative wait, or when input ends and the queue is drained.
        /// WeekendDropsUI.dll is loaded last, so the plug-ins loaded before it are already listed
        /// in Chainloader.PluginInfos.
        /// </summary>
        public static int Main(string[] args)
        {
            GameDriver.Boot();
            // Optional plug-ins load before Weekend Drops, each when its start option is given.
            foreach (var arg in args)
            {
                // The option name is the text before any '='. For example, "--fika=client" gives
                // "--fika", and an option with no '=' is its own name. Matching is case-sensitive.
                switch (arg.Split('=')[0])
                {
                    case "--bigbrain": LoadPlugin(Path.Combine(AppContext.BaseDirectory, "BigBrain.dll")); break;
                    case "--configmanager": LoadPlugin(Path.Combine(AppContext.BaseDirectory, "ConfigurationManager.dll")); break;
                    case "--lootnet": LoadPlugin(Path.Combine(AppContext.BaseDirectory, "LootNet.dll")); break;
                    case "--fika":
                        // --fika=host|client|headless: which side of the co-op raid this game is on.
                        var side = arg.Contains('=') ? arg.Substring(arg.IndexOf('=') + 1) : "host";
                        // Worked cases: "--fika=client" gives not headless, not server, co-op.
                        // "--fika=headless" gives headless, server, not co-op. A bare "--fika" is
                        // taken as host, which gives server and co-op.
                        Fika.Core.Main.Utils.FikaBackendUtils.IsHeadless = side == "headless";
                        Fika.Core.Main.Utils.FikaBackendUtils.IsServer = side != "client";
                        _coop = side == "host" || side == "client";
                        LoadPlugin(Path.Combine(AppContext.BaseDirectory, "Fika.Core.dll"));
                        break;
                    // An unknown option is reported and skipped; startup goes on.
                    default: Console.WriteLine("[host] unknown start option '" + arg + "'"); break;
                }
            }
            LoadPlugin(Path.Combine(AppContext.BaseDirectory, "WeekendDropsUI.dll"));
            Console.WriteLine("[host] Game running. Commands: wait S, screen, click TEXT, key KEY, drag X1 Y1 X2 Y2, menu, inventory, tab TEXT, stash [TEMPLATE COUNT [fir]], raid MAP [scav], kill ROLE [options], bot ROLE [move X Z], loot TEMPLATE, airdrop [X Z], extract, die, set SECTION KEY VALUE, configmanager open|close, quit");

            // ReadLine returns null at end of input, which ends this loop. The thread is a
            // background one, so a ReadLine still blocking does not keep the process alive after
            // Main returns.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) Commands.Add(line);
                Commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            // last is the time of the previous frame. resumeAt is the earliest time the next
            // command may be taken.
            var clock = Stopwatch.StartNew();
            double last = 0, resumeAt = 0;
            while (true)
            {
                double now = clock.Elapsed.TotalSeconds;
                // While a wait is pending, frames keep running but no command is taken. For
                // example, "wait 2" run at 5 s sets resumeAt to 7 s, and the next command is taken
                // on the first frame at or after 7 s.
                if (now >= resumeAt)
                {
                    if (Commands.TryTake(out var cmd))
                    {
                        float wait = Run(cmd.Trim());
                        // Any negative value ends the program, so a negative wait such as "wait
                        // -3" also quits.
                        if (wait < 0) return 0;
                        resumeAt = now + wait;
                    }
                    else if (Commands.IsCompleted) return 0;
                }
                // The engine gets the real time since the last frame, but never less than one
                // frame. The first pass gets 1/30, and a command that took 0.5 s makes the next
                // delta about 0.5 s.
                EngineDriver.Frame((float)Math.Max(FrameSeconds, now - last));
                last = now;
                // The sleep is a full frame whatever the frame's work cost, so frames run at most
                // 30 times a second.
                Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
            }
        }

        // As the loader does: every plug-in class of the assembly on its own GameObject, listed by GUID.
        private static void LoadPlugin(string path)
        {
            // A missing or unloadable file throws here, and nothing in Main catches it.
            var asm = Assembly.LoadFrom(path);
            foreach (var type in asm.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                // Only concrete BaseUnityPlugin subclasses that carry BepInPlugin are created,
                // each on a new GameObject named after its type.
                if (type.GetCustomAttribute<BepInPlugin>() == null) continue;
                var plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager " + type.Name).AddComponent(type);
                // Assigning through the indexer means a later plug-in with the same GUID replaces
                // the earlier entry instead of throwing.
                Chainloader.PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            }
        }

        // kill options: head|legs|arms|stomach, melee|grenade, m=DISTANCE, class=WEAPONCLASS, suppressed, optic|iron.
        private static GameDriver.Shot ParseShot(System.Collections.Generic.IEnumerable<string> options)
        {
            // Options left out keep the Shot's defaults, and unknown words such as "bybot" are
            // ignored here. For example, "head m=120 class=AssaultRifle suppressed" sets Head, 120
            // m, "AssaultRifle" and suppressed.
            var shot = new GameDriver.Shot();
            foreach (var word in options)
            {
                // Words are compared lower-cased, but the class= value is cut from the original
                // word, so its case is kept.
                var o = word.ToLowerInvariant();
                // "legs" and "arms" each pick one side; the kill tracker treats either leg, or
                // either arm, alike.
                if (o == "head") shot.Part = EBodyPart.Head;
                else if (o == "legs") shot.Part = EBodyPart.LeftLeg;
                else if (o == "arms") shot.Part = EBodyPart.RightArm;
                else if (o == "stomach") shot.Part = EBodyPart.Stomach;
                else if (o == "melee") shot.Damage = EDamageType.Melee;
                else if (o == "grenade") shot.Damage = EDamageType.GrenadeFragment;
                else if (o.StartsWith("m=")) shot.Meters = float.Parse(o.Substring(2), System.Globalization.CultureInfo.InvariantCulture);
                else if (o.StartsWith("class=")) shot.WeaponClass = word.Substring(6);
                else if (o == "suppressed") shot.Suppressed = true;
                else if (o == "optic") shot.Optic = true;
                else if (o == "iron") shot.Optic = false;
            }
            return shot;
        }

        /// <summary>Runs one command; returns how long to keep running frames before the next, or -1 to quit.</summary>
        private static float Run(string line)
        {
            // Blank lines and lines starting with '#' are neither echoed nor waited on; returning
            // 0 lets the next command be taken on the next frame.
            if (line.Length == 0 || line.StartsWith("#")) return 0;
            Console.WriteLine("> " + line);
            // Only the first space splits the verb from the rest, and the verb is lower-cased.
            // RemoveEmptyEntries keeps double spaces from making empty words, so "click  Claim
            // All" gives the verb "click" and the rest "Claim All".
            var parts = line.Split(' ', 2);
            string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "wait":
                    // A missing or unparsable number waits 1 s; "wait 0.5" waits half a second.
                    return float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1f;
                case "screen":
                    // Leaves out scroll records, textures whose text does not start with "icon:",
                    // fully transparent records and records with empty text.
                    foreach (var r in EngineDriver.LastFrame.Where(r => (r.Kind != "texture" || r.Text.StartsWith("icon:")) && r.Kind != "scroll" && r.Alpha > 0f && r.Text.Length > 0))
                        Console.WriteLine("  " + r);
                    return 0;
                case "click":
                    if (!EngineDriver.Click(rest)) Console.WriteLine("[host] nothing on screen reads '" + rest + "'");
                    // Input commands give the engine two frames before the next command is taken.
                    return FrameSeconds * 2;
                case "key":
                    if (Enum.TryParse(rest, true, out KeyCode key)) EngineDriver.QueueKey(key);
                    else Console.WriteLine("[host] unknown key '" + rest + "'");
                    return FrameSeconds * 2;
                case "drag":
                    // Needs four numbers. Fewer throws IndexOutOfRangeException at the indexing,
                    // and a non-number throws FormatException.
                    var n = words.Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    EngineDriver.QueueDrag(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]));
                    return FrameSeconds * 2;
                case "menu":
                    GameDriver.ShowMainMenu();
                    return 0;
                case "inventory":
                    GameDriver.OpenInventory();
                    return 0;
                case "tab":
                    if (!GameDriver.InventoryScreen.ClickTab(rest)) Console.WriteLine("[host] no inventory tab reads '" + rest + "'");
                    return 0;
                case "stash":
                    // With no words, the stash is listed. Otherwise the count must be a positive
                    // integer, and "fir" anywhere after it marks the items found in raid, as in
                    // "stash TEMPLATE 3 fir".
                    if (words.Length == 0)
                        Console.WriteLine("[host] stash: " + string.Join(", ", GameDriver.Inventory.Stash.GetAllVisibleItems()
                            .Select(i => i + (i.MarkedAsSpawnedInSession ? " fir" : ""))));
                    else if (words.Length < 2 || !int.TryParse(words[1], out var count) || count <= 0)
                        Console.WriteLine("[host] stash TEMPLATE COUNT [fir]");
                    else if (!GameDriver.AddToStash(words[0], count, words.Skip(2).Contains("fir")))
                        Console.WriteLine("[host] the stash is full");
                    return 0;
                case "raid":
                    // The map defaults to "bigmap". "scav" counts only after the map word, and
                    // co-op comes from the start options.
                    GameDriver.StartRaid(words.FirstOrDefault() ?? "bigmap", words.Skip(1).Contains("scav"), _coop);
                    return 0;
                case "kill":
                    // "bybot" is looked for in every word, the role included. Any false from Kill
                    // prints the running-raid message.
                    if (words.Length == 0 || !GameDriver.Kill(words[0], ParseShot(words.Skip(1)), words.Contains("bybot")))
                        Console.WriteLine("[host] kill ROLE [options] needs a running raid");
                    return FrameSeconds * 2;
                case "loot":
                    if (!GameDriver.PickUp(rest)) Console.WriteLine("[host] loot TEMPLATE needs a running raid");
                    return FrameSeconds * 2;
                case "set":
                    // As the Configuration Manager's window does: the loaded plug-in's setting takes the value.
                    var name = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                    // The first entry of any loaded plug-in's config that matches both section and
                    // key, ignoring case. Fewer than three words never matches.
                    var entry = words.Length < 3 ? null : Chainloader.PluginInfos.Values.SelectMany(p => p.Instance.Config.Entries)
                        .FirstOrDefault(e => e.Definition.Section.Equals(words[0], StringComparison.OrdinalIgnoreCase) && e.Definition.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (entry == null) Console.WriteLine("[host] set SECTION KEY VALUE: no setting [" + (words.FirstOrDefault() ?? "") + "] " + name);
                    else
                    {
                        // The value goes in as text and is echoed back as the entry now serializes
                        // it.
                        entry.SetSerializedValue(words[words.Length - 1]);
                        Console.WriteLine("[host] " + entry.Definition + " = " + entry.GetSerializedValue());
                    }
                    return FrameSeconds * 2;
                case "configmanager":
                    // Any text other than "open", ignoring case, closes the window.
                    if (!Chainloader.PluginInfos.TryGetValue("com.bepis.bepinex.configurationmanager", out var cm)) Console.WriteLine("[host] start with --configmanager");
                    else ((ConfigurationManager.ConfigurationManager)cm.Instance).DisplayingWindow = rest.ToLowerInvariant() == "open";
                    return FrameSeconds * 2;
                case "bot":
                    // bot ROLE: the raid's living bots of the role, where they are and what leads their brain;
                    // bot ROLE move X Z first puts one of them at that point.
                    if (words.Length == 0) { Console.WriteLine("[host] bot ROLE [move X Z]"); return 0; }
                    // The move form needs exactly four words with a lower-case "move". The bots
                    // are listed after it either way.
                    if (words.Length == 4 && words[1] == "move")
                    {
                        var at = words.Skip(2).Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                        if (!GameDriver.MoveBot(words[0], at[0], at[1])) Console.WriteLine("[host] no living " + words[0] + " in the raid");
                    }
                    foreach (var b in GameDriver.Bots(words[0]))
                        Console.WriteLine($"  {b.GetPlayer.Nickname} at {b.Position}, brain: {b.Brain?.Current?.Name ?? "-"}");
                    return FrameSeconds * 2;
                case "airdrop":
                    // airdrop [X Z]: the game's own airdrop, at that point of the map or at one of the map's drop points.
                    var xz = words.Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    // Exactly two numbers give the point (X, 0, Z). Any other count passes the
                    // default (0, 0, 0); a single number or three numbers are parsed but dropped.
                    if (!GameDriver.Airdrop(xz.Length == 2 ? new Vector3(xz[0], 0f, xz[1]) : default)) Console.WriteLine("[host] airdrop [X Z] needs a running raid");
                    return FrameSeconds * 2;
                case "extract":
                    if (!GameDriver.EndRaid(ExitStatus.Survived)) Console.WriteLine("[host] no raid is running");
                    return 0;
                case "die":
                    if (!GameDriver.EndRaid(ExitStatus.Killed)) Console.WriteLine("[host] no raid is running");
                    return 0;
                case "quit":
                    return -1;
                default:
                    Console.WriteLine("[host] unknown command '" + verb + "'");
                    return 0;
            }
        }
    }
}
