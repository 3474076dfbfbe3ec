/*
 * Declares an enum with two authentication kinds, Cloud and Domain.
 */
namespace Evrania.Command
{
    public enum AuthenticationType
    {
        Cloud,
        Domain,
    }
}
