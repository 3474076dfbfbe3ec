/*
 * Unprep-File command. It reads addresses with PrepFileApp's reader and feeds them to the shared
 * unprep loop.
 */
using System.Collections.Generic;
using Evrania.Command;

namespace Evrania.Graymail
{
    [Command("Unprep-File", ListOrder = 32, Description = "Unprep Mailboxes listed in a file")]
    class UnprepFileApp : UnprepApp<UnprepFileArgs>
    {
        /// <summary>
        /// Runs after the Exchange connection succeeds. The connector argument is not needed for
        /// file input.
        /// </summary>
        public override IEnumerable<string> GetAddresses(UnprepFileArgs args, PrepConnector prepper)
        {
            Cmd.WriteFixed(50, "Reading Input File...");
            var addresses = PrepFileApp.ReadAddresses(args.InputFile);
            Cmd.Write("Done!").Break();

            return addresses;
        }
    }
}
