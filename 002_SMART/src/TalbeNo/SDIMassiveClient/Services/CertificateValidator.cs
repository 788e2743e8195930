/*
 * Checks an X509 certificate before it is used for client authentication and signing. The
 * certificate must be non-null, inside its validity window by the local clock, hold a private key
 * and, if it carries a Key Usage extension, allow digital signatures. The checks run in that order
 * and the first failure throws. A certificate that passes all of them is copied into a
 * CertificateInfo snapshot and written to debug output. GetCertificateInfo can also be called on
 * its own and returns null for a null certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace TalbeNo.SDIMassiveClient.Services
{
    public class CertificateValidator
    {
        /// <summary>
        /// Validates an X509Certificate2 is suitable for SDI Massive authentication and signing
        /// </summary>
        public void ValidateCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate), "Certificate cannot be null");

            // Check if certificate is expired
            if (DateTime.Now > certificate.NotAfter)
                throw new InvalidOperationException($"Certificate expired on {certificate.NotAfter:yyyy-MM-dd HH:mm:ss}");

            // DateTime.Now is local time, as are NotBefore and NotAfter, so both comparisons use
            // the same clock; a start date in the future is rejected just like an expiry in the
            // past.
            if (DateTime.Now < certificate.NotBefore)
                throw new InvalidOperationException($"Certificate not valid until {certificate.NotBefore:yyyy-MM-dd HH:mm:ss}");

            // Check if certificate has private key (required for signing)
            if (!certificate.HasPrivateKey)
                throw new InvalidOperationException("Certificate must have a private key for signing");

            // Check certificate key usage extensions if available
            var extension = certificate.Extensions["2.5.29.15"]; // Key Usage extension OID
            // A certificate without this extension passes this step, since nothing then limits its
            // key usage.
            if (extension != null)
            {
                // The cast relies on the framework exposing this OID as the typed
                // X509KeyUsageExtension.
                var keyUsageExtension = (X509KeyUsageExtension)extension;
                // Other usage bits do not count; e.g. a certificate marked only for
                // KeyEncipherment fails because the DigitalSignature bit is zero.
                if ((keyUsageExtension.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
                {
                    throw new InvalidOperationException("Certificate KeyUsage extension does not include DigitalSignature");
                }
            }

            // Logging happens only after every check passes, so a rejected certificate is not
            // logged here.
            LogCertificateInfo(certificate);
        }

        /// <summary>
        /// Gets information about a certificate
        /// </summary>
        public CertificateInfo GetCertificateInfo(X509Certificate2 certificate)
        {
            // Null yields null rather than an exception; LogCertificateInfo only reaches this with
            // a non-null certificate.
            if (certificate == null)
                return null;

            return new CertificateInfo
            {
                Subject = certificate.Subject,
                Issuer = certificate.Issuer,
                Thumbprint = certificate.Thumbprint,
                NotBefore = certificate.NotBefore,
                NotAfter = certificate.NotAfter,
                HasPrivateKey = certificate.HasPrivateKey,
                SerialNumber = certificate.SerialNumber,
                FriendlyName = certificate.FriendlyName
            };
        }

        /// <summary>
        /// Logs certificate information
        /// </summary>
        private void LogCertificateInfo(X509Certificate2 certificate)
        {
            // Debug.WriteLine calls are compiled in only when the DEBUG symbol is defined, so
            // release builds write nothing here.
            var info = GetCertificateInfo(certificate);
            System.Diagnostics.Debug.WriteLine("Certificate Info:");
            System.Diagnostics.Debug.WriteLine($"  Subject: {info.Subject}");
            System.Diagnostics.Debug.WriteLine($"  Issuer: {info.Issuer}");
            System.Diagnostics.Debug.WriteLine($"  Thumbprint: {info.Thumbprint}");
            System.Diagnostics.Debug.WriteLine($"  Valid From: {info.NotBefore:yyyy-MM-dd HH:mm:ss}");
            System.Diagnostics.Debug.WriteLine($"  Valid To: {info.NotAfter:yyyy-MM-dd HH:mm:ss}");
            System.Diagnostics.Debug.WriteLine($"  Has Private Key: {info.HasPrivateKey}");
        }
    }

    /// <summary>
    /// Container for certificate information
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// Plain copy of certificate properties, so callers can read them without holding the
        /// certificate object.
        /// </summary>
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public string Thumbprint { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public bool HasPrivateKey { get; set; }
        public string SerialNumber { get; set; }
        public string FriendlyName { get; set; }
    }
}
