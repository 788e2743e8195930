/*
 * Pulls store closures and sales transactions from the ERP's REST API and folds them into
 * ERPFiscalDayHeaders and ERPFiscalDayVats records through an XPO UnitOfWork. Both public entry
 * points page through a query endpoint 20 hits at a time under a date-key filter, pausing between
 * pages and retrying the same page after gateway errors. Transactions are then enriched one by one
 * with their detail node and summed, per printer, closure number, store and UTC day, into header
 * totals and per-rate VAT rows. The closure pass only stamps a VAT exemption code onto zero-rate
 * rows of headers that already carry Notes, which within this class only the transaction pass
 * sets, so transactions for a day must be loaded first.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Newtonsoft.Json;
using RestSharp.Authenticators;
using SMART.DataLayer.DevMon;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Web;

namespace SMART.Alerts.Service
{
    public class ErpXY
    {
        public const string TransactionCashPayment = "Cash";
        public const string TransactionCreditCardPayment = "CreditCard";
        public const string WireTransferPayment = "WireTransfer";
        public const string ChequePayment = "Cheque";
        /// <summary>
        /// Payment type codes compared with TransactionPayment.type. GenericPayment sits in neither
        /// payment list below, so such payments add to neither the cash nor the electronic total.
        /// </summary>
        public const string GenericPayment = "Omaggi";
        public const string StoreCreditPayment = "StoreCredit";
        public const string StoreCreditSaleTransactionType = "Sale";
        public const string StoreCreditReturnTransactionType = "Credit";
        public const string StoreCreditDepositTransactionType = "Deposit";
        public const string StoreCreditDepositReturnTransactionType = "DepositReturn";

        /// <summary>
        /// Built once in the constructor and shared by every paged query and detail request of the
        /// instance.
        /// </summary>
        private RestSharp.RestClient client;
        private string baseUrl = "https://api.erpxy.com/v1";
        private string gatewayKey = null;
        /// <summary>
        /// Payment type lists used by IsCashPayment and IsElectronicPayment. Editing them moves amounts between the cash and
        /// electronic totals.
        /// </summary>
        public string[] CashPayments = new string[] { TransactionCashPayment, StoreCreditPayment, ChequePayment};
        public string[] ElectronicPayments = new string[] { TransactionCreditCardPayment, WireTransferPayment };

        /// <summary>
        /// Keeps the base URL for building the full request addresses and the gateway key that is
        /// sent as the XY-GATEWAY-KEY header on every call.
        /// </summary>
        public ErpXY(string baseURL, string gatewayKey)
        {
            this.baseUrl = baseURL;
            this.gatewayKey = gatewayKey;
            this.client = new RestSharp.RestClient(baseURL);
        }

        /// <summary>
        /// Collects every store closure in the date range page by page and then hands the whole
        /// list to ProcessHitsIntoERPFiscalDayHeaders. Nothing is written when no page returns
        /// hits.
        /// </summary>
        public void GetErpClosures(DateTime dateFrom, DateTime? dateTo, UnitOfWork session)
        {
            // The date key is compared as a long, so yyyyMMdd turns the date into an eight-digit
            // number whose numeric order matches calendar order.
            DateFilter fromFilter = new DateFilter()
            {
                attribute = "closedOn.date.dateKey",
                type = "long",
                filter = ">=",
                value = dateFrom.ToString("yyyyMMdd")
            };

            // With no dateTo the request carries only the lower bound, so the range is open-ended.
            DateFilter toFilter = null;

            if (dateTo.HasValue)
            {
                toFilter = new DateFilter()
                {
                    attribute = "closedOn.date.dateKey",
                    type = "long",
                    filter = "<=",
                    value = dateTo?.ToString("yyyyMMdd")
                };
            }

            int from = 0;
            int total = 0;

            List<StoreCloseHits> closes = new();

            FilterRequest request = new FilterRequest()
            {
                filters = toFilter == null ? new List<Filter> { fromFilter } : new List<Filter> { fromFilter, toFilter },
                sortBy = new List<SortBy>()
                {
                    new SortBy()
                    {
                        desc = false
                    }
                }
            };

            // Paging stops on an empty page or once from passes the reported total. With total 45
            // the pages start at 0, 20 and 40, and from reaches 60 and ends the loop. With total
            // 40, from equals 40 after two pages, so one more request is made and it ends on the
            // empty hits.
            do
            {
                string jsondata = JsonConvert.SerializeObject(request);

                // The serialized string is passed to AddJsonBody, and the request is rebuilt on
                // each pass so that it carries the current from offset.
                var pageRequest = new RestSharp.RestRequest(this.baseUrl + $"/storemanagement/storeclose/query?from={from}&size=20", RestSharp.Method.Post).AddJsonBody(jsondata);
                pageRequest.AddHeader("XY-GATEWAY-KEY", this.gatewayKey);
                pageRequest.AddHeader("Content-Type", "application/json");

                try
                {
                    var response = this.client.Post(pageRequest);
                    LogHelper.LogDebug("XY Response: " + response.Content);

                    var result = JsonConvert.DeserializeObject<StoreCloseResponse>(response.Content);

                    // A missing cursor or hit list is treated the same as the end of the data, not
                    // as an error.
                    if (result.cursor == null || result.hits == null || result.hits.Count == 0)
                        break;

                    // The total is re-read on every page, so a total that changes during paging
                    // moves the stopping point.
                    total = (int)result.cursor.total;
                    from += 20;

                    closes.AddRange(result.hits);

                    // Pauses five seconds between successful pages. This delay adds to the time of
                    // every multi-page query.
                    Thread.Sleep(5000);
                }
                catch (Exception ex)
                {
                    // Neither branch advances from, so the loop requests the same page again after
                    // the wait, with no limit on attempts. Any other exception ends the whole
                    // query and discards the pages collected so far.
                    if (ex is HttpRequestException && ex.Message.Contains("Request failed with status code GatewayTimeout"))
                    {
                        LogHelper.LogError("Gateway Timeout when requesting Store Closes, retrying after 1 minute...");
                        System.Threading.Thread.Sleep(60000);
                    }
                    else if (ex is HttpRequestException && ex.Message.Contains("BadGateway"))
                    {
                        LogHelper.LogError("Gateway Timeout when requesting Store Closes, retrying after 2 minutes...");
                        System.Threading.Thread.Sleep(120000);
                    }
                    else
                        throw;
                }
            }
            while (from <= total);

            if (closes.Count > 0)
                ProcessHitsIntoERPFiscalDayHeaders(closes, session);
        }

        /// <summary>
        /// Collects the day's orders page by page, loads each order's detail node, and then
        /// aggregates them into fiscal day records. Processing failures are logged and rethrown to
        /// the caller.
        /// </summary>
        public void GetErpTransactions(DateTime dateFrom, DateTime? dateTo, UnitOfWork session)
        {
            DateFilter fromFilter = new DateFilter()
            {
                attribute = "revenueReport.reportDate.date.dateKey",
                type = "long",
                filter = ">=",
                value = dateFrom.ToString("yyyyMMdd")
            };

            DateFilter toFilter = null;

            if (dateTo.HasValue)
            {
                toFilter = new DateFilter()
                {
                    attribute = "revenueReport.reportDate.date.dateKey",
                    type = "long",
                    filter = "<=",
                    value = dateTo?.ToString("yyyyMMdd")
                };
            }

            int from = 0;
            int total = 0;

            List<TransactionHit> trans = new();

            FilterRequest request = new FilterRequest()
            {
                filters = toFilter == null ? new List<Filter> { fromFilter } : new List<Filter> { fromFilter, toFilter },
                sortBy = new List<SortBy>()
                {
                    new SortBy()
                    {
                        // Orders are sorted by orderDate ascending, which keeps page offsets
                        // stable while paging.
                        attribute = "orderDate",
                        type = "datetime",
                        desc = false
                    }
                }
            };

            // Same paging, pause and retry rules as the closure query: the page is retried on
            // gateway errors, and the loop ends on an empty page or when from passes total.
            do
            {
                string jsondata = JsonConvert.SerializeObject(request);

                var pageRequest = new RestSharp.RestRequest(this.baseUrl + $"/transaction/order/query?from={from}&size=20", RestSharp.Method.Post);

                LogHelper.LogInfo("Requesting transactions at link: " + this.baseUrl + $"/transaction/order/query?from={from}&size=20");
                LogHelper.LogDebug("Requesting transactions with body: " + jsondata);

                pageRequest.AddJsonBody(jsondata);
                pageRequest.AddHeader("XY-GATEWAY-KEY", this.gatewayKey);
                pageRequest.AddHeader("Content-Type", "application/json");

                try
                {
                    var response = this.client.Post(pageRequest);

                    LogHelper.LogDebug("XY Response: " + response.Content);

                    var result = JsonConvert.DeserializeObject<TransactionResponse>(response.Content);

                    if (result.cursor == null || result.hits == null || result.hits.Count == 0)
                        break;

                    total = (int)result.cursor.total;
                    from += 20;

                    trans.AddRange(result.hits);

                    Thread.Sleep(5000);
                }
                catch (Exception ex)
                {
                    // Any error other than these two, including a failed deserialization,
                    // propagates at once and no transaction is processed.
                    if (ex is HttpRequestException && ex.Message.Contains("Request failed with status code GatewayTimeout"))
                    {
                        LogHelper.LogError("Gateway Timeout when requesting transactions, retrying after 1 minute...");
                        System.Threading.Thread.Sleep(60000);
                    }
                    else if (ex is HttpRequestException && ex.Message.Contains("BadGateway"))
                    {
                        LogHelper.LogError("Gateway Timeout when requesting transactions, retrying after 2 minutes...");
                        System.Threading.Thread.Sleep(120000);
                    }
                    else
                        throw;
                }
            }
            while (from <= total);

            LogHelper.LogInfo($"{trans.Count} transaction(s) got:");

            if (trans.Count > 0)
            {
                try
                {
                    // Runs first because the aggregation reads the node fields: device serial,
                    // returned lines and exemption codes.
                    GetFullTransactions(trans);

                    // dateFrom is used there only in a log message. The grouping takes each
                    // transaction's own orderDate.
                    ProcessTransactionsIntoERPEntries(dateFrom, trans, session);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Error processing transactions into ERP Fiscal Day Headers", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Groups transactions by printer name, closure number, channel id and UTC order day. For
        /// each group it finds or creates one ERPFiscalDayHeaders row and one ERPFiscalDayVats row
        /// per VAT rate, and adds the group's amounts to them. Everything is saved in a single
        /// commit at the end.
        /// </summary>
        private void ProcessTransactionsIntoERPEntries(DateTime transactionDay, List<TransactionHit> transactions, UnitOfWork session)
        {
            // Transactions with no fiscalPrinterName are dropped. FromUnixTimeMilliseconds yields
            // a zero offset, so Date is the UTC calendar day, not the store's local day.
            var groups = transactions.Where(t => t.fiscalPrinterName != null).GroupBy(t =>
                new
                {
                    fiscalPrinterName = t.fiscalPrinterName,
                    zRepNumber = t.zRepNumber,
                    id = t.channel.id,
                    Date = DateTimeOffset.FromUnixTimeMilliseconds(t.orderDate).Date
                });

            // Returning here skips the commit, which does nothing because nothing was changed.
            if (!groups.Any())
            {
                LogHelper.LogInfo($"No transaction groups found to process into ERPFiscalDayHeaders for day {transactionDay}");
                return;
            }

            foreach (var group in groups)
            {
                var cashRegisterName = group.Key.fiscalPrinterName;

                // The name is cut to eight characters, so "ABCDEFGHIJ" becomes "ABCDEFGH". It is
                // used only when no device is found.
                if (group.Key.fiscalPrinterName?.Length > 8)
                    cashRegisterName = group.Key.fiscalPrinterName.Substring(0, 8);
                LogHelper.LogInfo($"Creating ERPDayHeader for transaction group-- Store:{group.Key.id} Date:{group.Key.Date} CashRegister:{group.Key.fiscalPrinterName} ClosureNumber:{group.Key.zRepNumber}");

                // The channel id of the transaction is matched against the store Code. A group
                // with no match adds nothing to any header.
                Stores store = session.FindObject<Stores>(CriteriaOperator.Parse("Code = ?", group.Key.id));

                if (store == null)
                {
                    LogHelper.LogError("Store with Code " + group.Key.id + " not found in DB, skipping transaction group");
                    continue;
                }

                // The device stays null if no transaction in the group has a node with a printer
                // serial number, for example after a failed detail request, or if the serial is
                // not in the database.
                string serialNumber = group.Where(x => x.node?.fiscalPrinterSerialNumber != null).FirstOrDefault()?.node.fiscalPrinterSerialNumber;
                Devices device = serialNumber == null ? null : session.FindObject<Devices>(CriteriaOperator.Parse("SerialNumber = ?", serialNumber));

                // Looked up by the cash register value a new header is given below.
                string cashRegister = device != null ? device.CashRegister.ToString() : cashRegisterName;
                // The header key does not include the date, so a group whose store, closure number
                // and register match an existing header from another day adds to that header.
                ERPFiscalDayHeaders fiscalDay = session.FindObject<ERPFiscalDayHeaders>(CriteriaOperator.Parse("StoreId = ? AND ClosureNumber = ? AND CashRegister = ?", store.StoreId, group.Key.zRepNumber, cashRegister));

                // A new header starts with all totals at zero, so the additions below work the
                // same way for new and existing rows. The totals add to what the header already
                // holds and do not replace it.
                if (fiscalDay == null)
                {
                    fiscalDay = new ERPFiscalDayHeaders(session)
                    {
                        CreateTime = DateTime.Now,
                        StoreId = store,
                        DeviceId = device,
                        ClosureDate = group.Key.Date,
                        ClosureNumber = group.Key.zRepNumber,
                        CashRegister = cashRegister,
                        TotalNetSalesVatIncluded = 0,
                        TotalNetVatValue = 0,
                        TotalSalesVatExcluded = 0,
                        DiscountPayment = 0,
                        CashPayment = 0,
                        ElectronicPayment = 0,
                        TotalReturnsVatExcluded = 0,
                        CommercialDocumentCount = 0,
                    };
                }

                // Each sum is divided by 100 before it is added, so API amounts are treated as
                // hundredths of the stored unit. A missing charge component counts as zero.
                fiscalDay.TotalNetSalesVatIncluded += group.Sum(x => x.charges.netAmount?.value ?? 0) / 100;
                fiscalDay.TotalNetVatValue += group.Sum(x => x.charges.taxes?.value ?? 0) / 100;
                // Math.Abs is applied to the group's net sum, not to each transaction. Sales of
                // 10000 and a return of -500 give abs(9500)/100 = 95.
                fiscalDay.TotalSalesVatExcluded += Math.Abs(group.Sum(t => t.charges.netAmountBeforeTax?.value ?? 0) / 100);//invert sign since it woorks diferent in here
                fiscalDay.DiscountPayment += group.Sum(x => x.charges.promotion?.value ?? 0) / 100;

                // Only payments of a listed type with status Complete and a positive amount count.
                // A transaction with no payments list adds zero.
                fiscalDay.CashPayment += group.Sum(x => x.payments?.Where(IsCashPayment).Sum(p => p.amount.value) ?? 0) / 100;

                fiscalDay.ElectronicPayment += group.Sum(x => x.payments?.Where(IsElectronicPayment).Sum(p => p.amount.value) ?? 0) / 100;

                // Counts only transactions that have at least one returned line, and only their
                // negative pre-tax amounts. A positive or null amount is multiplied by zero.
                // Returned transactions at -500 and +200 give abs(-500)/100 = 5.
                decimal returnsVatExcluded = Math.Abs(group.Where(x => x.node?.orderLines?.Any(ol => ol.returned) ?? false).Sum(y => (y.charges.netAmountBeforeTax?.value ?? 0) * (y.charges.netAmountBeforeTax?.value < 0 ? 1 : 0)) / 100);
                fiscalDay.TotalReturnsVatExcluded += returnsVatExcluded;
                // Every transaction in the group counts as one document, returns included.
                fiscalDay.CommercialDocumentCount += group.Count();

                // Adds this group's returns back onto sales.
                fiscalDay.TotalSalesVatExcluded += returnsVatExcluded;

                // Tax-exempt transactions go into a single zero-rate VAT row instead of a row for
                // their taxRate.
                if (group.Where(x => x.taxExempt).Count() > 0)
                {
                    // The VAT row is matched by header id and rate, so repeated runs add to the
                    // same zero-rate row.
                    var dayVat = session.FindObject<ERPFiscalDayVats>(CriteriaOperator.Parse("ErpFiscalDayHeaderId = ? AND VatRate = ?", fiscalDay.ErpFiscalDayHeaderId, 0));

                    if(dayVat == null)
                    {
                        dayVat = new ERPFiscalDayVats(session)
                        {
                            ErpFiscalDayHeaderId = fiscalDay,
                            VatRate = 0,
                            NetVatValue = 0,
                            SalesVatExcluded = 0,
                            PartialAmount = 0,
                            NetSalesVatIncluded = 0,
                            ReturnsVatExcluded = 0,
                        };

                        // Notes are set only when the zero-rate row is created. They take the
                        // first non-null exemption code name among all of the group's order lines,
                        // exempt or not. ProcessHitsIntoERPFiscalDayHeaders later only touches
                        // headers whose Notes are set.
                        fiscalDay.Notes = group.SelectMany(x => x.node?.orderLines ?? new List<OrderLines>()).Select(ol => ol?.taxExemptCode?.name).Where(x => x != null).FirstOrDefault();
                    }

                    // NetVatValue stays at zero for the exempt row. Only the rated rows below add
                    // tax.
                    dayVat.SalesVatExcluded += group.Where(x => x.taxExempt).Sum(y => y.charges.netAmountBeforeTax.value) / 100;
                    dayVat.PartialAmount += group.Where(x => x.taxExempt).Sum(y => y.charges.netAmountBeforeTax.value ?? 0) / 100;
                    dayVat.NetSalesVatIncluded += group.Where(x => x.taxExempt).Sum(y => y.charges.netAmount.value) / 100;
                    // Same return rule as the header, restricted to exempt transactions.
                    // Continuing the example above, 5 is added to both ReturnsVatExcluded and
                    // SalesVatExcluded.
                    decimal exemptReturnsVatExcluded = Math.Abs(group.Where(x => x.taxExempt && (x.node?.orderLines?.Any(ol => ol.returned) ?? false)).Sum(y => (y.charges.netAmountBeforeTax?.value ?? 0) * (y.charges.netAmountBeforeTax?.value < 0 ? 1 : 0)) / 100);
                    dayVat.ReturnsVatExcluded += exemptReturnsVatExcluded;
                    // Same rule as the header: this group's returns are added back onto the
                    // row's sales.
                    dayVat.SalesVatExcluded += exemptReturnsVatExcluded;
                }

                if(group.Where(x => !x.taxExempt).Count() > 0)
                {
                    // One VAT row per distinct taxRate among the non-exempt transactions. A null
                    // rate forms its own group.
                    var vatGroups = group.Where(x => !x.taxExempt)
                        .GroupBy(y => y.charges.taxRate);

                    foreach (var vatGroup in vatGroups)
                    {
                        var dayVat = session.FindObject<ERPFiscalDayVats>(CriteriaOperator.Parse("ErpFiscalDayHeaderId = ? AND VatRate = ?", fiscalDay.ErpFiscalDayHeaderId, vatGroup.Key));

                        if (dayVat == null)
                        {
                            dayVat = new ERPFiscalDayVats(session)
                            {
                                ErpFiscalDayHeaderId = fiscalDay,
                                VatRate = vatGroup.Key,
                                NetVatValue = 0,
                                SalesVatExcluded = 0,
                                PartialAmount = 0,
                                NetSalesVatIncluded = 0,
                                ReturnsVatExcluded = 0,
                            };
                        }

                        // Unlike the header total, these sales sums are not passed through
                        // Math.Abs, so a group that is mostly returns adds a negative
                        // SalesVatExcluded before the returns are added back.
                        dayVat.NetVatValue += vatGroup.Sum(x => x.charges.taxes.value) / 100;
                        dayVat.SalesVatExcluded += vatGroup.Sum(y => y.charges.netAmountBeforeTax.value) / 100;
                        dayVat.PartialAmount += vatGroup.Sum(y => y.charges.netAmountBeforeTax.value ?? 0) / 100;
                        dayVat.NetSalesVatIncluded += vatGroup.Sum(y => y.charges.netAmount.value) / 100;
                        // Returned transactions are selected within this rate only, so the returns
                        // of the rate rows add up to the non-exempt part of the header's returns.
                        decimal rateReturnsVatExcluded = Math.Abs(vatGroup.Where(x => x.node?.orderLines?.Any(ol => ol.returned) ?? false).Sum(y => (y.charges.netAmountBeforeTax?.value ?? 0) * (y.charges.netAmountBeforeTax?.value < 0 ? 1 : 0)) / 100);
                        dayVat.ReturnsVatExcluded += rateReturnsVatExcluded;
                        dayVat.SalesVatExcluded += rateReturnsVatExcluded;
                    }
                }

            }

            // One commit for all groups. An exception part way through leaves this method's
            // changes unsaved and lets the exception propagate.
            session.CommitChanges();
        }

        /// <summary>
        /// For each closure, derives the store code and business date, then copies the first VAT
        /// exemption code of each register that has exempt totals onto the zero-rate VAT rows of
        /// matching headers. It never creates headers.
        /// </summary>
        private void ProcessHitsIntoERPFiscalDayHeaders(List<StoreCloseHits> closures, UnitOfWork unitOfWork)
        {
            List<ERPFiscalDayHeaders> fiscalDays = new List<ERPFiscalDayHeaders>();

            foreach (var closure in closures)
            {
                string storeCode;
                DateTime closureDate;

                // A closure without an id cannot be tied to a store and is skipped before anything
                // else is read.
                if (closure.id == null)
                {
                    LogHelper.LogError("Store Code not found");
                    continue;
                }

                char delimiter;

                // The store code is the text before the first separator. "/" is checked before
                // "-", so "S12/3" gives "S12" and "AB-7" gives "AB". An id with neither is used
                // whole.
                if (closure.id.Contains("/"))
                {
                    delimiter = '/';
                    storeCode = closure.id.Split(delimiter).First();
                }
                else if (closure.id.Contains("-"))
                {
                    delimiter = '-';
                    storeCode = closure.id.Split(delimiter).First();
                }
                else
                {
                    storeCode = closure.id;
                }               

                // A year, month or day that forms no valid date makes the DateTime constructor
                // throw. This ends the method and leaves the remaining closures unprocessed.
                closureDate = new DateTime(
                    Convert.ToInt16(closure.businessDate.year),
                    Convert.ToInt16(closure.businessDate.month),
                    Convert.ToInt16(closure.businessDate.day)
                    );


                // Only registers that report exempt totals can change anything. Closures without
                // them still reach the commit below.
                if (closure.registerTotals != null && closure.registerTotals.Count > 0)
                {
                    var registerTotals = closure.registerTotals.Where(x => x.taxExemptTotals != null && x.taxExemptTotals.Count > 0);

                    if(registerTotals != null)
                    {
                        foreach (var reg in registerTotals)
                        {
                            // Headers match on store code, calendar day and the register's
                            // fiscalPrinterId compared with CashRegister. Notes must be set, which
                            // limits the match to headers that received exempt transactions.
                            var query = unitOfWork.Query<ERPFiscalDayHeaders>()
                                  .Where(x => x.StoreId.Code == storeCode && x.ClosureDate.Date == closureDate.Date && x.CashRegister == reg.fiscalPrinterId && x.Notes != null);

                            // A register with no matching header is logged and skipped, and the
                            // other registers of the same closure are still handled.
                            if (query.Count() == 0)
                            {
                                LogHelper.LogError($"ERP Day Header Not found for day {closureDate} storecode {storeCode}");
                                continue;
                            }

                            // Takes only the zero-rate VAT rows of the matching headers.
                            var dayVatUpdated = query.Where(x => x.ERPFiscalDayVatsCollection.Where(v => v.VatRate == 0).Any()).SelectMany(x => x.ERPFiscalDayVatsCollection.Where(v => v.VatRate == 0));

                            foreach (var dayVat in dayVatUpdated)
                            {
                                // The filter on taxExemptTotals guarantees at least one entry
                                // here, so the first entry's code is used even when a register
                                // reports several.
                                dayVat.VatExemptionCode = reg.taxExemptTotals?.First().taxExemptCode;
                                LogHelper.LogInfo($"Updated VAT Exemption Code for ERP Day Header for day {closureDate} storecode {storeCode} with code {reg.taxExemptTotals?.First().taxExemptCode}");
                            }
                        }

                    }
                    
                }
                // Commits once per closure, including closures that changed nothing, so updates
                // made before a later failure stay saved.
                unitOfWork.CommitTransaction();
            }
        }

        /// <summary>
        /// Fetches the detail node for each transaction one by one from the base URL. A request
        /// that throws is logged and only its own transaction keeps a null node.
        /// </summary>
        private void GetFullTransactions(List<TransactionHit> transactions)
        {
            Dictionary<TransactionHit, TransactionNode> transactionNodes = new Dictionary<TransactionHit, TransactionNode>();

            foreach (var transaction in transactions)
            {
                // One GET per transaction with no pause between calls, so this step takes as many
                // requests as there are hits.
                RestSharp.RestRequest request = new RestSharp.RestRequest(this.baseUrl + "/transaction/orders/node/" + transaction.id, RestSharp.Method.Get);
                request.AddHeader("XY-GATEWAY-KEY", this.gatewayKey);

                RestSharp.RestResponse response;

                try
                {
                    // Only the request itself is guarded. A deserialization error below is not
                    // caught here and ends the whole run of detail requests.
                    response = this.client.Get(request);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError("Error requesting the detail of transaction " + transaction.id, ex);
                    continue;
                }

                LogHelper.LogDebug("XY Full Transaction Response: " + response.Content);
                var result = JsonConvert.DeserializeObject<TransactionNodeResponse>(response.Content);

                // A body that deserializes to null leaves the node as it was.
                if(result != null)
                    transaction.node = result.response;
            }
        }
     
        /// <summary>
        /// The status match is case-sensitive on "Complete". A null amount fails the &gt; 0 test,
        /// so such payments are excluded.
        /// </summary>
        private bool IsCashPayment(TransactionPayment p) => this.CashPayments.Contains(p.type) && p.status == "Complete" && p.amount?.value > 0;
        
        /// <summary>
        /// Uses the same status and amount rules as IsCashPayment and checks the type against
        /// ElectronicPayments. A type listed in both arrays would be counted in both totals.
        /// </summary>
        private bool IsElectronicPayment(TransactionPayment p) => this.ElectronicPayments.Contains(p.type) && p.status == "Complete" && p.amount?.value > 0;
    

    }
}
