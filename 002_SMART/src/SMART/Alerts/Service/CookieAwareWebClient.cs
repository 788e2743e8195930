using System;
using System.Net;

namespace SMART.Alerts.Service
{
    /// <summary>
    /// WebClient whose requests share one cookie container, so the cookies a response sets are
    /// sent with the following requests.
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer CookieContainer { get; set; } = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request is HttpWebRequest httpRequest)
                httpRequest.CookieContainer = CookieContainer;
            return request;
        }
    }
}
