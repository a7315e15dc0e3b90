/*
 * Collects console output in the StringWriter held by Result instead of showing it on screen.
 * Colour requests return a disposable that does nothing, and ReadLine always throws
 * NotSupportedException because there is no input to read.
 */
using System;
using System.IO;

namespace deploylib.CommandLine
{
    public class StringWriterConsole : IConsole
    {
        /// <summary>
        /// Result is settable; later writes go to whichever writer is assigned at that moment.
        /// </summary>
        public StringWriter Result { get; set; }
        public StringWriterConsole()
        {
            Result = new StringWriter();
        }

        public string ReadLine()
        {
            throw new NotSupportedException("Cannot read from console input when outputting to a text buffer");
        }

        public IDisposable TextColour(ConsoleColor colour)
        {
            return new NullDisposable();
        }

        public class NullDisposable : IDisposable
        {
            public void Dispose()
            {

            }
        }

        public void Write(string text)
        {
            Result.Write(text);
        }

        public void WriteLine(string text, params object[] objects)
        {
            Result.WriteLine(text, objects);
        }

        public void WriteLine(string text)
        {
            Result.WriteLine(text);
        }

        public void WriteLine()
        {
            Result.WriteLine();
        }
    }
}
