// Stand-in for the SDI "servizi massivi" SOAP service (inoltroRichiesta, esitoRichiesta, scaricoFile) and
// the EU-QES remote signing service, as called by TalbeNo.SDIMassiveClient (SDIMassiveDownloader,
// EUQESClient). Data: sdi/corrispettivi/*.json, sdi/requests/ (written here), euqes/account.json,
// euqes/signer.pfx, euqes/signer-password.txt, euqes/signatures/ (written here); see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    public static class Sdi
    {
        static readonly XNamespace Types = "http://ivaservizi.agenziaentrate.gov.it/docs/wsdl/ServiziMassivi/v1.0/types";
        static readonly XNamespace Esito = "http://ivaservizi.agenziaentrate.gov.it/docs/xs/ServiziMassivi/output/ScaricoRichiestaEsito/v1.0";
        static readonly XNamespace Dati = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/corrispettivi/dati/v1.0";
        static readonly object requestsLock = new object();

        public static bool Handle(Http h)
        {
            if (h.Path.EndsWith("/ServiziScaricoMassivo") && h.Method == "POST") { Soap(h); return true; }
            if (h.Path.EndsWith("/EU-QES_automatic") && h.Method == "POST") { Sign(h); return true; }
            int at = h.Path.IndexOf("/signatures/");
            if (at >= 0 && h.Path.EndsWith("/signedDocument"))
            {
                string id = h.Path.Substring(at + "/signatures/".Length).Split('/')[0];
                string file = Path.Combine(Http.Data, "euqes", "signatures", Path.GetFileName(id) + ".p7m");
                if (File.Exists(file)) h.Send(200, "application/pkcs7-mime", File.ReadAllBytes(file));
                else h.Json(404, new { success = false, message = "Signature not found: " + id });
                return true;
            }
            return false;
        }

        // ---- SDI "servizi massivi": SOAP 1.1 or 1.2, answered in the version asked, body elements as the WSDL types.
        static void Soap(Http h)
        {
            var envelope = XDocument.Parse(h.Body).Root;
            var request = envelope.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
            string Child(string name) => request.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            XElement answer;
            switch (request.Name.LocalName)
            {
                case "InoltroRichiestaRequest": answer = Inoltro(request.Elements().First(e => e.Name.LocalName == "FileRichiesta")); break;
                case "EsitoRichiestaRequest": answer = EsitoRichiesta(Child("IdRichiesta")); break;
                case "ScaricoFileRequest": answer = Scarico(Child("IdRichiesta"), Child("IdFile")); break;
                default: throw new ArgumentException("Unknown operation " + request.Name.LocalName);
            }
            var reply = new XElement(envelope.Name.Namespace + "Envelope", new XAttribute(XNamespace.Xmlns + "s", envelope.Name.NamespaceName),
                new XElement(envelope.Name.Namespace + "Body", answer));
            string soap12 = "http://www.w3.org/2003/05/soap-envelope";
            h.Send(200, envelope.Name.NamespaceName == soap12 ? "application/soap+xml" : "text/xml", reply.ToString(SaveOptions.DisableFormatting));
        }

        static XElement Response(string name, params object[] content) => new XElement(Types + name, new XAttribute(XNamespace.Xmlns + "t", Types.NamespaceName), content);
        static XElement Errore(string codice, string descrizione) => new XElement("Errore", new XElement("Codice", codice), new XElement("Descrizione", descrizione));
        static XElement FileType(string name, string nomeFile, byte[] bytes) => new XElement(name, new XElement("NomeFile", nomeFile), new XElement("File", Convert.ToBase64String(bytes)));

        /// <summary>The request file must be a CAdES (.p7m) envelope of a FileRichiesta whose File is an InputMassivo for CORR.</summary>
        static XElement Inoltro(XElement fileRichiesta)
        {
            JObject saved;
            try
            {
                byte[] bytes = Convert.FromBase64String(fileRichiesta.Elements().First(e => e.Name.LocalName == "File").Value);
                var cms = new SignedCms();
                cms.Decode(bytes);
                // CheckSignature(true) checks only the signature value and not the signer's
                // certificate chain or validity, so a self-made certificate passes here, where the
                // real service also validates the signer's certificate.
                cms.CheckSignature(true);
                var richiesta = XDocument.Parse(Encoding.UTF8.GetString(cms.ContentInfo.Content)).Root;
                var input = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(richiesta.Elements().First(e => e.Name.LocalName == "File").Value))).Root;
                var corr = input.Descendants().First(e => e.Name.LocalName == "Corrispettivi");
                var range = corr.Elements().First(e => e.Name.LocalName == "DataRilevazione");
                saved = new JObject
                {
                    ["nomeFile"] = fileRichiesta.Elements().FirstOrDefault(e => e.Name.LocalName == "NomeFile")?.Value,
                    ["piva"] = new JArray(corr.Descendants().Where(e => e.Name.LocalName == "Piva").Select(e => e.Value)),
                    ["da"] = range.Elements().First(e => e.Name.LocalName == "Da").Value,
                    ["a"] = range.Elements().First(e => e.Name.LocalName == "A").Value,
                    ["dataOraRicezione"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["esiti"] = 0
                };
                DateTime.ParseExact((string)saved["da"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                DateTime.ParseExact((string)saved["a"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                return Response("InoltroRichiestaResponse", Errore("ER01", "File richiesta non valido: " + ex.Message));
            }
            string id;
            lock (requestsLock)
            {
                string dir = Path.Combine(Http.Data, "sdi", "requests");
                Directory.CreateDirectory(dir);
                id = (Directory.GetFiles(dir, "*.json").Length + 1).ToString("D8");
                saved["idRichiesta"] = id;
                File.WriteAllText(Path.Combine(dir, id + ".json"), saved.ToString());
            }
            return Response("InoltroRichiestaResponse", new XElement("IdRichiesta", id), new XElement("DataOraRicezione", (string)saved["dataOraRicezione"]));
        }

        static JObject LoadRequest(string id)
        {
            string file = Path.Combine(Http.Data, "sdi", "requests", Path.GetFileName(id ?? "") + ".json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>The closures of the data folder for the request's VAT numbers, detected between its dates.</summary>
        static List<JObject> Closures(JObject request)
        {
            var piva = request["piva"].Select(x => (string)x).ToList();
            DateTime from = DateTime.ParseExact((string)request["da"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact((string)request["a"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return Http.ReadObjects("sdi/corrispettivi").Where(c => piva.Contains((string)c["partitaIva"]))
                .Where(c => { var d = DateTimeOffset.Parse((string)c["dataOraRilevazione"], CultureInfo.InvariantCulture).Date; return d >= from && d <= to; }).ToList();
        }

        /// <summary>ST01 at the first check after submission, then ST03 (ST02 when no closure matches); ST00 for an unknown id.</summary>
        static XElement EsitoRichiesta(string id)
        {
            JObject request;
            lock (requestsLock)
            {
                request = LoadRequest(id);
                if (request == null) return Response("EsitoRichiestaResponse", new XElement("Stato", "ST00"));
                // The outcome advances with the number of checks, not with time or processing: the
                // second EsitoRichiesta already gives the final state, and Scarico needs two
                // checks before it serves the archive, where the real service answers from its own
                // processing.
                request["esiti"] = (int)request["esiti"] + 1;
                File.WriteAllText(Path.Combine(Http.Data, "sdi", "requests", id + ".json"), request.ToString());
            }
            if ((int)request["esiti"] == 1) return Response("EsitoRichiestaResponse", new XElement("Stato", "ST01"));
            var closures = Closures(request);
            string stato = closures.Count == 0 ? "ST02" : "ST03";
            var esito = new XElement(Esito + "EsitoRichiesta", new XAttribute(XNamespace.Xmlns + "ns2", Esito.NamespaceName),
                new XElement("IdRichiesta", id), new XElement("Stato", stato),
                closures.Count == 0 ? Errore("ER05", "Nessun corrispettivo trovato per i criteri indicati")
                    : new XElement("Archivio", new XElement("IdFile", "1"), new XElement("NomeFile", ArchiveName(id)), new XElement("NumeroFile", closures.Count)));
            byte[] esitoFile = Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "UTF-8", null), esito).Declaration + esito.ToString(SaveOptions.DisableFormatting));
            return Response("EsitoRichiestaResponse", new XElement("Stato", stato), FileType("EsitoFile", "Esito_" + id + ".xml", esitoFile));
        }

        static string ArchiveName(string id) => "Corrispettivi_" + id + ".zip";

        static XElement Scarico(string id, string idFile)
        {
            var request = LoadRequest(id);
            if (request == null || (int)request["esiti"] < 2 || idFile != "1")
                return Response("ScaricoFileResponse", Errore("ER02", "Richiesta o file non disponibile"));
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                foreach (var c in Closures(request))
                {
                    var entry = archive.CreateEntry($"{c["partitaIva"]}_{c["idDispositivo"]}_{DateTimeOffset.Parse((string)c["dataOraRilevazione"], CultureInfo.InvariantCulture):yyyyMMddHHmmss}_{c["progressivo"]}.xml");
                    using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false))) writer.Write(CorrispettiviXml(c));
                }
            return Response("ScaricoFileResponse", FileType("ArchivioFile", ArchiveName(id), zip.ToArray()));
        }

        /// <summary>A DatiCorrispettivi document (RT) from one closure: datiRT mirrors the XML elements (objects nest, arrays repeat).</summary>
        static string CorrispettiviXml(JObject c)
        {
            var root = new XElement(Dati + "DatiCorrispettivi", new XAttribute("versione", "COR10"),
                new XElement(Dati + "Trasmissione",
                    new XElement(Dati + "Progressivo", (string)c["progressivo"]), new XElement(Dati + "Formato", "COR10"),
                    new XElement(Dati + "Dispositivo", new XElement(Dati + "Tipo", (string)c["tipo"] ?? "RT"), new XElement(Dati + "IdDispositivo", (string)c["idDispositivo"])),
                    c["codiceFiscale"] != null ? new XElement(Dati + "CodiceFiscaleEsercente", (string)c["codiceFiscale"]) : null,
                    new XElement(Dati + "PIVAEsercente", (string)c["partitaIva"])),
                new XElement(Dati + "DataOraRilevazione", (string)c["dataOraRilevazione"]),
                ToXml("DatiRT", c["datiRT"]));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + root.ToString();
        }

        static IEnumerable<XElement> ToXmlAll(string name, JToken t) => t is JArray a ? a.Select(x => ToXml(name, x)) : new[] { ToXml(name, t) };
        static XElement ToXml(string name, JToken t) => t is JObject o
            ? new XElement(Dati + name, o.Properties().SelectMany(p => ToXmlAll(p.Name, p.Value)))
            : new XElement(Dati + name, t is JValue v && v.Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : (string)t);

        // ---- EU-QES: signs the posted document as an attached CMS (CAdES) with the data folder's certificate.
        static void Sign(Http h)
        {
            var account = JObject.Parse(Http.ReadData("euqes/account.json") ?? "{}");
            var body = h.BodyJson();
            if ((string)body["certificateUsername"] != (string)account["username"] || (string)body["certificatePassword"] != (string)account["password"]
                || (account["bearerToken"] != null && h.Header("Authorization") != "Bearer " + (string)account["bearerToken"]))
            {
                h.Json(401, new { success = false, message = "Invalid credentials", error = "UNAUTHORIZED" });
                return;
            }
            if ((string)body["signatureType"] != "cades")
            {
                h.Json(400, new { success = false, message = "Unsupported signatureType " + (string)body["signatureType"], error = "BAD_REQUEST" });
                return;
            }
            var signer = new X509Certificate2(Path.Combine(Http.Data, "euqes", "signer.pfx"), Http.ReadData("euqes/signer-password.txt")?.Trim(), X509KeyStorageFlags.Exportable);
            var cms = new SignedCms(new ContentInfo(Convert.FromBase64String((string)body["inputDocuments"])), false);
            cms.ComputeSignature(new CmsSigner(signer));
            string id = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(Http.Data, "euqes", "signatures"));
            File.WriteAllBytes(Path.Combine(Http.Data, "euqes", "signatures", id + ".p7m"), cms.Encode());
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            h.Json(200, new { success = true, message = "", error = (string)null, data = new { id, state = "DONE", signatureType = "cades", certificateType = "EU-QES_automatic", createdAt = now, updatedAt = now } });
        }
    }
}
