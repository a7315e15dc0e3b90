/*
 * Sends execution output to two writers: arguments go to one, result text and exceptions to the
 * other, each as a line. The writers are never disposed here, so the caller keeps ownership.
 */
using System;
using System.IO;
using deploylib.IIS.Intermediate;

namespace deploylib.IIS.Shared
{
    public class TextWriterExecutionOutput : IExecutionOutput
    {
        readonly TextWriter _arguments;
        readonly TextWriter _results;

        public TextWriterExecutionOutput(TextWriter arguments, TextWriter results)
        {
            _arguments = arguments;
            _results = results;
        }

        public void WriteArguments(string args)
        {
            _arguments.WriteLine(args);
        }

        public void WriteResultText(string result)
        {
            _results.WriteLine(result);
        }

        public void WriteException(Exception ex)
        {
            _results.WriteLine(ex.ToString());
        }
    }
}
