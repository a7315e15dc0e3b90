/*
 * Asks the user for a text value on the console, shows a default and optional warnings, and reads
 * lines in a loop until it gets an answer. ValuePromptWithPredicate builds on ValuePrompt and asks
 * again until a caller-supplied check accepts the value.
 */
using System;
using deploylib.Common;

namespace deploylib.CommandLine
{
    public class DefaultConsoleUserInterface : DefaultConsole, IConsoleUserInterface
    {
        public string ValuePrompt(string prompt, string defaultValue, bool allowUseDefault = true, string[] warnings = null)
        {
            string resultValue;
            // The prompt repeats only when the input is empty and no default is allowed. A
            // non-empty line breaks out, and an empty line with a default allowed returns early.
            while (true)
            {
                using (TextColour(ConsoleColor.Cyan))
                {
                    WriteLine($"{prompt}\t\t({defaultValue})");
                }

                if (warnings != null)
                {
                    using (TextColour(ConsoleColor.Yellow))
                    {
                        foreach (var lines in warnings)
                        {
                            WriteLine(lines);
                        }
                    }
                }

                Write(">");

                resultValue = ReadLine();

                if (!resultValue.IsNullOrEmpty())
                {
                    break;
                }

                if (allowUseDefault)
                {
                    // Echoes the chosen default and then a blank line, matching the blank line the
                    // non-empty path writes after the loop.
                    WriteLine(defaultValue);
                    WriteLine();
                    return defaultValue;
                }

                using (TextColour(ConsoleColor.Red))
                {
                    WriteLine($"A value must be specified for this setting");
                }
            }

            WriteLine();


            return resultValue;
        }

        public string ValuePromptWithPredicate(string prompt, string defaultValue, Func<string, bool> predicate, string errorText)
        {
            string resultValue;
            bool isValid;

            do
            {
                // Defaults are always allowed here, so an empty answer yields defaultValue, which
                // the predicate must still accept.
                resultValue = ValuePrompt(prompt, defaultValue);
                isValid = predicate(resultValue);

                if (!isValid)
                {
                    using (TextColour(ConsoleColor.Red))
                    {
                        Console.WriteLine(errorText);
                        Console.WriteLine();
                    }
                }
            } while (!isValid);

            return resultValue;
        }
    }
}
