/*
 * EWS CLIENT REPLACEMENT (stub), part two: the folders, inbox rules, addresses and messages that
 * Evrania.Graymail and Evrania use, each loaded from or sent to the server through
 * ExchangeService. Only the members those parts call are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Only two folder names exist here, where the EWS library's enum lists many more, such as
    /// DeletedItems and SentItems.
    /// </summary>
    public enum WellKnownFolderName { Inbox, MsgFolderRoot }

    /// <summary>
    /// Only MoveToDeletedItems exists here; the EWS library's DeleteMode also has HardDelete and
    /// SoftDelete.
    /// </summary>
    public enum DeleteMode { MoveToDeletedItems }

    public enum MailboxType { Mailbox, PublicGroup }

    public enum BodyType { HTML, Text }

    public class FolderId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }

        public string UniqueId { get; private set; }
    }

    public class PropertyDefinitionBase
    {
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinitionBase DisplayName = new PropertyDefinitionBase();
        public static readonly PropertyDefinitionBase Id = new PropertyDefinitionBase();
    }

    /// <summary>The properties to load; the server always answers with all of a folder's.</summary>
    public class PropertySet
    {
        public PropertySet(params PropertyDefinitionBase[] additionalProperties) { }
    }

    public class FolderView
    {
        public FolderView(int pageSize) { PageSize = pageSize; }

        public int PageSize { get; private set; }
    }

    public class Folder
    {
        private readonly ExchangeService c_service;

        public Folder(ExchangeService service) { c_service = service; }

        public FolderId Id { get; private set; }

        public string DisplayName { get; set; }

        public int ChildFolderCount { get; private set; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return new Folder(service).Fill(service.Call(new JsonObject { ["op"] = "GetFolder", ["folder"] = name.ToString() }));
        }

        public void Load(PropertySet propertySet)
        {
            Fill(c_service.Call(new JsonObject { ["op"] = "GetFolder", ["folder"] = Id.UniqueId }));
        }

        public IEnumerable<Folder> FindFolders(FolderView view)
        {
            JsonNode answer = c_service.Call(new JsonObject { ["op"] = "FindFolders", ["folder"] = Id.UniqueId, ["max"] = view.PageSize });
            // This gives a plain list of at most PageSize folders, without the paging information,
            // such as whether more are available and the total count, that the EWS library's
            // FindFolders result carries.
            return answer.AsArray().Select(f => new Folder(c_service).Fill(f)).ToList();
        }

        /// <summary>Creates the folder under the given parent; it takes the Id the server made.</summary>
        public void Save(WellKnownFolderName parentFolderName)
        {
            Fill(c_service.Call(new JsonObject { ["op"] = "CreateFolder", ["parent"] = parentFolderName.ToString(), ["displayName"] = DisplayName }));
        }

        public void Delete(DeleteMode deleteMode)
        {
            c_service.Call(new JsonObject { ["op"] = "DeleteFolder", ["folder"] = Id.UniqueId, ["mode"] = deleteMode.ToString() });
        }

        private Folder Fill(JsonNode folder)
        {
            Id = new FolderId((string)folder["id"]);
            DisplayName = (string)folder["displayName"];
            ChildFolderCount = (int)folder["childFolderCount"];
            return this;
        }
    }

    public class RulePredicates
    {
        public List<string> ContainsHeaderStrings { get; } = new List<string>();
    }

    public class RuleActions
    {
        public bool MarkAsRead { get; set; }

        public FolderId MoveToFolder { get; set; }

        public bool StopProcessingRules { get; set; }
    }

    public class Rule
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public int Priority { get; set; }

        public bool IsEnabled { get; set; }

        public RulePredicates Conditions { get; } = new RulePredicates();

        public RuleActions Actions { get; } = new RuleActions();

        internal JsonObject ToJson()
        {
            return new JsonObject
            {
                ["id"] = Id,
                ["displayName"] = DisplayName,
                ["priority"] = Priority,
                ["isEnabled"] = IsEnabled,
                ["containsHeaderStrings"] = new JsonArray(Conditions.ContainsHeaderStrings.Select(h => (JsonNode)h).ToArray()),
                ["markAsRead"] = Actions.MarkAsRead,
                ["moveToFolder"] = Actions.MoveToFolder == null ? null : Actions.MoveToFolder.UniqueId,
                ["stopProcessingRules"] = Actions.StopProcessingRules,
            };
        }

        internal static Rule FromJson(JsonNode node)
        {
            var rule = new Rule
            {
                Id = (string)node["id"],
                DisplayName = (string)node["displayName"],
                Priority = (int)node["priority"],
                IsEnabled = (bool)node["isEnabled"],
            };
            rule.Conditions.ContainsHeaderStrings.AddRange(node["containsHeaderStrings"].AsArray().Select(h => (string)h));
            rule.Actions.MarkAsRead = (bool)node["markAsRead"];
            string folder = (string)node["moveToFolder"];
            rule.Actions.MoveToFolder = folder == null ? null : new FolderId(folder);
            rule.Actions.StopProcessingRules = (bool)node["stopProcessingRules"];
            return rule;
        }
    }

    public class RuleCollection : IEnumerable<Rule>
    {
        private readonly List<Rule> c_rules;

        internal RuleCollection(List<Rule> rules) { c_rules = rules; }

        public IEnumerator<Rule> GetEnumerator() { return c_rules.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class RuleOperation
    {
    }

    public class CreateRuleOperation : RuleOperation
    {
        public CreateRuleOperation(Rule rule) { Rule = rule; }

        public Rule Rule { get; private set; }
    }

    public class DeleteRuleOperation : RuleOperation
    {
        public DeleteRuleOperation(string ruleId) { RuleId = ruleId; }

        public string RuleId { get; private set; }
    }

    public class EmailAddress
    {
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }

        public string Address { get; set; }

        public string Name { get; set; }

        public MailboxType? MailboxType { get; set; }

        public override string ToString() { return Address; }

        internal static EmailAddress FromJson(JsonNode node)
        {
            return new EmailAddress((string)node["address"])
            {
                Name = (string)node["name"],
                MailboxType = Enum.Parse<MailboxType>((string)node["type"]),
            };
        }
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public void Add(string smtpAddress) { Add(new EmailAddress(smtpAddress)); }
    }

    public class ExpandGroupResults
    {
        internal ExpandGroupResults(List<EmailAddress> members) { Members = members; }

        public IEnumerable<EmailAddress> Members { get; private set; }
    }

    public class NameResolution
    {
        internal NameResolution(EmailAddress mailbox) { Mailbox = mailbox; }

        public EmailAddress Mailbox { get; private set; }
    }

    public class NameResolutionCollection : IEnumerable<NameResolution>
    {
        private readonly List<NameResolution> c_items;

        internal NameResolutionCollection(List<NameResolution> items) { c_items = items; }

        public IEnumerator<NameResolution> GetEnumerator() { return c_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }

        public BodyType BodyType { get; private set; }

        public string Text { get; private set; }
    }

    public class EmailMessage
    {
        private readonly ExchangeService c_service;

        public EmailMessage(ExchangeService service) { c_service = service; }

        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();

        public EmailAddressCollection ReplyTo { get; } = new EmailAddressCollection();

        public string Subject { get; set; }

        public MessageBody Body { get; set; }

        public void Send()
        {
            c_service.Call(new JsonObject
            {
                ["op"] = "SendMessage",
                ["to"] = new JsonArray(ToRecipients.Select(a => (JsonNode)a.Address).ToArray()),
                ["replyTo"] = new JsonArray(ReplyTo.Select(a => (JsonNode)a.Address).ToArray()),
                ["subject"] = Subject,
                ["bodyType"] = Body == null ? null : Body.BodyType.ToString(),
                ["body"] = Body == null ? null : Body.Text,
            });
        }
    }
}
