// Stand-in for DevExpress XtraReports/XtraPrinting: a report keeps its DataSource and exports a plain PDF with one
// text line per data row (no layout is rendered).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting {
    /// <summary>
    /// A report here only stores its DataSource and DisplayName and exports them as a plain text
    /// PDF.
    /// </summary>
    public enum PdfACompatibility { None, PdfA1b, PdfA2b, PdfA3b, PdfA2a, PdfA3a }
    public class PdfExportOptions {
        public PdfACompatibility PdfACompatibility { get; set; }
    }
}

namespace DevExpress.XtraReports.UI {
    public class XtraReport : IDisposable {
        public object DataSource { get; set; }
        public string DisplayName { get; set; }

        public void ExportToPdf(Stream stream) => ExportToPdf(stream, null);
        /// <summary>
        /// The options, PdfACompatibility included, are ignored, and no report layout is rendered,
        /// unlike DevExpress, which exports the designed report and can produce PDF/A output.
        /// </summary>
        public void ExportToPdf(Stream stream, PdfExportOptions options) => WritePdf(stream, Lines());
        public void ExportToPdf(string path) { using(var f = File.Create(path)) ExportToPdf(f); }
        public void Dispose() { }

        /// <summary>One line per item of DataSource: its persistent values, or its text.</summary>
        List<string> Lines() {
            var lines = new List<string> { DisplayName ?? GetType().Name };
            if(DataSource is IEnumerable items && !(DataSource is string))
                foreach(object o in items)
                    lines.Add(o is XPLiteObject ? string.Join(" | ", ClassMeta.Get(o.GetType()).Columns.Select(m => Text(m.Get(o)))) : Text(o));
            return lines;
        }
        static string Text(object v) => v is XPLiteObject x ? Text(ClassMeta.Get(x.GetType()).KeyOf(x)) : v is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : v?.ToString() ?? "";

        /// <summary>A minimal PDF: A4 pages of 60 lines in Helvetica.</summary>
        static void WritePdf(Stream stream, List<string> lines) {
            var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + 59) / 60)).Select(p => lines.Skip(p * 60).Take(60).ToList()).ToList();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach(var page in pages) {
                var content = new StringBuilder("BT /F1 9 Tf 30 810 Td 12 TL\n");
                foreach(string line in page) content.Append("(" + Escape(line) + ") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            var enc = Encoding.GetEncoding(1252);
            var body = new MemoryStream();
            var offsets = new List<long>();
            void Write(string s) { byte[] b = enc.GetBytes(s); body.Write(b, 0, b.Length); }
            Write("%PDF-1.4\n");
            for(int i = 0; i < objects.Count; i++) { offsets.Add(body.Length); Write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n"); }
            long xref = body.Length;
            Write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")));
            Write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            body.WriteTo(stream);
        }
        static string Escape(string s) {
            var sb = new StringBuilder();
            foreach(char ch in s.Replace("\r", " ").Replace("\n", " ").Replace("\t", " "))
                if(ch == '(' || ch == ')' || ch == '\\') sb.Append('\\').Append(ch);
                else sb.Append(ch < 256 || Encoding.GetEncoding(1252).GetBytes(ch.ToString())[0] != '?' ? ch : '?');
            return sb.ToString();
        }
    }
}
