using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TalbeNo.SDIMassiveClient.Services
{
    /// <summary>
    /// XML Signature service for SDI Massive API
    /// </summary>
    public class XmlSigningService
    {
        /// <summary>
        /// Sign XML content with P7M signature using certificate
        /// </summary>
        /// <param name="xmlContent">XML content to sign</param>
        /// <param name="certificate">Certificate for signing</param>
        /// <returns>Base64-encoded signature</returns>
        public string SignXmlWithP7M(string xmlContent, X509Certificate2 certificate)
        {
            // Empty or whitespace-only XML is rejected as ArgumentNullException as well, not only
            // null.
            if (string.IsNullOrWhiteSpace(xmlContent))
                throw new ArgumentNullException(nameof(xmlContent));

            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));

            // Fails before any CMS work, because signing needs the private key and a missing key
            // would otherwise surface later as a cryptographic error.
            if (!certificate.HasPrivateKey)
                throw new InvalidOperationException("Certificate must have a private key for signing");

            // Produces an attached envelope: passing false to SignedCms embeds the UTF-8 XML, so
            // the result is self-contained and ExtractContentFromP7M can recover it. The digest
            // OID selects SHA-256, and silent signing means no key-access prompt is shown.
            try
            {
                // Convert XML to bytes
                byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlContent);

                // Create content info
                var contentInfo = new System.Security.Cryptography.Pkcs.ContentInfo(xmlBytes);

                // Create signed CMS
                var signedCms = new System.Security.Cryptography.Pkcs.SignedCms(contentInfo, false);

                // Create signer
                var signer = new System.Security.Cryptography.Pkcs.CmsSigner(System.Security.Cryptography.Pkcs.SubjectIdentifierType.IssuerAndSerialNumber, certificate)
                {
                    DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1") // SHA256
                };

                // Sign the content
                signedCms.ComputeSignature(signer, silent: true);

                // Encode the signed CMS
                byte[] encodedSignature = signedCms.Encode();

                // Return as Base64
                return Convert.ToBase64String(encodedSignature);
            }
            catch (CryptographicException ex)
            {
                // Only cryptographic failures are wrapped; other exceptions pass through
                // unchanged.
                throw new InvalidOperationException($"Failed to sign XML content: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Verify P7M signature
        /// </summary>
        /// <param name="p7mBase64">Base64-encoded P7M signature</param>
        /// <param name="certificate">Certificate for verification</param>
        /// <returns>True if signature is valid</returns>
        public bool VerifyP7MSignature(string p7mBase64, X509Certificate2 certificate)
        {
            // Empty input or a missing certificate is treated as "not valid" instead of throwing,
            // so callers only ever get a bool.
            if (string.IsNullOrWhiteSpace(p7mBase64))
                return false;

            if (certificate == null)
                return false;

            try
            {
                // Decode Base64
                byte[] signedMessage = Convert.FromBase64String(p7mBase64);

                // Create signed CMS
                var signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
                // Malformed base64 or non-CMS data throws here and ends up as false through the
                // catch-all below.
                signedCms.Decode(signedMessage);

                // Verify signature
                var collection = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(certificate);
                // verifySignatureOnly skips chain and revocation checks. CheckSignature also takes
                // the certificates embedded in the envelope, so each signer must be the given
                // certificate as well. Any mismatch throws or returns false.
                signedCms.CheckSignature(collection, verifySignatureOnly: true);
                foreach (var signerInfo in signedCms.SignerInfos)
                {
                    if (signerInfo.Certificate != null && signerInfo.Certificate.Thumbprint != certificate.Thumbprint)
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Extract XML content from P7M signature
        /// </summary>
        /// <param name="p7mBase64">Base64-encoded P7M signature</param>
        /// <returns>Original XML content</returns>
        public string ExtractContentFromP7M(string p7mBase64)
        {
            // Content is returned without checking the signature; pair this with
            // VerifyP7MSignature when authenticity matters.
            if (string.IsNullOrWhiteSpace(p7mBase64))
                throw new ArgumentNullException(nameof(p7mBase64));

            try
            {
                // Decode Base64
                byte[] signedMessage = Convert.FromBase64String(p7mBase64);

                // Create signed CMS
                var signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
                // A detached envelope carries no content, so decoding one yields empty content
                // here.
                signedCms.Decode(signedMessage);

                // Extract content
                byte[] contentBytes = signedCms.ContentInfo.Content;

                // Assumes the embedded content is UTF-8, which matches how SignXmlWithP7M encodes
                // it.
                return Encoding.UTF8.GetString(contentBytes);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to extract content from P7M signature", ex);
            }
        }
    }
}
