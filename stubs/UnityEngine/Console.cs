// Stand-in for the game engine's screen and touch input (UnityEngine): typed commands, read line by
// line, that do what a person's taps and typing would, while the frame loop runs in real time.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineConsole
    {
        public const string Help = "commands: click NAME | type NAME TEXT | press NAME | release NAME | axis NAME VALUE | wait SECONDS | screen | quit";

        static T find<T>(string name) where T : Component
        {
            GameObject g = GameObject.Find(name);
            return g == null ? null : g.GetComponent<T>();
        }

        /// <summary>Runs frames in real time and carries out each typed command; returns at quit or
        /// at the end of the input.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            var clock = Stopwatch.StartNew();
            double gameTime = 0, waitUntil = 0;
            while (true)
            {
                // Frames of a fixed 20 ms catch up with real time, so fast objects move in small steps.
                double now = clock.Elapsed.TotalSeconds;
                for (int i = 0; i < 10 && gameTime + 0.02 <= now; i++, gameTime += 0.02) Engine.Frame(0.02f);
                gameTime = Math.Max(gameTime, now - 0.02);
                Thread.Sleep(5);
                if (now < waitUntil) continue;
                string line;
                if (!lines.TryTake(out line))
                {
                    if (lines.IsCompleted) return;
                    continue;
                }
                string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                string reply = execute(words, output, ref waitUntil, now);
                if (reply == null) return;
                if (reply.Length > 0) output.WriteLine(reply);
            }
        }

        static string execute(string[] w, TextWriter output, ref double waitUntil, double now)
        {
            string name = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                case "quit":
                    return null;
                case "click":
                    Button b = find<Button>(name);
                    if (b == null || !b.interactable) return "no active button " + name;
                    // The listeners are called directly, without the pointer events or EventSystem
                    // raycast that a tap has in Unity, so an object lying over the button does not
                    // stop the click.
                    b.onClick.Invoke();
                    return "";
                case "type":
                    InputField f = find<InputField>(name);
                    if (f == null || !f.interactable) return "no active input field " + name;
                    f.text = w.Length > 2 ? w[2] : "";
                    // The whole text is set and onEndEdit fires at once, whereas in Unity typing
                    // changes the text one character at a time and onEndEdit comes only when
                    // editing ends.
                    f.onEndEdit.Invoke(f.text);
                    return "";
                case "press":
                case "release":
                    GameObject held = GameObject.Find(name);
                    var h = held == null ? null : held.GetComponent<IPointerDownHandler>();
                    if (h == null) return "no active held button " + name;
                    if (w[0] == "press") ((IPointerDownHandler)h).OnPointerDown(new PointerEventData());
                    else ((IPointerUpHandler)h).OnPointerUp(new PointerEventData());
                    return "";
                case "axis":
                    float v;
                    if (w.Length < 3 || !float.TryParse(w[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) return "usage: axis NAME VALUE";
                    // Unity's Input has no way to set an axis; its axes are read from devices.
                    Input.SetAxis(name, v);
                    return "";
                case "wait":
                    double s;
                    if (!double.TryParse(name, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s)) return "usage: wait SECONDS";
                    waitUntil = now + s;
                    return "";
                case "screen":
                    output.Write(Screen());
                    return "";
                default:
                    return Help;
            }
        }

        /// <summary>The active pages and the text of their active labels, fields and buttons.</summary>
        public static string Screen()
        {
            var sb = new System.Text.StringBuilder();
            foreach (GameObject root in Engine.Objects().Where(g => g.transform.parent == null && g.activeInHierarchy))
            {
                var lines = root.transform.Descendants().Select(t => t.gameObject).Where(g => g.activeInHierarchy).Select(g =>
                {
                    Text t = g.GetComponent<Text>();
                    InputField i = g.GetComponent<InputField>();
                    if (i != null) return "  " + g.name + " [" + i.text + "]";
                    if (g.GetComponent<Button>() != null || g.GetComponent<IPointerDownHandler>() != null) return "  " + g.name + " (button)";
                    return t != null ? "  " + g.name + ": " + t.text : null;
                }).Where(l => l != null).ToList();
                if (lines.Count == 0) continue;
                sb.AppendLine("[" + root.name + "]");
                foreach (string l in lines) sb.AppendLine(l);
            }
            return sb.ToString();
        }
    }
}
