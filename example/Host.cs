// The host's frame loop and commands: what the player would do with a finger, and a dump of what the scenes hold.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Friends.Example {
    public static class Host {
        // After the last command the game runs this long before the final dump.
        public const float SettleSeconds = 5f;

        /// <summary>
        /// Shared writer for the engine's log and scene-load lines. The lambdas set in Start read
        /// this field each time they fire, so a later Start redirects them to its own output.
        /// </summary>
        static TextWriter s_Out = TextWriter.Null;

        // Start
        public static void Start(string scene = "Title", TextWriter output = null, string theme = null, string host = null, string guest = null) {
            // A null output falls back to TextWriter.Null, so the log and "load" lines are dropped
            // rather than written.
            s_Out = output ?? TextWriter.Null;
            // The engine is reset, its hooks set and every scene registered before any level is
            // loaded.
            EngineHost.Reset();
            EngineHost.Log = line => s_Out.WriteLine(line);
            EngineHost.SceneLoaded = name => s_Out.WriteLine("load " + name);
            Scenes.RegisterAll();
            HostGuestActivities.hostName = host ?? "host";
            HostGuestActivities.guestName = guest ?? "guest";
            // The theme is written under "appTheme" only when one is given; otherwise the stored
            // preference is left as it is.
            if (theme != null) PlayerPrefs.SetString("appTheme", theme);
            Application.LoadLevel(scene);
            // One frame runs after the load, so the first scene is running before any command
            // arrives.
            EngineHost.Step();
        }

        // Commands
        public static void Tap(float x, float y) {
            // A tap takes two frames: the press is seen on one and the release on the next.
            EngineHost.FingerDown(new Vector2(x, y));
            EngineHost.Step();
            EngineHost.FingerUp();
            EngineHost.Step();
        }

        /// <summary>
        /// Needs frames + 2 frames in all. Because i runs from 1 to frames, the last move lands
        /// exactly on (x2, y2): frames 2 from (0,0) to (10,0) moves to (5,0), then to (10,0). With
        /// frames 0 the loop is skipped and the finger lifts where it went down.
        /// </summary>
        public static void Drag(float x1, float y1, float x2, float y2, int frames = 30) {
            EngineHost.FingerDown(new Vector2(x1, y1));
            EngineHost.Step();
            for (int i = 1; i <= frames; i++) {
                EngineHost.FingerMove(Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), (float)i / frames));
                EngineHost.Step();
            }
            EngineHost.FingerUp();
            EngineHost.Step();
        }

        public static void Wait(float seconds) {
            EngineHost.Wait(seconds);
        }

        // Dump
        public static string Dump() {
            var sb = new StringBuilder();
            foreach (var root in EngineHost.Roots()) Dump(root.transform, root.name, sb);
            return sb.ToString();
        }

        static void Dump(Transform t, string path, StringBuilder sb) {
            // Returning here also skips every child, so nothing under an inactive object is
            // printed.
            if (!t.gameObject.activeInHierarchy) return;
            // With no main camera the world position is printed as it is. The invariant format
            // rounds each value to a whole number and keeps the output the same whatever the
            // machine's culture.
            var p = Camera.main ? Camera.main.WorldToScreenPoint(t.position) : t.position;
            sb.Append(path).Append(string.Format(CultureInfo.InvariantCulture, " ({0:0},{1:0})", p.x, p.y));
            foreach (var c in t.GetComponents<Component>()) {
                if (c is SagoEngine.MeshAnimator ma)
                    sb.Append(" anim=").Append(ma.Animation ? ma.Animation.name : "-").Append('#').Append(ma.CurrentFrame);
                if (c is AudioSource a && a.isPlaying)
                    sb.Append(" playing=").Append(a.clip.name);
                if (c is Renderer r && !r.enabled)
                    sb.Append(" hidden");
                // Walks up from the component's own type and stops at the assembly that holds
                // Component, so only fields declared by game types are read. DeclaredOnly keeps
                // each field from being listed again at every level.
                for (var type = c.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        // Auto-property backing fields, named "<X>k__BackingField", are printed as
                        // "X".
                        var name = f.Name.Replace("k__BackingField", "").Trim('<', '>');
                        // Only enum fields, or fields whose names end in "State" in any case, are
                        // printed, as Type.field=value.
                        if (f.FieldType.IsEnum || name.EndsWith("State", StringComparison.OrdinalIgnoreCase))
                            sb.Append(' ').Append(type.Name).Append('.').Append(name).Append('=').Append(f.GetValue(c));
                    }
            }
            sb.AppendLine();
            // Child paths are joined with "/", so a line reads like Bath/Guests/jack.
            foreach (Transform child in t) Dump(child, path + "/" + child.name, sb);
        }

        // Run
        public static void Run(string[] args, TextWriter output) {
            // Copied to a list so that options can be taken out before commands are read.
            var list = args.ToList();
            // Takes out the first occurrence of the option together with its value, so options may
            // stand anywhere in the arguments. An option given as the last word throws.
            string Option(string name) {
                int i = list.IndexOf(name);
                if (i < 0) return null;
                if (i + 1 >= list.Count) throw new ArgumentException(name + " needs a value");
                var v = list[i + 1];
                list.RemoveRange(i, 2);
                return v;
            }
            var theme = Option("--theme");
            var host = Option("--host");
            var guest = Option("--guest");
            string scene = "Title";
            // The first remaining word is taken as a scene only if it is a registered scene name;
            // otherwise the scene is "Title" and that word is read as a command.
            if (list.Count > 0 && Scenes.Names.Contains(list[0])) {
                scene = list[0];
                list.RemoveAt(0);
            }
            Start(scene, output, theme, host, guest);
            // Parses with the invariant culture, so "1.5" always uses a dot. For "tap 10", F(i +
            // 2) is out of range and the error reads "expected a number after '10'".
            float F(int i) {
                if (i >= list.Count || !float.TryParse(list[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                    throw new ArgumentException("expected a number after '" + list[i - 1] + "'");
                return v;
            }
            // Stops early once the game has quit. Each case moves i past its own arguments.
            for (int i = 0; i < list.Count && !EngineHost.HasQuit; i++) {
                switch (list[i]) {
                case "tap": Tap(F(i + 1), F(i + 2)); i += 2; break;
                case "drag":
                    // A fifth value counts as the frame count only if it parses as an int. "drag 0
                    // 0 100 0 10" drags over 10 frames. With "5.5" in that place the drag uses 30
                    // frames, and "5.5" is then read as an unknown command.
                    bool hasFrames = i + 5 < list.Count && int.TryParse(list[i + 5], out _);
                    Drag(F(i + 1), F(i + 2), F(i + 3), F(i + 4), hasFrames ? (int)F(i + 5) : 30);
                    i += hasFrames ? 5 : 4;
                    break;
                // down, move and up each run a single frame, so a finger can be held across a wait
                // or other commands.
                case "down": EngineHost.FingerDown(new Vector2(F(i + 1), F(i + 2))); EngineHost.Step(); i += 2; break;
                case "move": EngineHost.FingerMove(new Vector2(F(i + 1), F(i + 2))); EngineHost.Step(); i += 2; break;
                case "up": EngineHost.FingerUp(); EngineHost.Step(); break;
                case "key":
                    if (i + 1 >= list.Count || list[i + 1] != "escape") throw new ArgumentException("only 'key escape' is known");
                    EngineHost.PressKey(KeyCode.Escape);
                    EngineHost.Step();
                    i++;
                    break;
                case "wait": Wait(F(i + 1)); i++; break;
                case "dump": output.Write(Dump()); break;
                default: throw new ArgumentException("unknown command or scene '" + list[i] + "'");
                }
            }
            // Even after a quit the game settles for SettleSeconds before the final dump; "quit"
            // is written last.
            Wait(SettleSeconds);
            output.Write(Dump());
            if (EngineHost.HasQuit) output.WriteLine("quit");
        }
    }
}
