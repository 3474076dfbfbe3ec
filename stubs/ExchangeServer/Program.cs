/*
 * EXCHANGE STAND-IN (stub). Exchange can't be had here, so this small server answers the JSON
 * protocol that the EWS client replacement (stubs/Microsoft.Exchange.WebServices) sends, over HTTPS
 * on 127.0.0.1 with a self-signed certificate (CN=localhost) made at start. Its accounts and groups
 * come from mailboxes.json (or --data FILE); per mailbox it keeps in memory the child folders of
 * the Inbox and of the mailbox root, the inbox rules and the messages sent, and prints one line per
 * change. Run: dotnet run --project stubs/ExchangeServer -- --port 8443
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

int port = 443;
string data = Path.Combine(AppContext.BaseDirectory, "mailboxes.json");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--data") data = args[i + 1];
}

var store = new Store(JsonNode.Parse(File.ReadAllText(data)));
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(MakeCertificate())));
var app = builder.Build();
// Both endpoints read and answer JSON, not the XML and SOAP that Exchange's Autodiscover and EWS
// endpoints use.
app.MapPost("/autodiscover/autodiscover.xml", (HttpContext http) => Answer(http, false));
app.MapPost("/EWS/Exchange.asmx", (HttpContext http) => Answer(http, true));
app.Start();
Console.WriteLine("Exchange stand-in listening on https://localhost:{0}", port);
app.WaitForShutdown();

async Task Answer(HttpContext http, bool authenticate)
{
    var request = JsonNode.Parse(await new StreamReader(http.Request.Body).ReadToEndAsync()).AsObject();
    JsonNode answer;
    try
    {
        // Autodiscover here needs no login and never answers with a redirect, only with the EWS
        // URL on the host the request came to, whereas Exchange may redirect.
        if (!authenticate)
            answer = store.Autodiscover((string)request["email"], http.Request.Host.ToString());
        else
        {
            Account account = store.Login(http.Request.Headers.Authorization.ToString());
            if (account == null)
            {
                http.Response.StatusCode = 401;
                http.Response.Headers.WWWAuthenticate = "Basic realm=\"Exchange stand-in\"";
                return;
            }
            answer = store.Execute(account, request);
        }
    }
    catch (StoreException ex)
    {
        http.Response.StatusCode = 500;
        answer = new JsonObject { ["code"] = ex.Code, ["message"] = ex.Message };
    }
    http.Response.ContentType = "application/json";
    await http.Response.WriteAsync(answer.ToJsonString());
}

static X509Certificate2 MakeCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(IPAddress.Loopback);
    request.CertificateExtensions.Add(names.Build());
    using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
}

record Account(string Address, string Name, string Domain, string Login, string Password, bool Impersonate);

class StoreException(string code, string message) : Exception(message)
{
    public string Code { get; } = code;
}

class FolderEntry
{
    public string Id, Parent, Name;
}

class MailboxState
{
    public List<FolderEntry> Folders = new();
    public List<JsonObject> Rules = new();
    public List<JsonObject> Sent = new();
}

/// <summary>The accounts, groups and per-mailbox state; every operation runs under one lock.</summary>
class Store
{
    /// <summary>
    /// Only the Inbox and the mailbox root are known by name; other well-known Exchange folders,
    /// such as Deleted Items or Sent Items, are not answered here.
    /// </summary>
    static readonly string[] WellKnown = { "Inbox", "MsgFolderRoot" };
    readonly List<Account> accounts;
    readonly Dictionary<string, List<string>> groups = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, string> groupNames = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, MailboxState> state = new(StringComparer.OrdinalIgnoreCase);
    int nextId;

    public Store(JsonNode data)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        accounts = data["mailboxes"].Deserialize<List<Account>>(options);
        foreach (var group in data["groups"].AsArray())
        {
            groups[(string)group["address"]] = group["members"].AsArray().Select(m => (string)m).ToList();
            groupNames[(string)group["address"]] = (string)group["name"];
        }
        foreach (var account in accounts)
            state[account.Address] = new MailboxState();
    }

    Account Find(string name) => accounts.FirstOrDefault(a =>
        string.Equals(a.Address, name, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(a.Login, name, StringComparison.OrdinalIgnoreCase));

    public JsonNode Autodiscover(string email, string host)
    {
        if (Find(email) == null)
            throw new StoreException("ErrorNonExistentMailbox", $"No mailbox is known for {email}.");
        return new JsonObject { ["url"] = $"https://{host}/EWS/Exchange.asmx" };
    }

    /// <summary>Basic login as ADDRESS, LOGIN or DOMAIN\LOGIN; null when refused.</summary>
    public Account Login(string header)
    {
        if (!header.StartsWith("Basic ")) return null;
        string pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))); }
        catch (FormatException) { return null; }
        int colon = pair.IndexOf(':');
        if (colon < 0) return null;
        string user = pair.Substring(0, colon), pass = pair.Substring(colon + 1), domain = null;
        int slash = user.IndexOf('\\');
        if (slash >= 0) { domain = user.Substring(0, slash); user = user.Substring(slash + 1); }
        var account = Find(user);
        if (account == null || account.Password != pass) return null;
        if (domain != null && (!string.Equals(domain, account.Domain, StringComparison.OrdinalIgnoreCase) || !string.Equals(user, account.Login, StringComparison.OrdinalIgnoreCase)))
            return null;
        return account;
    }

    public JsonNode Execute(Account account, JsonObject request)
    {
        lock (this)
        {
            string op = (string)request["op"];
            if (op == "ResolveName") return ResolveName((string)request["name"]);
            if (op == "ExpandGroup") return ExpandGroup((string)request["address"]);

            string mailbox = (string)request["mailbox"] ?? account.Address;
            if (!string.Equals(mailbox, account.Address, StringComparison.OrdinalIgnoreCase) && !account.Impersonate)
                throw new StoreException("ErrorImpersonateUserDenied", $"The account {account.Address} does not have permission to act for {mailbox}.");
            if (!state.TryGetValue(mailbox, out var box))
                throw new StoreException("ErrorNonExistentMailbox", $"No mailbox is known for {mailbox}.");
            mailbox = Find(mailbox).Address;

            switch (op)
            {
                case "GetFolder": return FolderJson(box, (string)request["folder"]);
                case "FindFolders":
                    string parent = (string)request["folder"];
                    FolderJson(box, parent);
                    return new JsonArray(box.Folders.Where(f => f.Parent == parent).Take((int)request["max"]).Select(f => FolderJson(box, f.Id)).ToArray());
                case "CreateFolder": return CreateFolder(mailbox, box, (string)request["parent"], (string)request["displayName"]);
                case "DeleteFolder":
                    var folder = FindFolder(box, (string)request["folder"]);
                    Console.WriteLine($"[{mailbox}] folder deleted: {Path(box, folder.Id)} (moved to Deleted Items)");
                    // Deleting only sets the parent to a marker that FindFolder skips, so the
                    // folder is gone from every later lookup; in Exchange it would become a child
                    // of the Deleted Items folder and stay reachable there.
                    folder.Parent = "DeletedItems";
                    return new JsonObject();
                case "GetInboxRules": return new JsonArray(box.Rules.Select(r => r.DeepClone()).ToArray());
                case "UpdateInboxRules": return UpdateRules(mailbox, box, request);
                case "SendMessage":
                    // Sending only records the request and prints a line; no message reaches the
                    // recipients' mailboxes, as it would in Exchange.
                    box.Sent.Add(request);
                    Console.WriteLine($"[{mailbox}] message sent: from {account.Address} to {string.Join(", ", request["to"].AsArray())} subject \"{request["subject"]}\"");
                    return new JsonObject();
            }
            throw new StoreException("ErrorInvalidRequest", $"Unknown operation '{op}'.");
        }
    }

    FolderEntry FindFolder(MailboxState box, string id) =>
        box.Folders.FirstOrDefault(f => f.Id == id && f.Parent != "DeletedItems")
        ?? throw new StoreException("ErrorFolderNotFound", $"The folder {id} was not found.");

    string Path(MailboxState box, string id) =>
        WellKnown.Contains(id) ? id : Path(box, FindFolder(box, id).Parent) + "/" + FindFolder(box, id).Name;

    JsonObject FolderJson(MailboxState box, string id)
    {
        string name = WellKnown.Contains(id) ? (id == "Inbox" ? "Inbox" : "Top of Information Store") : FindFolder(box, id).Name;
        return new JsonObject { ["id"] = id, ["displayName"] = name, ["childFolderCount"] = box.Folders.Count(f => f.Parent == id) };
    }

    JsonNode CreateFolder(string mailbox, MailboxState box, string parent, string name)
    {
        FolderJson(box, parent);
        if (string.IsNullOrWhiteSpace(name))
            throw new StoreException("ErrorInvalidRequest", "A folder needs a display name.");
        if (box.Folders.Any(f => f.Parent == parent && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
            throw new StoreException("ErrorFolderExists", $"A folder {name} already exists under {parent}.");
        var folder = new FolderEntry { Id = "F" + ++nextId, Parent = parent, Name = name };
        box.Folders.Add(folder);
        Console.WriteLine($"[{mailbox}] folder made: {Path(box, folder.Id)}");
        return FolderJson(box, folder.Id);
    }

    JsonNode UpdateRules(string mailbox, MailboxState box, JsonObject request)
    {
        foreach (var id in request["delete"].AsArray().Select(d => (string)d))
        {
            var rule = box.Rules.FirstOrDefault(r => (string)r["id"] == id)
                ?? throw new StoreException("ErrorRuleNotFound", $"The rule {id} was not found.");
            box.Rules.Remove(rule);
            Console.WriteLine($"[{mailbox}] rule deleted: {rule["displayName"]}");
        }
        var created = new JsonArray();
        foreach (var node in request["create"].AsArray())
        {
            var rule = node.DeepClone().AsObject();
            string target = (string)rule["moveToFolder"];
            if (target != null) FindFolder(box, target);
            rule["id"] = "R" + ++nextId;
            box.Rules.Add(rule);
            created.Add((string)rule["id"]);
            Console.WriteLine($"[{mailbox}] rule made: {rule["displayName"]} -> folder {(target == null ? "(none)" : Path(box, target))}, priority {rule["priority"]}, mark-as-read {rule["markAsRead"]}, stop-processing {rule["stopProcessingRules"]}");
        }
        return new JsonObject { ["created"] = created };
    }

    /// <summary>
    /// Only an exact, case-insensitive match on address, display name or login resolves, whereas
    /// Exchange also matches the start of a name.
    /// </summary>
    JsonNode ResolveName(string name) => new JsonArray(accounts
        .Where(a => new[] { a.Address, a.Name, a.Login }.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
        .Select(a => (JsonNode)Entry(a.Address)).ToArray());

    JsonNode ExpandGroup(string address)
    {
        if (!groups.TryGetValue(address, out var members))
            throw new StoreException("ErrorNotAGroup", $"{address} is not a group that can be expanded.");
        return new JsonArray(members.Select(m => (JsonNode)Entry(m)).ToArray());
    }

    JsonObject Entry(string address)
    {
        if (groupNames.TryGetValue(address, out var groupName))
            return new JsonObject { ["address"] = address, ["name"] = groupName, ["type"] = "PublicGroup" };
        var account = Find(address);
        return new JsonObject { ["address"] = account.Address, ["name"] = account.Name, ["type"] = "Mailbox" };
    }
}
