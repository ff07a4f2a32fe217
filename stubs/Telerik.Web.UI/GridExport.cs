// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// Grid export: the grid's rows as CSV text, as an HTML table for Excel and Word, or as a plain PDF table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public partial class RadGrid
    {
        public void ExportToExcel() { Export(ExportType.Excel); }
        public void ExportToWord() { Export(ExportType.Word); }
        public void ExportToCSV() { Export(ExportType.Csv); }
        public void ExportToPdf() { Export(ExportType.Pdf); }

        /// <summary>Rebinds for the export (all rows when IgnorePaging); the file replaces the page when the grid renders.</summary>
        void Export(ExportType type)
        {
            IsExporting = true;
            exportType = type;
            // The handler gets empty arguments, and nothing it sets is read back, whereas Telerik
            // passes the grid's rendered HTML in these arguments so the handler can change it
            // before the PDF is made.
            if (type == ExportType.Pdf && PdfExporting != null) PdfExporting(this, new GridPdfExportingArgs());
            Rebind();
        }

        static string CellHtml(TableCell cell)
        {
            if (cell.Controls.Count == 0) return cell.Text;
            using (var sw = new StringWriter())
            {
                var w = new HtmlTextWriter(sw);
                foreach (Control c in cell.Controls) c.RenderControl(w);
                return sw.ToString();
            }
        }

        static string CellText(TableCell cell)
        {
            if (cell.Controls.Count == 0) return cell.Text;
            var check = cell.Controls[0] as CheckBox;
            return check != null ? check.Checked.ToString() : PlainText(CellHtml(cell));
        }

        static string PlainText(string html)
        {
            return HttpUtility.HtmlDecode(Regex.Replace(html ?? "", "<(.|\\n)+?>", "")).Replace('\u00a0', ' ').Trim();
        }

        void WriteExport(ExportType type)
        {
            var view = MasterTableView;
            var cols = view.Columns.Select((c, i) => new { c, i }).Where(x => x.c.Visible && x.c.Exportable && !x.c.IsStructure).Select(x => x.i).ToList();
            var rows = view.Rows.OfType<GridItem>().Where(r => r.Visible && (r.PerColumn ? !(r is GridFilteringItem) && !(r is GridDataInsertItem)
                : r is GridGroupHeaderItem || (r is GridCommandItem && !ExportSettings.ExportOnlyData && type != ExportType.Csv))).ToList();
            string output, contentType, ext;
            byte[] bytes = null;
            if (type == ExportType.Csv)
            {
                var sb = new StringBuilder();
                foreach (var r in rows.Where(r => r.PerColumn))
                    sb.AppendLine(string.Join(",", cols.Select(i => Csv(i < r.Cells.Count ? CellText(r.Cells[i]) : ""))));
                output = sb.ToString(); contentType = "text/csv"; ext = ".csv";
            }
            else
            {
                var sb = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>");
                if (!string.IsNullOrEmpty(ExportSettings.Pdf.PageTitle) && type == ExportType.Pdf) sb.Append("<h3>" + HttpUtility.HtmlEncode(ExportSettings.Pdf.PageTitle) + "</h3>");
                sb.Append("<table border=\"1\" cellspacing=\"0\">");
                foreach (var r in rows)
                {
                    sb.Append("<tr style=\"" + r.Style.Value + "\">");
                    if (r.PerColumn)
                        foreach (int i in cols.Where(i => i < r.Cells.Count))
                            sb.AppendFormat("<{0} style=\"{1}\">{2}</{0}>", r is GridHeaderItem ? "th" : "td", r.Cells[i].Style.Value, CellHtml(r.Cells[i]));
                    else sb.AppendFormat("<td colspan=\"{0}\">{1}</td>", Math.Max(1, cols.Count), CellHtml(r.Cells[0]));
                    sb.Append("</tr>");
                }
                sb.Append("</table></body></html>");
                output = sb.ToString();
                contentType = type == ExportType.Excel ? "application/vnd.ms-excel" : type == ExportType.Word ? "application/msword" : "application/pdf";
                ext = type == ExportType.Excel ? ".xls" : type == ExportType.Word ? ".doc" : ".pdf";
            }
            var args = new GridExportingArgs(type, output);
            if (GridExporting != null) GridExporting(this, args);
            // Telerik renders the grid's HTML, with its styling, into the PDF. This stub instead
            // writes each row as one line of plain Helvetica text, with columns joined by " | ",
            // 50 lines per page and each line cut at 180 characters.
            if (type == ExportType.Pdf)
            {
                var lines = new List<string>();
                if (!string.IsNullOrEmpty(ExportSettings.Pdf.PageTitle)) { lines.Add(ExportSettings.Pdf.PageTitle); lines.Add(""); }
                foreach (var r in rows)
                    lines.Add(r.PerColumn ? string.Join(" | ", cols.Where(i => i < r.Cells.Count).Select(i => PlainText(CellText(r.Cells[i]))))
                                          : PlainText(CellHtml(r.Cells[0])));
                bytes = SimplePdf.Make(lines, ExportSettings.Pdf.Title ?? ExportSettings.Pdf.PageTitle);
            }
            else bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(args.ExportOutput ?? "")).ToArray();

            var response = Page.Response;
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + (ExportSettings.FileName ?? "RadGridExport").Replace("\"", "") + ext + "\"");
            response.BinaryWrite(bytes);
            response.End();
        }

        static string Csv(string s)
        {
            s = s ?? "";
            return s.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }
    }

    /// <summary>Writes lines of text as a PDF document (Helvetica, landscape A4 pages).</summary>
    internal static class SimplePdf
    {
        public static byte[] Make(IList<string> lines, string title)
        {
            const int perPage = 50, width = 842, height = 595;
            var enc = Encoding.GetEncoding(1252);
            var objects = new List<string>();
            var pages = new List<int>();
            var chunks = Enumerable.Range(0, Math.Max(1, (lines.Count + perPage - 1) / perPage)).Select(p => lines.Skip(p * perPage).Take(perPage).ToList()).ToList();
            // 1 catalog, 2 pages, 3 font; then a page and its content per chunk
            foreach (var chunk in chunks)
            {
                var sb = new StringBuilder("BT /F1 8 Tf 10 TL 30 " + (height - 30) + " Td\n");
                foreach (var l in chunk)
                {
                    string t = l.Length > 180 ? l.Substring(0, 180) : l;
                    sb.Append("(" + t.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
                }
                sb.Append("ET");
                int pageNo = 4 + objects.Count;
                pages.Add(pageNo);
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (pageNo + 1) + " 0 R >>");
                objects.Add("<< /Length " + enc.GetByteCount(sb.ToString()) + " >>\nstream\n" + sb + "\nendstream");
            }
            objects.Insert(0, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            objects.Insert(0, "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select(p => p + " 0 R")) + "] /Count " + pages.Count + " >>");
            objects.Insert(0, "<< /Type /Catalog /Pages 2 0 R >>");
            var ms = new MemoryStream();
            Action<string> write = s => { var b = enc.GetBytes(s); ms.Write(b, 0, b.Length); };
            write("%PDF-1.4\n");
            var offsets = new List<long>();
            for (int i = 0; i < objects.Count; i++) { offsets.Add(ms.Position); write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n"); }
            long xref = ms.Position;
            write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var o in offsets) write(o.ToString("0000000000") + " 00000 n \n");
            write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF");
            return ms.ToArray();
        }
    }
}
