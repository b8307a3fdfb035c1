/*
 * Abstract base for console commands: each subclass supplies a keyword, description and success
 * message through the constructor and implements Execute, which returns the text the console
 * shows. Lists of accepted first and second arguments can be attached after construction through
 * the setters. ConvertArgument lets subclasses parse typed arguments without throwing.
 */
using UnityEngine;
using static CyroRia.Console.S_Console;

namespace CyroRia.Console
{
    public abstract class BaseConsoleCommand
    {
        protected ConsoleContext context;
        protected string keyword;
        protected string description;
        protected string commandExecutedMessage;

        protected string[] _allowedFirstArguments;
        protected string[] _allowedSecondArguments;

        public BaseConsoleCommand(ConsoleContext context, string keyword, string description, string commandExecutedMessage)
        {
            this.context = context;
            this.keyword = keyword;
            this.description = description;
            this.commandExecutedMessage = commandExecutedMessage;
            // The first-argument list starts empty rather than null, while the second-argument
            // list stays null until SetAllowedSecondArguments is called.
            _allowedFirstArguments = new string[] { };
        }

        public abstract string Execute(params string[] args);
        public string[] AllowedFirstArguments => _allowedFirstArguments;
        public string[] AllowedSecondArguments => _allowedSecondArguments;
        public virtual string Keyword => keyword;
        public string Description => description;
        public string CommandExecutedMessage => commandExecutedMessage;
        public ConsoleContext Context => context;
        /// <summary>
        /// Zero unless a subclass overrides it to say how many arguments it expects.
        /// </summary>
        public virtual int DesiredArguments => 0;

        public void SetAllowedFirstArguments(params string[] allowed)
        {
            // Keeps a reference to the caller's array; later changes to that array show through
            // AllowedFirstArguments.
            _allowedFirstArguments = allowed;
        }
        public void SetAllowedSecondArguments(string[] allowed)
        {
            _allowedSecondArguments = allowed;
        }

        /// <summary>
        /// Converts one typed argument to T. A word where a number is wanted gives an error text
        /// (shown by the console) instead of an exception; success gives an empty string.
        /// </summary>
        protected static string ConvertArgument<T>(string arg, out T value) where T : System.IConvertible
        {
            // The out value must be assigned on every path, so a failed conversion leaves it at
            // default(T), for example 0 for int.
            value = default(T);
            try { value = (T)System.Convert.ChangeType(arg, typeof(T)); }
            catch (System.Exception e) when (e is System.FormatException || e is System.OverflowException || e is System.InvalidCastException)
            {
                // For example, ConvertArgument<int>("abc", out v) returns "Invalid argument 'abc',
                // expected Int32." with v = 0, while "12" returns an empty string with v = 12.
                return string.Format("Invalid argument '{0}', expected {1}.", arg, typeof(T).Name);
            }
            return string.Empty;
        }
    }
}
