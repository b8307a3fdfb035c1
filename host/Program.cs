// The start: does Unity's part. Builds the scenes, runs the player loop at a fixed step and feeds typed input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CyroRia.Console;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// All state here is static and lasts the whole run: the console cache and its printed text
    /// carry over from step to step, and every command advances time only through Frames.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Length of one simulated step in seconds. Each Frames iteration advances the engine by
        /// exactly this much, so one second of game time is about 60 steps.
        /// </summary>
        public const float Frame = 1f / 60f;
        /// <summary>
        /// Holds the console text already printed. PrintConsole compares the current text against
        /// it, so only the newly added tail reaches standard output.
        /// </summary>
        static string _shownConsoleText = "";
        static S_Console _console;
        /// <summary>
        /// Reads S_Console's private consoleText instance field by reflection, because PrintConsole
        /// needs the text component stored there.
        /// </summary>
        static readonly System.Reflection.FieldInfo ConsoleTextField = typeof(S_Console).GetField("consoleText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        public static int Main(string[] args)
        {
            int scene = 0;
            string data = "userdata";
            // The loop stops one short of the end so args[i + 1] always exists. A flag given last
            // is ignored, a repeated flag keeps its last value, and a non-numeric scene makes
            // int.Parse throw.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data") data = args[i + 1];
                if (args[i] == "--scene") scene = int.Parse(args[i + 1]);
            }
            Start(data, scene);
            string line;
            // Each standard-input line is one command. The loop ends on quit or when ReadLine
            // returns null at end of input.
            while (!StandInEngine.HasQuit && (line = Console.ReadLine()) != null)
                Run(line);
            // When input runs out without a /quit, the engine is quit here so the run ends the
            // same way.
            if (!StandInEngine.HasQuit)
                StandInEngine.Quit();
            return 0;
        }

        /// <summary>Sets the data folder, hands the scene builder to the engine and loads the first scene.</summary>
        public static void Start(string data, int scene)
        {
            // A relative data folder is resolved against the current directory and created if
            // missing, before the first scene loads.
            Application.persistentDataPath = Path.GetFullPath(data);
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Directory.CreateDirectory(Application.persistentDataPath);
            // The builder is set before LoadScene so the engine already has it when the first
            // scene loads.
            StandInEngine.SceneBuilder = Scenes.Build;
            SceneManager.LoadScene(scene);
            Frames(1);
        }

        public static void Frames(int count)
        {
            // A quit during the steps ends the loop early. The console is printed after every
            // step, so its output keeps frame order.
            for (int i = 0; i < count && !StandInEngine.HasQuit; i++)
            {
                StandInEngine.Step(Frame);
                PrintConsole();
            }
        }

        /// <summary>
        /// Rounds up to whole steps with a floor of one. A wait shorter than a step still runs one
        /// step, and half a second runs about 30.
        /// </summary>
        public static void Wait(float seconds) => Frames(Mathf.Max(1, Mathf.CeilToInt(seconds / Frame)));

        /// <summary>One typed line: a host command when it starts with '/', else a line for the game console.</summary>
        public static void Run(string line)
        {
            // Drops a trailing carriage return so lines from CRLF input still match the command
            // names.
            line = line.TrimEnd('\r');
            if (!line.StartsWith("/"))
            {
                ConsoleLine(line);
                return;
            }
            // Splits into at most three parts: the command, the first argument, and everything
            // after it unsplit. /hold splits that remainder again.
            string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // Takes everything after the first space, spaces kept, for commands whose argument is
            // a whole name or text.
            string arg = w.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "";
            switch (w[0])
            {
                case "/wait": Wait(Num(w[1])); break;
                case "/press" when !w[1].Contains('/'): // legacy keys by KeyCode name, e.g. "/press T" or "/press K+LeftShift"
                    foreach (var key in w[1].Split('+'))
                        Input.PressKey(Enum.Parse<KeyCode>(key, true));
                    Frames(1);
                    break;
                case "/press":
                    // The action is held for one step and released for one more, so the game sees
                    // both edges. The optional value is a float or an x,y vector.
                    InputSystem.Press(w[1], w.Length > 2 ? Value(w[2]) : null);
                    Frames(1);
                    InputSystem.Release(w[1]);
                    Frames(1);
                    break;
                // The form is /hold <action> <value> <seconds>. The press is repeated every step
                // for the rounded-up step count, about 30 presses for 0.5 seconds, then released
                // for one step.
                case "/hold":
                    var rest = w[2].Split(' ');
                    object v = Value(rest[0]);
                    int n = Mathf.Max(1, Mathf.CeilToInt(Num(rest[1]) / Frame));
                    for (int i = 0; i < n; i++) { InputSystem.Press(w[1], v); Frames(1); }
                    InputSystem.Release(w[1]);
                    Frames(1);
                    break;
                case "/type":
                    // Only an already focused field takes the text, and /click on a field focuses
                    // it. The text is typed, then submitted with Enter.
                    var field = UnityEngine.Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(f => f.isFocused);
                    if (field == null) { Console.WriteLine("[host] no focused input field"); break; }
                    field.TypeText(arg);
                    field.PressEnter();
                    Frames(1);
                    break;
                case "/click":
                    // Only an active object with exactly that name is found. A button, a text
                    // field and a pointer handle are then tried in that order.
                    var clicked = Find(arg);
                    var button = clicked?.GetComponent<Button>();
                    if (button != null && !button.IsInteractable()) { Console.WriteLine("[host] " + arg + " is not interactable"); Frames(1); break; } // as the UI: a locked button takes no click
                    var text = clicked?.GetComponent<TMP_InputField>();
                    if (text != null) { text.Select(); text.ActivateInputField(); } // a click on a text field focuses it
                    // A handle that is neither (such as the console's resizer) is pressed: down now, up a frame later.
                    var pressed = button == null && text == null ? clicked?.GetComponent<UnityEngine.EventSystems.IPointerDownHandler>() : null;
                    if (button != null) button.onClick.Invoke();
                    else if (pressed != null) pressed.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
                    else if (text == null) Console.WriteLine("[host] no active button, text field or handle named " + arg);
                    // This step falls between pointer down and up, so a pressed handle sees a
                    // press lasting one frame.
                    Frames(1);
                    if (pressed != null) clicked.GetComponent<UnityEngine.EventSystems.IPointerUpHandler>()?.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
                    break;
                case "/rebind":
                    Console.WriteLine("[host] rebind " + (InputSystem.CompletePendingRebind(arg) ? "done" : "not taken"));
                    Frames(1);
                    break;
                case "/look": Look(arg); break;
                case "/mouse": Input.MoveMouse(new Vector2(Num(w[1]), Num(w[2]))); Frames(1); break;
                case "/gamepad": InputSystem.AddDevice<Gamepad>(); Frames(1); break;
                case "/quit": StandInEngine.Quit(); break;
                default: Console.WriteLine("[host] unknown command " + w[0]); break;
            }
        }

        /// <summary>
        /// Opens the console with the toggle action if it is closed, replaces the input text with
        /// the line and submits it. The submit press and its release each get their own step.
        /// </summary>
        static void ConsoleLine(string text)
        {
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            if (console == null) { Console.WriteLine("[host] no console"); return; }
            // The toggle has no extra step after its release; that release is seen in the step
            // that submits.
            if (!S_Console.IsOpen) { InputSystem.Press("Console/Toggle"); Frames(1); InputSystem.Release("Console/Toggle"); }
            var input = console.GetComponentInChildren<TMP_InputField>(true);
            // Cleared first so leftover input is not prefixed to the typed line.
            input.text = "";
            input.TypeText(text);
            InputSystem.Press("Console/Submit");
            Frames(1);
            InputSystem.Release("Console/Submit");
            Frames(1);
        }

        /// <summary>Prints the lines the console window gained since the last frame.</summary>
        static void PrintConsole()
        {
            if (_console == null) _console = UnityEngine.Object.FindObjectOfType<S_Console>();
            if (_console == null) return;
            var text = (ConsoleTextField.GetValue(_console) as TMP_Text)?.text ?? "";
            if (text == _shownConsoleText) return;
            // When the text only grew, just the tail is printed; if it was cleared or rewritten,
            // the whole text is printed again. For example, shown "a\n" and now "a\nb\n" prints
            // only "[console] b", and empty pieces are skipped.
            string added = text.StartsWith(_shownConsoleText) ? text.Substring(_shownConsoleText.Length) : text;
            _shownConsoleText = text;
            foreach (var l in added.Split('\n'))
                if (l.Length > 0) Console.WriteLine("[console] " + l);
        }

        static GameObject Find(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        static void Look(string name)
        {
            // Falls back to any object of that name, inactive ones included, so hidden objects can
            // still be inspected.
            var go = Find(name) ?? Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == name);
            if (go == null) { Console.WriteLine("[look] nothing named " + name); return; }
            Console.WriteLine($"[look] {go.name} at {go.transform.position} active {go.activeInHierarchy}" + (go.transform is RectTransform rect ? $" size {rect.rect.size}" : ""));
            foreach (var t in go.GetComponentsInChildren<TMP_Text>())
                if (!string.IsNullOrEmpty(t.text)) Console.WriteLine($"[look]   {t.gameObject.name}: {t.text}");
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same under any system locale.
        /// </summary>
        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static object Value(string s)
        {
            // Exactly two comma parts make a Vector2, so "0,1" gives (0, 1); anything else is
            // parsed as a single float.
            var p = s.Split(',');
            return p.Length == 2 ? new Vector2(Num(p[0]), Num(p[1])) : Num(s);
        }
    }
}
