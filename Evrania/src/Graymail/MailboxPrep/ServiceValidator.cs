/*
 * Installs a process-wide certificate check through ServicePointManager from a static constructor,
 * so calling the empty Initialize is enough to run it. A separate callback restricts autodiscover
 * redirects to https.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Evrania.Graymail.MailboxPrep
{
    public class ServiceValidator
    {
        static ServiceValidator()
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
        }

        public static void Initialize() { }

        private static bool CertificateValidationCallBack(
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // A self-signed certificate is taken only for the host it names.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                // The flag test is an exact match, so a chain error combined with a name mismatch
                // falls through and is rejected. A null or empty status list is accepted.
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == X509ChainStatusFlags.UntrustedRoot))
                               continue;
                        else if (status.Status != X509ChainStatusFlags.NoError)
                               return false;
                }
                return true;
            }
            return false;
        }

        public static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            // A malformed URL makes the Uri constructor throw rather than return false, and since
            // Scheme is lowercase only https passes.
            Uri redirectionUri = new Uri(redirectionUrl);
            if (redirectionUri.Scheme == "https") { result = true; }
            return result;
        }
    }
}
