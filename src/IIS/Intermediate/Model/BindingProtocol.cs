/*
 * Protocol of a site binding: HTTP or HTTPS.
 */
namespace deploylib.IIS.Intermediate.Model
{
    public enum BindingProtocol
    {
        Http, Https
    }
}
