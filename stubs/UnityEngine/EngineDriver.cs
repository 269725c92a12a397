// Stand-in engine's host-facing driver (not a Unity API): advances frames, queues the player's mouse and
// key input, and hands out what the last Repaint drew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineDriver
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Event> PendingEvents = new List<Event>();
        private static readonly List<KeyCode> PendingKeys = new List<KeyCode>();
        private static readonly List<string> ErrorLog = new List<string>();

        public static string PlayerPrefsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");

        /// <summary>Where log lines go; null keeps them quiet.</summary>
        public static TextWriter LogWriter { get; set; } = Console.Out;

        public static Vector2 MousePosition { get; private set; } = new Vector2(-1, -1);

        public static IReadOnlyList<DrawRecord> LastFrame { get; private set; } = new List<DrawRecord>();

        /// <summary>Errors and exceptions logged since the last Reset.</summary>
        public static IReadOnlyList<string> Errors => ErrorLog;

        internal static void Write(LogType type, string message)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                lock (ErrorLog) ErrorLog.Add(message);
            LogWriter?.WriteLine(message);
        }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Destroys every object and forgets input, the last frame and the error log; time runs on.</summary>
        public static void Reset()
        {
            foreach (var go in GameObjects.ToList()) Object.Destroy(go);
            GameObjects.Clear();
            PendingEvents.Clear();
            PendingKeys.Clear();
            lock (ErrorLog) ErrorLog.Clear();
            LastFrame = new List<DrawRecord>();
            FrameSynchronizationContext.Instance.Clear();
            Time.timeScale = 1f;
        }

        public static void QueueKey(KeyCode key)
        {
            PendingKeys.Add(key);
            PendingEvents.Add(new Event { type = EventType.KeyDown, keyCode = key, ScreenMouse = MousePosition });
        }

        public static void QueueMouse(EventType type, Vector2 screen, Vector2 delta = default)
        {
            MousePosition = screen;
            PendingEvents.Add(new Event { type = type, ScreenMouse = screen, delta = delta });
        }

        public static void QueueClick(Vector2 screen)
        {
            QueueMouse(EventType.MouseDown, screen);
            QueueMouse(EventType.MouseUp, screen);
        }

        public static void QueueDrag(Vector2 from, Vector2 to)
        {
            QueueMouse(EventType.MouseDown, from);
            QueueMouse(EventType.MouseDrag, to, to - from);
            QueueMouse(EventType.MouseUp, to);
        }

        public static void QueueScroll(Vector2 at, float lines) => QueueMouse(EventType.ScrollWheel, at, new Vector2(0, lines));

        /// <summary>The first visible enabled button of the last frame whose text contains the given text,
        /// else the first visible label with it (a click there reaches whatever covers it).</summary>
        public static DrawRecord Find(string text)
        {
            bool Has(DrawRecord r) => r.Alpha > 0f && r.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            return LastFrame.FirstOrDefault(r => r.Kind == "button" && r.Enabled && Has(r))
                ?? LastFrame.FirstOrDefault(r => r.Kind == "label" && Has(r));
        }

        /// <summary>Queues a click on what Find returns; false when nothing on screen has the text.</summary>
        public static bool Click(string text)
        {
            var r = Find(text);
            if (r == null) return false;
            QueueClick(r.ScreenRect.center);
            return true;
        }

        /// <summary>Runs frames of the given length until the given time has passed.</summary>
        public static void Run(float seconds, float frameSeconds = 1f / 30f)
        {
            float end = Time.unscaledTime + seconds;
            do Frame(frameSeconds); while (Time.unscaledTime < end - 1e-4f);
        }

        /// <summary>One frame: Update on every enabled behaviour, then the coroutines, then the work posted to
        /// the frame thread's synchronization context, then LateUpdate, then OnGUI once for each queued input
        /// event and once to repaint.</summary>
        public static void Frame(float seconds = 1f / 30f)
        {
            FrameSynchronizationContext.Install();
            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.unscaledTime += seconds;
            Time.time += Time.deltaTime;

            Input.DownThisFrame.Clear();
            foreach (var k in PendingKeys) Input.DownThisFrame.Add(k);
            PendingKeys.Clear();
            var events = PendingEvents.ToList();
            PendingEvents.Clear();

            foreach (var b in Behaviours())
            {
                if (b.Started) continue;
                b.Started = true;
                b.Invoke("Start");
            }
            foreach (var b in Behaviours()) b.Invoke("Update");
            foreach (var b in GameObjects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<MonoBehaviour>().ToList()))
                foreach (var co in b.Coroutines.ToList())
                    if (co.Ready) co.Step();
            FrameSynchronizationContext.Instance.RunPosted();
            foreach (var b in Behaviours()) b.Invoke("LateUpdate");

            foreach (var e in events) Gui(e);
            var record = new List<DrawRecord>();
            GUI.Record = record;
            Gui(new Event { type = EventType.Repaint, ScreenMouse = MousePosition });
            GUI.Record = null;
            LastFrame = record;
            Input.DownThisFrame.Clear();
        }

        private static List<MonoBehaviour> Behaviours() =>
            GameObjects.ToList().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Components.OfType<MonoBehaviour>().Where(b => b.enabled)).ToList();

        private static void Gui(Event e)
        {
            foreach (var b in Behaviours())
            {
                Event.current = e;
                GUI.ResetState();
                b.Invoke("OnGUI");
            }
            Event.current = new Event { type = EventType.Layout, ScreenMouse = MousePosition };
        }
    }

    /// <summary>As in Unity, the thread that runs frames and scripts has a synchronization context: code after an
    /// await that began there resumes there, in the next frame.</summary>
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        internal static readonly FrameSynchronizationContext Instance = new FrameSynchronizationContext();

        private readonly Queue<(SendOrPostCallback Work, object State)> _posted = new Queue<(SendOrPostCallback, object)>();

        internal static void Install()
        {
            if (Current != Instance) SetSynchronizationContext(Instance);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_posted) _posted.Enqueue((d, state));
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this frame's turn; what that posts waits for the next frame.</summary>
        internal void RunPosted()
        {
            (SendOrPostCallback Work, object State)[] due;
            lock (_posted)
            {
                due = _posted.ToArray();
                _posted.Clear();
            }
            foreach (var p in due)
            {
                try { p.Work(p.State); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        internal void Clear()
        {
            lock (_posted) _posted.Clear();
        }
    }
}
