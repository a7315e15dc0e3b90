namespace deploylib.Https.Interfaces
{
    /// <summary>
    /// Controls whether existing bindings are kept or pruned when a binding is added.
    /// </summary>
    public enum BindingBehaviour
    {
        Conservative, // Like old services, append only or add if none are existing
        SpecificHostname, // Remove bindings that don't match hostname
    }
}
