/*
 * Runtime version; _40 is the only value, and it needs the underscore because an identifier cannot
 * start with a digit.
 */
namespace deploylib.IIS.Intermediate.Model
{
    public enum RuntimeVersion
    {
        _40
    }
}
