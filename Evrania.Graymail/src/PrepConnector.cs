/*
 * Wraps an Exchange Web Services connection used to prepare and unprepare mailboxes for graymail,
 * printing progress to the command console. Initialise must succeed first, because it creates
 * Service and sets Mailbox from the stored connection context; the other methods pass both to a
 * MailboxModifier. PrepMailbox and IgnoreMailbox append a per-mailbox outcome to Results, while
 * UnprepMailbox reports only through its return value and the console. Caught failures print the
 * exception message, plus the full exception when verbose, and become a false return.
 */
using System;
using System.Collections.Generic;
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using Microsoft.Exchange.WebServices.Data;

namespace Evrania.Graymail
{
    /// <summary>
    /// This is the outcome recorded per mailbox in Results. Skipped covers both an existing
    /// graymail rule and a mailbox already processed.
    /// </summary>
    enum PrepResult
    {
        Success,
        Skipped,
        Failed
    }

    class PrepConnector
    {
        /// <summary>
        /// Outcomes are kept in call order. A successful Initialise replaces this with an empty
        /// list.
        /// </summary>
        private List<MailboxResult> c_results;
        private bool c_verbose;

        private CommandConsole Cmd
        {
            get;
            set;
        }

        public ExchangeService Service
        {
            get;
            private set;
        }

        public IEnumerable<MailboxResult> Results
        {
            get { return c_results; }
        }

        public string Mailbox
        {
            get;
            private set;
        }

        public PrepConnector(CommandConsole cmd, bool verbose = false)
        {
            Cmd = cmd;
            c_results = new List<MailboxResult>();
            c_verbose = verbose;
        }

        public bool Initialise()
        {
            try
            {
                Cmd.WriteFixed(50, "Loading Connection Context...");
                // An invalid context aborts here, before any Exchange connection is attempted.
                var context = new ConnectContext().Load();
                if (!context.IsValid)
                    throw new Exception("Context not Found!");
                Cmd.Write("Done!").Break();

                ServiceValidator.Initialize();

                // Service is assigned before discovery and authentication. If either of those
                // throws, Service is left non-null while Mailbox stays unset.
                Service = new ExchangeService(ExchangeVersion.Exchange2010_SP1);

                Cmd.WriteFixed(50, "Connecting to Exchange...");
                new ServiceDiscoverer(Service).Discover(context);
                new ServiceAuthenticator(Service).Authenticate(context);
                Mailbox = context.Mailbox;
                Cmd.Write("Done!").Break();

                // This discards outcomes from earlier calls, so Results reflect only work done
                // after the latest successful connection.
                c_results = new List<MailboxResult>();
                return true;
            }
            catch (Exception e)
            {
                Cmd.Error("Fail!").Break();
                Cmd.Pad(3, ' ').WarnLine(e.Message).Break();
                if (c_verbose)
                    Cmd.Break().WarnLine(e).Break();
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever the modifier ran without throwing. Whether a rule was actually
        /// added shows only in Results, where a false from PrepForGraymail is logged as Skipped.
        /// </summary>
        public bool PrepMailbox(string mailbox, BulkMailFolderLocation location, string bulkfolder, string bulkrule, RulePriority priority, bool unread, bool cont, bool force, bool debug = false)
        {
            try
            {
                Cmd.WriteFixed(50, "Prepping {0}...", mailbox ?? "mailbox");
                var prepper = new MailboxModifier(Service, Mailbox);
                var result = prepper.PrepForGraymail(mailbox, location, bulkfolder, bulkrule, priority, unread, cont, force);
                Cmd.Write("Done!").Break();

                if (result == true)
                    c_results.Add(new MailboxResult { Mailbox = mailbox, Result = PrepResult.Success });
                else
                    c_results.Add(new MailboxResult { Mailbox = mailbox, Result = PrepResult.Skipped, Message = "Graymail Rule already exists" });
                return true;
            }
            catch (Exception e)
            {
                // In debug mode the exception reaches the caller, and no Failed outcome is
                // recorded.
                if (debug)
                {
                    throw e;
                }
                Cmd.Error("Fail!").Break();
                Cmd.Pad(3, ' ').WarnLine(e.Message).Break();
                if (c_verbose)
                    Cmd.Break().WarnLine(e).Break();
                c_results.Add(new MailboxResult { Mailbox = mailbox, Result = PrepResult.Failed, Message = e.Message });
                return false;
            }
        }

        /// <summary>
        /// Records a Skipped outcome without contacting Exchange.
        /// </summary>
        public bool IgnoreMailbox(string mailbox)
        {
            Cmd.WriteFixed(50, "Ignoring {0}...", mailbox ?? "mailbox");
            c_results.Add(new MailboxResult
            {
                Mailbox = mailbox,
                Result = PrepResult.Skipped,
                Message = "Mailbox has already been processed"
            });
            Cmd.Write("Done!").Break();
            return true;
        }

        /// <summary>
        /// Unlike PrepMailbox, this adds nothing to Results, so a caller learns the outcome only
        /// from the returned flag and the console.
        /// </summary>
        public bool UnprepMailbox(string mailbox, BulkMailFolderLocation location, string bulkfolder, string bulkrule)
        {
            try
            {
                Cmd.WriteFixed(50, "Unprepping {0}...", mailbox ?? "mailbox");
                var prepper = new MailboxModifier(Service, Mailbox);
                prepper.RemoveGraymail(mailbox, location, bulkfolder, bulkrule);
                Cmd.Write("Done!").Break();
                return true;
            }
            catch (Exception e)
            {
                Cmd.Error("Fail!").Break();
                Cmd.Pad(3, ' ').WarnLine(e.Message).Break();
                if (c_verbose)
                    Cmd.Break().WarnLine(e).Break();
                return false;
            }
        }
    }
}
