/*
 * Runs an in-game developer console: it registers text commands grouped by their first word,
 * parses typed or key-bound input into a keyword plus arguments, and dispatches to the matching
 * command within the current menu or in-game context. Every static entry point goes through the
 * single `_instance`, so `Init` must run before any command or binding is registered. While the
 * console is open, gameplay input is switched off and autocomplete suggestions are rebuilt on each
 * keystroke. Unity log messages are captured all the time into capped per-severity buffers, which
 * the log buttons can show in place of the command transcript.
 */
using CyroRia.PlayerInput;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.Console
{
    public class S_Console : MonoBehaviour
    {
        /// <summary>
        /// Decides where a command may run. `None` commands run in any context, and the others only
        /// when `_currentContext` matches.
        /// </summary>
        public enum ConsoleContext
        {
            None,
            MainMenu,
            InGame
        }

        public const char CONSOLE_COMMANDS_DELIMITER = ' ';

        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private TextMeshProUGUI consoleText;
        [SerializeField] private TMP_InputField consoleInput;
        [SerializeField] private S_ConsoleLogButton logButton;
        [SerializeField] private S_ConsoleLogButton warningButton;
        [SerializeField] private S_ConsoleLogButton errorButton;

        /// <summary>
        /// Cap on each severity's log queue. The trim check runs before the new entry is added, so
        /// a queue can hold one entry more than this.
        /// </summary>
        [SerializeField] private int logEntriesLimit = 1000;

        [Header("Autocomplete")]
        [SerializeField] private RectTransform _autocompleteHolder;
        [SerializeField] private GameObject _autocompleteEntryPrefab;
        [SerializeField] private RectTransform _autocompleteMore;

        [Header("Onscreen Info")]
        [SerializeField] private GameObject _fpsDisplay;

        /// <summary>
        /// The single live console. The static API dereferences it directly.
        /// </summary>
        private static S_Console _instance;
        private GameObject holder;
        /// <summary>
        /// Toggle state flipped by `ToggleConsole`. `ConsoleOpen` reads the visibility of the UI
        /// holder instead.
        /// </summary>
        private bool isConsoleOpen;
        private ConsoleControls consoleInputMap;

        /// <summary>
        /// Maps the first word of a command to every command registered under that word.
        /// </summary>
        private Dictionary<string, ConsoleCommandGroup> commandCache;
        private Dictionary<LogType, Queue<string>> logCache;
        private S_ConsoleLogButton activeButton;
        private string _commands;
        private string _logs;
        private string _warnings;
        private string _errors;
        private string _displayText = "";
        private InputContext _previousInputContext;
        private ConsoleContext _currentContext;
        /// <summary>
        /// Successfully dispatched inputs, oldest first. `_previousCommandsPointer` ranges from -1
        /// to `Count`, and both ends mean an empty input line.
        /// </summary>
        private List<string> _previousCommands;
        private int _previousCommandsPointer;

        // autocomplete
        private bool _autocompletesSecondWord;
        /// <summary>
        /// These two flags record whether the suggestions currently shown complete the second or
        /// the third word. `SetEntryText` and `OnAutoComplete` use them to keep the words already
        /// typed.
        /// </summary>
        private bool _autocompletesThirdWord;

        // bindings
        private class DevcommandsKeyBindings
        {
            /// <summary>
            /// The first key must go down this frame and the remaining keys must already be held.
            /// </summary>
            public KeyCode[] Bindings;
            public string Command;
        }
        private List<DevcommandsKeyBindings> _devcommandsKeyBindings;
        private bool _enableBindings;
        /// <summary>
        /// Stays false until the first open, which prints the welcome banner once.
        /// </summary>
        private bool _firstOpen;
        /// <summary>
        /// Set only when the process was launched with a `-console` argument. Without it,
        /// `ToggleConsole` does nothing.
        /// </summary>
        private bool _consoleAllowed;
        /// <summary>
        /// Full option list behind the current suggestions, before the six-entry display limit, for
        /// `ShowAllAutocompleteOptions`.
        /// </summary>
        private string[] _allAutocompletes;

        public static bool ConsoleOpen => _instance.holder.activeInHierarchy;
        public static bool IsOpen
        {
            get
            {
                if (_instance == null)
                    return false;
                return _instance.isConsoleOpen;
            }
        }
        public static bool Ingame => _instance._currentContext == ConsoleContext.InGame;

        public void Init()
        {
            // A second console destroys its own GameObject and keeps the first one.
            if (_instance != null)
            {
                if (_instance != this)
                    Destroy(gameObject);
                return;
            }

            _consoleAllowed = false;
            foreach (var line in Environment.GetCommandLineArgs())
            {
                if (line == "-console")
                {
                    _consoleAllowed = true;
                    break;
                }
            }

            // `_instance` and `holder` are assigned before `InitDefaultCommands`, because the
            // static `RegisterCommand` reads both.
            _instance = this;
            holder = transform.GetChild(0).gameObject;

            InitInput();
            InitDefaultCommands();
            InitLogs();
            // `false` because no input context has been saved yet to restore. This also disables
            // the submit, autocomplete and history actions, leaving only Toggle live.
            CloseConsole(false);
            ClearAutocomplete();

            _currentContext = ConsoleContext.None;
            _previousCommands = new List<string>();
            _devcommandsKeyBindings = new List<DevcommandsKeyBindings>();
            _allAutocompletes = new string[0];
        }
        public static void ClearIngameCommands()
        {
            // The keys are copied to a list so entries can be removed without changing the
            // dictionary while enumerating it. A group's context is taken from its first command.
            var a = _instance.commandCache.Keys.ToList();
            for (int i = 0; i < a.Count; i++)
            {
                if (_instance.commandCache[a[i]].Commands[0].Context == ConsoleContext.InGame)
                    _instance.commandCache.Remove(a[i]);
            }
        }
        public static void SetContextMainMenu()
        {
            // In-game commands are dropped when returning to the main menu, so game code has to
            // register them again on the next entry.
            ClearIngameCommands();
            _instance._currentContext = ConsoleContext.MainMenu;
            _instance.ShowConsoleAutocompletes();
        }
        public static void SetContextIngame()
        {
            _instance._currentContext = ConsoleContext.InGame;
            _instance.ShowConsoleAutocompletes();
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= Log;
        }
        private void Update()
        {
            // if console is open, do not double accept bindings
            if (ConsoleOpen)
                return;
            
            // no need to loop if bindings are disabled
            if (!_enableBindings)
                return;

            // loop through all bindings
            for (int i = 0; i < _devcommandsKeyBindings.Count; i++)
            {
                DevcommandsKeyBindings bindings = _devcommandsKeyBindings[i];
                // Only the first key's press edge is tested, so order matters. For bindings {F1,
                // LeftControl}, holding Ctrl and then pressing F1 fires, but pressing F1 first
                // does not.
                if (Input.GetKeyDown(bindings.Bindings[0]))
                {
                    bool allKeyPressesOn = true;

                    // loop through keys (first one is already pressed)
                    for (int k = 1; k < bindings.Bindings.Length; k++)
                    {
                        // if any of the expected keys are not pressed, interrupt
                        if (!Input.GetKey(bindings.Bindings[k]))
                        {
                            allKeyPressesOn = false;
                            break;
                        }
                    }

                    if (allKeyPressesOn)
                    {
                        // Goes through the same path as typed input, so it is echoed,
                        // context-checked and added to history.
                        ParseCommand(bindings.Command);
                    }
                }
            }
        }

        private void InitInput()
        {
            consoleInputMap = new ConsoleControls();
            // Every action is enabled here. `CloseConsole` in `Init` then disables all but Toggle
            // until the console opens.
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.Toggle)).performed += ctx => ToggleConsole();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.Submit)).performed += ctx => OnSubmit();
            consoleInputMap.FindAction("AutoComplete").performed += ctx => OnAutoComplete();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.PreviousCommand)).performed += ctx => OnPreviousCommand();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.NextCommand)).performed += ctx => OnNextCommand();
            consoleInputMap.Enable();
        }

        #region Commands

        private void InitDefaultCommands()
        {
            commandCache = new Dictionary<string, ConsoleCommandGroup>();
            RegisterCommand(new ConsoleCommand(ConsoleContext.None,
                "help", "List all available commands.", string.Empty,
                this.Help));
            RegisterCommand(new ConsoleCommand(ConsoleContext.None,
                "clear", "Clear all text from console window.", string.Empty,
                this.ClearConsole));
            RegisterCommand(new ConsoleCommand(ConsoleContext.None,
                "debugbindings", "Enable/Disable debug hotkeys listed under devcommands bindings.", string.Empty,
                () =>
                {
                _enableBindings = !_enableBindings;
                PrintLineToConsole("Devcommands bindings enabled: " + (_enableBindings ? "ON" : "OFF"));
                }));
            RegisterCommand(new ConsoleCommand(ConsoleContext.None,
                "listbindings", "List all available bindings.", string.Empty,
                () => ListAllBindings()));
            RegisterCommand(new ConsoleCommand(ConsoleContext.None,
                "fps", "Shows current frames per second.", string.Empty,
                () => _fpsDisplay.SetActive(!_fpsDisplay.activeSelf)));
            RegisterCommand(new ConsoleCommand(ConsoleContext.None,
                "showdebuglines", "Toggles visibility of ingame debug lines.", string.Empty,
                () =>
                {
                    // Flips the stored value between 0 and 1. A missing key counts as off, so the
                    // first use turns the lines on.
                    if (PlayerPrefs.HasKey("DebugLinesVisible"))
                        PlayerPrefs.SetInt("DebugLinesVisible", 1 - PlayerPrefs.GetInt("DebugLinesVisible"));
                    else
                        PlayerPrefs.SetInt("DebugLinesVisible", 1);

                    S_DebugHelper.UpdateShowingDebugLines();
                }));
        }

        private void ListAllBindings()
        {
            PrintTextToConsole("Here's the list of all available bindings.");
            for (int i = 0; i < _devcommandsKeyBindings.Count; i++)
            {
                var b = _devcommandsKeyBindings[i];
                PrintTextToConsole($" {b.Command} - " +
                    $"{string.Join(" + ", b.Bindings.Select(k => k.ToString()).ToArray())}");
            }
        }

        private void Help()
        {
            // Keywords are sorted alphabetically. Each group prints all of its commands, so a word
            // like `set` with two registrations appears twice.
            var keywords = new List<string>(commandCache.Count);
            keywords = commandCache.Keys.ToList();
            keywords.Sort();
            PrintTextToConsole("Here's the list of all available commands.");
            for (int i = 0; i < keywords.Count; i++)
            {
                for (int k = 0; k < commandCache[keywords[i]].Commands.Count; k++)
                {
                    var c = commandCache[keywords[i]].Commands[k];
                    PrintTextToConsole(" " + c.Keyword + " - " + c.Description);
                }
            }
        }

        /// <summary>
        /// Holds all commands sharing a first word. Their order is registration order, which
        /// `ParseCommand` scans from the end.
        /// </summary>
        private class ConsoleCommandGroup
        {
            public string Keyword;
            public List<BaseConsoleCommand> Commands;
        }


        #endregion

        #region Features

        private void InitLogs()
        {
            // Exceptions are stored in the Error queue. Every type other than Error, Exception and
            // Warning goes to the Log queue.
            logCache = new Dictionary<LogType, Queue<string>>
            {
                { LogType.Log, new Queue<string>() },
                { LogType.Warning, new Queue<string>() },
                { LogType.Error, new Queue<string>() },
            };

            _logs = "";
            _warnings = "";
            _errors = "";
            logButton.SetCount(0);
            warningButton.SetCount(0);
            errorButton.SetCount(0);

            // Unsubscribed in `OnDestroy`. Logging is captured whether the console is open or not.
            Application.logMessageReceived += Log;
        }

        private void ToggleConsole()
        {
            if (!_consoleAllowed)
                return;

            isConsoleOpen = !isConsoleOpen;
            if (isConsoleOpen)
                OpenConsole();
            else
                CloseConsole(true);
        }
        private void OpenConsole()
        {
            // Saves the current context and switches to `None`, so typing in the console does not
            // drive gameplay. `CloseConsole` restores it.
            _previousInputContext = S_InputManager.CurrentContext;
            S_InputManager.SwitchContext(InputContext.None);

            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.Submit)).Enable();
            consoleInputMap.FindAction("Autocomplete").Enable();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.PreviousCommand)).Enable();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.NextCommand)).Enable();

            holder.SetActive(true);

            consoleInput.ActivateInputField();
            consoleInput.Select();
            // Refreshes suggestions on every text change while open. It is removed again in
            // `CloseConsole`.
            consoleInput.onValueChanged.AddListener(ShowConsoleAutocompletes);
            ShowConsoleAutocompletes();

            if (!_firstOpen)
            {
                _firstOpen = true;
                var version = string.Empty;
                // Only the first line of `BuildInfo.txt` in streaming assets is shown as the build
                // string.
                if (System.IO.File.Exists(Application.streamingAssetsPath + "/BuildInfo.txt"))
                {
                    using (System.IO.StreamReader stream = new System.IO.StreamReader(Application.streamingAssetsPath + "/BuildInfo.txt"))
                    {
                        version = stream.ReadLine();
                    }
                }
                else
                    version = "No version provided.";

                PrintTextToConsole("Welcome to Heretical console!");
                PrintTextToConsole("Heretical build: " + version);
                PrintTextToConsole("Type 'help' to see all available commands.");
            }

            // If input field has backtick in it when opening it, remove the whole schebang
            if (consoleInput.text.Contains('`'))
                consoleInput.text = consoleInput.text.Replace("`", "");
        }

        private void CloseConsole(bool switchContext)
        {
            // The saved context is restored only if it is still `None`. If other code switched
            // context while the console was open, that choice is kept.
            if (switchContext && S_InputManager.CurrentContext == InputContext.None)
                S_InputManager.SwitchContext(_previousInputContext);

            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.Submit)).Disable();
            consoleInputMap.FindAction("Autocomplete").Disable();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.PreviousCommand)).Disable();
            consoleInputMap.FindAction(nameof(ConsoleControls.ConsoleActions.NextCommand)).Disable();

            holder.SetActive(false);
            consoleInput.onValueChanged.RemoveListener(ShowConsoleAutocompletes);
        }

        
        /// <summary>
        /// Clears only the command transcript. The log buffers and their counts remain.
        /// </summary>
        private void ClearConsole()
        {
            _displayText = "";
            _commands = "";
            consoleText.text = "";
        }

        private void PrintCommandToConsole(string text)
        {
            // Switches the view from any log filter back to the transcript before appending, so
            // the new line is visible.
            if (activeButton != null)
                activeButton.TurnOff(true);

            // Echoed input lines start with `>`, while output from `PrintTextToConsole` is
            // indented by three spaces. A `verticalNormalizedPosition` of 0 scrolls to the bottom.
            _commands += "\n>" + text;
            _displayText = _commands;
            consoleText.text = _displayText;
            scrollRect.verticalNormalizedPosition = 0;
        }
        public static void PrintErrorToConsole(string error)
        {
            _instance.PrintTextToConsole("<color=#ff4444>" + error + "</color>");
        }
        public static void PrintLineToConsole(string line)
        {
            _instance.PrintTextToConsole(line);
        }
        /// <summary>
        /// Use it to print info to console
        /// </summary>
        /// <param name="text"></param>
        public void PrintTextToConsole(string text)
        {
            if (activeButton != null)
                activeButton.TurnOff(true);

            _commands += "\n" + "   " + text;
            _displayText = _commands;
            consoleText.text = _displayText;
            scrollRect.verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// You can register multiple commands using the same Keyword (string before the first space) 
        /// and different values after the first syllable
        /// example: 'set health' 'set age'
        /// otherwise set will be overwritten
        /// </summary>
        /// <param name="newCommand"></param>
        public static void RegisterCommand(BaseConsoleCommand newCommand)
        {
            // The group key is the text before the first space. `set health` and `set age` both
            // land in group `set`, and registering the same keyword again appends another command
            // rather than replacing one.
            string keyword = newCommand.Keyword;

            if (keyword.Contains(CONSOLE_COMMANDS_DELIMITER))
            {
                var parts = keyword.Split(CONSOLE_COMMANDS_DELIMITER);
                keyword = parts[0];
            }

            // check if command exist and add to the list of comamnds
            if (_instance.commandCache.ContainsKey(keyword))
                _instance.commandCache[keyword].Commands.Add(newCommand);

            // otherwise create new group
            else
                _instance.commandCache.Add(keyword,
                    new ConsoleCommandGroup()
                    {
                        Keyword = keyword,
                        Commands = new List<BaseConsoleCommand>()
                        {
                            newCommand
                        }
                    });

            // If the console is visible, suggestions are rebuilt at once so a newly registered
            // command shows up.
            if (_instance.holder.activeInHierarchy)
                _instance.ShowConsoleAutocompletes();
        }
        public static void RegisterBinding(string command, params KeyCode[] keys)
        {
            // Duplicates are detected by command text only. A second binding for the same command
            // is ignored, even with different keys.
            for (int i = 0; i < _instance._devcommandsKeyBindings.Count; i++)
            {
                // check if we already have the same binding
                if (_instance._devcommandsKeyBindings[i].Command == command)
                    return;
            }

            _instance._devcommandsKeyBindings.Add(
                new DevcommandsKeyBindings()
                {
                    Command = command,
                    Bindings = keys
                });
        }
        private void OnSubmit()
        {
            // An empty submit is ignored and leaves the field as it is.
            if (string.IsNullOrEmpty(consoleInput.text))
                return;

            ParseCommand(consoleInput.text);

            consoleInput.text = string.Empty;
            // The field is refocused after clearing so several commands can be typed in a row.
            consoleInput.ActivateInputField();
        }

        private void ParseCommand(string input)
        {
            PrintCommandToConsole(input);

            // get words , check for second words etc.
            var terms = input.Split(CONSOLE_COMMANDS_DELIMITER);
            // Only trailing whitespace is trimmed from the keyword. Keyword matching is
            // case-sensitive, unlike the autocomplete filter.
            string keyword = terms[0].RemoveWhitespaceAtEnd();
            // atm works but can potentially be fucky wucky later on (for supporting 'set my health' etc)

            // if command is registered
            if (commandCache.ContainsKey(keyword))
            {
                string[] arguments = null;
                var command = commandCache[keyword];

                // An out-of-context command returns silently, with no message and no history
                // entry.
                if (!CommandInCurrentContext(command))
                    return;

                // if input is longer than 1 word, prepare arguments
                if (terms.Length > 1)
                {
                    // Splitting on a single space keeps empty pieces. For example, `give  5` gives
                    // terms `give`, `` and `5`, so the arguments are an empty string and `5`.
                    var tmp = new List<string>();
                    for (int i = 1; i < terms.Length; i++)
                        tmp.Add(terms[i].RemoveWhitespace());
                    arguments = tmp.ToArray();
                }

                string error = string.Empty;
                // if single command, just execute (no matter if it has or doesnt have arguments)
                if (command.Commands.Count == 1)
                {
                    if (arguments != null)
                        error = command.Commands[0].Execute(arguments);
                    else
                        error = command.Commands[0].Execute();
                }
                // loop through secondary commands, executing first one which matches argument count
                else
                {
                    // get current commands
                    var returnCommands = command.Commands;
                    // if arguments passed in, match length with commands
                    if (arguments != null)
                    {
                        var len = arguments.Length;
                        // Scans from the most recently registered command backwards and runs the
                        // first one whose `DesiredArguments` is at most the argument count, with
                        // index 0 as the fallback. For example, with `set health` (needs 1)
                        // registered before `set age` (needs 2), one argument skips index 1 and
                        // runs index 0.
                        for (int i = returnCommands.Count - 1; i >= 0; i--)
                        {
                            if (len >= returnCommands[i].DesiredArguments || i == 0)
                            {
                                error = returnCommands[i].Execute(arguments);
                                break;
                            }
                        }
                    }
                    // no arguments passed in, execute first command with zero args
                    else
                    {
                        // do all commands with 0 args
                        for (int i = returnCommands.Count - 1; i >= 0; i--)
                        {
                            if (returnCommands[i].DesiredArguments == 0)
                            {
                                error += returnCommands[i].Execute();
                                if (error != string.Empty)
                                    error += "\n";
                            }
                        }
                    }
                }

                // An empty string from `Execute` means success. Any other text is printed in red.
                if (error != string.Empty)
                    PrintErrorToConsole(error);

                _previousCommands.Add(input);
                // Setting the pointer one past the newest entry makes the next Previous press
                // recall the command just run.
                _previousCommandsPointer = _previousCommands.Count;
            }
            else
            {
                var text = $"Command: {keyword} - not recognized...";
                // An unrecognised keyword is echoed with the `>` prefix and is not added to
                // history.
                PrintCommandToConsole(text);
            }
        }

        private bool CommandInCurrentContext(ConsoleCommandGroup group)
        {
            if (group.Commands[0].Context == ConsoleContext.None)
                return true;
            else
                return group.Commands[0].Context == _currentContext;
        }

        /// <summary>
        /// The string parameter lets this method act as an `onValueChanged` listener. It always
        /// reads `consoleInput.text` itself.
        /// </summary>
        private void ShowConsoleAutocompletes(string entry = "")
        {
            var currentInput = consoleInput.text;

            // Cut off empty spaces, cut off words until there are none
            currentInput = currentInput.Trim(' ', '\n', '\t', '.', ',').ToLower();
            // Only the first word is used to match keywords. Any later words are used below for
            // argument suggestions.
            var terms = currentInput.Split(' ');
            currentInput = terms[0];

            var autocompletes = new List<string>(commandCache.Count);
            autocompletes = commandCache.Keys.ToList();

            // The "more" label is taken out of the holder before it is cleared. It is reattached
            // afterwards as the last child.
            _autocompleteMore.SetParent(null);
            _autocompleteHolder.Clear();

            _autocompletesSecondWord = false;
            _autocompletesThirdWord = false;

            // Matching is a case-insensitive substring test, not a prefix test. For example, `bug`
            // matches both `debugbindings` and `showdebuglines`.
            autocompletes = commandCache.Keys.
                Where(x => x.ToLower().Contains(currentInput) && CommandInCurrentContext(commandCache[x])).ToList();

            // only show secondary commands if we only have single option and it is fully typed out already
            if (autocompletes.Count == 1)
            {
                // can display first logs
                var keyword = autocompletes[0];
                // Argument suggestions start only once exactly one keyword remains and the first
                // word equals it. They come from the group's first command.
                if (currentInput == keyword.ToLower() || (terms != null && terms[0] == keyword.ToLower()))
                {
                    autocompletes = commandCache[keyword].Commands[0].AllowedFirstArguments.ToList();
                    if (terms != null && terms.Length > 0)
                    {
                        string secondTerm = string.Empty;
                        if (terms.Length > 1)
                            secondTerm = terms[1];

                        secondTerm = secondTerm.Trim(' ', '\n', '\t', '.', ',').ToLower();
                        if (secondTerm != string.Empty)
                        {
                            autocompletes = autocompletes.Where(x => x.ToLower().Contains(secondTerm)).ToList();
                        }

                        // If the second word exactly matches the only remaining first-argument
                        // option and second arguments exist, suggestions move on to the third
                        // word.
                        if (autocompletes.Count == 1 && secondTerm.ToLower() == autocompletes[0].ToLower() && commandCache[keyword].Commands[0].AllowedSecondArguments != null)
                        {
                            _autocompletesThirdWord = true;
                            autocompletes = commandCache[keyword].Commands[0].AllowedSecondArguments.ToList();

                            if (terms.Length > 2)
                            {
                                var thirdTerm = terms[2];
                                thirdTerm = thirdTerm.Trim(' ', '\n', '\t', '.', ',').ToLower();
                                autocompletes = autocompletes.Where(x => x.ToLower().Contains(thirdTerm)).ToList();
                            }
                        }
                        else
                        {
                            // must've been an invalid command combo
                            _autocompletesSecondWord = true;
                        }
                    }
                }
            }

            if (autocompletes == null)
                _allAutocompletes = new string[0];
            else if (_autocompletesSecondWord)
                _allAutocompletes = commandCache[terms[0]].Commands[0].AllowedFirstArguments;
            else if (_autocompletesThirdWord)
                _allAutocompletes = commandCache[terms[0]].Commands[0].AllowedSecondArguments;
            else
                _allAutocompletes = autocompletes.ToArray();

            // At most six entries are created. Each button captures its own `_entry` copy, so a
            // click inserts that entry's text.
            for (int i = 0; i < Math.Min(6, autocompletes.Count); i++)
            {
                var _entry = autocompletes[i];

                var _completionEntry = GameObject.Instantiate(_autocompleteEntryPrefab, _autocompleteHolder);
                _completionEntry.GetComponent<TextMeshProUGUI>().text = _entry;
                _completionEntry.GetComponent<Button>().onClick.AddListener(
                    () => SetEntryText(_entry, false)
                    );
            }

            _autocompleteMore.SetParent(_autocompleteHolder);
            // For example, 9 matches show 6 entries and the label "... 3 more".
            if (autocompletes.Count > 6)
            {
                _autocompleteMore.GetComponent<TextMeshProUGUI>().text = $"... {autocompletes.Count - 6} more";
                _autocompleteMore.gameObject.SetActive(true);
            }
            else
                _autocompleteMore.gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses the same detach-and-reattach steps as `ShowConsoleAutocompletes`, then hides the
        /// "more" label.
        /// </summary>
        private void ClearAutocomplete()
        {
            _autocompleteMore.SetParent(null);
            _autocompleteHolder.Clear();
            _autocompleteMore.SetParent(_autocompleteHolder);
            _autocompleteMore.gameObject.SetActive(false);
        }

        private void OnAutoComplete()
        {
            // if we have autocompletes
            var autocompleteEntries = _autocompleteHolder.GetComponentsInChildren<TextMeshProUGUI>();
            if (autocompleteEntries != null && autocompleteEntries.Length != 0)
            {
                var first = autocompleteEntries[0];
                if (_autocompletesSecondWord)
                {
                    // Keeps the words already typed and replaces only the word being completed.
                    // For example, `set he` becomes `set health`.
                    var keyword = consoleInput.text.Split(' ')[0];
                    consoleInput.text = keyword + ' ' + first.text;
                }
                else if (_autocompletesThirdWord)
                {
                    var keyword = consoleInput.text.Split(' ')[0];
                    var second = consoleInput.text.Split(' ')[1];
                    consoleInput.text = keyword + ' ' + second + ' ' + first.text;
                }
                else
                {
                    consoleInput.text = first.text;
                }
                consoleInput.ActivateInputField();
                consoleInput.Select();
                consoleInput.MoveToEndOfLine(false, false);
                // The caret is moved now and again one frame later through `LateCaretMoveIE`. The
                // coroutine is only started while this object is active.
                if (gameObject.activeInHierarchy)
                    StartCoroutine(LateCaretMoveIE());
            }
        }

        /// <summary>
        /// Prints `_allAutocompletes`, which `ShowConsoleAutocompletes` last filled.
        /// </summary>
        public void ShowAllAutocompleteOptions()
        {
            PrintCommandToConsole("Available options are:");
            for (int i = 0; i < _allAutocompletes.Length; i++)
            {
                PrintTextToConsole(_allAutocompletes[i]);
            }
        }

        private void OnPreviousCommand()
        {
            _previousCommandsPointer--;
            SelectCommandFromPreviousIndex();
        }
        private void OnNextCommand()
        {
            _previousCommandsPointer++;
            SelectCommandFromPreviousIndex();
        }
        private void SelectCommandFromPreviousIndex()
        {
            // Clamps the pointer to the range -1 to `Count`, clearing the input at either end. For
            // example, with 3 entries and the pointer at 3, Previous shows entry 2 and Next
            // returns to 3 and an empty line.
            if (_previousCommandsPointer >= _previousCommands.Count)
            {
                _previousCommandsPointer = _previousCommands.Count;
                consoleInput.text = String.Empty;
            }
            else if (_previousCommandsPointer < 0)
            {
                _previousCommandsPointer = -1;
                consoleInput.text = String.Empty;
            }
            else
            {
                if (_previousCommands.Count > 0)
                    SetEntryText(_previousCommands[_previousCommandsPointer], true);
                else
                    consoleInput.text = String.Empty;
            }
        }

        /// <summary>
        /// Moves caret to the end of line after input is changed
        /// </summary>
        /// <returns></returns>
        private System.Collections.IEnumerator LateCaretMoveIE()
        {
            yield return null;
            consoleInput.MoveToEndOfLine(false, false);
        }
        /// <summary>
        /// History recall passes `true` and replaces the whole line. Autocomplete clicks pass
        /// `false` and keep the keyword, and the second word too in third-word mode.
        /// </summary>
        private void SetEntryText(string text, bool overridesInput)
        {
            if (!overridesInput && (_autocompletesSecondWord || _autocompletesThirdWord))
            {
                var keyword = consoleInput.text.Split(' ')[0];
                if (_autocompletesSecondWord)
                {
                    consoleInput.text = keyword + ' ' + text;
                }
                else if (_autocompletesThirdWord)
                {
                    var second = consoleInput.text.Split(' ')[1];
                    consoleInput.text = keyword + ' ' + second + ' ' + text;
                }
            }
            else
            {
                consoleInput.text = text;
            }
            consoleInput.ActivateInputField();
            consoleInput.Select();
            consoleInput.MoveToEndOfLine(false, false);
            if (gameObject.activeInHierarchy)
                StartCoroutine(LateCaretMoveIE());
        }

        #endregion

        #region Log Parsing

        private void Log(string message, string stackTrace, LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                case LogType.Exception:
                    // Each message is added to its buffer and counted on its button even when that
                    // view is not showing.
                    FormatAndInsertLogMessage(type, message, stackTrace, ref _errors, logCache[LogType.Error]);
                    errorButton.IncrementCount();
                    break;
                case LogType.Warning:
                    FormatAndInsertLogMessage(type, message, stackTrace, ref _warnings, logCache[LogType.Warning]);
                    warningButton.IncrementCount();
                    break;
                default:
                    FormatAndInsertLogMessage(type, message, stackTrace, ref _logs, logCache[LogType.Log]);
                    logButton.IncrementCount();
                    break;
            }
        }

        private void FormatAndInsertLogMessage(
            LogType type,
            string message,
            string stackTrace,
            ref string logDisplayText,
            Queue<string> logContainer)
        {
            var time = DateTime.Now.ToString("HH:mm:ss");
            // The shown text is the queue entries joined in order, so removing the oldest entry's
            // length from the front drops exactly that entry.
            if (logContainer.Count > logEntriesLimit)
            {
                var dequeued = logContainer.Dequeue();
                logDisplayText = logDisplayText.Remove(0, dequeued.Length);
            }
            // The stack trace goes on its own line under a header of type, local time and message.
            string entry = $">[{type}] - [{time}] - {message}\n{stackTrace}\n";
            logContainer.Enqueue(entry);
            logDisplayText = logDisplayText + entry;
        }
        /// <summary>
        /// Unlike the button overload, this one leaves `activeButton` unchanged.
        /// </summary>
        public static void ShowLogs(LogType type)
        {
            _instance.ShowLogsInternal(type);
        }
        public static void ShowLogs(S_ConsoleLogButton button)
        {
            if (_instance.activeButton != null)
                _instance.activeButton.TurnOff(false);

            _instance.activeButton = button;
            _instance.ShowLogsInternal(button.LogType);
        }

        public static void HideLogs(bool showCommands)
        {
            _instance.HideLogsInternal(showCommands);
            _instance.activeButton = null;
        }

        /// <summary>
        /// A `LogType` not listed here, such as Assert, leaves the current display text as it is.
        /// </summary>
        private void ShowLogsInternal(LogType type)
        {
            switch (type)
            {
                case LogType.Log:
                    _displayText = _logs;
                    break;
                case LogType.Warning:
                    _displayText = _warnings;
                    break;
                case LogType.Error:
                case LogType.Exception:
                    _displayText = _errors;
                    break;
            }

            consoleText.text = _displayText;
            scrollRect.verticalNormalizedPosition = 0;
        }
        private void HideLogsInternal(bool showCommands)
        {
            // `_commands` stays null until the first print. The null check makes that case an
            // empty view.
            if (showCommands && _commands != null)
                consoleText.text = _commands;
            else
                consoleText.text = "";

            _displayText = consoleText.text;
        }

        #endregion

    }
}
