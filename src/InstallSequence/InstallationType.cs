/*
 * Whether a deployment is a new install, an upgrade, or an SxS upgrade.
 */
namespace deploylib.InstallSequence
{
    public enum InstallationType
    {
        NewInstall,
        Upgrade,
        SxSUpgrade
    }
}
