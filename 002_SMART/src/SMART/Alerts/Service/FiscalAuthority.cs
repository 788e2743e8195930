/*
 * Downloads a company's daily cash-register closures from the Italian tax agency (AdE) and stores
 * them, with their VAT breakdown, as XPO records. DownloadDeviceDayVats drives a run. It logs in
 * through a headless Playwright page, lists the company's devices and pages through their closure
 * headers over the certificate-authenticated API. For each header, ProcessHeader fetches the
 * detail JSON through that same logged-in page and Save writes it. The browser fields, the
 * UnitOfWork and the Companies record are shared across these calls, so Login must come before any
 * browser fetch, and CloseBrowserAsync ends the run.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Microsoft.Playwright;
using Newtonsoft.Json;
using SMART.AlertsService;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SMART.Alerts.Service
{
    /// <summary>
    /// One instance serves one company and one UnitOfWork. The Playwright objects it holds live
    /// from the first InitBrowserAsync until CloseBrowserAsync. Every database write goes through
    /// the shared UnitOfWork and is committed at the points shown below.
    /// </summary>
    public class FiscalAuthority
    {
        private Companies company;
        private UnitOfWork unitOfWork;
        private CookieContainer cookieContainer = new CookieContainer();
        private IssueManager issueManager = null;

        /// <summary>
        /// Path of the company's client certificate, built in the constructor; every
        /// CertificateWebClient in this class loads it with the decrypted passphrase.
        /// </summary>
        private string certFilename;
        /// <summary>
        /// Cookie-keeping client for the form-based portal calls and the token-header call; its
        /// CookieContainer carries the session cookies from one of those requests to the next.
        /// </summary>
        private CookieAwareWebClient webClient = new CookieAwareWebClient();
        /// <summary>
        /// Optional window overrides for GetDeviceDayHeaders: when set, their date part replaces
        /// the start computed from stored closures and the end computed from the seven-day window.
        /// </summary>
        public DateTime? DownloadStartTime = null;
        public DateTime? DownloadEndTime = null;

        /// <summary>
        /// Fixed portal addresses used by the form-based login, the cookie and token calls and the
        /// old detail call, all sent through webClient.
        /// </summary>
        private const string URL_AE_LOGIN_ROOT = "https://ivaservizi.agenziaentrate.gov.it/portale/";
        private const string URL_AE_LOGIN_HOME = "https://ivaservizi.agenziaentrate.gov.it/portale/home?p_p_id=58&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&p_p_col_id=column-1&p_p_col_pos=3&p_p_col_count=5&_58_struts_action=%2Flogin%2Flogin";
        private const string URL_AE_SELECT_USERTYPE = "https://ivaservizi.agenziaentrate.gov.it/portale/scelta-utenza-lavoro?p_p_id=SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&p_p_col_id=column-1&p_p_col_count=1";
        private const string URL_AE_SELECT_USER = "https://ivaservizi.agenziaentrate.gov.it/portale/scelta-utenza-lavoro?p_p_id=SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&p_p_col_id=column-1&p_p_col_count=1&_SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet_javax.portlet.action=incarichiAction";
        private const string URL_AE_FATSC = "https://ivaservizi.agenziaentrate.gov.it/dp/api";
        private const string URL_AE_TOKENB2BCOOKIE = "https://ivaservizi.agenziaentrate.gov.it/cons/cons-services/sc/tokenB2BCookie/get";
        private const string URL_AE_GETDEVICEDAYVATS = "https://ivaservizi.agenziaentrate.gov.it/cons/cons-services/rs/corrispettivi/dettaglio";
        // AdE hosts: App.config settings, defaulting to the real hosts.
        private static readonly string AE_LOGIN_HOST = System.Configuration.ConfigurationManager.AppSettings["AdELoginHost"] ?? "https://iampe.agenziaentrate.gov.it";
        private static readonly string AE_PORTAL_HOST = System.Configuration.ConfigurationManager.AppSettings["AdEPortalHost"] ?? "https://ivaservizi.agenziaentrate.gov.it";
        private static readonly string AE_API_HOST = System.Configuration.ConfigurationManager.AppSettings["AdEApiHost"] ?? "https://apig-ivaservizi.agenziaentrate.gov.it";
        /// <summary>
        /// Closure endpoint: queried with filters for header lists, suffixed with an operation id
        /// for one closure's details, and sent a PUT for an anomaly report.
        /// </summary>
        private static readonly string URL_AE_API_GETCLOSURES = AE_API_HOST + "/apig/v1/gestori/me/corrispettivi";
        /// <summary>
        /// Device endpoint: queried for the paged list, and with a device uid for its /info and
        /// /info/qrcode resources.
        /// </summary>
        private static readonly string URL_AE_API_GETDEVICES = AE_API_HOST + "/apig/v1/gestori/me/dispositivi";
        private const string URL_AE_SELECT_PIVA = "https://ivaservizi.agenziaentrate.gov.it/portale/scelta-utenza-lavoro?p_auth=MWboIm3s&p_p_id=SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&p_p_col_id=column-1&p_p_col_count=1&_SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet_javax.portlet.action=incarichiAction";

        /// <summary>
        /// Browser objects created by InitBrowserAsync. A non-null page means a session is open,
        /// and the detail downloads rely on the cookies its login left in the context.
        /// </summary>
        private IPlaywright playwright;
        private IBrowser browser;
        private IBrowserContext context;
        private IPage page;
        /// <summary>
        /// Days subtracted from the latest stored closure date to pick where a new download starts,
        /// so the last few days are asked for again.
        /// </summary>
        private int daysPeriod = 5;
        /// <summary>
        /// Requires a CertificatesPath setting. With value P and company code C, the certificate is
        /// looked for at P\C\Certificate.pfx. The file itself is checked later, by
        /// DownloadDeviceDayVats and TestConnection.
        /// </summary>
        public FiscalAuthority(UnitOfWork unitOfWork, Companies company)
        {
            this.unitOfWork = unitOfWork;
            this.company = company;
            var settingCert = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'CertificatesPath'"));
            certFilename = string.Format("{0}\\{1}\\Certificate.pfx", settingCert.SettingValue, this.company.Code);
            webClient = new CookieAwareWebClient();
            
            // This callback is static, so it governs every ServicePointManager-based request in
            // the process; the handler is removed before it is added, so it is there only once.
            // Only certificates with no policy errors are accepted.
            ServicePointManager.ServerCertificateValidationCallback -= ValidateRemoteCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
            // SystemDefault lets the operating system pick the TLS versions; like the callback,
            // this setting applies to the whole process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            issueManager = new IssueManager(this.unitOfWork);
        }
        /// <summary>
        /// Runs the Playwright CLI install command in-process to fetch the browser binaries, and
        /// turns any non-zero exit code into an exception. InitBrowserAsync calls it when Chromium
        /// is missing.
        /// </summary>
        public static async Task EnsureInstalled()
        {
            // Run playwright install on process first run
            var exitCode = Microsoft.Playwright.Program.Main(new[] { "install" });
            if (exitCode != 0)
                throw new Exception("Playwright install failed");
        }
        /// <summary>
        /// Opens headless Chromium with one context and one page. It does nothing while a page
        /// already exists, so Login and the detail downloads share one session.
        /// </summary>
        private async Task InitBrowserAsync()
        {
            if (page != null) return;

            try
            {
                playwright = await Playwright.CreateAsync();
                browser = await playwright.Chromium.LaunchAsync(new()
                {
                    Headless = true
                });
            }
            catch (Exception ex) when (ex.Message.Contains("Executable doesn't exist"))
            {
                // The exception filter catches only the missing-executable error. After
                // installing, the launch is tried once more, and a second failure propagates.
                LogHelper.LogError("Playwright executable not found, attempting to install Playwright.", ex);
                await EnsureInstalled();

                playwright = await Playwright.CreateAsync();
                browser = await playwright.Chromium.LaunchAsync(new()
                {
                    Headless = true
                });
            }
            // A fresh context starts with no cookies, so a page created here is not logged in
            // until Login runs on it.
            context = await browser.NewContextAsync();
            page = await context.NewPageAsync();
        }
        /// <summary>
        /// Clears all browser fields so the next InitBrowserAsync starts a new session. It can be
        /// called when nothing was opened, since browser is checked for null and playwright is
        /// disposed through the null-conditional call.
        /// </summary>
        private async Task CloseBrowserAsync()
        {
            if (browser != null)
            {
                await browser.CloseAsync();
                browser = null;
                context = null;
                page = null;
            }
            playwright?.Dispose();
            playwright = null;
        }

        /// <summary>
        /// Encrypts the stored password, PIN and certificate passphrase once, when IsEncrypted is
        /// false or null, then sets the flag and commits. The rest of the class decrypts these
        /// fields, so it relies on this having run. A second call changes nothing.
        /// </summary>
        private void CheckCredentialEncryption()
        {
            if (company.IsEncrypted == false || company.IsEncrypted == null)
            {
                company.AEPassword = EncryptionManager.EncryptStringAES(company.AEPassword);
                company.AEPin = EncryptionManager.EncryptStringAES(company.AEPin);
                company.AECertPassphrase = EncryptionManager.EncryptStringAES(company.AECertPassphrase);
                company.IsEncrypted = true;
                unitOfWork.CommitChanges();
            }
        }
        private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Reports an anomaly for one closure. It PUTs a JSON body whose motivazione field holds
        /// the reason to the closure endpoint plus the operation id, authenticated by the client
        /// certificate, and returns the response body as text.
        /// </summary>
        public string SignalizeDeviceFilesAnomaly(string idOperazione, string anomalyReason)
        {
            string AECertPassphraseDecrypted = EncryptionManager.DecryptStringAES(company.AECertPassphrase);
            CertificateWebClient certWebClient = new CertificateWebClient(certFilename, AECertPassphraseDecrypted);
            certWebClient.Headers.Add("Content-Type", "application/json");
            string url = string.Format("{0}/{1}", URL_AE_API_GETCLOSURES, idOperazione);
            string body = JsonConvert.SerializeObject(new { motivazione = anomalyReason });
            return certWebClient.UploadString(url, "PUT", body);
        }
        /// <summary>
        /// Main entry for a run. It does nothing when the company has no AdE-enabled device inside
        /// the licensed set. It logs in and downloads only when AELogin, AEPin and AEPassword are
        /// all present.
        /// </summary>
        public void DownloadDeviceDayVats()
        {
            // Both the passphrase and the .pfx file are needed by every certificate call below, so
            // the run fails here, before any device query.
            if (string.IsNullOrEmpty(company.AECertPassphrase) || !File.Exists(certFilename))
            {
                throw new Exception("AECertPassphrase is empty or certificate file does not exist.");
            }

            // The device cap is the licensed count plus a tenth, using integer division: 25
            // licensed devices give 25 + 2 = 27, and 9 give 9 + 0 = 9.
            int deviceCount = Licenses.GetDeviceCount(unitOfWork, company.AccountId.AccountId);
            deviceCount = deviceCount + (deviceCount / 10);
            // Selects the account's enabled or AdE-enabled devices, sorted by DeviceId and cut to
            // the cap, so the devices with the highest ids are the ones left out. The cap is
            // counted across every company of the account.
            XPCollection<Devices> devicesCollection = new XPCollection<Devices>(unitOfWork, CriteriaOperator.Parse("StoreId.CompanyId.AccountId.AccountId = ? AND (IsEnabled = ? OR IsAdEEnabled = ?)", company.AccountId.AccountId, "True", "True"), new SortProperty("DeviceId", DevExpress.Xpo.DB.SortingDirection.Ascending));
            devicesCollection.TopReturnedObjects = deviceCount;

            // Narrows the capped set to this company's AdE-enabled devices; only these are
            // synchronised and downloaded below.
            XPCollection<Devices> devices = new XPCollection<Devices>(devicesCollection, CriteriaOperator.Parse("StoreId.CompanyId.CompanyId = ? AND IsAdEEnabled = ?", company.CompanyId, "True"));

            if (devices != null && devices.Count > 0)
            {
                // Runs before the decryptions below, which expect the stored credentials to be
                // encrypted.
                CheckCredentialEncryption();

                LogHelper.LogInfo("Starting the download from AE.");

                Boolean hasAE = false;
                if (!string.IsNullOrEmpty(company.AELogin) && !string.IsNullOrEmpty(company.AEPin) && !string.IsNullOrEmpty(company.AEPassword))
                    hasAE = true;

                TokenB2BCookieResponse token = null;
                if (hasAE)
                {
                    // The outer try exists for its finally, which closes the browser however the
                    // run ends.
                    try
                    {
                        try
                        {
                            LogHelper.LogInfo("Starting authentication to AE.");
                            string pwd = EncryptionManager.DecryptStringAES(company.AEPassword);
                            string pin = EncryptionManager.DecryptStringAES(company.AEPin);
                            string userType = "";
                            string delegateFiscalCode = company.AEDelegateFiscalCode;
                            if (company.AEAssigningType == 0) userType = "INCARICO";

                            // Login is async; this blocks on it, and GetAwaiter().GetResult()
                            // rethrows its exception directly rather than wrapped in an
                            // AggregateException.
                            Login(company.AELogin, pwd, pin, userType, delegateFiscalCode).GetAwaiter().GetResult();

                            // A successful login closes any open AE1 and AE3 issues for the
                            // company.
                            issueManager.CloseOpenIssuesByType(company, "AE1");
                            issueManager.CloseOpenIssuesByType(company, "AE3");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError("Error while logging in to AE.", ex);
                            // Wrong credentials are recorded as an AE1 issue (closing AE2), and
                            // the run goes on, because the device list and the closure headers
                            // come from the certificate API. Any other login error records AE3 and
                            // ends the run, and the finally still closes the browser.
                            if (ex.Message.Contains("INVALID_CREDENTIALS"))
                            {
                                issueManager.CloseOpenIssuesByType(company, "AE2");
                                issueManager.CreateIssueIfNotExists(company, "AE1");
                            }
                            else
                            {
                                issueManager.CreateIssueIfNotExists(company, "AE3");
                                throw ex;
                            }
                        }

                        // The full device list from AdE, with QR code images where they could be
                        // fetched; it is matched to local devices by serial number.
                        List<Dispositivo> downloadedDevices = GetDevices();
                        // Creating local records for unknown AdE devices is opt-in through the
                        // EnableAEDeviceSync setting, whose value must be exactly the text True.
                        var setting = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'EnableAEDeviceSync'"));
                        if (setting != null && setting.SettingValue == "True")
                        {
                            SynchronizeDevices(downloadedDevices, devices);
                        }

                        // Each device is handled on its own: an exception is logged, any open
                        // transaction is rolled back, and the loop moves to the next device.
                        foreach (Devices device in devices)
                        {
                            try
                            {
                                // The local SerialNumber is compared with the AdE idDispositivo. A
                                // device AdE does not list gets an AE4 issue and is skipped; a
                                // listed one has its AE4 issue closed.
                                var downloadedDevice = downloadedDevices.Find(x => x.idDispositivo == device.SerialNumber);
                                if (downloadedDevice != null)
                                {
                                    issueManager.CloseOpenIssuesByType(device, "AE4");
                                }
                                else
                                {
                                    issueManager.CreateIssueIfNotExists(device, "AE4");
                                    continue;
                                }

                                // A failed QR download leaves the bytes null, and then the stored
                                // image is kept rather than cleared.
                                if (downloadedDevice.QRCodeImageBytes != null) device.QRCodeImageBytes = downloadedDevice.QRCodeImageBytes;
                                // Committing here keeps the QR image and issue changes even if a
                                // later step for this device fails.
                                unitOfWork.CommitChanges();

                                // For devices with IsEnabled false, the status is taken from the
                                // AdE listing and the files are checked after the headers; devices
                                // with IsEnabled true skip both steps.
                                if (!device.IsEnabled)
                                {
                                    // SaveDeviceDetails commits before CheckDeviceRTStatus runs on
                                    // the same device.
                                    SaveDeviceDetails(downloadedDevice, device);
                                    issueManager.CheckDeviceRTStatus(device);
                                }

                                var downloadedHeaders = GetDeviceDayHeaders(device);

                                if (downloadedHeaders != null)
                                {
                                    // Duplicates are removed with HeaderEqualityComparer and the
                                    // rest are sorted by the transmission-time text. In the
                                    // year-first format that Save parses, that text sorts in time
                                    // order, so each device's closures are processed oldest first.
                                    List<Corrispettivo> headers = downloadedHeaders.Distinct(new HeaderEqualityComparer()).OrderBy(x => x.dataOraTrasmissione).ToList();
                                    LogHelper.LogInfo(string.Format("{0} Device Day Headers were downloaded.", headers.Count));

                                    foreach (Corrispettivo c in headers)
                                    {
                                        // Each header is processed and committed on its own, so a
                                        // failure part-way leaves this device's earlier headers
                                        // stored.
                                        ProcessHeader(c, device, token);
                                    }
                                }
                                if (!device.IsEnabled)
                                    issueManager.CheckAllDeviceFiles(device);

                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogError("Error while downloading from AE.", ex);
                                if (unitOfWork.InTransaction)
                                    unitOfWork.RollbackTransaction();

                            }
                        }
                        LogHelper.LogInfo("Finished the download from AE.");
                    } finally
                    {
                        // The browser is closed even when the login, the device listing or the
                        // loop throws, so every run starts with a fresh login.
                        this.CloseBrowserAsync().GetAwaiter().GetResult();
                    }
                }
            }
        }
        /// <summary>
        /// Drives the AdE web login in the shared page and leaves it on the confirmed working-user
        /// profile. Each control is awaited for up to 60 seconds and then checked to exist, so a
        /// changed page layout fails with a message naming that control. A 401 from the login call
        /// becomes an exception whose message contains INVALID_CREDENTIALS, which callers look for.
        /// </summary>
        private async Task Login(string login, string password, string pin, string userType, string aeDelegateFiscalCode)
        {
            try
            {
                LogHelper.LogDebug("Starting page login to AE.");
                await InitBrowserAsync();
                LogHelper.LogInfo("Starting page login to AE.");
                // Waiting for network idle lets the login form finish loading before its tab is
                // looked up.
                var result = await page.GotoAsync(AE_LOGIN_HOST + "/sam/UI/Login?realm=/agenziaentrate", new()
                {
                    Timeout = 60_000,
                    WaitUntil = WaitUntilState.NetworkIdle
                });

                // Only a 200 for the login page continues; GotoAsync follows redirects, so this is
                // the status of the final page.
                if (result.Status != 200)
                    throw new Exception($"Loading of the main page returned error. Status Code {result.Status} {result.StatusText}");

                var tabEntratelLocator = page.GetByRole(AriaRole.Tab, new() { Name = "Fisconline/Entratel" });
                await tabEntratelLocator.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(tabEntratelLocator, "Could not find the tab page with texst Fisconline/Entratel");
                await tabEntratelLocator.ClickAsync();

                var tbUsername = page.GetByRole(AriaRole.Textbox, new() { Name = "Codice fiscale/Nome utente:" });
                await tbUsername.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(tbUsername, "Could not find the text box with text Codice fiscale/Nome utente");                
                await tbUsername.FillAsync(login);

                var tbPassword = page.GetByRole(AriaRole.Textbox, new() { Name = "Password:" });
                await tbPassword.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(tbPassword, "Could not find the text box with text Password");                
                await tbPassword.FillAsync(password);

                var tbPin = page.GetByRole(AriaRole.Textbox, new() { Name = "PIN:" });
                // Unlike the fields above, the PIN box is not awaited; it is expected to be
                // present once the password box is.
                await this.ValidateExistsAsync(tbPin, "Could not find the text box with text PIN");
                await tbPin.FillAsync(pin);

                // The response waiter is started before the click, so the login POST cannot
                // complete unobserved; awaiting it afterwards gives that exact response.
                var loginResponseTask = page.WaitForResponseAsync(response =>
                    response.Url.Contains("/api/login/telematico") && response.Request.Method == "POST");

                var btLogin = page.GetByRole(AriaRole.Button, new() { Name = "Accedi" });
                await this.ValidateExistsAsync(btLogin, "Could not find the button with text Accedi");
                await btLogin.ClickAsync();

                var loginResponse = await loginResponseTask;
                // Only a 401 counts as wrong credentials; any other non-success status aborts with
                // a generic login error.
                if (loginResponse.Status == 401)
                {
                    // Credenziali Errate
                    throw new Exception("INVALID_CREDENTIALS.");
                }
                if (!loginResponse.Ok)
                {
                    throw new Exception($"Login request failed. Status Code {result.Status} {loginResponse.Status}");
                }

                // The portal keeps loading after the login call; waiting for network idle lets it
                // settle before the service menu is searched.
                await page.WaitForLoadStateAsync(LoadState.NetworkIdle);

                var btTuttiServizi = page.GetByRole(AriaRole.Button, new() { Name = "Tutti i servizi \uF138" });
                await btTuttiServizi.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(btTuttiServizi, "Could not find the button with text Tutti i servizi");
                await btTuttiServizi.ClickAsync();
                
                // Several cards can contain this text, so First takes the first match.
                var card = page.Locator(".card").Filter(new() { HasTextString = "Fatturazione elettronica" }).First;
                await card.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(card, "Could not find the card with text Fatturazione elettronica");
                var buttonVaiAlServizio = card.GetByRole(AriaRole.Link, new() { Name = "Vai al servizio" });
                await this.ValidateExistsAsync(buttonVaiAlServizio, "Could not find the button with text Vai al servizio");
                await buttonVaiAlServizio.ClickAsync();

                // This card is found by its heading, and the Accedi button is searched only inside
                // it, so other Accedi buttons on the page are not clicked.
                card = page.Locator(".card", new() { Has = page.GetByRole(AriaRole.Heading, new() { Name = "Fatture e corrispettivi" }) });
                await card.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(card, "Could not find the card with text Fatture e corrispettivi");
                var btAccediCorrispettivi = card.GetByRole(AriaRole.Button, new() { NameString = "Accedi" });
                await btAccediCorrispettivi.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(btAccediCorrispettivi, "Could not find the button with text Accedi");
                await btAccediCorrispettivi.ClickAsync();

                // The Incaricato profile is chosen here whatever the company's AEAssigningType.
                var radio = page.GetByRole(AriaRole.Radio, new() { Name = "Incaricato Il soggetto" });
                await radio.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(radio, "Could not find the radio with text Incaricato Il soggetto");
                await radio.CheckAsync();

                var btProcedi = page.GetByRole(AriaRole.Button, new() { Name = "Procedi \uF128" });
                await btProcedi.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(btProcedi, "Could not find the button with text Procedi");
                await btProcedi.ClickAsync();

                var select = page.GetByLabel("Codice fiscale del soggetto");
                await select.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(select, "Could not find the select option with text Codice fiscale del soggetto");
                // The first option whose value contains the delegate fiscal code is selected. When
                // none matches, the select keeps its default option and the flow continues.
                var options = await select.Locator("option").AllAsync();
                foreach (var option in options)
                {
                    var value = await option.GetAttributeAsync("value");
                    if (value != null && value.Contains(aeDelegateFiscalCode))
                    {
                        await select.SelectOptionAsync(new[] { value });
                        break;
                    }
                }

                var btProcediCorrispettivi = page.GetByRole(AriaRole.Button, new() { Name = "Procedi \uF128" });
                await btProcediCorrispettivi.WaitForAsync(new() { Timeout = 60_000 });
                await this.ValidateExistsAsync(btProcediCorrispettivi, "Could not find the button with text Procedi");
                await btProcediCorrispettivi.ClickAsync();

                // The VAT-number selection appears only for some profiles. After a fixed
                // two-second pause, CountAsync tests whether it is present instead of waiting for
                // it.
                await Task.Delay(2000);
                var partitaIvaSelect = page.GetByLabel("Selezione partita IVA:");
                if (await partitaIvaSelect.CountAsync() > 0)
                {
                    await this.ValidateExistsAsync(partitaIvaSelect, "Could not find the select option with text Selezione partita IVA");
                    var optionsPIVA = await partitaIvaSelect.Locator("option").AllAsync();
                    foreach (var option in optionsPIVA)
                    {
                        var textPIVA = await option.InnerTextAsync();
                        // Matches by visible text containing the company's VatCode and selects by
                        // that same label.
                        if (!string.IsNullOrEmpty(textPIVA) && textPIVA.Contains(company.VatCode))
                        {
                            await partitaIvaSelect.SelectOptionAsync(new SelectOptionValue() { Label = textPIVA });
                            break;
                        }
                    }
                    var btProcediIVA = page.GetByRole(AriaRole.Button, new() { Name = "Procedi \uF128" });
                    await this.ValidateExistsAsync(btProcediIVA, "Could not find the button with text Procedi");
                    await btProcediIVA.ClickAsync();
                }
                
                // After another fixed two-second pause the Conferma button must exist; clicking it
                // ends the profile selection.
                var btConferma = page.GetByRole(AriaRole.Button, new() { Name = "Conferma" });
                await Task.Delay(2000);
                await this.ValidateExistsAsync(btConferma, "Could not find the button with text Conferma");
                await btConferma.ClickAsync();
            }
            catch (Exception ex)
            {
                // On any failure the page's HTML is appended to the logged message when a page
                // exists, showing where the flow stopped. The same issue bookkeeping as in
                // DownloadDeviceDayVats then runs, and the exception is rethrown.
                if (page != null)
                {
                    var html = await page.ContentAsync();
                    LogHelper.LogError(ex.Message+ html);

                }
                else
                {
                    LogHelper.LogError(ex.Message);
                }

                 if (ex.Message.Contains("INVALID_CREDENTIALS"))
                    {
                        issueManager.CloseOpenIssuesByType(company, "AE2");
                        issueManager.CreateIssueIfNotExists(company, "AE1");
                    }
                    else
                        issueManager.CreateIssueIfNotExists(company, "AE3");
                throw ex;
            }
            
        }

        /// <summary>
        /// Turns a locator that matches nothing into an exception with the given message; it checks
        /// the count at that moment and does not wait.
        /// </summary>
        private async Task ValidateExistsAsync(ILocator locator, string errorMessage)
        {
            var count = await locator.CountAsync();
            if (count == 0)
                throw new Exception(errorMessage);
        }

        /// <summary>
        /// Pages through the device list 50 at a time. Requests use start 1, 51, 101 and so on, and
        /// the loop ends at the first page with fewer than 50 entries. With exactly 100 devices, a
        /// third request returns an empty page and ends the loop.
        /// </summary>
        private List<Dispositivo> GetDevices()
        {
            LogHelper.LogInfo(string.Format("Downloading Devices for the Company: {0}.", company.Name));
            string AECertPassphraseDecrypted = EncryptionManager.DecryptStringAES(company.AECertPassphrase);
            CertificateWebClient certWebClient = new CertificateWebClient(certFilename, AECertPassphraseDecrypted);
            LogHelper.LogInfo(string.Format("certFilename={0}", certFilename));

            int rows = 50;
            int start = 1;

            List<Dispositivo> dispositivoLista = new List<Dispositivo>();
            PaginaDispositivo pagina = null;
            do
            {

                string url = string.Format("{0}?perPage={1}&start={2}", URL_AE_API_GETDEVICES, rows, start);
                string json = certWebClient.DownloadString(url);

                pagina = JsonConvert.DeserializeObject<PaginaDispositivo>(json);
                dispositivoLista.AddRange(pagina.dispositivi);
                start += rows;
            } while (pagina.dispositivi.Count == rows);

            // Then fetches each device's QR code image by uid; one failed image is logged and does
            // not stop the others.
            foreach (var dispositivo in dispositivoLista)
            {
                try
                {
                    var aeUrl = URL_AE_API_GETDEVICES + "/" + dispositivo.uid+"/info/qrcode";
                    dispositivo.QRCodeImageBytes = certWebClient.DownloadData(aeUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Error downloading QRCode for device " + dispositivo.idDispositivo, ex);
                }
            }

            return dispositivoLista;
        }

        /// <summary>
        /// Reads one device's /info resource by its AdE uid through the certificate API and returns
        /// the parsed DispositivoAssociato.
        /// </summary>
        private DispositivoAssociato GetDeviceDetails(Devices device, Dispositivo downloadedDevice)
        {
            LogHelper.LogInfo(string.Format("Reading AdE RTStatus for Device: {0}.", device.SerialNumber));
            string AECertPassphraseDecrypted = EncryptionManager.DecryptStringAES(company.AECertPassphrase);
            CertificateWebClient certWebClient = new CertificateWebClient(certFilename, AECertPassphraseDecrypted);

            string url = string.Format("{0}/{1}/info", URL_AE_API_GETDEVICES, downloadedDevice.uid);
            string json = certWebClient.DownloadString(url);

            return JsonConvert.DeserializeObject<DispositivoAssociato>(json);
        }
        /// <summary>
        /// Stores one device's AdE state in its first RTDeviceStatus row, creating that row when
        /// the device has none; the change is committed at the end.
        /// </summary>
        private void SaveDeviceDetails(Dispositivo dispositivo, Devices device)
        {
            RTDeviceStatus deviceStatus = null;

            if (device.RTDeviceStatusCollection.Count == 0)
            {
                deviceStatus = new RTDeviceStatus(unitOfWork);
                deviceStatus.DeviceId = device;
            }
            else
                deviceStatus = device.RTDeviceStatusCollection[0];

            // Both times get the same value, so this read is recorded as both attempted and
            // completed.
            deviceStatus.ReadTime = DateTime.Now;
            deviceStatus.LastReadAttemptTime = deviceStatus.ReadTime;
            // Maps the AdE stato text to the stored main and sub status codes. IN_SERVIZIO clears
            // the sub status, and a stato not listed leaves both codes as they were.
            switch (dispositivo.stato)
            {
                case "CENSITO":
                    {
                        deviceStatus.RTMainStatus = "01";
                        deviceStatus.RTSubStatus = "06";
                        break;
                    }
                case "ATTIVATO":
                    {
                        deviceStatus.RTMainStatus = "01";
                        deviceStatus.RTSubStatus = "07";
                        break;
                    }
                case "IN_SERVIZIO":
                    {
                        deviceStatus.RTMainStatus = "02";
                        deviceStatus.RTSubStatus = null;
                        break;
                    }
                case "FUORI_SERVIZIO":
                    {
                        deviceStatus.RTMainStatus = "01";
                        deviceStatus.RTSubStatus = "12";
                        break;
                    }
                case "DISATTIVATO":
                    {
                        deviceStatus.RTMainStatus = "01";
                        deviceStatus.RTSubStatus = "15";
                        break;
                    }
                case "DISMESSO":
                    {
                        deviceStatus.RTMainStatus = "01";
                        deviceStatus.RTSubStatus = "11";
                        break;
                    }
            }
            // Maps tipologia to a one-letter RTType; an unlisted value leaves RTType unchanged.
            switch (dispositivo.tipologia)
            {
                case "DA":
                    deviceStatus.RTType = 'D';
                    break;
                case "RT":
                    deviceStatus.RTType = 'R';
                    break;
                case "MC":
                    deviceStatus.RTType = 'S';
                    break;
                case "DM":
                    deviceStatus.RTType = 'P';
                    break;
                case "DA_TRANS":
                    deviceStatus.RTType = 'T';
                    break;

            }
            unitOfWork.CommitChanges();
        }
        /// <summary>
        /// Returns the device's closure headers from the start date up to today, fetched one
        /// seven-day window at a time.
        /// </summary>
        private List<Corrispettivo> GetDeviceDayHeaders(Devices device)
        {
            DateTime downloadStartTime;
            DateTime downloadEndTime;
            int days = 7;

            var settingStartDate = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'ClosureDownloadStartDate'"));

            // The start date is chosen in this order: the DownloadStartTime override; else the
            // latest stored non-SCARTATO closure date minus daysPeriod; else the
            // ClosureDownloadStartDate setting, when it is later than the floor date in the code;
            // else that floor date.
            if (DownloadStartTime != null)
                downloadStartTime = DownloadStartTime.Value.Date;
            else
            {
                var lastDownCreateTime = unitOfWork.Evaluate(typeof(AEDeviceDayHeaders), CriteriaOperator.Parse("Max(CreateTime)"), CriteriaOperator.Parse("DeviceId = ? AND State != ?", device.DeviceId, "SCARTATO"));
                if (lastDownCreateTime is DateTime)
                {
                    downloadStartTime = ((DateTime)lastDownCreateTime).Date;
                    // Example: a latest stored closure on day D at 18:30 gives a start at midnight
                    // of day D − 5.
                    downloadStartTime = downloadStartTime.AddDays(daysPeriod * -1); 
                } 
                else if (settingStartDate.SettingValue != null && DateTime.Parse(settingStartDate.SettingValue) > new DateTime(2019, 01, 01)) 
                    downloadStartTime = DateTime.Parse(settingStartDate.SettingValue);
                else 
                    downloadStartTime = new DateTime(2019, 01, 01);
            }



            // The end date is the DownloadEndTime override, or else start + 6 days capped at
            // today. Starting from day D − 5, the first window ends on day D + 1 if that is not
            // after today.
            if (DownloadEndTime != null)
            {
                downloadEndTime = DownloadEndTime.Value.Date;
            }
            else
            {
                downloadEndTime = downloadStartTime.AddDays(days - 1);
                if (downloadEndTime > DateTime.Now.Date)
                    downloadEndTime = DateTime.Now.Date;
            }

            LogHelper.LogInfo(string.Format("Downloading Device Day Headers from AE for Device: {0} from {1:yyyy-MM-dd} to {2:yyyy-MM-dd}.", device.SerialNumber, downloadStartTime, downloadEndTime));

            string AECertPassphraseDecrypted = EncryptionManager.DecryptStringAES(company.AECertPassphrase);
            CertificateWebClient certWebClient = new CertificateWebClient(certFilename, AECertPassphraseDecrypted);

            int rows = 50;
            int start = 1;

            List<Corrispettivo> chiusure = new List<Corrispettivo>();
            PaginaCorrispettivo pagina = null;
            do
            {

                // The time parts are fixed in the format string, so each window covers whole days,
                // from 00:00:00 on its first day to 23:59:59 on its last.
                string url = string.Format("{0}?idDispositivo={1}&dataRilevazioneDa={2:yyyy-MM-ddT00:00:00}&dataRilevazioneA={3:yyyy-MM-ddT23:59:59}&perPage={4}&start={5}", URL_AE_API_GETCLOSURES, device.SerialNumber, downloadStartTime, downloadEndTime, rows, start);
                string json = certWebClient.DownloadString(url);
                pagina = JsonConvert.DeserializeObject<PaginaCorrispettivo>(json);
                chiusure.AddRange(pagina.elencoCorrispettivi);

                // Request number within the current window: start 1 gives 1, and start 51 gives 51
                // / 50 + 1 = 2. It appears only in the debug log.
                int requestCount = (start / rows) + 1;
                if (pagina.elencoCorrispettivi.Count > 0)
                {
                    var lastHeader = pagina.elencoCorrispettivi.Last();
                    LogHelper.LogDebug($"Request count: {requestCount}, headers downloaded: {pagina.elencoCorrispettivi.Count}, last header operationId: {lastHeader.idOperazione}, last header time: {lastHeader.dataOraTrasmissione}, total dataset size {pagina.dataPage.dataSetSize}");
                }
                else
                {
                    LogHelper.LogDebug($"Request count: {requestCount}, headers downloaded: {pagina.elencoCorrispettivi.Count}");
                }

                // A full page of 50 asks for the next page of the same window. A short page ends
                // the window: if its end is before today, both ends move forward seven days and
                // paging restarts at 1; otherwise the loop stops.
                if (pagina.elencoCorrispettivi.Count == rows)
                {
                    start += rows;
                }
                else if (downloadEndTime.Date < DateTime.Now.Date)
                {
                    start = 1;
                    downloadStartTime = downloadStartTime.AddDays(days);
                    downloadEndTime = downloadEndTime.AddDays(days);
                    // The moved end is capped at the current time; the query formats only its date
                    // part, and the next short page then ends the loop.
                    if (downloadEndTime > DateTime.Now)
                        downloadEndTime = DateTime.Now;

                    LogHelper.LogInfo(string.Format("Downloading Device Day Headers from AE for Device: {0} from {1:yyyy-MM-dd} to {2:yyyy-MM-dd}.", device.SerialNumber, downloadStartTime, downloadEndTime));
                }
                else
                {
                    break;
                }

            } while (true);


            return chiusure;
        }

        /// <summary>
        /// Runs raw SQL through the UnitOfWork. When a CashRegisterDownloadDate setting exists, it
        /// deletes the VAT rows and then the headers of closures whose CreateTime is before that
        /// date. The VAT rows go first because they reference their header.
        /// </summary>
        private void DeleteOldDeviceDayHeaders(DateTime? downloadStartTime)
        {
            string deleteQuery = @"
                IF EXISTS  (SELECT TOP 1 S.SettingValue FROM Settings S WHERE S.SettingName = 'CashRegisterDownloadDate')
                BEGIN

                DECLARE @MinDate DATE = CONVERT(DATE, (SELECT TOP 1 S.SettingValue FROM Settings S WHERE S.SettingName = 'CashRegisterDownloadDate'))

                DELETE V
                FROM AEDeviceDayHeaders H
                JOIN AEDeviceDayVats V ON V.AEDeviceDayHeaderId = H.AEDeviceDayHeaderId
                WHERE H.CreateTime<@MinDate

                DELETE H
                FROM AEDeviceDayHeaders H
                WHERE H.CreateTime<@MinDate

                END";
            unitOfWork.ExecuteNonQuery(deleteQuery);
        }

        /// <summary>
        /// Returns the start override, else the latest stored closure time minus daysPeriod, else
        /// the floor date in the code; a query error is logged and also falls back to the floor.
        /// Unlike GetDeviceDayHeaders, it counts SCARTATO closures and keeps the time of day.
        /// </summary>
        private DateTime GetDownloadStartTime(Devices device)
        {
            try
            {
                if (DownloadStartTime != null) return (DateTime)DownloadStartTime;
                var lastDownCreateTime = unitOfWork.Evaluate(typeof(AEDeviceDayHeaders), CriteriaOperator.Parse("Max(CreateTime)"), CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
                if (lastDownCreateTime is DateTime)
                    return ((DateTime)lastDownCreateTime).AddDays(daysPeriod * -1);

            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return new DateTime(2019, 01, 01);
        }

        /// <summary>
        /// Creates or updates the stored record for one AdE closure header. isRetried limits
        /// recovery after a timeout to one new login and one more attempt.
        /// </summary>
        private void ProcessHeader(Corrispettivo header, Devices device, TokenB2BCookieResponse token, bool isRetried = false)
        {
            // Matches by operation id among the device's stored headers.
            var deviceDayHeader = device.AEDeviceDayHeadersCollection.FirstOrDefault(d => d.OperationId == header.idOperazione);
            
            // Skip if nothing to do
            if (deviceDayHeader != null &&
                (deviceDayHeader.State == "ELABORATO" ||
                 header.stato == "ERRORE" || header.stato == "ANOMALO" || header.stato == "SCARTATO"))
                return;

            // With the check above, a header not yet stored is always saved. A stored one is saved
            // again only if it is not yet ELABORATO and AdE now reports a state other than ERRORE,
            // ANOMALO or SCARTATO.
            if (header.stato == "ELABORATO")
            {
                try
                {
                    // ELABORATO closures get their VAT detail through the logged-in browser. When
                    // the detail has no datiContabiliRT_MC rows, nothing is stored, so the header
                    // is picked up again on a later run.
                    CorrispettiviDettaglio details = GetDeviceDayVatsWithPlaywright(header).GetAwaiter().GetResult();
                    if (details.datiContabiliRT_MC == null || details.datiContabiliRT_MC.Count == 0)
                    {
                        LogHelper.LogDebug($"No details found in datiContabiliRT_MC for operation: {header.idOperazione}");
                        return;
                    }
                    Save(deviceDayHeader, header, details, device);
                }
                catch (Exception ex)
                {
                    // Only a timeout while waiting for the detail response, on a first attempt, is
                    // recovered from: the open transaction is rolled back, a new login runs in the
                    // same page, and the header is processed again with isRetried true. Any other
                    // error, or a second timeout, is logged and rethrown to the device loop.
                    if(ex is TimeoutException && ex.Message.Contains("exceeded while waiting for event \"Response\"")
                        && isRetried == false)
                    {
                        LogHelper.LogError(" Timed Out while checking: " + header.idOperazione, ex);
                        if (unitOfWork.InTransaction)
                            unitOfWork.RollbackTransaction();
                        Login(company.AELogin, EncryptionManager.DecryptStringAES(company.AEPassword), EncryptionManager.DecryptStringAES(company.AEPin), "INCARICO", company.AEDelegateFiscalCode).GetAwaiter().GetResult();

                        ProcessHeader(header, device, token, true);
                    }
                    else
                    {
                        LogHelper.LogError(ex);
                        throw ex;
                    }

                }
            }
            else
            {
                Save(deviceDayHeader, header, device);
            }
        }

        /// <summary>
        /// Reads one closure's detail by operation id through the certificate API; the header-only
        /// Save uses it for its detection time.
        /// </summary>
        private DettaglioCorrispettivo GetDeviceDayHeaderDetails(Corrispettivo header)
        {
            LogHelper.LogInfo(string.Format("Downloading details for OperationId: {0}.", header.idOperazione));
            string AECertPassphraseDecrypted = EncryptionManager.DecryptStringAES(company.AECertPassphrase);
            CertificateWebClient certWebClient = new CertificateWebClient(certFilename, AECertPassphraseDecrypted);

            string url = string.Format("{0}/{1}", URL_AE_API_GETCLOSURES, header.idOperazione);
            string json = certWebClient.DownloadString(url);

            return JsonConvert.DeserializeObject<DettaglioCorrispettivo>(json);
        }

        /// <summary>
        /// Fetches one closure's VAT detail through the cookie-aware client, sending the x-token
        /// and x-b2bcookie values that GetTokenB2BCookie returns. The id in the path is prefixed
        /// with XX, and the v query value is the current Unix time in milliseconds. A body that
        /// deserializes to null throws with the raw JSON in the message.
        /// </summary>
        private CorrispettiviDettaglio GetDeviceDayVats(Corrispettivo header, TokenB2BCookieResponse tkb)
        {
            LogHelper.LogInfo("Downloading VATs for operation " + header.idOperazione + " from date " + header.dataOraTrasmissione);
            string url = String.Format("{0}/XX{1}/?v={2}", URL_AE_GETDEVICEDAYVATS, header.idOperazione, GetMillisecondsSinceJan1st1970());
            webClient.Headers.Add("x-token", tkb.xtoken);
            webClient.Headers.Add("x-b2bcookie", tkb.xb2bcookie);
            string json = webClient.DownloadString(url);
            LogHelper.LogInfo("Succesfully downloaded file for operation " + header.idOperazione + " from date " + header.dataOraTrasmissione);
            LogHelper.LogDebug("Downloaded json: " + json);
            

            CorrispettiviDettaglio result = JsonConvert.DeserializeObject<CorrispettiviDettaglio>(json);
            if (result == null)
                throw new Exception("Could not parse Corrispettivi dettaglio response <" + json + ">");
            return result;
        }
        /// <summary>
        /// Gets the same detail by opening the closure's page in the logged-in browser and
        /// capturing the JSON that the page requests, so the request carries the browser session.
        /// </summary>
        private async Task<CorrispettiviDettaglio> GetDeviceDayVatsWithPlaywright(Corrispettivo header)
        {
            LogHelper.LogInfo("Downloading VATs for operation " + header.idOperazione + " from date " + header.dataOraTrasmissione);
            await InitBrowserAsync();

            // The waiter matches a 200 JSON response from a URL containing
            // /corrispettivi/dettaglio/. It is set before navigation so the page's own request is
            // not missed. If no such response arrives in time it throws a timeout, which
            // ProcessHeader may retry after a new login.
            var responseTask = page.WaitForResponseAsync(response =>
                    response.Url.Contains("/corrispettivi/dettaglio/") &&
                    response.Status == 200 &&
                    response.Headers.ContainsKey("content-type") &&
                    response.Headers["content-type"].Contains("application/json"));

            LogHelper.LogDebug("Getting to page: " + AE_PORTAL_HOST + "/cons/cons-web/?v=" + GetMillisecondsSinceJan1st1970() + "#/corrispettivi/dettaglio/XX" + header.idOperazione);
            // The changing v value makes each URL distinct; the closure is chosen by the hash
            // route with the XX-prefixed operation id.
            await page.GotoAsync(AE_PORTAL_HOST + "/cons/cons-web/?v=" + GetMillisecondsSinceJan1st1970() + "#/corrispettivi/dettaglio/XX" + header.idOperazione, new()
            {
                Timeout = 60_000,
                WaitUntil = WaitUntilState.NetworkIdle
            });

            var apiResponse = await responseTask;
            string jsonBody = await apiResponse.TextAsync();
            if (jsonBody == null)
                throw new Exception("Could not parse Corrispettivi dettaglio response <" + header.idOperazione + ">");

            LogHelper.LogDebug("Downloaded json for detail id " + header.idOperazione + ": " + jsonBody);

            var details = JsonConvert.DeserializeObject<CorrispettiviDettaglio>(jsonBody);
            // A reply whose first message is the 'temporarily unavailable' text is turned into an
            // exception, so nothing is saved for that closure in this run.
            if (details != null && details.messages != null)
                if(details.messages.First().message == "Dati momentaneamente non disponibili.")
                    throw new Exception("Data not available in this moment");

            return details;
        }

        /// <summary>
        /// Writes an ELABORATO closure: the header totals plus one AEDeviceDayVats row per
        /// datiContabiliRT_MC entry, committed together at the end.
        /// </summary>
        private void Save(AEDeviceDayHeaders deviceDayHeader, Corrispettivo header, CorrispettiviDettaglio details, Devices device)
        {
            if (deviceDayHeader == null)
            {
                deviceDayHeader = new AEDeviceDayHeaders(unitOfWork);
                deviceDayHeader.DeviceId = device;
                deviceDayHeader.StoreId = device.StoreId;
                deviceDayHeader.OperationId = header.idOperazione;
            }
            // The cash-register number from AdE is preferred; the device's own CashRegister is
            // used when AdE sends none.
            if (string.IsNullOrEmpty(details.matricolaCassa))
                deviceDayHeader.CashRegister = device.CashRegister.ToString();
            else
                deviceDayHeader.CashRegister = details.matricolaCassa;
            deviceDayHeader.ReadTime = DateTime.Now;
            deviceDayHeader.State = header.stato;
            // Through the two helpers at the end of the class, times that do not parse fall back
            // to the current time and amounts that do not parse fall back to zero.
            deviceDayHeader.CreateTime = ParseStringToDateTime(details.timeRilevazione, "dd/MM/yyyy HH:mm");
            deviceDayHeader.AEReceiveTime = ParseStringToDateTime(header.dataOraTrasmissione, "yyyy-MM-ddTHH:mm:ss");
            deviceDayHeader.TotalSalesVatExcluded = ParseStringToDecimal(details.imponibile);
            deviceDayHeader.TotalReturnsVatExcluded = ParseStringToDecimal(details.resi);
            deviceDayHeader.TotalVoidsVatExcluded = ParseStringToDecimal(details.annullato);
            deviceDayHeader.TotalNetVatValue = ParseStringToDecimal(details.imposta);
            // added fields
            deviceDayHeader.NotCharged = ParseStringToDecimal(details.nonRiscossoTot);
            deviceDayHeader.PartialAmount = ParseStringToDecimal(details.importoParzialeTotale);
            deviceDayHeader.CashPayment = ParseStringToDecimal(details.pagatoContantiTot);
            deviceDayHeader.ElectronicPayment = ParseStringToDecimal(details.pagatoElettronicoTot);
            deviceDayHeader.DiscountPayment = ParseStringToDecimal(details.scontoAPagareTot);
            deviceDayHeader.TicketPayment = ParseStringToDecimal(details.pagatoTicketTot);
            decimal ticketCount;
            // Counts are parsed with the invariant culture and rounded to int; text that does not
            // parse leaves the count unchanged.
            if (decimal.TryParse(details.numeroTicketTot, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out ticketCount))
                deviceDayHeader.TicketCount = System.Convert.ToInt32(ticketCount);
            decimal documentCount;
            if (decimal.TryParse(details.numeroDocCommercialiTot, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out documentCount))
                deviceDayHeader.CommercialDocumentCount = System.Convert.ToInt32(documentCount);

            // Without a partial amount, the total is sales + VAT − returns − voids, e.g. 100,00 +
            // 22,00 − 10,00 − 0 = 112,00. With one, it is partial amount + VAT, e.g. 90,00 + 22,00
            // = 112,00.
            if (string.IsNullOrEmpty(details.importoParzialeTotale))
                deviceDayHeader.TotalNetSalesVatIncluded = deviceDayHeader.TotalSalesVatExcluded + deviceDayHeader.TotalNetVatValue - deviceDayHeader.TotalReturnsVatExcluded - deviceDayHeader.TotalVoidsVatExcluded;
            else
                deviceDayHeader.TotalNetSalesVatIncluded = deviceDayHeader.PartialAmount + deviceDayHeader.TotalNetVatValue;

            // Rows are appended, not replaced. ProcessHeader returns early for a header stored as
            // ELABORATO, and the other Save overload adds no rows, so a closure gets its rows
            // once.
            foreach (DatiContabiliRTMC d in details.datiContabiliRT_MC)
            {
                Vats vat = null;
                // When natura is given, the VAT record is looked up by exemption code: the AdE
                // text is mapped to N1–N6, and any unlisted text to N4. When that finds nothing,
                // or natura is empty, the lookup is by rate.
                if (!string.IsNullOrEmpty(d.natura))
                {
                    string naturaCode = null;
                    if (vat == null)
                    {
                        switch (d.natura)
                        {
                            case "Escluse ex art. 15":
                                naturaCode = "N1";
                                break;
                            case "Non soggette":
                                naturaCode = "N2";
                                break;
                            case "Non imponibili":
                                naturaCode = "N3";
                                break;
                            case "Esenti":
                                naturaCode = "N4";
                                break;
                            case "Regime del margine":
                                naturaCode = "N5";
                                break;
                            case "Altro non IVA":
                                naturaCode = "N6";
                                break;
                            default:
                                naturaCode = "N4";
                                break;
                        }
                        vat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("EIVatExemptionCode = ?", naturaCode));
                    }
                }
                // Rate is compared with the aliquota text as AdE sent it; with no match, the row
                // is saved without a VatId.
                if (vat == null)
                    vat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("Rate = ?", d.aliquota));
                AEDeviceDayVats deviceDayVat = new AEDeviceDayVats(unitOfWork);
                deviceDayVat.SalesVatExcluded = ParseStringToDecimal(d.imponibile);
                deviceDayVat.NetVatValue = ParseStringToDecimal(d.imposta);
                deviceDayVat.PartialAmount = ParseStringToDecimal(d.importoParziale);
                // The per-row NetSalesVatIncluded is computed before ReturnsVatExcluded and
                // VoidsVatExcluded are assigned below, so it parses the returns and voids itself.
                if (string.IsNullOrEmpty(d.importoParziale))
                    deviceDayVat.NetSalesVatIncluded = deviceDayVat.SalesVatExcluded + deviceDayVat.NetVatValue - ParseStringToDecimal(d.resi) - ParseStringToDecimal(d.annullato);
                else
                    deviceDayVat.NetSalesVatIncluded = deviceDayVat.PartialAmount + deviceDayVat.NetVatValue;
                // aliquota is parsed with the invariant culture, so a dot is its decimal
                // separator, while the amounts are parsed with Italian commas.
                deviceDayVat.VatRate = System.Convert.ToDecimal(d.aliquota, CultureInfo.InvariantCulture);
                deviceDayVat.ReturnsVatExcluded = ParseStringToDecimal(d.resi);
                deviceDayVat.VoidsVatExcluded = ParseStringToDecimal(d.annullato);
                // Empty strings from AdE are stored as null in these text fields.
                deviceDayVat.ExemptionNature = d.natura != "" ? d.natura : null;
                decimal activityCode;
                if (decimal.TryParse(d.codiceAttivita, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out activityCode))
                    deviceDayVat.ActivityCode = System.Convert.ToInt32(activityCode);
                deviceDayVat.NotChargedFreeItem = ParseStringToDecimal(d.nonRiscossoOmmagio);
                deviceDayVat.NotChargedDCRaSSN = ParseStringToDecimal(d.nonRiscossoDcrassn);
                deviceDayVat.NotChargedInvoices = ParseStringToDecimal(d.nonRiscossoFatture);
                deviceDayVat.NotChargedServices = ParseStringToDecimal(d.nonRiscossoServizi);
                deviceDayVat.TotalRTInvoices = ParseStringToDecimal(d.totaleDaFattureRt);
                deviceDayVat.PendingGoods = ParseStringToDecimal(d.beniInSospeso);
                deviceDayVat.NormativeRef = d.rifNormativo != "" ? d.rifNormativo : null;
                deviceDayVat.CRF0AcceptanceCode = d.codiceAccettazioneCrf0 != "" ? d.codiceAccettazioneCrf0 : null;
                deviceDayVat.VatChargability = d.esigibilitaIva != "" ? d.esigibilitaIva : null;
                deviceDayVat.VatVentilation = d.ventilazione != "" ? d.ventilazione : null;
                // progressivo must be numeric text: Convert.ToInt32 turns null into 0 and throws
                // on other non-numeric text, which stops this closure from being saved.
                deviceDayVat.ProgressiveNumber = System.Convert.ToInt32(d.progressivo);
                deviceDayVat.NotCharged = ParseStringToDecimal(d.nonRiscosso);
                if (vat != null)
                    deviceDayVat.VatId = vat.VatId;

                deviceDayHeader.AEDeviceDayVatsCollection.Add(deviceDayVat);
            }
            unitOfWork.CommitChanges();
        }

        /// <summary>
        /// Writes a header without VAT rows; ProcessHeader uses it for every state other than
        /// ELABORATO.
        /// </summary>
        private void Save(AEDeviceDayHeaders deviceDayHeader, Corrispettivo header, Devices device)
        {
            DettaglioCorrispettivo details = null;
            // By default both times are the transmission time. For ELABORATO, ERRORE, ANOMALO and
            // SCARTATO, the detail is fetched and CreateTime becomes its detection time.
            DateTime createTime = ParseStringToDateTime(header.dataOraTrasmissione, "yyyy-MM-ddTHH:mm:ss");
            DateTime aeReceiveTime = ParseStringToDateTime(header.dataOraTrasmissione, "yyyy-MM-ddTHH:mm:ss");
            if (header.stato == "ELABORATO" || header.stato == "ERRORE" || header.stato == "ANOMALO" || header.stato == "SCARTATO")
            {
                details = GetDeviceDayHeaderDetails(header);
                createTime = ParseStringToDateTime(details.dataRilevazione, "yyyy-MM-ddTHH:mm:ss");
            }

            // Device, store, cash register, CreateTime and operation id are set only on a new
            // record; later calls refresh only ReadTime, State and AEReceiveTime.
            if (deviceDayHeader == null)
            {
                deviceDayHeader = new AEDeviceDayHeaders(unitOfWork);
                deviceDayHeader.DeviceId = device;
                deviceDayHeader.StoreId = device.StoreId;
                deviceDayHeader.CashRegister = device.CashRegister.ToString();
                deviceDayHeader.CreateTime = createTime;
                deviceDayHeader.OperationId = header.idOperazione;

                // For a device with IsEnabled false, a new ERRORE, ANOMALO or SCARTATO closure
                // detected before its transmission time is also logged as a rejected VAT file. The
                // file has empty content and is named from the device nickname and operation id,
                // e.g. NICK_123.xml. It is saved by the commit below.
                if (!device.IsEnabled && (header.stato == "ERRORE" || header.stato == "ANOMALO" || header.stato == "SCARTATO") && createTime < aeReceiveTime)
                {
                    DeviceFiles deviceFile = new DeviceFiles(unitOfWork);
                    deviceFile.CreateTime = createTime;
                    deviceFile.DeviceId = device;
                    deviceFile.FileContent = "";
                    deviceFile.FileName = string.Format("{0}_{1}.xml", device.NickName, header.idOperazione);
                    deviceFile.AdEStatus = "NOT RECEIVED";
                    deviceFile.FileStatus = "REJ";
                    deviceFile.FileType = "VAT";
                    deviceFile.OperationId = header.idOperazione;
                    deviceFile.ReadTime = DateTime.Now;
                    deviceFile.RejectTime = aeReceiveTime;
                    deviceFile.Notes = "AdE";

                }
            }
            deviceDayHeader.ReadTime = DateTime.Now;
            deviceDayHeader.State = header.stato;
            deviceDayHeader.AEReceiveTime = aeReceiveTime;
            
            unitOfWork.CommitChanges();
        }

        /// <summary>
        /// Parses with the it-IT culture, so '1.234,56' gives 1234.56. Empty, null or unparsable
        /// text gives 0, because TryParse leaves the result at zero on failure.
        /// </summary>
        private decimal ParseStringToDecimal(string value)
        {
            decimal result;
            decimal.TryParse(value, NumberStyles.Number, new CultureInfo("IT-IT"), out result);
            return result;
        }
        /// <summary>
        /// Parses exactly in the given format. On failure TryParseExact leaves DateTime.MinValue,
        /// and the current local time is returned instead, so a missing date is stored as the read
        /// time.
        /// </summary>
        private DateTime ParseStringToDateTime(string value, string format)
        {
            DateTime result;
            DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            if (result == DateTime.MinValue)
                result = DateTime.Now;
            return result;
        }

        /// <summary>
        /// Calls the portal API with a cache-busting v value, then requires a FATSC cookie for that
        /// URL in the client's container; the body is not used.
        /// </summary>
        private void GetFATSCCookie()
        {
            string url = String.Format("{0}?v={1}", URL_AE_FATSC, GetMillisecondsSinceJan1st1970());
            string result = webClient.DownloadString(url);

            EnsureCookieExists(url, "FATSC");
        }

        /// <summary>
        /// Asks the portal for a token pair, read from the x-token and x-b2bcookie response
        /// headers; either one missing throws. The pair is what GetDeviceDayVats sends.
        /// </summary>
        private TokenB2BCookieResponse GetTokenB2BCookie()
        {
            string url = String.Format("{0}?v={1}", URL_AE_TOKENB2BCOOKIE, GetMillisecondsSinceJan1st1970());
            string result = webClient.DownloadString(url);

            string xtoken = webClient.ResponseHeaders["x-token"];
            if (string.IsNullOrEmpty(xtoken))
                throw new Exception("x-token not received.");
            string xb2bcookie = webClient.ResponseHeaders["x-b2bcookie"];
            if (string.IsNullOrEmpty(xb2bcookie))
                throw new Exception("x-b2bcookie not received.");

            return new TokenB2BCookieResponse()
            {
                xtoken = xtoken,
                xb2bcookie = xb2bcookie
            };
        }

        /// <summary>
        /// Unix time in milliseconds, used as the v query value so each request URL differs.
        /// </summary>
        private string GetMillisecondsSinceJan1st1970()
        {
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long result = System.Convert.ToInt64((DateTime.UtcNow - dt).TotalMilliseconds);
            return result.ToString();
        }

        /// <summary>
        /// Loads the portal root with the cookie-aware client so the container receives the initial
        /// session cookies; any error is logged and replaced by a generic exception.
        /// </summary>
        private void GetLoginPage()
        {
            try
            {
                LogCookiesFromContainer(webClient, URL_AE_LOGIN_ROOT, "Before GetLoginPage");

                string html = webClient.DownloadString(URL_AE_LOGIN_ROOT);
                LogCookiesFromHeaders(webClient, URL_AE_LOGIN_ROOT, "After GetLoginPage");
                LogCookiesFromContainer(webClient, URL_AE_LOGIN_ROOT, "After GetLoginPage");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                throw new Exception("Could not access the login page.");
            }
        }

        /// <summary>
        /// Posts the form login with login, password and PIN, then checks the HTML reply: it must
        /// contain the signed-in marker, an auth token and a utenzaDiLavoro value.
        /// </summary>
        private LoginResponse PostLoginPage(string login, string password, string pin)
        {
            LoginResponse result = new LoginResponse();
            NameValueCollection formParams = new NameValueCollection();
            // form parameters to send
            formParams.Add("_58_login", login);
            formParams.Add("_58_password", password);
            formParams.Add("_58_pin", pin);
            formParams.Add("_58_saveLastPath", "false");
            formParams.Add("_58_doActionAfterLogin", "false");
            formParams.Add("_58_redirect", "");

            LogFormParams(formParams, URL_AE_LOGIN_HOME);
            byte[] bytes = webClient.UploadValues(URL_AE_LOGIN_HOME, formParams);

            LogCookiesFromHeaders(webClient, URL_AE_LOGIN_HOME, "PostLoginPage");
            LogCookiesFromContainer(webClient, URL_AE_LOGIN_HOME, "PostLoginPage");

            string responseHtml = System.Text.Encoding.UTF8.GetString(bytes);
            if (!responseHtml.Contains("isSignedIn = \"true\""))
                throw new Exception("Login Failed for user " + login);
            string authToken = "Liferay.authToken = '";
            int index = responseHtml.IndexOf("Liferay.authToken = '");
            if (index < 0)
                throw new Exception("Login Failed. Could not find AuthKey in response.");
            if (!responseHtml.Contains("utenzaDiLavoro"))
                throw new Exception("Login Failed. Could not find utenzaDiLavoro in response.");
            // A non-empty utenzaDiLavoro means the portal has already picked a working user,
            // reported as IsWorkingUserPreselected.
            if (!responseHtml.Contains("utenzaDiLavoro = \"\""))
                result.IsWorkingUserPreselected = true;
            // The auth key is the 8 characters right after the token marker: with the marker at
            // index i and length L, characters i + L through i + L + 7.
            result.AuthKey = responseHtml.Substring(index + authToken.Length, 8);

            return result;
        }
        /// <summary>
        /// Posts the working-user type with the auth key as p_auth. AEAssigningType 3 selects the
        /// 'Me stesso' action and any other value the Incaricato action; only the latter requires
        /// the utenza-2 block in the reply.
        /// </summary>
        private string PostSelectUserType(string authKey, Companies company)
        {
            string finalUrl = URL_AE_SELECT_USERTYPE;
            NameValueCollection formParams = new NameValueCollection();
            // form parameters to send
            if (company.AEAssigningType == 3)
            {
                formParams.Add("tipoutenza", "Me stesso");
                finalUrl = finalUrl + "&_SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet_javax.portlet.action=meStessoAction" + "&p_auth=" + authKey;
            }
            else
            {
                formParams.Add("incaricato", "Incaricato");
                finalUrl = finalUrl + "&_SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet_javax.portlet.action=incarichiAction" + "&p_auth=" + authKey;
            }
            
            LogFormParams(formParams, finalUrl);
            byte[] bytes = webClient.UploadValues(finalUrl, formParams);

            LogCookiesFromContainer(webClient, finalUrl, "PostSelectUserType");

            string responseHtml = System.Text.Encoding.UTF8.GetString(bytes);
            if (!responseHtml.Contains("<div id=\"utenza-2\">") && !(this.company.AEAssigningType == 3))
                throw new Exception("Cannot select User Type (Me Stesso / Incaricato / etc).");

            // Get Codice fiscale del soggetto
            string delegateFC = "";
            // Looks for the delegate fiscal code followed by a hyphen and takes the code plus four
            // more characters, so a 16-character code gives a 20-character value. When it is
            // absent, the bare code is returned.
            int index = responseHtml.IndexOf(company.AEDelegateFiscalCode + "-");
            if (!(index == -1))
            {
                delegateFC = responseHtml.Substring(index, company.AEDelegateFiscalCode.Length + 4);
            }
            else
                delegateFC = company.AEDelegateFiscalCode;
            return delegateFC;
        }

        /// <summary>
        /// Posts the chosen delegate with the auth key. AEAssigningType 0, 1 and 2 select direct
        /// assignment, delegation with the company fiscal code in cf_inserito, or an intermediary
        /// with that code in cf_inserito_intermediario. Other values send no tipoincaricante.
        /// </summary>
        private void PostSelectAssigneeUser(string authKey, Companies company, string delegateFC)
        {
            string url = "https://ivaservizi.agenziaentrate.gov.it/portale/scelta-utenza-lavoro?p_p_id=SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet&p_p_lifecycle=1&p_p_state=normal&p_p_mode=view&p_p_col_id=column-1&p_p_col_count=1&_SceltaUtenzaLavoro_WAR_SceltaUtenzaLavoroportlet_javax.portlet.action=incarichiAction" + "&p_auth=" + authKey;
            NameValueCollection formParams = new NameValueCollection();
            // form parameters to send
            formParams.Add("sceltaincarico", delegateFC);

            if (company.AEAssigningType == 0)
            {
                formParams.Add("tipoincaricante", "incDiretto");
                formParams.Add("cf_inserito", null);
                formParams.Add("cf_inserito_intermediario", null);
            }
            else
            if (company.AEAssigningType == 1)
            {
                formParams.Add("tipoincaricante", "incDelega");
                formParams.Add("cf_inserito", company.FiscalCode);
                formParams.Add("cf_inserito_intermediario", null);
            }
            else
            if (company.AEAssigningType == 2)
            {
                formParams.Add("tipoincaricante", "incIntermediario");
                formParams.Add("cf_inserito", null);
                formParams.Add("cf_inserito_intermediario", company.FiscalCode);
            }
            formParams.Add("piva_inserita", null);
            LogFormParams(formParams, url);
            byte[] bytes = webClient.UploadValues(url, formParams);
            LogCookiesFromContainer(webClient, url, "PostSelectUser - After First Try");
            string responseHtml = System.Text.Encoding.UTF8.GetString(bytes);
            LogHelper.LogDebug("Select user result: " + responseHtml);

            //Try to get the session cookies, if it fails, try to select the vat number
            try
            {
                // Success is judged by the B2BCookie cookie. Without it, the same form is posted
                // again with the company VatCode as sceltapiva, and a second miss throws.
                EnsureCookieExists(url, "B2BCookie");

            }
            catch (Exception)
            {
                formParams.Add("sceltapiva", company.VatCode);
                bytes = webClient.UploadValues(url, formParams);
                LogCookiesFromContainer(webClient, url, "PostSelectUser - After Second Try");
                EnsureCookieExists(url, "B2BCookie");
            }
        }

        /// <summary>
        /// Reads the container's cookies that would be sent to this URL, so domain and path matter;
        /// throws when the named cookie is absent.
        /// </summary>
        private void EnsureCookieExists(string url, string name)
        {
            var cookies = webClient.CookieContainer.GetCookies(new Uri(url));
            if (cookies[name] == null)
                throw new Exception(name + " cookie not received.");
        }


        /// This method reset the current webClient in order to start a brand new conversation with the Agenzia Entrate Servers.
        private void ResetCookieWebClient()
        {
            // The CookieContainer is kept across the swap, so the session cookies remain while
            // headers added to the old client are left behind.
            var savedCookies = webClient.CookieContainer;
            webClient = null;
            webClient = new CookieAwareWebClient();
            webClient.CookieContainer = savedCookies;
        }

        /// <summary>
        /// Checks the stored setup end to end: the browser login, the certificate file, at least
        /// one AdE-enabled device, and one detail fetch when the first such device has closures in
        /// its window. Nothing is saved; any failure propagates, and the finally closes the
        /// browser.
        /// </summary>
        public void TestConnection()
        {
            string password = EncryptionManager.DecryptStringAES(company.AEPassword);
            string pin = EncryptionManager.DecryptStringAES(company.AEPin);
            string userType = "";
            string delegateFiscalCode = company.AEDelegateFiscalCode;
            if (company.AEAssigningType == 0) userType = "INCARICO";
            try
            {
                // Wait() wraps a Login failure in an AggregateException, so callers receive it
                // wrapped, unlike the GetResult() call in DownloadDeviceDayVats.
                Login(company.AELogin, password, pin, userType, delegateFiscalCode).Wait();

                if (File.Exists(certFilename))
                {
                    //If there's a certificate
                    XPCollection<Devices> xpcDevices = new XPCollection<Devices>(unitOfWork, CriteriaOperator.Parse("StoreId.CompanyId = ? AND IsAdEEnabled = ?", company.CompanyId, true));
                    if (xpcDevices == null || xpcDevices.Count == 0) throw new Exception("Test AdE download failed. No device Enabled.");
                    Devices firstDevice = xpcDevices[0];

                    // Uses the same start-date rules and paging as a real run, so a device with a
                    // long history can cause many requests.
                    List<Corrispettivo> downloadedHeaders = GetDeviceDayHeaders(firstDevice);
                    if (downloadedHeaders != null && downloadedHeaders.Count > 0)
                    {
                        CorrispettiviDettaglio test = GetDeviceDayVatsWithPlaywright(downloadedHeaders[0]).GetAwaiter().GetResult();
                    }
                }
                else
                    throw new Exception("Test AdE download failed. No Certificate Found.");
            }
            finally
            {
                // The browser opened by the login is closed whatever the outcome.
                this.CloseBrowserAsync().GetAwaiter().GetResult();
            }
        }
        /// <summary>
        /// Debug-only: logs all request and response headers of the client's last exchange, then
        /// its Set-Cookie header.
        /// </summary>
        private void LogCookiesFromHeaders(CookieAwareWebClient webClient, string url, string operation)
        {
            if (LogHelper.IsDebugEnabled == false) return;

            LogHelper.LogDebug("==== Request Headers All: ");
            foreach (string key in webClient.Headers)
            {
                LogHelper.LogDebug(string.Format("{0}={1}", key, webClient.Headers.Get(key)));
            }
            LogHelper.LogDebug("==== Response Headers All: ");
            foreach (string key in webClient.ResponseHeaders)
            {
                LogHelper.LogDebug(string.Format("{0}={1}", key, webClient.ResponseHeaders.Get(key)));
            }
            string cookies = "";
            try
            {
                LogHelper.LogDebug("==== ResponseHeaders 'SetCookie': ");
                cookies = webClient.ResponseHeaders[HttpResponseHeader.SetCookie];
                LogHelper.LogDebug(cookies);
            }
            catch
            {
                LogHelper.LogDebug("No SetCookie headers found");
            }
        }
        /// <summary>
        /// Debug-only: logs the name and value of each cookie the container holds for the URL,
        /// labelled with the operation.
        /// </summary>
        private void LogCookiesFromContainer(CookieAwareWebClient webClient, string url, string operation)
        {
            if (LogHelper.IsDebugEnabled == false) return;

            LogHelper.LogDebug(string.Format("**** COOKIES {0}: ", operation));
            CookieCollection cookieCollection = webClient.CookieContainer.GetCookies(new Uri(url));
            foreach (System.Net.Cookie cookie in cookieCollection)
            {
                LogHelper.LogDebug(string.Format("{0}={1}", cookie.Name, cookie.Value));
            }
        }
        /// <summary>
        /// Debug-only: logs every form field and its value before a post.
        /// </summary>
        private void LogFormParams(NameValueCollection formParams, string url)
        {
            if (LogHelper.IsDebugEnabled == false) return;

            LogHelper.LogDebug(string.Format(" **** PARAMS for {0}: ", url));
            foreach (string key in formParams.Keys)
            {
                LogHelper.LogDebug(string.Format("{0}={1}", key, formParams[key]));
            }
        }

        /// <summary>
        /// Creates a local device record for each AdE device whose serial number no local device
        /// has. Each new device goes into the company's generic store, which is created with code
        /// 9999- followed by the company code when it is missing.
        /// </summary>
        public void SynchronizeDevices(List<Dispositivo> downloadedDevices, XPCollection<Devices> devices)
        {
            var genericStore = unitOfWork.FindObject<Stores>(CriteriaOperator.Parse("Code = ?", "9999-" + company.Code));
            var genericProducer = unitOfWork.FindObject<Producers>(CriteriaOperator.Parse("Code = 'UNK'"));

            if (genericStore == null)
            {
                genericStore = new Stores(unitOfWork);
                genericStore.Code = "9999-" + company.Code;
                genericStore.Name = "Negozio sconosciuto";
                genericStore.CompanyId = company;
                genericStore.CreateTime = DateTime.Now;
            }

            // This collection is not filtered, so a serial number already used by a device of any
            // company counts as existing and is not created again.
            XPCollection<Devices> existingDevices = new XPCollection<Devices>(unitOfWork);            

            foreach (var aeDevice in downloadedDevices)
            {
                var existing = existingDevices.FirstOrDefault(x => x.SerialNumber == aeDevice.idDispositivo);
                if (existing == null)
                {
                    // New devices get IsEnabled false and IsAdEEnabled true; each object belongs
                    // to the UnitOfWork from construction and is saved by the commit below.
                    Devices device = new Devices(unitOfWork)
                    {
                        StoreId = genericStore,
                        SerialNumber = aeDevice.idDispositivo,
                        CreateTime = DateTime.Now,
                        ProductId = GetUnknownProduct(aeDevice.idDispositivo),
                        IsEnabled = false,
                        IsAdEEnabled = true
                    };
                }
            }
            unitOfWork.CommitChanges();
        }

        /// <summary>
        /// Picks a product code from the serial number: a third character of 'S' gives SRV, and
        /// anything else gives RTP. Some five-character prefixes then override that choice; a
        /// serial starting 99SEA first gets SRV from its third character and ends with EPS-SRV. The
        /// serial needs at least five characters. With no product of that code, the result is null.
        /// </summary>
        private Products GetUnknownProduct(string serialNumber)
        {
            string prodCode;
            switch (serialNumber[2])
            {
                case 'T':
                    {
                        prodCode = "RTP";
                        break;
                    }
                case 'E':
                    {
                        prodCode = "RTP";
                        break;
                    }
                case 'I':
                    {
                        prodCode = "RTP";
                        break;
                    }
                case 'M':
                    {
                        prodCode = "RTP";
                        break;
                    }
                case 'P':
                    {
                        prodCode = "RTP";
                        break;
                    }
                case 'S':
                    {
                        prodCode = "SRV";
                        break;
                    }
                default:
                    {
                        prodCode = "RTP";
                        break;
                    }
            }
            if (serialNumber.Substring(0, 5) == "99MEY" || serialNumber.Substring(0, 5) == "99MEX")
            {
                prodCode = "EPS";
            }
            else if (serialNumber.Substring(0, 5) == "99SEA")
            {
                prodCode = "EPS-SRV";
            }
            else if (serialNumber.Substring(0, 5) == "8AMTN")
            {
                prodCode = "AXON";
            }
            return unitOfWork.FindObject<Products>(CriteriaOperator.Parse("Code= ?", prodCode));
        }
    }
}
