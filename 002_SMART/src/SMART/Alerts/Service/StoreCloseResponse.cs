/*
 * Json.NET shapes for a paged store-close query and its request body. A StoreCloseResponse holds a
 * Cursor and a list of StoreCloseHits, and each hit carries per-register totals, a business date
 * split into string parts, and POS totals. Many nested values arrive as objects with "$"-prefixed
 * keys such as "$value", "$currency", "$type", "$size" and "$elements", and the JsonProperty
 * attributes map these onto plain C# names. FilterRequest pairs a list of filters with sort
 * criteria.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SMART.Alerts.Service
{
    /// <summary>
    /// Paging block shared by StoreCloseResponse and TransactionResponse.
    /// </summary>
    public class Cursor
    {
        public long total { get; set; }
        public long size { get; set; }
        public long count { get; set; }
        public long from { get; set; }
    }

    /// <summary>
    /// JSON keys bind by these property names, so giftCartsIssued matches only a key with that
    /// exact spelling, ignoring case.
    /// </summary>
    public class Summary
    {
        public long total { get; set; }
        public long giftCardsRedeem { get; set; }
        public long giftCartsIssued { get; set; }
    }

    // Classes below are used for deserializing register store code close events

    public class RegisterTotals
    {
        public long totalReceipts { get; set; }
        /// <summary>
        /// Money amounts are decimal, so values such as 0.10 keep their exact value, while receipt
        /// and unit counts are long.
        /// </summary>
        public decimal sold { get; set; }
        public decimal total { get; set; }
        public string fiscalPrinterId { get; set; }
        public long unitSold { get; set; }
        public long firstReceiptsNumber { get; set; }    // first receipt of day
        public long lastReceiptsNumber { get; set; }    // last receipt number of day
        public long discountTotals { get; set; }
        /// <summary>
        /// One entry per tax-exempt category; if the key is absent, Json.NET leaves the list null
        /// rather than empty.
        /// </summary>
        public List<TaxExemptTotals> taxExemptTotals { get; set; }

    }

    public class TaxExemptTotals
    {
        public decimal total { get; set; }
        public string taxExemptName { get; set; }
        public string taxExemptCode { get; set; }
        public long count { get; set; }
    }

    // credit & Debit Payments
    public class CreditCardPayments
    {
        public string name { get; set; }
        public decimal amount { get; set; }
        public long paymentTender { get; set; }
    }

    public class GenericPayment
    {
        public string name { get; set; }
        public string description { get; set; }
    }

    //Cash Payments

    public class CashPayments
    {
        /// <summary>
        /// The cash list is wrapped in an object whose "$elements" key holds the items and whose
        /// "$size" key is read into its own field.
        /// </summary>
        [JsonProperty(PropertyName = "$size")]
        public int size { get; set; }
        [JsonProperty(PropertyName = "$elements")]
        public List<CashPaymentElement> elements { get; set; }
        [JsonProperty(PropertyName = "$type")]
        public string type { get; set; }
    }

    public class CashPaymentElement
    {
        public ValueCurrencyTypeTuple amount { get; set; }
        public ValueTypeTuple refundCount { get; set; }
        [JsonProperty(PropertyName = "$draft")]
        public bool draft { get; set; }
        /// <summary>
        /// ElementCurrency has no members, so Json.NET creates an empty instance and skips every
        /// key inside the currency object.
        /// </summary>
        public ElementCurrency currency { get; set; }
        public ValueCurrencyTypeTuple net { get; set; }
        [JsonProperty(PropertyName = "$type")]
        public string type { get; set; }
        public ValueCurrencyTypeTuple refundAmount { get; set; }
        public ValueCurrencyTypeTuple netCount { get; set; }
    }

    public class ElementCurrency
    {
    }

    /// <summary>
    /// value is nullable, so a missing or null "$value" stays null and is not read as 0.
    /// </summary>
    public class ValueTypeTuple
    {
        [JsonProperty(PropertyName = "$value")]
        public decimal? value { get; set; }
        [JsonProperty(PropertyName = "$type")]
        public string type { get; set; }
    }

    /// <summary>
    /// Adds "$currency" to the base pair, so {"$value": 12.50, "$currency": "EUR"} gives value
    /// 12.50m and currency "EUR".
    /// </summary>
    public class ValueCurrencyTypeTuple:ValueTypeTuple
    {
        [JsonProperty(PropertyName = "$currency")]
        public string currency { get; set; }
    }

    // pos totals

    public class PosTotals
    {
        public ValueCurrencyTypeTuple totalReturns { get; set; }
        public ValueCurrencyTypeTuple netAmountBeforeTax { get; set; }
        public ValueCurrencyTypeTuple totalAmountBeforeTax { get; set; }
        public ValueCurrencyTypeTuple cardPayments { get; set; }
        public ValueCurrencyTypeTuple totalTaxableSales { get; set; }
        public ValueCurrencyTypeTuple count { get; set; }
        public ValueCurrencyTypeTuple taxes { get; set; }
        public ValueCurrencyTypeTuple TotalDiscount { get; set; }
        public ValueCurrencyTypeTuple totalTaxExemptSales { get; set; }
        /// <summary>
        /// Uses the same "$size"/"$elements"/"$type" wrapper as cashPayments, but with one
        /// TaxRateElement per tax rate.
        /// </summary>
        public TaxRateSaleTotals taxRateSaleTotals { get; set; }
        public CashPayments cashPayments { get; set; }
    }

    public class TaxRateSaleTotals
    {
        [JsonProperty(PropertyName = "$size")]
        public int size { get; set; }
        [JsonProperty(PropertyName = "$elements")]
        public List<TaxRateElement> elements { get; set; }
        [JsonProperty(PropertyName = "$type")]
        public string type { get; set; }
    }

    public class TaxRateElement
    {
        [JsonProperty(PropertyName = "$nodeType")]
        public string nodeType { get; set; }
        /// <summary>
        /// The rate has no currency, so it uses the base tuple; the taxes collected at that rate
        /// carry a currency.
        /// </summary>
        public ValueTypeTuple taxRate { get; set; }
        [JsonProperty(PropertyName = "$draft")]
        public bool draft { get; set; }
        public ValueCurrencyTypeTuple taxes { get; set; }
        [JsonProperty(PropertyName = "$type")]
        public string type { get; set; }

    }

    public class StoreCloseHits
    {
        public List<RegisterTotals> registerTotals { get; set; }
        /// <summary>
        /// The date comes as three strings rather than a DateTime, so any date arithmetic must
        /// first parse the parts.
        /// </summary>
        public BusinessDate businessDate { get; set; }
        public string currency { get; set; }
        public string sequenceNumber { get; set; }
        public bool testMode { get; set; }
        /// <summary>
        /// The close time is kept as the raw string from the JSON; no parsing happens here.
        /// </summary>
        public string closed { get; set; }
        public string id { get; set; }
        public string uri { get; set; }
        /// <summary>
        /// Holds the store-level aggregates alongside the per-register list above.
        /// </summary>
        public PosTotals posTotals { get; set; }
    }

    public class BusinessDate
    {
        public string month { get; set; }
        public string year { get; set; }
        public string day { get; set; }
    }

    public class FilterRequest
    {
        /// <summary>
        /// When serializing, Json.NET writes each element using its runtime type, so a DateFilter's
        /// value or a StoreCodesFilter's values are included even though the list is typed as
        /// Filter.
        /// </summary>
        public List<Filter> filters { get; set; }
        public List<SortBy> sortBy { get; set; }
    }

    public class StoreCloseResponse
    {
        public Cursor cursor { get; set; }
        public List<StoreCloseHits> hits { get; set; }
    }
}
