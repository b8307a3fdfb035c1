using System.Linq;

public static class StringExtensions
{
    /// <summary>
    /// Removes the last character in a string if said character is a whitespace character
    /// </summary>
    /// <param name="input"> String to check </param>
    public static string RemoveWhitespaceAtEnd(this string input)
    {
        // Only one trailing whitespace character is removed. Example: "go  " becomes "go ". An
        // empty string is returned unchanged.
        if (input.Length > 0 && char.IsWhiteSpace(input[input.Length - 1]))
        {
            return input.Substring(0, input.Length - 1);
        }
        else
        {
            return input;
        }
    }

    /// <summary>
    /// Removes all whitespace characters in a string
    /// </summary>
    /// <param name="input"> String to check </param>
    public static string RemoveWhitespace(this string input)
    {
        // Strips interior whitespace too. Example: "a b" becomes "ab".
        return new string(input.ToCharArray()
            .Where(c => !char.IsWhiteSpace(c))
            .ToArray());
    }
}
