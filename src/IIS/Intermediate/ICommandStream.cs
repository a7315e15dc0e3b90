/*
 * A composable command sequence; Prepend and Append join another stream before or after this one
 * and return a stream.
 */
using deploylib.IIS.AppCmd.Intermediate;

 namespace deploylib.IIS.Intermediate
{
    public interface ICommandStream
    {
        ICommandStream Prepend(ICommandStream other);
        ICommandStream Append(ICommandStream other);

        
    }
}
