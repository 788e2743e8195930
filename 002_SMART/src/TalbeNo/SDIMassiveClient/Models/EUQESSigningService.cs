/*
 * These are plain classes that Newtonsoft.Json reads from or writes to the signing service's JSON.
 * EUQESSigningResponse wraps a success flag, messages and an EUQESSigningData record, which nests
 * options and a document with its input and output file descriptions. None of the classes carries
 * JsonProperty attributes, so JSON names follow the property names, and on reading Newtonsoft
 * matches them case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using NLog;

namespace TalbeNo.SDIMassiveClient.Models
{
    /// <summary>
    /// Response model for EUQES signing API
    /// </summary>
    public class EUQESSigningResponse
    {
        /// <summary>
        /// Nothing here links Success to Data or Error, so after reading, any combination of them
        /// can be null.
        /// </summary>
        public EUQESSigningData Data { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Data model for EUQES signing result
    /// </summary>
    public class EUQESSigningData
    {
        public string Id { get; set; }
        /// <summary>
        /// This is nullable, so an absent error number stays null; the non-nullable UpdatedAt and
        /// CreatedAt fall back to DateTime.MinValue when missing.
        /// </summary>
        public int? ErrorNumber { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CertificateType { get; set; }
        public string State { get; set; }
        public string SignatureType { get; set; }
        public EUQESSigningOptions Options { get; set; }
        public EUQESSigningDocument Document { get; set; }
    }

    /// <summary>
    /// Options for EUQES signing
    /// </summary>
    public class EUQESSigningOptions
    {
        /// <summary>
        /// Boolean and int options read as false and 0 when the JSON leaves them out, which cannot
        /// be told apart from explicit values.
        /// </summary>
        public bool AsyncDocumentsValidation { get; set; }
        public bool AsyncSignature { get; set; }
        public bool Detached { get; set; }
        public string Level { get; set; }
        public string HashAlgorithm { get; set; }
        public bool CounterSignature { get; set; }
        public int CounterSignatureIndex { get; set; }
        public bool WithTimestamp { get; set; }
    }

    /// <summary>
    /// Signed document information
    /// </summary>
    public class EUQESSigningDocument
    {
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// There is no initializer, unlike the lists in DatiCorrispettivi, so this is null when the
        /// JSON has no matching array.
        /// </summary>
        public List<EUQESSigningInputDocument> InputDocuments { get; set; }
        public EUQESSigningFileInfo ValidatedDocument { get; set; }
        public EUQESSigningFileInfo SignedDocument { get; set; }
    }

    /// <summary>
    /// Input document information
    /// </summary>
    public class EUQESSigningInputDocument
    {
        public string SourceType { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Mimetype { get; set; }
        public string Extension { get; set; }
        public int Size { get; set; }
        public string Id { get; set; }
        public string Md5 { get; set; }
        public string Sha256 { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// File information
    /// </summary>
    public class EUQESSigningFileInfo
    {
        public string Mimetype { get; set; }
        public string Extension { get; set; }
        public int Size { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Id { get; set; }
        public string Md5 { get; set; }
        public string Sha256 { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Form data for EUQES signing API request
    /// </summary>
    public class EUQESSigningRequest
    {
        /// <summary>
        /// Newtonsoft writes these lower-case names as they are, so they set the request's key
        /// names. inputDocuments is a single string, not a list.
        /// </summary>
        public string signatureType { get; set; }
        public string inputDocuments { get; set; }
        public string certificateUsername { get; set; }
        public string certificatePassword { get; set; }
    }
}
