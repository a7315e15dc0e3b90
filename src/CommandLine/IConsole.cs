/*
 * Abstracts console output, colour scoping and line input, so that writes can go to the real
 * console or to a buffer.
 */
using System;

namespace deploylib.CommandLine
{
    public interface IConsole
    {
        IDisposable TextColour(ConsoleColor colour);
        void WriteLine(string text, params object[] objects);
        void WriteLine(string text);
        void WriteLine();
        void Write(string text);
        string ReadLine();
    }
}
