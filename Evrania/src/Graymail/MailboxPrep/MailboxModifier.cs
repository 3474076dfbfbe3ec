/*
 * Prepares a mailbox to file bulk mail. It makes sure a named folder exists under the Inbox or the
 * message-folder root, then adds an inbox rule that moves messages with a fixed header into that
 * folder. RemoveGraymail undoes both steps. Each public method first points the shared
 * ExchangeService at the target mailbox, and the private helpers act on whatever mailbox the
 * service is set to.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace Evrania.Graymail.MailboxPrep
{
    public enum BulkMailFolderLocation { Inbox, Root }
    public enum RulePriority { High, Normal, Low }

    public class MailboxModifier
    {
        private ExchangeService c_service;
        private string c_mailbox;

        public MailboxModifier(ExchangeService service, string mailbox) { c_service = service; c_mailbox = mailbox; }

        public bool PrepForGraymail(string mailbox, BulkMailFolderLocation folderlocation, string bulkfolder, string bulkrule, RulePriority priority, bool unread, bool cont, bool force)
        {
            // With force, any existing rule and folder are removed first and errors are ignored,
            // so the method normally goes on to the create step and returns true.
            if (force)
                try { RemoveGraymail(mailbox, folderlocation, bulkfolder, bulkrule); } catch { }
            // A target that differs from c_mailbox is impersonated by SMTP address. The setting
            // stays on the shared service after the method returns, so later calls act on this
            // mailbox until it is reset.
            if (!string.IsNullOrEmpty(mailbox) && !string.Equals(c_mailbox, mailbox, StringComparison.InvariantCultureIgnoreCase))
                c_service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox);
            else c_service.ImpersonatedUserId = null;

            // If a rule with this name already exists, the mailbox is left as it is and the method
            // returns false, even when the folder is missing.
            Rule found = FindBulkMailRule(c_service, bulkrule);
            if (found != null)
                return false;

            // The folder is found or created first because the rule's move action needs its Id.
            Folder bmfolder = GetBulkMailFolder(c_service, bulkfolder, folderlocation);
            CreateBulkMailRule(c_service, bulkrule, bmfolder, priority, unread, cont);

            return true;
        }

        public void RemoveGraymail(string mailbox, BulkMailFolderLocation folderLocation, string bulkfolder, string bulkrule)
        {
            if (!string.IsNullOrEmpty(mailbox) && !string.Equals(c_mailbox, mailbox, StringComparison.InvariantCultureIgnoreCase))
                c_service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox);
            else c_service.ImpersonatedUserId = null;

            // The rule is deleted before the folder, and each step does nothing if its item is
            // absent.
            DeleteBulkMailRule(c_service, bulkrule);
            DeleteBulkMailFolder(c_service, bulkfolder, folderLocation);
        }

        private static Folder GetBulkMailFolder(ExchangeService service, string foldername, BulkMailFolderLocation location)
        {
            Folder found = FindBulkMailFolder(service, foldername, location);
            if (found == null)
                found = CreateBulkMailFolder(service, foldername, location);
            return found;
        }
        private static Folder FindBulkMailFolder(ExchangeService service, string foldername, BulkMailFolderLocation location)
        {
            {
                // Only the direct children of the well-known folder are searched, and only the
                // first 1024 that FindFolders returns, so a matching folder beyond that count is
                // not found.
                Folder root = Folder.Bind(service, ResolveLocation(location));
                root.Load(new PropertySet(FolderSchema.DisplayName, FolderSchema.Id));
                {
                    foreach (Folder folder in root.FindFolders(new FolderView(1024)))
                        if (string.Equals(foldername, folder.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                            return folder;
                }
            }
            return null;
        }
        private static Folder CreateBulkMailFolder(ExchangeService service, string foldername, BulkMailFolderLocation location)
        {
            try
            {
                Folder folder = new Folder(service);
                folder.DisplayName = foldername;
                folder.Save(ResolveLocation(location));
                return folder;
            }
            catch (Exception ex) { throw ex; }
        }
        private static void DeleteBulkMailFolder(ExchangeService service, string foldername, BulkMailFolderLocation location)
        {
            Folder found = FindBulkMailFolder(service, foldername, location);
            // MoveToDeletedItems sends the folder to Deleted Items rather than removing it
            // outright.
            if (found != null)
                found.Delete(DeleteMode.MoveToDeletedItems);
        }
        /// <summary>
        /// Root maps to the top of the message folder tree, and any value other than Inbox or Root
        /// falls back to the Inbox.
        /// </summary>
        private static WellKnownFolderName ResolveLocation(BulkMailFolderLocation location)
        {
            if (location == BulkMailFolderLocation.Inbox)
                return WellKnownFolderName.Inbox;
            if (location == BulkMailFolderLocation.Root)
                return WellKnownFolderName.MsgFolderRoot;
            return WellKnownFolderName.Inbox;
        }
        
        private static Rule GetBulkMailRule(ExchangeService service, string rulename, Folder bulkfolder, RulePriority priority, bool unread, bool cont)
        {
            Rule found = FindBulkMailRule(service, rulename);
            if (found == null)
                found = CreateBulkMailRule(service, rulename, bulkfolder, priority, unread, cont);
            return found;
        }
        private static Rule FindBulkMailRule(ExchangeService service, string rulename)
        {
            {
                // These are the inbox rules of the mailbox the service currently targets,
                // including an impersonated one.
                RuleCollection rules = service.GetInboxRules();
                foreach (Rule rule in rules)
                    if (string.Equals(rule.DisplayName, rulename, StringComparison.InvariantCultureIgnoreCase))
                        return rule;
            }
            return null;
        }
        private static void DeleteBulkMailRule(ExchangeService service, string rulename)
        {
            Rule found = FindBulkMailRule(service, rulename);
            // The true argument to UpdateInboxRules asks the server to drop the Outlook rule blob
            // as part of the update.
            if (found != null)
                service.UpdateInboxRules(new RuleOperation[] { new DeleteRuleOperation(found.Id) }, true);
        }
        private static Rule CreateBulkMailRule(ExchangeService service, string rulename, Folder bulkfolder, RulePriority priority, bool unread, bool cont)
        {
            try
            {
                Rule rule = new Rule();
                rule.DisplayName = rulename;
                rule.Priority = ResolePriority(priority);
                rule.IsEnabled = true;
                rule.Conditions.ContainsHeaderStrings.Add("X-Evrania-Bulk-Signature: yes");
                // With unread set, moved mail stays unread; with cont set, later rules still run,
                // otherwise processing stops at this rule.
                rule.Actions.MarkAsRead = !unread;
                rule.Actions.MoveToFolder = bulkfolder.Id;
                rule.Actions.StopProcessingRules = !cont;

                CreateRuleOperation operation = new CreateRuleOperation(rule);
                service.UpdateInboxRules(new RuleOperation[] { operation }, true);

                return rule;
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// High gives 1, which puts the rule first, while Normal and Low both give 100.
        /// </summary>
        private static int ResolePriority(RulePriority priority)
        {
            if (priority == RulePriority.High) return 1;
            if (priority == RulePriority.Low) return 100;
            return 100;
        }
    }
}
