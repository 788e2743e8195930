/*
 * Turns the text dump of printed commercial documents, laid out in 46-character lines, into
 * Receipt objects with product and payment rows, and writes them out as CSV or quoted lines.
 * EpsonReceiptDecoder reads the lines in one pass as a state machine: a document header opens a
 * receipt, the column header switches to product rows, the total line to totals, and the
 * payment-detail heading to payment rows. Each section handler reads fixed columns: description 0
 * to 24, VAT 25 to 30, amount from 33, quantity 0 to 8 with the 'X' at 10. BravedorReceiptDecoder
 * reuses the constants and some helpers but has its own pass, GetReceipts, which splits receipts
 * on dashed lines and also picks up voids, tax totals and check numbers. Parsing state lives in
 * instance fields shared by the methods of a pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMART.Models
{
    public class EpsonReceiptDecoder
    {
        #region Constants
        /// <summary>
        /// These are matched with Contains against whole lines, so their inner spacing must match
        /// the printout exactly.
        /// </summary>
        protected const string STR_DOC_HEADER = "DOCUMENTO  COMMERCIALE";
        protected const string STR_ROWS_HEADER = "DESCRIZIONE                 IVA      Prezzo(€)";
        protected const string STR_TOTAL = "TOTALE COMPLESSIVO";
        protected const string STR_PAYMENTS = "DETTAGLIO FORME di PAGAMENTO";
        protected const string STR_DOC_NUMBER = "DOCUMENTO N. ";
        protected const string STR_SUBTOTAL = "SUBTOTALE";
        protected const string STR_AUTORIZZATTO = "AUTORIZZATO";
        protected const string STR_REST = "Resto";
        protected const string STR_PAYMENT_VALUE = "Importo pagato";
        protected const string STR_ANNULO = "ANNULLO";
        #endregion

        protected string receiptsString;
        /// <summary>
        /// Italian number format, with a comma for decimals and a dot for groups, so "1.234,56"
        /// reads as 1234.56; used for the amount and quantity columns.
        /// </summary>
        protected System.Globalization.CultureInfo cultureIT = new System.Globalization.CultureInfo("IT-IT");
        /// <summary>
        /// Parse state carried between lines; GetReceiptsNew resets the receipt list, the current
        /// receipt and the section, not the pending row state.
        /// </summary>
        Receipt receipt = null;
        Section currentSection = Section.None;
        /// <summary>
        /// Description text gathered over continuation lines until a line with an amount closes the
        /// product row.
        /// </summary>
        System.Text.StringBuilder productRowDescription = null;
        /// <summary>
        /// Set by a quantity-times-price line, applied to the next priced row, then reset to 1 and
        /// 0.
        /// </summary>
        decimal quantity = 1M;
        decimal unitPrice = 0M;
        List<Receipt> receipts = new List<Receipt>();
        /// <summary>
        /// A null or empty string throws ArgumentNullException. Replacing '?' with a space instead
        /// of removing it keeps each line's length, which the 46-character filter and the column
        /// offsets depend on.
        /// </summary>
        public EpsonReceiptDecoder(string receiptsString)
        {
            if (string.IsNullOrEmpty(receiptsString))
                throw new ArgumentNullException();

            //Rimuovo il carattere "?" dalla stringa di scontrino
            //esso è un flag che indica lo scontrino è stato già stampato
            this.receiptsString = receiptsString.Replace("?", " ");
        }

        /// <summary>
        /// The section the parser is in, which decides which handler reads the next line.
        /// </summary>
        protected enum Section
        {
            None,
            Header,
            ProductRow,
            DiscountRow,
            Totals,
            PaymentRow,
            Footer,
        }

        /// <summary>
        /// Builds a new list on each call. A receipt is added when the next header opens and the
        /// last one after the loop, so a receipt with no rows is still returned.
        /// </summary>
        public List<Receipt> GetReceiptsNew()
        {
            // Splitting on each newline character and dropping empty entries means a CR LF pair
            // leaves no blank entry between lines.
            var lines = receiptsString.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            receipts = new List<Receipt>();
            receipt = null;
            currentSection = Section.None;
            // The tendered amount and change read in the totals block, handed to the first payment
            // line and then cleared.
            decimal contanteImporto = 0;
            decimal contanteResto = 0;
            foreach (var line in lines)
            {
                // Only full-width lines are parsed; this also keeps every fixed offset used by the
                // handlers inside the line.
                if (line.Length != 46)
                {
                    continue;
                }
                // A document header without asterisks closes the previous receipt and opens a new
                // one, whatever section the parser was in.
                if (line.Contains(STR_DOC_HEADER) && !line.Contains("*"))
                {
                    if (receipt != null)
                        receipts.Add(receipt);
                    receipt = new Receipt();
                    currentSection = Section.Header;
                }
                else if (currentSection == Section.Header)
                {
                    // The rows header is also accepted with ']' in place of the euro sign.
                    if (line.Contains(STR_ROWS_HEADER) || line.Contains(STR_ROWS_HEADER.Replace('€', ']')))
                    {
                        currentSection = Section.ProductRow;
                    }
                    else
                        ProcessHeaderLine(line);
                }
                else if (currentSection == Section.ProductRow)
                {
                    if (line.Contains(STR_SUBTOTAL) || line.Contains(STR_AUTORIZZATTO))
                    {
                        continue;
                    }
                    else if (line.Contains(STR_TOTAL))
                    {
                        // For a DCR receipt, the total line itself becomes the only payment, named
                        // CONTANTI with zero change and zero tendered amount.
                        if (receipt.Type == "DCR")
                            ProcessPaymentLine(line, 0, 0);
                        currentSection = Section.Totals;
                    }
                    else
                        ProcessProductRowLine(line);
                }
                else if (currentSection == Section.Totals)
                {
                    // The change line is only stored; it is not passed to ProcessTotalLine.
                    if (line.Contains(STR_REST))
                    {
                        contanteResto = AddRestOrImportoToPaymentLine(line);
                    }
                    else
                    {
                        // The amount-paid line is stored and then still goes through
                        // ProcessTotalLine, which ignores it unless it matches a date, a document
                        // number or an 11-character serial.
                        if (line.Contains(STR_PAYMENT_VALUE))
                        {
                            contanteImporto = AddRestOrImportoToPaymentLine(line);
                        }
                        if (line.Contains(STR_PAYMENTS))
                        {
                            currentSection = Section.PaymentRow;
                        }
                        else
                            ProcessTotalLine(line);
                    }
                }
                else if (currentSection == Section.PaymentRow)
                {
                    // Every line in this block is tried as a payment. The first one tried gets the
                    // stored change and tendered amount even if its amount fails to parse and no
                    // row is added.
                    ProcessPaymentLine(line, contanteResto, contanteImporto);
                    contanteResto = 0;
                    contanteImporto = 0;
                }
            }
            if (receipt != null)
                receipts.Add(receipt);
            return receipts;
        }

        /// <summary>
        /// Parses the last 13 characters, from column 33, in Italian format; a right-aligned "2,50"
        /// gives 2.50. A parse failure or a null line gives 0.
        /// </summary>
        protected decimal AddRestOrImportoToPaymentLine(string line)
        {
            decimal value;
            if (decimal.TryParse(line?.Substring(33), System.Globalization.NumberStyles.Number, cultureIT, out value))
                return value;
            else return decimal.Zero;
        }

        /// <summary>
        /// Adds one payment row with the name from the first 32 characters, or CONTANTI for DCR
        /// receipts, and the amount from column 33. A line whose amount does not parse adds
        /// nothing. A current receipt must exist.
        /// </summary>
        protected void ProcessPaymentLine(string line, decimal contanteRestValue, decimal contanteImportoValue)
        {
            string strPrice = line.Substring(33);
            string paymentName;
            if (receipt.Type == "DCR")
                paymentName = "CONTANTI";
            else
                paymentName = line.Substring(0, 32).Trim();

            decimal paymentValue;
            if (decimal.TryParse(strPrice,
                System.Globalization.NumberStyles.Number,
                cultureIT, out paymentValue))
            {
                receipt.PaymentRows.Add(new PaymentRow()
                {
                    Name = paymentName,
                    Rest = contanteRestValue,
                    Value = paymentValue,
                    PaidAmount = contanteImportoValue
                });
            }
        }

        /// <summary>
        /// Tries the trimmed line as a date in the exact pattern dd-MM-yyyy HH:mm (current
        /// culture), then as a document number, then as a serial. For example, "DOCUMENTO N.
        /// 0012-0034" stores "0012-0034". Any other text of exactly 11 characters becomes
        /// PrinterSN.
        /// </summary>
        private void ProcessTotalLine(string line)
        {
            var text = line.Trim();

            DateTime dt;
            if (DateTime.TryParseExact(text, "dd-MM-yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
            {
                receipt.ReceiptDate = dt;
            }
            else if (text.StartsWith(STR_DOC_NUMBER))
            {
                receipt.ReceiptNumber = text.Substring(STR_DOC_NUMBER.Length);
            }
            else if (text.Length == 11)
            {
                receipt.PrinterSN = text;
            }
        }

        /// <summary>
        /// Sorts row lines three ways: a line with an amount at column 33 completes a product, a
        /// quantity line sets the pending quantity and unit price, and anything else is description
        /// text.
        /// </summary>
        protected virtual void ProcessProductRowLine(string line)
        {
            if (productRowDescription == null)
            {
                productRowDescription = new System.Text.StringBuilder();
            }

            string strIVA = line.Substring(25, 6);
            string strPrice = line.Substring(33);

            string strQuantita = line.Substring(0, 9);
            string strUnitPrice = line.Substring(11);

            decimal ivaPercent = 0;
            decimal prezzo = 0;
            decimal quantita = 0;
            decimal unitPriceValue = 0;

            if (decimal.TryParse(strPrice,
                System.Globalization.NumberStyles.Number,
                cultureIT, out prezzo))
            {
                productRowDescription.Append(line.Substring(0, 25).TrimEnd());
                // Worked case: a line "2 X 1,50" stores quantity 2 and unit price 1.50, and the
                // next line ending in 3,00 gives Quantity 2, UnitPrice 1.50 and TotalPrice 3.00.
                // With no quantity line, a 4,00 line gives Quantity 1 and UnitPrice 4.00.
                if (quantity == 1) unitPrice = prezzo;

                var productRow = new ProductRow();
                productRow.Quantity = quantity;
                productRow.ProductDescription = productRowDescription.ToString();
                productRow.TotalPrice = prezzo;

                // "22,00" reads as 22 in Italian format; if the column does not parse, VATRate
                // stays 0.
                if (decimal.TryParse(strIVA, 
                    System.Globalization.NumberStyles.Number,
                    cultureIT, out ivaPercent))
                    productRow.VATRate = ivaPercent;
                productRow.UnitPrice = unitPrice;
                receipt.ProductRows.Add(productRow);

                // Clears the pending state so the next product starts with quantity 1 and no
                // description.
                this.productRowDescription = null;
                this.quantity = 1;
                this.unitPrice = 0;
            }
            else if (decimal.TryParse(strQuantita, 
                System.Globalization.NumberStyles.Number,
                cultureIT, out quantita) && line[10].ToString().ToUpper() == "X" 
                && decimal.TryParse(strUnitPrice, 
                System.Globalization.NumberStyles.Number,
                cultureIT, out unitPriceValue))
            {
                // Reached only when the first 9 characters parse as a number, column 10 is 'X' or
                // 'x', and everything from column 11 parses as the unit price.
                this.quantity = quantita;
                this.unitPrice = unitPriceValue;
            }
            else
            {
                // Lines whose first 25 characters, right-trimmed, are shorter than 24 are dropped;
                // longer ones are appended whole, with no separator.
                if (line.Substring(0, 25).TrimEnd().Length < 24)
                    return;

                productRowDescription.Append(line.TrimEnd());
            }
        }

        /// <summary>
        /// The sale wording sets DCV and "RESO MERCE" sets DCR; the later matching line wins, and a
        /// receipt with neither keeps a null Type.
        /// </summary>
        protected virtual void ProcessHeaderLine(string line)
        {
            if (line.Contains("           di vendita o prestazione           "))
            {
                receipt.Type = "DCV";
            }
            if (line.Contains("RESO MERCE"))
            {
                receipt.Type = "DCR";
            }
            return;
        }

        /// <summary>
        /// Wraps each line in double quotes and joins the lines with Environment.NewLine; a line
        /// that already contains a quote is returned unchanged. Unlike the parsers, this keeps
        /// empty lines, which become a pair of quotes.
        /// </summary>
        public string GetReceiptsString()
        {
            if (string.IsNullOrEmpty(receiptsString))
                return "";
            // Splits on the platform newline and also on a bare \n.
            var lines = receiptsString.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            var json = string.Join(Environment.NewLine, lines.Select(line =>
            {
                var escapedLine = line.Replace("\"", "{quote}");
                if (line.Contains("\""))
                    return line;
                else
                    return ("\"" + escapedLine + "\"").Replace("{quote}", "\"");
            }));

            return json;
        }

        /// <summary>
        /// Writes a header line, then one CSV line per product row of every receipt; receipts
        /// without product rows add nothing.
        /// </summary>
        public string GetProductsString(List<Receipt> receipts)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Matricola,Data\tDoc.,Nr.,Tipo,Articolo,Qta,IVA,Prezzo,Importo");

            foreach (var r in receipts)
            {
                foreach (var row in r.ProductRows)
                {
                    // Commas in the description are escaped with a backslash; numbers are written
                    // with a decimal point and no group separator, whatever the current culture.
                    sb.AppendLine(FormattableString.Invariant($"{r.PrinterSN},{r.ReceiptDate:dd/MM/yyyy HH:mm},{r.ReceiptNumber},{r.Type},{row.ProductDescription.Replace(",", "\\,")},{row.Quantity:F2},{row.VATRate:F2},{row.UnitPrice:F2},{row.TotalPrice:F2}"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes a header line, then one CSV line per payment row of every receipt.
        /// </summary>
        public string GetPaymentsString(List<Receipt> receipts)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Matricola,Data,Doc. Nr.,Tipo,Pagamento,Importo,Resto");

            foreach (var r in receipts)
            {
                foreach (var row in r.PaymentRows)
                {
                    // PaidAmount is not written out; only value and change are, with a decimal
                    // point and no group separator.
                    sb.AppendLine(FormattableString.Invariant($"{r.PrinterSN},{r.ReceiptDate:dd/MM/yyyy HH:mm},{r.ReceiptNumber},{r.Type},{row.Name},{row.Value:F2},{row.Rest:F2}"));
                }
            }
            return sb.ToString();
        }
    }


    /// <summary>
    /// Decoder for a second receipt layout that runs its own pass, GetReceipts, over the same
    /// 46-character lines.
    /// </summary>
    public class BravedorReceiptDecoder : EpsonReceiptDecoder
    {
        /// <summary>
        /// These fields hide the base fields of the same names; GetReceipts and this class's
        /// methods read and write these copies.
        /// </summary>
        private Receipt receipt = null;
        private System.Text.StringBuilder productRowDescription = null;
        private Section currentSection = Section.None;
        private List<Receipt> receipts = new List<Receipt>();
        const string STR_DCV = "di vendita o prestazione";
        const string STR_CARTA = "FINE   CARTA";
        const string IVA = "di cui IVA";
        /// <summary>
        /// Index of the dashed line that opened the current receipt, used once to read the name
        /// line above it. Since 0 also means unset, a dashed line at index 0 never yields MPName.
        /// </summary>
        int lineIndex = 0;

        public BravedorReceiptDecoder(string receiptsString) : base (receiptsString)
        {
        }

        /// <summary>
        /// A receipt is added only if it has at least one product row, both when the next receipt
        /// opens and at the end of the pass.
        /// </summary>
        public List<Receipt> GetReceipts()
        {
            var lines = receiptsString.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            receipts = new List<Receipt>();
            receipt = null;
            currentSection = Section.None;
            decimal paymentValue = 0;
            decimal restValue = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                if (line.Length != 46)
                {
                    continue;
                }
                else if (line.All(c => c == '-') && currentSection != Section.Header)
                {
                    if (receipt != null && receipt.ProductRows.Count != 0)
                        receipts.Add(receipt);
                    receipt = new Receipt();
                    paymentValue = 0;
                    restValue = 0;
                    currentSection = Section.Header;
                    lineIndex = i;
                }
                else if (line.Contains(STR_DOC_HEADER) || line.Contains(STR_DCV) || line.Contains(STR_CARTA))
                {
                    if (receipt == null && currentSection == Section.None && line.Contains(STR_DCV))
                    {
                        if (receipt != null && receipt.ProductRows.Count != 0)
                            receipts.Add(receipt);
                        receipt = new Receipt();
                        paymentValue = 0;
                        restValue = 0;
                        currentSection = Section.Header;
                    }
                    else if (receipt != null && receipt.PaymentRows.Count == 0 && line.Contains(STR_CARTA))
                    {
                        if(receipt != null && receipt.PaymentRows.Count !=0)
                            receipts.Add(receipt);
                        receipt = new Receipt();
                        paymentValue = 0;
                        restValue = 0;
                        currentSection = Section.Header;
                    }
                }
                else if (currentSection == Section.Header)
                {
                    if (!line.All(c => c == '-'))
                    {
                        // On the first non-dash header line, the first space-separated word of the
                        // line just above the opening dashed line becomes MPName.
                        if (lineIndex != 0)
                        {
                            var mpNameLine = lines[lineIndex - 1];
                            var lineArr = mpNameLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            receipt.MPName = lineArr[0];
                            lineIndex = 0;
                        }
                        // Here the rows header is also accepted with '$' in place of the euro
                        // sign.
                        if (line.Contains(STR_ROWS_HEADER) || line.Contains(STR_ROWS_HEADER.Replace('€','$')))
                        {
                            currentSection = Section.ProductRow;
                        }
                        else
                            ProcessHeaderLine(line);
                    }
                }
                else if(line.Contains(IVA))
                {
                    var tax = line.Replace(IVA, "").Trim().Replace(",", ".");
                    decimal taxValue;
                    if(decimal.TryParse(tax,System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out taxValue))
                    {
                        receipt.TotalLineTax = taxValue;
                    }
                }
                else if (currentSection == Section.ProductRow)
                {
                    if (line.Contains(STR_TOTAL))
                    {
                        currentSection = Section.Totals;
                        lineIndex = i;
                    }
                    else if (line.Contains(STR_SUBTOTAL))
                    {
                        continue;
                    }
                    else if (line.Contains(STR_ANNULO))
                    {
                        // A void line stores its column-33 amount, replacing any earlier one; if
                        // the amount does not parse, the line is read as a product row.
                        var value = line.Substring(33);
                        decimal valueD;
                        if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, cultureIT, out valueD))
                        {
                            receipt.Annullo = valueD;
                            continue;
                        }
                        ProcessProductRowLine(line);
                    }
                    else if (line.Replace(" ","").All(c => c == '*'))
                    {
                        currentSection = Section.None;
                        continue;
                    }
                    else
                        ProcessProductRowLine(line);

                }
                else if (currentSection == Section.Totals)
                {
                    if (line.Contains(STR_ANNULO))
                    {
                        // Voids in the totals block add up in OtherAnnullo; one whose amount does
                        // not parse falls through to ProcessTotalLine.
                        var value = line.Substring(33);
                        decimal valueD;
                        if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, cultureIT, out valueD))
                        {
                            receipt.OtherAnnullo += valueD;
                            continue;
                        }
                    }
                    else if (line.Contains(STR_REST))
                    {
                        // The change is stored and the line goes no further.
                        restValue = AddRestOrImportoToPaymentLine(line);
                        continue;
                    }
                    else
                    {
                        if (line.Contains(STR_PAYMENT_VALUE))
                        {
                            // The amount-paid value is stored, and the line still reaches
                            // ProcessTotalLine below.
                            paymentValue = AddRestOrImportoToPaymentLine(line);
                        }
                        else if (line.Contains(STR_PAYMENTS))
                        {
                            currentSection = Section.PaymentRow;
                            continue;
                        }

                    }
                    ProcessTotalLine(line);
                }
                else if (currentSection == Section.PaymentRow)
                {
                    // Skips the line right after one holding both "Data:" and "Ora:".
                    if (i > 0 && lines[i - 1].Contains("Data:") && lines[i - 1].Contains("Ora:"))
                        continue;
                    // Loyalty-point lines are not payments and are skipped.
                    if (line.Contains("Cuori iniziali ")
                        || line.Contains("Cuori guadagnati oggi")
                        || line.Contains("TOT. cuori"))
                        continue;
                    ProcessPaymentLine(line, restValue, paymentValue);
                    // Only the first payment row gets the change and tendered amount.
                    if (receipt.PaymentRows.Count != 0)
                        restValue = paymentValue = 0;
                }
            }
            if (receipt != null && receipt.ProductRows.Count != 0)
                receipts.Add(receipt);
            return receipts;
        }

        /// <summary>
        /// A header line containing "CHK" gives a six-character check number from column 4. Every
        /// other header line overwrites PosNameClosed with its first 17 characters, so the last
        /// such line wins.
        /// </summary>
        protected override void ProcessHeaderLine(string line)
            {
            if (line.Contains("CHK"))
            {
                receipt.CheckNumber = line.Substring(4, 6);
            }
            else
            {
                receipt.PosNameClosed = line.Substring(0,17);
            }
                return;
            }

        /// <summary>
        /// Uses the same columns as the base version, with three differences. Quantity lines are
        /// skipped, so rows from here keep Quantity and UnitPrice at 0. Negative amounts become
        /// discount rows. The VAT percentage is turned into a fraction to derive the net amount.
        /// </summary>
        protected override void ProcessProductRowLine(string line)
        {
            if (productRowDescription == null)
                productRowDescription = new System.Text.StringBuilder();

            // The VAT column, without '%', is read with the invariant culture, where a comma is a
            // group separator. So "22,00" reads as 2200, the rate becomes 2200 / 10000 = 0.22, and
            // LineTax below becomes 2200 / 100 = 22.
            string strIVA = line.Substring(25, 6).Replace("%", "").Trim();
            string strPrice = line.Substring(33);

            string strQuantita = line.Substring(0, 9);
            string strUnitPrice = line.Substring(11);

            decimal ivaPercentInDecimal = 0;
            decimal prezzo = 0;
            decimal quantita = 0;
            decimal unitPrice = 0;

            if (!string.IsNullOrEmpty(strIVA))
            {
                if (decimal.TryParse(strIVA, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var ivaValue))
                {
                    ivaPercentInDecimal = ivaValue / 10000;
                }
            }

            if (decimal.TryParse(strPrice,
                System.Globalization.NumberStyles.Number,
                cultureIT, out prezzo))
            {
                productRowDescription.Append(line.Substring(0, 25).TrimEnd());
                // Backs VAT out of the gross amount: 12,20 at a rate of 0.22 gives 12.20 / 1.22 =
                // 10.0000, rounded to 4 places.
                decimal prezzoNetto = Math.Round(prezzo / (1+ ivaPercentInDecimal), 4);
                var productRow = new ProductRow();
                // For a discount, only the description, DiscountTotal and IsDiscount are set;
                // TotalPrice, VAT and the net amount stay 0.
                if (prezzo < 0)
                {
                    productRow.ProductDescription = productRowDescription.ToString();
                    productRow.DiscountTotal = prezzo;
                    productRow.IsDiscount = true;
                }
                else
                {
                    productRow.ProductDescription = productRowDescription.ToString();
                    productRow.TotalPrice = prezzo;
                    if (decimal.TryParse(strIVA, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var ivaValue))
                    {
                        productRow.LineTax = ivaValue / 100;
                    }
                    productRow.VATRate = ivaPercentInDecimal;
                    productRow.TotalExclTax = prezzoNetto;
                    productRow.IsDiscount = false;
                }
                receipt.ProductRows.Add(productRow);
                this.productRowDescription = null;
            }
            else if (decimal.TryParse(strQuantita,
                System.Globalization.NumberStyles.Number,
                cultureIT, out quantita) && line[10].ToString().ToUpper() == "X"
                && decimal.TryParse(strUnitPrice,
                System.Globalization.NumberStyles.Number,
                cultureIT, out unitPrice))
            {
                return;
            }
            else
            {
                // A line ending in '%' sets the previous product's LineTax to the integer part of
                // the percentage: "22,00%" becomes "22.00", which becomes 22.
                if (line.Trim().EndsWith("%"))
                {
                    line = line.Replace("%", "").Trim();
                    line = line.Replace(",", ".").Trim();
                    if (decimal.TryParse(line, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var ivaValue))
                        receipt.ProductRows.LastOrDefault().LineTax = (int)ivaValue;
                }
                else
                {
                    // Other text joins the pending description under the same length rule as the
                    // base version.
                    if (line.Substring(0, 25).TrimEnd().Length < 24)
                        return;
                    productRowDescription.Append(line.TrimEnd());
                }
            }
        }

        /// <summary>
        /// Works like the base version, but splits the timestamp into ReceiptDate at midnight and
        /// TimeOfBill.
        /// </summary>
        private void ProcessTotalLine(string line)
        {
            var text = line.Trim();

            DateTime dt;
            if (DateTime.TryParseExact(text, "dd-MM-yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
            {
                receipt.ReceiptDate = dt.Date;
                receipt.TimeOfBill = dt.TimeOfDay;
            }
            else if (text.StartsWith(STR_DOC_NUMBER))
            {
                receipt.ReceiptNumber = text.Substring(STR_DOC_NUMBER.Length);
            }
            else if (text.Length == 11)
            {
                receipt.PrinterSN = text;
            }
        }

        /// <summary>
        /// Hides the base ProcessPaymentLine, so calls from this class bind here. The name always
        /// comes from the first 32 characters, with no DCR case.
        /// </summary>
        protected void ProcessPaymentLine(string line, decimal contanteRestValue, decimal contanteImportoValue)
        {
            string strPrice = line.Substring(33);
            string paymentName = line.Substring(0, 32).Trim();

            decimal paymentValue;
            bool decOK = decimal.TryParse(strPrice,
                System.Globalization.NumberStyles.Number,
                cultureIT, out paymentValue);

            if (decOK)
            {
                receipt.PaymentRows.Add(new PaymentRow()
                {
                    Name = paymentName,
                    Rest = contanteRestValue,
                    Value = paymentValue,
                    PaidAmount = contanteImportoValue
                });
            }
        }
    }

    public class RCHResponse
    {
        public string RTStatus;// Stato RT (0,1,2,3,4)
        public bool RTInactiveStatus;
        public int RTFilesToSend;// N° file da inviare all'Agenzia Entrate
        public string FirmwareVS;// Versione del Firmware
    }


    /// <summary>
    /// The constructor creates both row lists, so the decoders add rows without null checks.
    /// </summary>
    public class Receipt
    {
        public string PrinterSN { get; set; }
        /// <summary>
        /// The base decoder stores the date and time here; the second decoder stores only the date
        /// here and the time in TimeOfBill.
        /// </summary>
        public DateTime ReceiptDate { get; set; }
        public string ReceiptNumber { get; set; }
        /// <summary>
        /// Set to DCV or DCR by the base header handler; the second decoder leaves it unset.
        /// </summary>
        public string Type { get; set; }
        public string CheckNumber { get; set; }
        public string MPName { get; set; }
        public string PosNameClosed { get; set; }
        public TimeSpan TimeOfBill { get; set; }
        public decimal TotalLineTax { get; set; }
        /// <summary>
        /// Annullo keeps the last parsed void in the rows block; OtherAnnullo sums the voids in the
        /// totals block.
        /// </summary>
        public decimal Annullo { get; set; }
        public decimal OtherAnnullo { get; set; }
        public List<ProductRow> ProductRows { get; set; }
        public List<PaymentRow> PaymentRows { get; set; }
        public Receipt()
        {
            ProductRows = new List<ProductRow>();
            PaymentRows = new List<PaymentRow>();
        }
    }

    /// <summary>
    /// Which fields are filled depends on the decoder. The base sets Quantity, UnitPrice,
    /// TotalPrice and VATRate as a percentage such as 22. The second sets TotalPrice, TotalExclTax,
    /// LineTax and VATRate as a fraction such as 0.22, or DiscountTotal for discounts.
    /// </summary>
    public class ProductRow
    {
        public string ProductDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal VATRate { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalExclTax { get; set; }
        public decimal LineTax { get; set; }
        public decimal DiscountTotal { get; set; }
        public bool IsDiscount { get; set; }
    }

    /// <summary>
    /// Rest and PaidAmount can be non-zero only on the first payment row added to a receipt.
    /// </summary>
    public class PaymentRow
    {
        public string Name { get; set; }
        public decimal Value { get; set; }
        public decimal Rest { get; set; }
        public decimal PaidAmount { get; set; }
    }
}
