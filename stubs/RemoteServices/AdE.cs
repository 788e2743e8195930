// Stand-in for the Agenzia delle Entrate (AdE) services walked by SMART.Alerts.Service.FiscalAuthority:
// the login and portal pages its Playwright steps click through, the cons-web closure detail page and
// its JSON, and the certificate API gateway (/apig/v1/gestori/me/...). Data: ade/users.json,
// ade/dispositivi/*.json, ade/corrispettivi/*.json (see README.md).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    public static class AdE
    {
        const string Api = "/apig/v1/gestori/me/";
        class Session { public JObject User; public string Delegate, Piva; }
        static readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();

        public static bool Handle(Http h)
        {
            string p = h.Path;
            if (p.StartsWith(Api)) return ApiGateway(h, p.Substring(Api.Length));
            // Only the Fisconline/Entratel tab of this login page can sign in; the SPID and CIE
            // panels hold text only, unlike the real page, where those tabs start their own
            // sign-in.
            if (p == "/sam/UI/Login") { h.Html(Page("Login", LoginBody)); return true; }
            if (p == "/api/login/telematico" && h.Method == "POST") { LoginPost(h); return true; }
            if (p.StartsWith("/cons/cons-services/rs/corrispettivi/dettaglio/")) { Detail(h, p.Split('/')[6]); return true; }
            if (!p.StartsWith("/portale/") && !p.StartsWith("/cons/cons-web/")) return false;

            sessions.TryGetValue(h.Cookie("AdESession") ?? "", out Session s);
            if (s == null) { h.Redirect("/sam/UI/Login?realm=/agenziaentrate"); return true; }
            var form = System.Web.HttpUtility.ParseQueryString(h.Body ?? "");
            string cf = form["cf"], piva = form["piva"];
            var incarico = ((JArray)s.User["incarichi"] ?? new JArray()).FirstOrDefault(i => cf != null && (string)i["codiceFiscale"] == cf);
            string[] partiteIva = incarico?["partiteIva"]?.Select(x => (string)x).ToArray() ?? new string[0];

            switch (p)
            {
                case "/portale/":
                case "/portale/home":
                    h.Html(Page("Area riservata", $"<p>Benvenuto {Enc((string)s.User["login"])}</p>" +
                        (s.Delegate != null ? $"<p>Utenza di lavoro: {Enc(s.Delegate)} - partita IVA {Enc(s.Piva)}</p>" : "") +
                        "<button onclick=\"location.href='/portale/servizi'\">Tutti i servizi &#xF138;</button>"));
                    break;
                case "/portale/servizi":
                    h.Html(Page("Tutti i servizi", Card("Dichiarazioni", "Precompilata e altre dichiarazioni", "<a href=\"/portale/\">Vai al servizio</a>") +
                        Card("Fatturazione elettronica", "Fatture e corrispettivi, documento commerciale online", "<a href=\"/portale/fatturazione\">Vai al servizio</a>")));
                    break;
                case "/portale/fatturazione":
                    // Accedi on the online commercial document card only leads back to the portal
                    // home, where the real card opens that web procedure.
                    h.Html(Page("Fatturazione elettronica", Card("Documento commerciale online", "Procedura web", "<button onclick=\"location.href='/portale/'\">Accedi</button>") +
                        Card("Fatture e corrispettivi", "Consultazione di fatture e corrispettivi", "<button onclick=\"location.href='/portale/scelta-utenza-lavoro'\">Accedi</button>")));
                    break;
                case "/portale/scelta-utenza-lavoro":
                    h.Html(Page("Scelta utenza di lavoro", "<form method=\"post\" action=\"/portale/scelta-utenza-lavoro/incarico\"><fieldset><legend>Per chi vuoi operare</legend>" +
                        "<div><input type=\"radio\" id=\"me\" name=\"tipo\" value=\"me\"><label for=\"me\">Me stesso <small>Il soggetto opera per proprio conto</small></label></div>" +
                        "<div><input type=\"radio\" id=\"inc\" name=\"tipo\" value=\"incaricato\"><label for=\"inc\">Incaricato <small>Il soggetto opera come incaricato di un altro soggetto</small></label></div>" +
                        "</fieldset><button type=\"submit\">Procedi &#xF128;</button></form>"));
                    break;
                case "/portale/scelta-utenza-lavoro/incarico":
                    // Choosing "Me stesso" ends on an error page here, while the real portal lets
                    // the user go on working on their own behalf.
                    if (form["tipo"] != "incaricato") { h.Html(Page("Errore", "<p role=\"alert\">Tipo di utenza non disponibile</p>")); break; }
                    h.Html(Page("Incaricato", "<form method=\"post\" action=\"/portale/scelta-utenza-lavoro/piva\"><label for=\"cf\">Codice fiscale del soggetto</label><select id=\"cf\" name=\"cf\"><option value=\"\">Seleziona</option>" +
                        string.Concat(((JArray)s.User["incarichi"] ?? new JArray()).Select(i => $"<option value=\"{Enc((string)i["codiceFiscale"])}\">{Enc((string)i["codiceFiscale"])} - {Enc((string)i["denominazione"])}</option>")) +
                        "</select><button type=\"submit\">Procedi &#xF128;</button></form>"));
                    break;
                case "/portale/scelta-utenza-lavoro/piva":
                    if (incarico == null) { h.Html(Page("Errore", "<p role=\"alert\">Nessun incarico per il soggetto indicato</p>")); break; }
                    if (piva == null && partiteIva.Length > 1)
                        h.Html(Page("Partita IVA", $"<form method=\"post\"><input type=\"hidden\" name=\"cf\" value=\"{Enc(cf)}\"><label for=\"piva\">Selezione partita IVA:</label><select id=\"piva\" name=\"piva\">" +
                            string.Concat(partiteIva.Select(v => $"<option value=\"{Enc(v)}\">{Enc(v)} - {Enc((string)incarico["denominazione"])}</option>")) +
                            "</select><button type=\"submit\">Procedi &#xF128;</button></form>"));
                    else
                        h.Html(Page("Conferma", $"<form method=\"post\" action=\"/portale/scelta-utenza-lavoro/conferma\"><input type=\"hidden\" name=\"cf\" value=\"{Enc(cf)}\"><input type=\"hidden\" name=\"piva\" value=\"{Enc(piva ?? partiteIva.FirstOrDefault())}\">" +
                            $"<p>Operi come incaricato di {Enc(cf)} - {Enc((string)incarico["denominazione"])}, partita IVA {Enc(piva ?? partiteIva.FirstOrDefault())}</p><button type=\"submit\">Conferma</button></form>"));
                    break;
                case "/portale/scelta-utenza-lavoro/conferma":
                    if (incarico == null || !partiteIva.Contains(piva)) { h.Html(Page("Errore", "<p role=\"alert\">Utenza di lavoro non valida</p>")); break; }
                    s.Delegate = cf; s.Piva = piva;
                    h.Redirect("/portale/");
                    break;
                case "/cons/cons-web/":
                    h.Html(Page("Consultazione", "<div id=\"out\">Caricamento...</div><script>" +
                        "var m = location.hash.match(/\\/corrispettivi\\/dettaglio\\/([^\\/?]+)/);" +
                        "if (m) fetch('/cons/cons-services/rs/corrispettivi/dettaglio/' + m[1] + '/?v=' + Date.now()).then(function (r) { return r.json(); })" +
                        ".then(function (d) { document.getElementById('out').textContent = d.messages ? d.messages[0].message : 'Matricola ' + d.matricolaCassa + ', rilevazione ' + d.timeRilevazione + ', ' + d.datiContabiliRT_MC.length + ' righe IVA'; });" +
                        "</script>"));
                    break;
                default:
                    h.Send(404, "text/html", Page("Pagina non trovata", "<p>Pagina non trovata</p>"));
                    break;
            }
            return true;
        }

        static void LoginPost(Http h)
        {
            var form = System.Web.HttpUtility.ParseQueryString(h.Body ?? "");
            var user = JArray.Parse(Http.ReadData("ade/users.json") ?? "[]").OfType<JObject>().FirstOrDefault(u =>
                (string)u["login"] == form["username"] && (string)u["password"] == form["password"] && (string)u["pin"] == form["pin"]);
            if (user == null) { h.Json(401, new { error = "INVALID_CREDENTIALS" }); return; }
            string id = Guid.NewGuid().ToString("N");
            sessions[id] = new Session { User = user };
            h.Context.Response.AppendHeader("Set-Cookie", $"AdESession={id}; Path=/; HttpOnly");
            h.Json(200, new { redirect = "/portale/" });
        }

        static void Detail(Http h, string id)
        {
            sessions.TryGetValue(h.Cookie("AdESession") ?? "", out Session s);
            if (s?.Delegate == null) { h.Json(401, new { messages = new[] { new { message = "Sessione non valida" } } }); return; }
            if (id.StartsWith("XX")) id = id.Substring(2);
            var c = Http.ReadObjects("ade/corrispettivi").FirstOrDefault(x => (string)x["idOperazione"] == id);
            if (c == null) { h.Json(404, new { messages = new[] { new { message = "Corrispettivo non trovato" } } }); return; }
            if (!(c["dettaglio"] is JObject d)) { h.Json(200, new { messages = new[] { new { message = "Dati momentaneamente non disponibili." } } }); return; }
            d = (JObject)d.DeepClone();
            if (d["timeRilevazione"] == null)
                d["timeRilevazione"] = DateTime.ParseExact((string)c["dataRilevazione"], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
            h.Json(200, d.ToString(Newtonsoft.Json.Formatting.None));
        }

        static bool ApiGateway(Http h, string p)
        {
            // The gateway answers without looking at any token or session, unlike the real API,
            // which serves a manager's devices and closures only to an authenticated caller.
            var devices = Http.ReadObjects("ade/dispositivi");
            int perPage = int.Parse(h.Query["perPage"] ?? "50"), start = int.Parse(h.Query["start"] ?? "1");
            if (p == "dispositivi")
            {
                h.Json(200, new { dispositivi = devices.Skip(start - 1).Take(perPage), dataPage = new { dataSetSize = devices.Length, start, perPage } });
                return true;
            }
            if (p.StartsWith("dispositivi/") && p.EndsWith("/info/qrcode"))
            {
                var device = devices.FirstOrDefault(d => (string)d["uid"] == p.Split('/')[1]);
                if (device == null) h.Json(404, new { message = "Dispositivo non trovato" });
                else h.Send(200, "image/png", Png((string)device["idDispositivo"]));
                return true;
            }
            var closures = Http.ReadObjects("ade/corrispettivi")
                .Select(c => new JObject(new[] { "idOperazione", "idDispositivo", "dataOraTrasmissione", "dataRilevazione", "stato" }.Select(k => new JProperty(k, c[k]))));
            if (p == "corrispettivi")
            {
                DateTime from = DateTime.Parse(h.Query["dataRilevazioneDa"], CultureInfo.InvariantCulture), to = DateTime.Parse(h.Query["dataRilevazioneA"], CultureInfo.InvariantCulture);
                var list = closures.Where(c => (string)c["idDispositivo"] == h.Query["idDispositivo"])
                    .Where(c => { var t = DateTime.Parse((string)c["dataRilevazione"], CultureInfo.InvariantCulture); return t >= from && t <= to; })
                    .OrderBy(c => (string)c["dataRilevazione"], StringComparer.Ordinal).ToList();
                h.Json(200, new { elencoCorrispettivi = list.Skip(start - 1).Take(perPage), dataPage = new { dataSetSize = list.Count, start, perPage } });
                return true;
            }
            if (p.StartsWith("corrispettivi/"))
            {
                var c = closures.FirstOrDefault(x => (string)x["idOperazione"] == p.Substring("corrispettivi/".Length));
                if (c == null) h.Json(404, new { message = "Corrispettivo non trovato" });
                else h.Json(200, c.ToString(Newtonsoft.Json.Formatting.None));
                return true;
            }
            return false;
        }

        const string LoginBody =
            "<div role=\"tablist\"><button role=\"tab\" id=\"t-spid\" aria-selected=\"true\" onclick=\"show('spid')\">SPID</button>" +
            "<button role=\"tab\" id=\"t-cie\" onclick=\"show('cie')\">CIE</button>" +
            "<button role=\"tab\" id=\"t-ent\" onclick=\"show('ent')\">Fisconline/Entratel</button></div>" +
            "<div role=\"tabpanel\" id=\"p-spid\"><p>Identità digitale SPID</p></div><div role=\"tabpanel\" id=\"p-cie\" hidden><p>Carta d'identità elettronica</p></div>" +
            "<div role=\"tabpanel\" id=\"p-ent\" hidden><form id=\"f\" onsubmit=\"login(event)\">" +
            "<label for=\"u\">Codice fiscale/Nome utente:</label><input id=\"u\" name=\"username\" type=\"text\">" +
            "<label for=\"pw\">Password:</label><input id=\"pw\" name=\"password\" type=\"password\">" +
            "<label for=\"pin\">PIN:</label><input id=\"pin\" name=\"pin\" type=\"password\">" +
            "<button type=\"submit\">Accedi</button><p id=\"err\" role=\"alert\"></p></form></div>" +
            "<script>function show(t) { ['spid', 'cie', 'ent'].forEach(function (x) { document.getElementById('p-' + x).hidden = x != t; document.getElementById('t-' + x).setAttribute('aria-selected', x == t); }); }" +
            "function login(e) { e.preventDefault(); fetch('/api/login/telematico', { method: 'POST', body: new URLSearchParams(new FormData(document.getElementById('f'))) })" +
            ".then(function (r) { if (r.ok) r.json().then(function (d) { location.href = d.redirect; }); else document.getElementById('err').textContent = 'Credenziali errate'; }); }</script>";

        static string Page(string title, string body) =>
            $"<!DOCTYPE html><html lang=\"it\"><head><meta charset=\"utf-8\"><title>{title} - Agenzia delle Entrate</title></head><body><h1>{title}</h1>{body}</body></html>";
        static string Card(string heading, string text, string action) => $"<div class=\"card\"><h2>{heading}</h2><p>{text}</p>{action}</div>";
        static string Enc(string s) => WebUtility.HtmlEncode(s ?? "");

        /// <summary>A grayscale PNG of 21x21 modules drawn from the device id (a QR-code look-alike, not a readable QR code).</summary>
        static byte[] Png(string text)
        {
            const int n = 21, scale = 4, size = n * scale;
            byte[] bits = SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
            var raw = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < size; x++) { int i = (y / scale) * n + x / scale; raw.WriteByte((bits[i / 8 % 64] >> (i % 8) & 1) == 1 ? (byte)0 : (byte)255); }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            using (var deflate = new DeflateStream(z, CompressionMode.Compress, true)) deflate.Write(raw.ToArray(), 0, (int)raw.Length);
            uint a = 1, b = 0;
            foreach (byte v in raw.ToArray()) { a = (a + v) % 65521; b = (b + a) % 65521; }
            z.Write(BigEndian((b << 16) | a), 0, 4);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", BigEndian(size).Concat(BigEndian(size)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static byte[] BigEndian(int v) => BigEndian((uint)v);
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte v in body) { crc ^= v; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            s.Write(BigEndian(data.Length), 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(BigEndian(~crc), 0, 4);
        }
    }
}
