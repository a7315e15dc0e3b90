/*
 * Execution output that discards both argument and result text.
 */
using System.IO;

namespace deploylib.IIS.Shared
{
    public class NullExecutionOutput : TextWriterExecutionOutput
    {
        public NullExecutionOutput() : base(TextWriter.Null, TextWriter.Null)
        {
        }
    }
}
