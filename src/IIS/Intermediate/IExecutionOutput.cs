/*
 * Receives each command's arguments, its result text and any exception raised while running it.
 */
using System;

namespace deploylib.IIS.Intermediate
{
    public interface IExecutionOutput
    {
        void WriteArguments(string args);

        void WriteResultText(string result);

        void WriteException(Exception ex);
    }
}
