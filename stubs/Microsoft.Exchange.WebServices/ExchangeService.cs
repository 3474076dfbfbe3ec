/*
 * EWS CLIENT REPLACEMENT (stub). No package registry here serves the EWS client library that
 * Evrania.Graymail and Evrania are written against, so this project stands in for it with
 * the members those parts call and nothing more. Every call is a real HTTPS POST of a small JSON
 * protocol of this project's own to the server at Url (see stubs/ExchangeServer), sent through
 * HttpWebRequest so that ServicePointManager.ServerCertificateValidationCallback decides on the
 * server's certificate. This file: the service with its transport, the autodiscover callback, and
 * the errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>Decides whether autodiscover may follow a redirect to the given URL.</summary>
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);
}

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2010_SP1 }

    public enum ConnectingIdType { SmtpAddress }

    public enum ResolveNameSearchLocation { DirectoryOnly }

    /// <summary>Error codes the server answers with; the numbers are this protocol's own.</summary>
    public enum ServiceError
    {
        ErrorInternalServerError = 1,
        ErrorInvalidRequest = 2,
        ErrorNonExistentMailbox = 3,
        ErrorImpersonateUserDenied = 4,
        ErrorFolderNotFound = 5,
        ErrorFolderExists = 6,
        ErrorRuleNotFound = 7,
        ErrorNameResolutionNoResults = 8,
        ErrorNotAGroup = 295,
    }

    /// <summary>The server refused an operation; ErrorCode and Message are the server's.</summary>
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(ServiceError errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public ServiceError ErrorCode { get; private set; }
    }

    /// <summary>The request did not get an answer: refused login, unreachable host, bad reply.</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, Exception inner) : base(message, inner) { }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { Id = id; }

        public string Id { get; private set; }
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion) { }

        public Uri Url { get; set; }

        public NetworkCredential Credentials { get; set; }

        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>
        /// Asks https://DOMAIN/autodiscover/autodiscover.xml, DOMAIN being the part of the address
        /// after '@', for the address's EWS URL and sets Url. A redirect is followed only when the
        /// callback accepts it.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            int at = emailAddress == null ? -1 : emailAddress.IndexOf('@');
            if (at < 0 || at == emailAddress.Length - 1)
                throw new ArgumentException(string.Format("autodiscover needs an e-mail address, not '{0}'", emailAddress));

            string url = string.Format("https://{0}/autodiscover/autodiscover.xml", emailAddress.Substring(at + 1));
            for (int hop = 0; hop < 10; hop++)
            {
                JsonNode answer = Send(new Uri(url), new JsonObject { ["op"] = "Autodiscover", ["email"] = emailAddress }, false);
                string redirect = (string)answer["redirect"];
                if (redirect == null)
                {
                    Url = new Uri((string)answer["url"]);
                    return;
                }
                if (validateRedirectionUrlCallback == null || !validateRedirectionUrlCallback(redirect))
                    throw new ServiceRequestException(string.Format("Autodiscover redirection to {0} was not accepted.", redirect), null);
                url = redirect;
            }
            throw new ServiceRequestException("Autodiscover was redirected too many times.", null);
        }

        public ExpandGroupResults ExpandGroup(EmailAddress emailAddress)
        {
            JsonNode answer = Call(new JsonObject { ["op"] = "ExpandGroup", ["address"] = emailAddress.Address });
            return new ExpandGroupResults(answer.AsArray().Select(EmailAddress.FromJson).ToList());
        }

        public RuleCollection GetInboxRules()
        {
            JsonNode answer = Call(new JsonObject { ["op"] = "GetInboxRules" });
            return new RuleCollection(answer.AsArray().Select(Rule.FromJson).ToList());
        }

        /// <summary>Creates and deletes rules; each created rule gets the Id the server made.</summary>
        public void UpdateInboxRules(IEnumerable<RuleOperation> operations, bool removeOutlookRuleBlob)
        {
            var list = operations.ToList();
            var creates = list.OfType<CreateRuleOperation>().ToList();
            var request = new JsonObject
            {
                ["op"] = "UpdateInboxRules",
                ["create"] = new JsonArray(creates.Select(c => (JsonNode)c.Rule.ToJson()).ToArray()),
                ["delete"] = new JsonArray(list.OfType<DeleteRuleOperation>().Select(d => (JsonNode)d.RuleId).ToArray()),
            };
            JsonArray ids = Call(request)["created"].AsArray();
            for (int i = 0; i < creates.Count; i++)
                creates[i].Rule.Id = (string)ids[i];
        }

        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            JsonNode answer = Call(new JsonObject { ["op"] = "ResolveName", ["name"] = nameToResolve });
            return new NameResolutionCollection(answer.AsArray().Select(a => new NameResolution(EmailAddress.FromJson(a))).ToList());
        }

        /// <summary>Sends an operation to Url on behalf of the impersonated mailbox, if any.</summary>
        internal JsonNode Call(JsonObject request)
        {
            if (Url == null)
                throw new ServiceRequestException("The Url property on the ExchangeService object must be set.", null);
            return Send(Url, request, true);
        }

        private JsonNode Send(Uri url, JsonObject request, bool authenticate)
        {
            if (authenticate && ImpersonatedUserId != null)
                request["mailbox"] = ImpersonatedUserId.Id;
            byte[] body = Encoding.UTF8.GetBytes(request.ToJsonString());

            var web = (HttpWebRequest)WebRequest.Create(url);
            web.Method = "POST";
            web.ContentType = "application/json";
            web.AllowAutoRedirect = false;
            if (authenticate && Credentials != null)
            {
                string user = string.IsNullOrEmpty(Credentials.Domain) ? Credentials.UserName : Credentials.Domain + "\\" + Credentials.UserName;
                web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + Credentials.Password));
            }
            try
            {
                using (Stream stream = web.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)web.GetResponse())
                    return Read(response);
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                JsonNode error = null;
                if (response != null && response.ContentType != null && response.ContentType.StartsWith("application/json"))
                    error = Read(response);
                if (error != null && error["code"] != null)
                {
                    ServiceError code;
                    if (!Enum.TryParse((string)error["code"], out code))
                        code = ServiceError.ErrorInternalServerError;
                    throw new ServiceResponseException(code, (string)error["message"]);
                }
                throw new ServiceRequestException("The request failed. " + ex.Message, ex);
            }
        }

        private static JsonNode Read(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
                return JsonNode.Parse(reader.ReadToEnd());
        }
    }
}
