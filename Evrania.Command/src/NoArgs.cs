/*
 * Empty argument type that meets the new() constraint of CommandApplication<T> for tools with no
 * options of their own.
 */
namespace Evrania.Command
{
    /// <summary>
    /// Argument class for applications that take no arguments of their own.
    /// </summary>
    public class NoArgs : CommandArguments
    {
        public NoArgs()
        {
        }
    }
}
