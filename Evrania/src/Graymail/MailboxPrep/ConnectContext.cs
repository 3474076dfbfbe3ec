/*
 * Holds the connection settings for an Exchange mailbox and stores them as five named values in an
 * IsoCache named "connect-context". The computed flags read these strings to pick the connection
 * path: an empty EwsHost selects autodiscovery, an empty Domain selects a user-only credential,
 * and an empty Pass selects integrated authentication.
 */
using Evrania.Settings;
using Evrania.Common;

namespace Evrania.Graymail.MailboxPrep
{
    public class ConnectContext
    {
        public string User { get; set; }
        public string Pass { get; set; }
        public string Domain { get; set; }
        public string Mailbox { get; set; }
        public string EwsHost { get; set; }

        public ConnectContext() { }

        public bool AutoDiscover { get { return string.IsNullOrEmpty(EwsHost); } }
        public bool IsUserPrinciple { get { return string.IsNullOrEmpty(Domain); } }
        public bool IsIntegratedAuthentation { get { return string.IsNullOrEmpty(Pass); } }
        /// <summary>
        /// This needs both User and Pass, so a context set up for integrated authentication is
        /// never IsValid.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Pass); } }

        /// <summary>
        /// Each key is read with null as its default, and the method returns this so a caller can
        /// write new ConnectContext().Load().
        /// </summary>
        public ConnectContext Load()
        {
            IsoCache cache = new IsoCache("connect-context");
            User = cache.ReadValue("user", null);
            Pass = cache.ReadValue("pass", null);
            Domain = cache.ReadValue("domain", null);
            Mailbox = cache.ReadValue("mailbox", null);
            EwsHost = cache.ReadValue("ewshost", null);
            return this;
        }
        public ConnectContext Save()
        {
            IsoCache cache = new IsoCache("connect-context");
            cache.WriteValue("user", User);
            cache.WriteValue("pass", Pass);
            cache.WriteValue("domain", Domain);
            cache.WriteValue("mailbox", Mailbox);
            cache.WriteValue("ewshost", EwsHost);
            return this;
        }
        public void Clear()
        {
            IsoCache cache = new IsoCache("connect-context");
            cache.Clear("user");
            cache.Clear("pass");
            cache.Clear("domain");
            cache.Clear("mailbox");
            cache.Clear("ewshost");
        }
    }
}
