/*
 * Writes to and reads from the process console through IConsole. Each write method sends its text
 * to System.Console and then hands the same arguments to a private trace helper. TextColour sets
 * the foreground colour and returns a disposable that resets the colours when disposed, so a
 * colour change can be scoped with a using block.
 */
using System;
using System.IO;

namespace deploylib.CommandLine
{
    public class DefaultConsole : IConsole
    {
        public IDisposable TextColour(ConsoleColor colour)
        {
            Console.ForegroundColor = colour;
            return new TextColourDisposable();
        }


        private void TraceWriteLine(string text)
        {
        }

        private void TraceWriteLine()
        {
        }

        private void TraceWrite(string text)
        {
        }
        private void TraceWriteLine(string text, params object[] objects)
        {
            using (var sw = new StringWriter())
            {
                sw.WriteLine(text, objects);
            }
        }

        public void WriteLine(string text, params object[] objects)
        {
            Console.WriteLine(text, objects);
            TraceWriteLine(text, objects);
        }

        public void WriteLine(string text)
        {
            Console.WriteLine(text);
            TraceWriteLine(text);
        }

        public void WriteLine()
        {
            Console.WriteLine();
            TraceWriteLine();
        }

        public void Write(string text)
        {
            Console.Write(text);
            TraceWrite(text);
        }

        public string ReadLine()
        {
            return Console.ReadLine();
        }

        /// <summary>
        /// Dispose calls Console.ResetColor, which restores both foreground and background to the
        /// console defaults. It does not go back to whatever colour was active before TextColour
        /// was called.
        /// </summary>
        public class TextColourDisposable : IDisposable
        {
            public void Dispose()
            {
                Console.ResetColor();
            }
        }
    }
}
