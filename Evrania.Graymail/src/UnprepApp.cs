/*
 * Shared body of the unprep commands. It connects through a PrepConnector, asks the subclass for
 * addresses, then unpreps each one in turn.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System;
using System.Collections.Generic;

namespace Evrania.Graymail
{
    abstract class UnprepApp<T> : CommandApplication<T>
        where T : UnprepArgs, new()
    {
        public abstract IEnumerable<string> GetAddresses(T args, PrepConnector prepper);

        protected override bool Main(T args)
        {
            try
            {
                var prepper = new PrepConnector(Cmd);
                {
                    if (!prepper.Initialise())
                    {
                        return false;
                    }

                    // The addresses may be enumerated lazily, so errors from resolving them can
                    // surface inside the loop and reach the catch below.
                    var addresses = this.GetAddresses(args, prepper);
                    foreach(var addr in addresses)
                    {
                        // UnprepMailbox catches and prints its own failures, so one bad mailbox
                        // does not stop the loop and the command still ends with Complete!.
                        prepper.UnprepMailbox(addr.ToString(), args.FolderLocation, args.FolderName, args.RuleName);
                    }
                }
            }
            catch (Exception e)
            {
                Cmd.Error("Fail!").Break();
                Cmd.Pad(3, ' ').WarnLine(e.Message);
                return false;
            }
            Cmd.Break().WriteLine("Complete!");
            return true;
        }
    }
}
