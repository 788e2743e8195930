using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace SMART.Alerts.Service
{
    /// <summary>
    /// WebClient that authenticates every request with the client certificate read from a PFX
    /// file. A wrong passphrase or a missing file throws in the constructor.
    /// </summary>
    public class CertificateWebClient : WebClient
    {
        private readonly X509Certificate2 certificate;

        public CertificateWebClient(string pfxPath, string passphrase)
        {
            certificate = new X509Certificate2(pfxPath, passphrase);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request is HttpWebRequest httpRequest)
                httpRequest.ClientCertificates.Add(certificate);
            return request;
        }
    }
}
