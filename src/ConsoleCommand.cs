using UnityEngine;
using UnityEngine.Events;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Console;

/// <summary>
/// Console command that can execute UnityActions with no parameters but only a description to define.
/// </summary>
public class ConsoleCommand : BaseConsoleCommand
{
    /// <summary>
    /// All registered actions fire together, in the order they were added.
    /// </summary>
    protected UnityEvent executeCommand;

    /// <summary>
    /// Consturctor used for defining the commands.
    /// </summary>
    /// <param name="context"> Console context to register from </param>
    /// <param name="keyword"> Keyword for the command </param>
    /// <param name="description"> Description of the command </param>
    /// <param name="commandExecutedMessage"> Message to be displayed whenever the command is executed </param>
    /// <param name="action"> UnityActions to register to the command </param>
    public ConsoleCommand(S_Console.ConsoleContext context, string keyword, string description, 
        string commandExecutedMessage, params UnityAction[] actions)
        : base(context, keyword, description, commandExecutedMessage)
    {
        executeCommand = new UnityEvent();

        // With zero actions the command still exists and does nothing when executed.
        for(int i = 0; i < actions.Length; i++)
        { 
            executeCommand.AddListener(actions[i]);
        }
    }

    /// <summary>
    /// Invokes the UnityEvent with no parameters.
    /// </summary>
    /// <param name="args> Arguments passed on to the command </param>
    public override string Execute(params string[] args)
    {
        // Arguments are ignored; any count is accepted.
        executeCommand.Invoke();
        // An empty string means success; any other return value is shown as an error.
        return string.Empty;
    }

    /// <summary>
    /// Registers a UnityAction to the event.
    /// </summary>
    /// <param name="action"> Action to register </param>
    public void RegisterAction(UnityAction action)
    {
        // Actions added later run after the ones given to the constructor.
        executeCommand.AddListener(action);
    }
}

/// <summary>
/// Console command that can execute UnityActions with one parameter T0 and a description to define.
/// </summary>
/// <typeparam name="T0"> Parameter of the UnityAction </typeparam>
public class ConsoleCommand<T0> : BaseConsoleCommand where T0 : System.IConvertible
{
    /// <summary>
    /// Typed arguments are parsed from strings just before the actions are invoked.
    /// </summary>
    protected UnityEvent<T0> executeCommand;

    /// <summary>
    /// Overriding base properties that defines the amount of parameters expected, in this case one
    /// </summary>
    public override int DesiredArguments
    {
        get
        {
            return 1;
        }
    }

    /// <summary>
    /// Consturctor used for defining the commands.
    /// </summary>
    /// <param name="context"> Console context to register from </param>
    /// <param name="keyword"> Keyword for the command </param>
    /// <param name="description"> Description of the command </param>
    /// <param name="commandExecutedMessage"> Message to be displayed whenever the command is executed </param>
    /// <param name="action"> UnityActions to register to the command </param>
    public ConsoleCommand(S_Console.ConsoleContext context, string keyword, string description, 
        string commandExecutedMessage, params UnityAction<T0>[] actions) : base(context, keyword, description, commandExecutedMessage)
    {
        executeCommand = new UnityEvent<T0>();

        for (int i = 0; i < actions.Length; i++)
        {
            executeCommand.AddListener(actions[i]);
        }
    }

    /// <summary>
    /// Invokes the UnityEvent with one parameter of type T0
    /// </summary>
    /// <param name="args> Arguments passed on to the command </param>
    public override string Execute(params string[] args)
    {
        // Extra arguments beyond the first are ignored.
        if (args.Length < 1)
        {
            return "Not enough arguments to execute command";
        }

        // Used to verify if the keyword requires a certain first argument
        if (_allowedFirstArguments != null && _allowedFirstArguments.Length > 0)
        {
            // The whitelist compares the raw first token before any conversion, so it must hold
            // the exact strings users type.
            if (!_allowedFirstArguments.Contains(args[0]))
            {
                return "This command only accepts certain arguments as first argument. Look at autofill options to see what is allowed.";
            }
        }

        // Uses the System.IConvertible interface to convert the string argument into type T0
        string error = ConvertArgument(args[0], out T0 param);
        if (error != string.Empty)
            return error;
        executeCommand.Invoke(param);
        return string.Empty;
    }

    /// <summary>
    /// Registers a unityAction to the event.
    /// </summary>
    /// <param name="action"> Action to register </param>
    public void RegisterAction(UnityAction<T0> action)
    {
        executeCommand.AddListener(action);
    }
}

