/*
 * Json.NET shapes for transaction queries. TransactionResponse pages TransactionHits with the
 * shared Cursor, and each hit carries its channel, payments, charges and an orderDate held as a
 * long. The per-transaction detail, a TransactionNode with order lines and their tax-exemption
 * codes, is not read from the hit's JSON; it comes wrapped in TransactionNodeResponse and can be
 * set on a hit's node property. APIStatusResponse is a small reply holding a status and an id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SMART.Alerts.Service
{
    public class APIStatusResponse
    {
        public string status { get; set; }
        public string id { get; set; }
    }
    public class TransactionResponse
    {
        public Cursor cursor { get; set; }
        public List<TransactionHit> hits { get; set; }
        public string requestId { get; set; }
    }

    public class TransactionHit
    {
        public string fiscalReceiptNumber { get; set; }
        public string zRepNumber { get; set; }
        public bool taxExempt { get; set; }
        public string fiscalPrinterName { get; set; }
        public TransactionChannel channel { get; set; }
        public List<TransactionPayment> payments { get; set; }
        public TransactionCharges charges { get; set; }
        /// <summary>
        /// The order date is kept as the raw number from the JSON; nothing here converts it to a
        /// date.
        /// </summary>
        public long orderDate { get; set; }
        public string id { get; set; }
        /// <summary>
        /// JsonIgnore makes Json.NET skip node in both directions, so after deserialization it
        /// stays null until code assigns it.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        [JsonIgnore]
        public TransactionNode node { get; set; }
    }

    public class TransactionNode
    {
        public string channelType { get; set; }
        public string id { get; set; }
        public string fiscalPrinterSerialNumber { get; set; }
        public List<OrderLines> orderLines { get; set; }
    }

    public class TransactionNodeResponse
    {
        /// <summary>
        /// The node arrives under the "response" key, with the same TransactionNode type that
        /// TransactionHit.node holds.
        /// </summary>
        public TransactionNode response { get; set; }
        public long lastModified { get; set; }
        public int status { get; set; }
        public string requestId { get; set; }
    }

    public class OrderLines
    {
        public bool returned { get; set; }
        /// <summary>
        /// Stays null for order lines that have no exemption object in the JSON.
        /// </summary>
        public TaxExemptionCode taxExemptCode { get; set; }
    }

    public class TaxExemptionCode
    {
        public string code { get; set; }
        public string name { get; set; }
        public string id { get; set; }

    }

    public class TransactionCharges 
    {
        /// <summary>
        /// taxRate is a non-nullable decimal, so a JSON null here makes Json.NET throw, while a
        /// missing key leaves it at 0.
        /// </summary>
        public decimal taxRate { get; set; }
        public TransactionCurrencyValueTuple amount { get; set; }
        public TransactionCurrencyValueTuple total { get; set; }
        public TransactionCurrencyValueTuple netAmountBeforeTax { get; set; }
        public TransactionCurrencyValueTuple netAmount { get; set; }
        public TransactionCurrencyValueTuple taxes { get; set; }
        public TransactionCurrencyValueTuple promotion { get; set; }

       
    }

    public class TransactionPayment
    {
        public TransactionCurrencyValueTuple amount { get; set; }
        public TransactionCurrencyValueTuple amountInPaymentCurrency { get; set; }
        public string type { get; set; }
        public string status { get; set; }
    }

    public class TransactionChannel
    {
        public bool test { get; set; }
        public string name { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Unlike ValueTypeTuple, these keys carry no "$" prefix, so the two tuple types cannot be
    /// swapped.
    /// </summary>
    public class TransactionCurrencyValueTuple
    {
        public decimal? value { get; set; }
        public string currency { get; set; }
    }
}
