/*
 * Hands the arguments to CommandControl, whose return value becomes the process exit code.
 */
using Evrania.Command;

namespace Evrania.Graymail
{
    class Program
    {
        static int Main(string[] args)
        {
            return new CommandControl("Evrania.Graymail.Help.Main.help").Run(args);
        }
    }
}