/// <summary>
/// Console command that can execute UnityActions with two parameters T0 & T1 and a description to define.
/// </summary>
/// <typeparam name="T0"> First parameter of the UnityAction </typeparam>
/// <typeparam name="T1"> Second parameter of the UnityAction </typeparam>
public class ConsoleCommand<T0, T1> : BaseConsoleCommand where T0 : System.IConvertible where T1 : System.IConvertible
{
    /// <summary>
    /// Same flow as the one-argument command, with two parsed arguments.
    /// </summary>
    protected UnityEvent<T0, T1> executeCommand;

    /// <summary>
    /// Overriding base properties that defines the amount of parameters expected, in this case two
    /// </summary>
    public override int DesiredArguments
    {
        get
        {
            return 2;
        }
    }

    /// <summary>
    /// Consturctor used for defining the commands.
    /// </summary>
    /// <param name="context"> Console context to register from </param>
    /// <param name="keyword"> Keyword for the command </param>
    /// <param name="description"> Description of the command </param>
    /// <param name="commandExecutedMessage"> Message to be displayed whenever the command is executed </param>
    /// <param name="action"> UnityActions to register to the command </param>
    public ConsoleCommand(S_Console.ConsoleContext context, string keyword, string description,
        string commandExecutedMessage, params UnityAction<T0, T1>[] actions) : base(context, keyword, description, commandExecutedMessage)
    {
        executeCommand = new UnityEvent<T0, T1>();

        for (int i = 0; i < actions.Length; i++)
        {
            executeCommand.AddListener(actions[i]);
        }
    }

    /// <summary>
    /// Invokes the UnityEvent with two parameters of type T0 and T1 respectively
    /// </summary>
    /// <param name="args> Arguments passed on to the command </param>
    public override string Execute(params string[] args)
    {
        // Returns an error when fewer than two tokens are given; any past the second are ignored.
        if (args.Length < 2)
        {
            return "Not enough arguments to execute command";
        }

        // Used to verify if the keyword requires a certain first argument
        if (_allowedFirstArguments != null && _allowedFirstArguments.Length > 0)
        {
            if (!_allowedFirstArguments.Contains(args[0]))
            {
                return "This command only accepts certain arguments as first argument. Look at autofill options to see what is allowed.";
            }
        }

        // Uses the System.IConvertible interface to convert the string arguments into types T0 and T1
        string error = ConvertArgument(args[0], out T0 param1) + ConvertArgument(args[1], out T1 param2);
        if (error != string.Empty)
            return error;
        executeCommand.Invoke(param1, param2);
        return string.Empty;
    }

    /// <summary>
    /// Registers a unityAction to the event
    /// </summary>
    /// <param name="action"> Action to register </param>
    public void RegisterAction(UnityAction<T0, T1> action)
    {
        executeCommand.AddListener(action);
    }
}

/// <summary>
/// Console command that can execute UnityActions with three parameters T0, T1 & T2 and a description to define.
/// </summary>
/// <typeparam name="T0"> First parameter of the UnityAction </typeparam>
/// <typeparam name="T1"> Second parameter of the UnityAction </typeparam>
/// <typeparam name="T2"> Third parameter of the UnityAction </typeparam>
public class ConsoleCommand<T0, T1, T2> : BaseConsoleCommand where T0 : System.IConvertible where T1 : System.IConvertible where T2 : System.IConvertible
{
    /// <summary>
    /// Same flow with three parsed arguments.
    /// </summary>
    protected UnityEvent<T0, T1, T2> executeCommand;

    /// <summary>
    /// Overriding base properties that defines the amount of parameters expected, in this case three
    /// </summary>
    public override int DesiredArguments
    {
        get
        {
            return 3;
        }
    }

    /// <summary>
    /// Consturctor used for defining the commands.
    /// </summary>
    /// <param name="context"> Console context to register from </param>
    /// <param name="keyword"> Keyword for the command </param>
    /// <param name="description"> Description of the command </param>
    /// <param name="commandExecutedMessage"> Message to be displayed whenever the command is executed </param>
    /// <param name="action"> UnityActions to register to the command </param>
    public ConsoleCommand(S_Console.ConsoleContext context, string keyword, string description,
        string commandExecutedMessage, params UnityAction<T0, T1, T2>[] actions) : base(context, keyword, description, commandExecutedMessage)
    {
        executeCommand = new UnityEvent<T0, T1, T2>();

        for (int i = 0; i < actions.Length; i++)
        {
            executeCommand.AddListener(actions[i]);
        }
    }

