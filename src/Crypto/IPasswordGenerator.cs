/*
 * Declares password generation, taking a minimum length that defaults to 20.
 */
namespace deploylib.Crypto
{
    public interface IPasswordGenerator
    {
        string Generate(int minimumLength = 20);
    }
}
