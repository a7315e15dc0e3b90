/*
 * Declares the console prompting operations, on top of IConsole, that DefaultConsoleUserInterface
 * implements.
 */
using System;

namespace deploylib.CommandLine
{
    public interface IConsoleUserInterface : IConsole
    {
        string ValuePrompt(string prompt, string defaultValue, bool allowUseDefault = true, string[] warnings = null);
        string ValuePromptWithPredicate(string prompt, string defaultValue, Func<string, bool> predicate, string errorText);
    }
}