    /// <summary>
    /// Invokes the UnityEvent with three parameters of type T0, T1 and T2 respectively
    /// </summary>
    /// <param name="args> Arguments passed on to the command </param>
    public override string Execute(params string[] args)
    {
        // Returns an error when fewer than three tokens are given; any past the third are ignored.
        if (args.Length < 3)
        {
            return "Not enough arguments to execute command";
        }

        // Used to verify if the keyword requires a certain first argument
        if (_allowedFirstArguments != null && _allowedFirstArguments.Length > 0)
        {
            if (!_allowedFirstArguments.Contains(args[0]))
            {
                return "This command only accepts certain arguments as first argument. Look at autofill options to see what is allowed.";
            }
        }

        // Uses the System.IConvertible interface to convert the string arguments into types T0, T1 and T2
        string error = ConvertArgument(args[0], out T0 param1) + ConvertArgument(args[1], out T1 param2) + ConvertArgument(args[2], out T2 param3);
        if (error != string.Empty)
            return error;
        executeCommand.Invoke(param1, param2, param3);
        return string.Empty;
    }

    /// <summary>
    /// Registers a unityAction to the event
    /// </summary>
    /// <param name="action"> Action to register </param>
    public void RegisterAction(UnityAction<T0, T1, T2> action)
    {
        executeCommand.AddListener(action);
    }
}


/// <summary>
/// Console command that can execute UnityActions with four parameters T0, T1, T2 & T3 and a description to define.
/// </summary>
/// <typeparam name="T0"> First parameter of the UnityAction </typeparam>
/// <typeparam name="T1"> Second parameter of the UnityAction </typeparam>
/// <typeparam name="T2"> Third parameter of the UnityAction </typeparam>
/// <typeparam name="T3"> Fourth parameter of the UnityAction </typeparam>
public class ConsoleCommand<T0, T1, T2, T3> : BaseConsoleCommand where T0 : System.IConvertible where T1 : System.IConvertible where T2 : System.IConvertible
    where T3 : System.IConvertible
{
    /// <summary>
    /// Same flow with four parsed arguments.
    /// </summary>
    protected UnityEvent<T0, T1, T2, T3> executeCommand;

    /// <summary>
    /// Overriding base properties that defines the amount of parameters expected, in this case four
    /// </summary>
    public override int DesiredArguments
    {
        get
        {
            return 4;
        }
    }

    /// <summary>
    /// Consturctor used for defining the commands.
    /// </summary>
    /// <param name="context"> Console context to register from </param>
    /// <param name="keyword"> Keyword for the command </param>
    /// <param name="description"> Description of the command </param>
    /// <param name="commandExecutedMessage"> Message to be displayed whenever the command is executed </param>
    /// <param name="action"> UnityActions to register to the command </param>
    public ConsoleCommand(S_Console.ConsoleContext context, string keyword, string description,
        string commandExecutedMessage, params UnityAction<T0, T1, T2, T3>[] actions) : base(context, keyword, description, commandExecutedMessage)
    {
        executeCommand = new UnityEvent<T0, T1, T2, T3>();

        for (int i = 0; i < actions.Length; i++)
        {
            executeCommand.AddListener(actions[i]);
        }
    }

    /// <summary>
    /// Invokes the UnityEvent with four parameters of type T0, T1, T2 & T3 respectively
    /// </summary>
    /// <param name="args> Arguments passed on to the command </param>
    public override string Execute(params string[] args)
    {
        // Returns an error when fewer than four tokens are given; any past the fourth are ignored.
        if (args.Length < 4)
        {
            return "Not enough arguments to execute command";
        }

        // The first-argument whitelist applies here as well, matched against the raw string.
        if (_allowedFirstArguments != null && _allowedFirstArguments.Length > 0)
        {
            if (!_allowedFirstArguments.Contains(args[0]))
            {
                return "This command only accepts certain arguments as first argument. Look at autofill options to see what is allowed.";
            }
        }

        // Uses the System.IConvertible interface to convert the string arguments into types T0, T1, T2 & T3
        string error = ConvertArgument(args[0], out T0 param1) + ConvertArgument(args[1], out T1 param2)
            + ConvertArgument(args[2], out T2 param3) + ConvertArgument(args[3], out T3 param4);
        if (error != string.Empty)
            return error;
        executeCommand.Invoke(param1, param2, param3, param4);
        return string.Empty;
    }

    /// <summary>
    /// Registers a UnityAction to the event
    /// </summary>
    /// <param name="action"> Action to register </param>
    public void RegisterAction(UnityAction<T0, T1, T2, T3> action)
    {
        executeCommand.AddListener(action);
    }
}
