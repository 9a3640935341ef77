// The host's commands, one a line, each what a player, the browser page or the engine does:
// send OBJECT METHOD [ARG], click OBJECT (a button or toggle), type OBJECT TEXT, key KEY[+KEY], axis NAME VALUE,
// trigger OBJECT OTHER, wait SECONDS, screen, quit. OBJECT is a name or a path such as A/B/C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class Commands
    {
        /// <summary>
        /// This holds the Engine.Time until which no new command is taken. It is zero at start, so
        /// Waiting begins false.
        /// </summary>
        private float waitUntil;

        /// <summary>
        /// Program checks this before taking the next line, so a wait holds back later commands
        /// while frames keep running.
        /// </summary>
        public bool Waiting => Engine.Time < waitUntil;

        public void Run(string line)
        {
            // At most four parts are kept, so the fourth holds the rest of the line: send Player
            // SetName Ann Lee gives the argument Ann Lee.
            string[] parts = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 2 && parts[1].StartsWith("\""))
            {
                // A quoted object name may hold spaces: send "Player 0" METHOD ARG.
                int close = line.IndexOf('"', line.IndexOf('"') + 1);
                string[] rest = line.Substring(close + 1).Trim().Split(' ', 2);
                // For send "Player 0" Jump 2, the split gives send, "Player, 0" and Jump 2. close
                // finds the second quote, rest becomes Jump and 2, and parts is rebuilt as send,
                // Player 0, Jump, 2.
                parts = new[] { parts[0], line.Substring(line.IndexOf('"') + 1, close - line.IndexOf('"') - 1) }.Concat(rest).ToArray();
            }
            // Blank lines and lines starting with # are skipped without being echoed.
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return;
            }
            Console.WriteLine("> " + line.Trim());
            // Any exception from a command is printed with a host prefix, so one bad line does not
            // stop the loop.
            try
            {
                Execute(parts, line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("host: " + e.Message);
            }
        }

        private void Execute(string[] parts, string line)
        {
            switch (parts[0])
            {
                case "send":
                    Send(Find(parts[1]), parts[2], parts.Length > 3 ? parts[3] : null);
                    break;
                case "click":
                    // The name is taken from after "click " to the end of the line, so it may hold
                    // spaces without quotes.
                    GameObject clicked = Find(line.Substring(6).Trim());
                    Button button = clicked.GetComponent<Button>();
                    // A toggle is flipped even if the object also has a button. Otherwise the
                    // button is clicked only when interactable; an object with neither fails here,
                    // and Run reports the error.
                    if (clicked.GetComponent<Toggle>() is Toggle toggle)
                    {
                        toggle.isOn = !toggle.isOn;
                    }
                    else if (button.interactable)
                    {
                        button.onClick.Invoke();
                    }
                    break;
                case "type":
                    InputField field = Find(parts[1]).GetComponent<InputField>();
                    // Only the first two spaces split the line, so the typed text keeps its own
                    // spaces. type with no text empties the field.
                    field.text = line.Split(' ', 3).Length > 2 ? line.Split(' ', 3)[2] : "";
                    break;
                case "key":
                    // Keys are joined by + and parsed case-insensitively as KeyCode names: key
                    // LeftShift+w presses LeftShift and W together.
                    Input.Press(parts[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                    break;
                case "axis":
                    // Invariant culture means the decimal separator is always a dot, as in axis
                    // Horizontal -0.5.
                    Input.SetAxis(parts[1], float.Parse(parts[2], CultureInfo.InvariantCulture));
                    break;
                case "trigger":
                    GameObject other = Find(parts[2]);
                    // Every MonoBehaviour on the first object gets OnTriggerEnter with the second
                    // object's Collider.
                    foreach (MonoBehaviour behaviour in Find(parts[1]).GetComponents<MonoBehaviour>())
                    {
                        Engine.Message(behaviour, "OnTriggerEnter", other.GetComponent<Collider>());
                    }
                    break;
                case "wait":
                    // The wait counts from the current Engine.Time: at time 2, wait 1.5 holds
                    // commands until 3.5.
                    waitUntil = Engine.Time + float.Parse(parts[1], CultureInfo.InvariantCulture);
                    break;
                case "screen":
                    Screen();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("host: unknown command " + parts[0]);
                    break;
            }
        }

        /// <summary>
        /// The page's SendMessage; a method of several parameters (an animation event's or another
        /// script's direct call) gets the argument's space-separated values.
        /// </summary>
        private static void Send(GameObject target, string method, string argument)
        {
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                // Public and non-public instance methods are both searched. Only a method with
                // more than one parameter is called this way, and the first behaviour that has one
                // ends the loop.
                MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null && info.GetParameters().Length > 1)
                {
                    ParameterInfo[] parameters = info.GetParameters();
                    // Values are matched to parameters by position and converted to each
                    // parameter's type. An argument of 3 0.5 for (int, float) gives 3 and 0.5;
                    // fewer values than parameters throws.
                    string[] values = argument.Split(' ');
                    Engine.Message(behaviour, method, parameters.Select((p, i) => Convert.ChangeType(values[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
                    return;
                }
            }
            // When no such method is found, the whole argument goes to SendMessage as one string,
            // or null when none was given.
            target.SendMessage(method, argument);
        }

        /// <summary>Finds an object by name or by a path of names, active ones first.</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            // The list from FindObjectsOfType is reversed, and the first match in it wins.
            IEnumerable<GameObject> all = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Reverse();
            GameObject found = all.FirstOrDefault(g => Matches(g, names));
            return found ?? throw new ArgumentException("no active object " + path);
        }

        private static bool Matches(GameObject go, string[] names)
        {
            Transform t = go.transform;
            // Names are checked from the last one upward through the parents. A/B/C matches an
            // object C whose parent is B and grandparent A; A need not be a root, and a single
            // name matches at any depth.
            for (int i = names.Length - 1; i >= 0; i--)
            {
                if (t == null || t.gameObject.name != names[i])
                {
                    return false;
                }
                t = t.parent;
            }
            return true;
        }

        /// <summary>
        /// Builds the full path from the root down, such as Root/Canvas/Text, which is the form
        /// Find accepts.
        /// </summary>
        public static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        /// <summary>The stand-in renderer: each active text, field, toggle, button and image with its content.</summary>
        public static void Screen()
        {
            // Components are walked in reverse order, as in Find.
            foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>().Reverse())
            {
                string shown = c switch
                {
                    Text t => "Text \"" + t.text + "\"",
                    InputField f => "InputField \"" + f.text + "\"",
                    Toggle t => "Toggle " + (t.isOn ? "on" : "off"),
                    Button b => "Button" + (b.interactable ? "" : " (disabled)"),
                    RawImage r => "RawImage " + (r.texture is Texture2D tex ? tex.width + "x" + tex.height : "empty"),
                    _ => null
                };
                // Only enabled components of the five matched types are printed. The Behaviour
                // cast is reached only for those types, each of which is a Behaviour.
                if (shown != null && ((Behaviour)c).enabled)
                {
                    Console.WriteLine("  " + PathOf(c.gameObject) + ": " + shown);
                }
            }
        }
    }
}
