/*
 * One install or uninstall unit: display name, template resource name, progress text and hex error
 * code.
 */
namespace deploylib.InstallSequence
{
    public class DeploymentStep
    {
        public string Name { get; set; }
        public string ScriptResource { get; set; }
        public string UserInterfaceDescription { get; set; }
        public string ErrorCode { get; set; }
    }
}
