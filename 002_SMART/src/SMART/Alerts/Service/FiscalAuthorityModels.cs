using System.Collections.Generic;

namespace SMART.Alerts.Service
{
    // Classes below are used for deserializing the AdE API gateway and portal JSON responses

    /// <summary>
    /// A device of the managing company as listed by the API gateway. QRCodeImageBytes is not in
    /// the JSON; it is filled from the device's qrcode endpoint.
    /// </summary>
    public class Dispositivo
    {
        public string idDispositivo { get; set; }
        public string uid { get; set; }
        public string stato { get; set; }
        public string tipologia { get; set; }
        public byte[] QRCodeImageBytes { get; set; }
    }

    public class PaginaDispositivo
    {
        public List<Dispositivo> dispositivi { get; set; }
    }

    public class DispositivoAssociato
    {
    }

    public class DataPage
    {
        public long dataSetSize { get; set; }
    }

    /// <summary>
    /// One closure header; dataOraTrasmissione has the form "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public class Corrispettivo
    {
        public string idOperazione { get; set; }
        public string dataOraTrasmissione { get; set; }
        public string stato { get; set; }
    }

    public class PaginaCorrispettivo
    {
        public List<Corrispettivo> elencoCorrispettivi { get; set; }
        public DataPage dataPage { get; set; }
    }

    /// <summary>
    /// Headers are the same when their idOperazione is.
    /// </summary>
    public class HeaderEqualityComparer : IEqualityComparer<Corrispettivo>
    {
        public bool Equals(Corrispettivo x, Corrispettivo y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.idOperazione == y.idOperazione;
        }

        public int GetHashCode(Corrispettivo obj)
        {
            return obj?.idOperazione == null ? 0 : obj.idOperazione.GetHashCode();
        }
    }

    /// <summary>
    /// Answer of the API gateway for one closure; dataRilevazione has the form "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public class DettaglioCorrispettivo
    {
        public string dataRilevazione { get; set; }
    }

    public class CorrispettiviMessage
    {
        public string message { get; set; }
    }

    /// <summary>
    /// Closure detail of the portal. Amounts are strings in Italian format; timeRilevazione has
    /// the form "dd/MM/yyyy HH:mm".
    /// </summary>
    public class CorrispettiviDettaglio
    {
        public string matricolaCassa { get; set; }
        public string timeRilevazione { get; set; }
        public string imponibile { get; set; }
        public string resi { get; set; }
        public string annullato { get; set; }
        public string imposta { get; set; }
        public string nonRiscossoTot { get; set; }
        public string importoParzialeTotale { get; set; }
        public string pagatoContantiTot { get; set; }
        public string pagatoElettronicoTot { get; set; }
        public string scontoAPagareTot { get; set; }
        public string pagatoTicketTot { get; set; }
        public string numeroTicketTot { get; set; }
        public string numeroDocCommercialiTot { get; set; }
        public List<DatiContabiliRTMC> datiContabiliRT_MC { get; set; }
        public List<CorrispettiviMessage> messages { get; set; }
    }

    /// <summary>
    /// One VAT row of a closure detail.
    /// </summary>
    public class DatiContabiliRTMC
    {
        public string natura { get; set; }
        public string aliquota { get; set; }
        public string imponibile { get; set; }
        public string imposta { get; set; }
        public string importoParziale { get; set; }
        public string resi { get; set; }
        public string annullato { get; set; }
        public string codiceAttivita { get; set; }
        public string nonRiscossoOmmagio { get; set; }
        public string nonRiscossoDcrassn { get; set; }
        public string nonRiscossoFatture { get; set; }
        public string nonRiscossoServizi { get; set; }
        public string totaleDaFattureRt { get; set; }
        public string beniInSospeso { get; set; }
        public string rifNormativo { get; set; }
        public string codiceAccettazioneCrf0 { get; set; }
        public string esigibilitaIva { get; set; }
        public string ventilazione { get; set; }
        public string progressivo { get; set; }
        public string nonRiscosso { get; set; }
    }

    public class TokenB2BCookieResponse
    {
        public string xtoken { get; set; }
        public string xb2bcookie { get; set; }
    }

    public class LoginResponse
    {
        public bool IsWorkingUserPreselected { get; set; }
        public string AuthKey { get; set; }
    }
}
