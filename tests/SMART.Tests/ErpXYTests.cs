/*
 * Runs the GetXyERPClosures service step against a local HTTP server fed with JSON files, then
 * checks the ERPFiscalDayHeaders and ERPFiscalDayVats rows it writes and the
 * ERPAPILastDownloadTime setting. Seed resets the database, creates the company, stores, devices
 * and settings, and writes the key, transaction and store-close files. A test may then overwrite
 * the transaction file before running the step. Rows flattens each VAT row and its header into one
 * sortable string, and Marker reads the setting, so assertions compare plain text. Amounts in Tx
 * are hundredths: net 1000 with tax 220 shows as 10.00 + 2.20 = 12.20.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>GetXyERPClosures against the remote-services stand-in's ERP XY API.</summary>
    public class ErpXYTests
    {
        /// <summary>
        /// Computed once, when the class is first used, as two days and one day before today. Both
        /// days therefore lie after the seeded marker, which is the day before Day1.
        /// </summary>
        static readonly DateTime Day1 = DateTime.Today.AddDays(-2), Day2 = DateTime.Today.AddDays(-1);

        [Fact]
        public void TwoDaysOfTwoStoresGiveHeadersVatRowsAndExemptionCode()
        {
            using (var erp = new RemoteServicesStandIn())
            {
                Seed(erp, "secret");
                ServiceSteps.Run("GetXyERPClosures");
                // Traced from Seed: t1 gives S1 Day1 closure 1 at 10.00 + 2.20 = 12.20. On Day2,
                // S1 has t3 (5.00 + 1.10 = 6.10) and the exempt t4 (3.00, N4) under one header of
                // 2 documents totalling 9.10, so that header appears on two lines.
                string[] expected =
                {
                    $"S1 {Day1:yyyyMMdd} 1 1 docs 1 12.20 | 22 2.20 10.00 12.20 -",
                    $"S2 {Day1:yyyyMMdd} 1 1 docs 1 24.40 | 22 4.40 20.00 24.40 -",
                    $"S1 {Day2:yyyyMMdd} 2 1 docs 2 9.10 | 0 0.00 3.00 3.00 N4",
                    $"S1 {Day2:yyyyMMdd} 2 1 docs 2 9.10 | 22 1.10 5.00 6.10 -",
                    $"S2 {Day2:yyyyMMdd} 2 1 docs 1 11.00 | 10 1.00 10.00 11.00 -",
                };
                // Rows returns its lines sorted, so the expected lines are sorted with the same
                // comparer instead of being written in order.
                Assert.Equal(expected.OrderBy(x => x), Rows());
                // The marker moves to the last imported day at midnight, in the same format Seed
                // used for the starting value.
                Assert.Equal(Day2.ToString("yyyy-MM-dd HH:mm:ss.fff"), Marker());

                // The next cycle finds no day left to import: nothing is added twice.
                ServiceSteps.Run("GetXyERPClosures");
                Assert.Equal(expected.OrderBy(x => x), Rows());
            }
        }

        [Fact]
        public void WrongKeyLeavesTheMarker()
        {
            using (var erp = new RemoteServicesStandIn())
            {
                // The company's ErpApiKey is "wrong" while the server's key file holds "secret".
                // The test expects no rows and the marker left at its seeded value, the day before
                // Day1.
                Seed(erp, "wrong");
                ServiceSteps.Run("GetXyERPClosures");
                Assert.Empty(Rows());
                Assert.Equal(Day1.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss.fff"), Marker());
            }
        }

        [Fact]
        public void AFailedDetailRequestLosesOnlyTheDetailOfItsOwnTransaction()
        {
            // t0 is the transaction whose detail response the proxy breaks.
            using (var erp = new RemoteServicesStandIn())
            using (var proxy = DroppingProxy(erp, "t0"))
            {
                Seed(erp, "secret");
                // Points the step at the proxy. The trailing '/' that the listener prefix needs is
                // trimmed off, and the proxy appends each request's path to erp.Url.
                TestDb.Exec($"UPDATE Settings SET SettingValue = '{proxy.Prefixes.Single().TrimEnd('/')}' WHERE SettingName = 'ERPAPIBaseUrl'");
                // The detail request of t0, the first transaction, fails.
                erp.Write("erpxy/transactions/t.json", new[] { Tx("t0", "S2", Day2, 2, 22, 1000, 220), Tx("t4", "S1", Day2, 2, 0, 300, 0, true) });
                ServiceSteps.Run("GetXyERPClosures");
                // t0 still yields its S2 header and 22% row (10.00 + 2.20 = 12.20). t4, listed
                // after it, keeps its N4 code. S1 counts only t4 because this file replaces the
                // seeded transactions.
                Assert.Equal(new[] { $"S1 {Day2:yyyyMMdd} 2 1 docs 1 3.00 | 0 0.00 3.00 3.00 N4", $"S2 {Day2:yyyyMMdd} 2 1 docs 1 12.20 | 22 2.20 10.00 12.20 -" }, Rows());
                // The marker still advances to Day2 despite the failed detail request.
                Assert.Equal(Day2.ToString("yyyy-MM-dd HH:mm:ss.fff"), Marker());
            }
        }

        [Fact]
        public void AClosureOverTwoDaysUnderALongPrinterNameAddsToItsHeaderAndCountsAReturnOnce()
        {
            using (var erp = new RemoteServicesStandIn())
            {
                Seed(erp, "secret");
                // Closure 1 of S1 takes the sales of Day1 (one returned) and of Day2, fetched on two days.
                erp.Write("erpxy/transactions/t.json", new[]
                {
                    Tx("a", "S1", Day1, 1, 22, 1000, 220, printer: "RT-PRINTER-1"), Tx("r", "S1", Day1, 1, 22, -200, -44, printer: "RT-PRINTER-1", returned: true),
                    Tx("b", "S1", Day2, 1, 22, 500, 110, printer: "RT-PRINTER-1"),
                });
                ServiceSteps.Run("GetXyERPClosures");
                // Sales a and b give 10.00 + 5.00 = 15.00 excluding VAT, while the return r is
                // subtracted from VAT (2.20 + 1.10 - 0.44 = 2.86) and from the VAT-included total
                // (12.20 + 6.10 - 2.44 = 15.86). a, r and b make 3 documents. Both days carry
                // zRepNumber 1, so they form one header dated Day1 on register 1, although the
                // printer name is not "1".
                Assert.Equal(new[] { $"S1 {Day1:yyyyMMdd} 1 1 docs 3 15.86 | 22 2.86 15.00 15.86 -" }, Rows());
                using (var session = XpoHelper.GetNewSession())
                    Assert.Equal(15m, new XPCollection<ERPFiscalDayHeaders>(session).Single().TotalSalesVatExcluded);
            }
        }

        /// <summary>Stores S1, S2 (device SN-S1/SN-S2, register 1) of a company with the given key; the stand-in holds
        /// five transactions over Day1 and Day2 (one exempt, N4) and S1's Day2 closure; the marker is the day before Day1.</summary>
        static void Seed(RemoteServicesStandIn erp, string companyKey)
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                // ErpApiKey is what the tests vary: "secret" matches the key file written below,
                // and any other value does not.
                var company = new Companies(uow) { AccountId = account, Code = "C1", Name = "C1", ErpApiKey = companyKey };
                foreach (var code in new[] { "S1", "S2" })
                    new Devices(uow) { StoreId = new Stores(uow) { CompanyId = company, Code = code }, SerialNumber = "SN-" + code, CashRegister = 1, IsEnabled = true };
                new Settings(uow) { AccountId = account, SettingName = "ERPAPIDownload", SettingValue = "True" };
                new Settings(uow) { AccountId = account, SettingName = "ERPAPIBaseUrl", SettingValue = erp.Url };
                // The starting marker is the day before Day1, so both seeded days lie after it;
                // WrongKeyLeavesTheMarker expects this exact string back.
                new Settings(uow) { AccountId = account, SettingName = "ERPAPILastDownloadTime", SettingValue = Day1.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss.fff") };
                uow.CommitChanges();
            }
            erp.Write("erpxy/key.txt", "secret");
            // t1 and t2 fall on Day1 with zRep 1; t3, t4 (exempt, rate 0) and t5 fall on Day2 with
            // zRep 2.
            erp.Write("erpxy/transactions/t.json", new[]
            {
                Tx("t1", "S1", Day1, 1, 22, 1000, 220), Tx("t2", "S2", Day1, 1, 22, 2000, 440),
                Tx("t3", "S1", Day2, 2, 22, 500, 110), Tx("t4", "S1", Day2, 2, 0, 300, 0, true), Tx("t5", "S2", Day2, 2, 10, 1000, 100),
            });
            // A single store close for S1's Day2 closure, id "S1/2". Its date is given both as
            // separate string parts and as a yyyyMMdd number, and its N4 exempt total of 3 over 1
            // document equals t4's net of 300 hundredths.
            erp.Write("erpxy/storecloses/c.json", new
            {
                id = "S1/2",
                businessDate = new { year = Day2.Year.ToString(), month = Day2.Month.ToString(), day = Day2.Day.ToString() },
                closedOn = new { date = new { dateKey = long.Parse(Day2.ToString("yyyyMMdd")) } },
                registerTotals = new[] { new { fiscalPrinterId = "1", taxExemptTotals = new[] { new { taxExemptCode = "N4", taxExemptName = "Esente", total = 3, count = 1 } } } },
            });
        }

        /// <summary>
        /// Builds one transaction in the shape written to the server's transaction files. The
        /// VAT-included amount is net + tax, orderDate is noon UTC of the day in Unix milliseconds,
        /// and the report date is the day as a yyyyMMdd number. An exempt transaction carries an N4
        /// code on its single order line; any other carries null.
        /// </summary>
        static object Tx(string id, string store, DateTime day, int zRep, decimal rate, long net, long tax, bool exempt = false, string printer = "1", bool returned = false) => new
        {
            id,
            zRepNumber = zRep.ToString(),
            fiscalPrinterName = printer,
            taxExempt = exempt,
            channel = new { id = store },
            orderDate = new DateTimeOffset(day.Year, day.Month, day.Day, 12, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(),
            charges = new { taxRate = rate, netAmount = new { value = net + tax }, netAmountBeforeTax = new { value = net }, taxes = new { value = tax } },
            payments = new[] { new { type = "Cash", status = "Complete", amount = new { value = net + tax } } },
            revenueReport = new { reportDate = new { date = new { dateKey = long.Parse(day.ToString("yyyyMMdd")) } } },
            node = new { id, fiscalPrinterSerialNumber = "SN-" + store, orderLines = new[] { new { returned, taxExemptCode = exempt ? new { code = "N4", name = "Esente", id = "N4" } : null } } },
        };

        /// <summary>Passes each request on to the stand-in, but drops the connection in the middle of the answer to the
        /// detail request of transaction id.</summary>
        static HttpListener DroppingProxy(RemoteServicesStandIn erp, string id)
        {
            var listener = new HttpListener();
            // A free local port; HttpListener requires the prefix to end with '/'.
            listener.Prefixes.Add("http://127.0.0.1:" + RemoteServicesStandIn.FreePort() + "/");
            listener.Start();
            // Serves requests one at a time on a background thread, so the thread cannot keep the
            // test process alive.
            new Thread(() =>
            {
                // Any exception ends the loop and the thread, including the one GetContext throws
                // once the test's using block disposes the listener.
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        // The detail request of the chosen transaction is recognised by a path
                        // ending in /node/ plus its id.
                        if (context.Request.Url.AbsolutePath.EndsWith("/node/" + id))
                        {
                            // Announces 100 bytes, sends 1 and aborts the connection, so the
                            // client's read of the body fails midway.
                            context.Response.ContentLength64 = 100;
                            context.Response.OutputStream.Write(new byte[1], 0, 1);
                            context.Response.OutputStream.Flush();
                            context.Response.Abort();
                            continue;
                        }
                        // Every other request is replayed against erp.Url with the same path,
                        // query and XY-GATEWAY-KEY header. A POST keeps its body, any other method
                        // is sent as a GET, and the answer's bytes are copied back.
                        using (var web = new WebClient())
                        {
                            web.Headers["XY-GATEWAY-KEY"] = context.Request.Headers["XY-GATEWAY-KEY"];
                            string url = erp.Url + context.Request.Url.PathAndQuery, body = new StreamReader(context.Request.InputStream).ReadToEnd();
                            byte[] answer = context.Request.HttpMethod == "POST" ? web.UploadData(url, Encoding.UTF8.GetBytes(body)) : web.DownloadData(url);
                            context.Response.OutputStream.Write(answer, 0, answer.Length);
                            context.Response.Close();
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            // The caller owns the listener; disposing it stops the thread through the exception
            // caught above.
            return listener;
        }

        /// <summary>One line per VAT row: its header (store, day, closure, register, documents, total) and the row.</summary>
        static string[] Rows()
        {
            // Reads every ERPFiscalDayVats row in a new session, formatted invariantly: amounts
            // with two decimals, the rate with none, and a null exemption code printed as "-". The
            // result is sorted so tests need not know the insert order.
            using (var session = XpoHelper.GetNewSession())
                return new XPCollection<ERPFiscalDayVats>(session).Select(v => FormattableString.Invariant(
                    $"{v.ErpFiscalDayHeaderId.StoreId.Code} {v.ErpFiscalDayHeaderId.ClosureDate:yyyyMMdd} {v.ErpFiscalDayHeaderId.ClosureNumber} {v.ErpFiscalDayHeaderId.CashRegister} docs {v.ErpFiscalDayHeaderId.CommercialDocumentCount} {v.ErpFiscalDayHeaderId.TotalNetSalesVatIncluded:0.00} | {v.VatRate:0} {v.NetVatValue:0.00} {v.SalesVatExcluded:0.00} {v.NetSalesVatIncluded:0.00} {v.VatExemptionCode ?? "-"}")).OrderBy(x => x).ToArray();
        }

        static string Marker()
        {
            // Returns the raw stored string, so tests compare it with the exact yyyy-MM-dd
            // HH:mm:ss.fff text.
            using (var session = XpoHelper.GetNewSession())
                return session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = ?", "ERPAPILastDownloadTime")).SettingValue;
        }
    }
}
