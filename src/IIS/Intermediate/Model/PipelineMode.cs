/*
 * Application pool pipeline mode; Integrated is the only value.
 */
namespace deploylib.IIS.Intermediate.Model
{
    public enum PipelineMode
    {
        Integrated
    }
}
