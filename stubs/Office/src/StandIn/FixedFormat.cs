// Stand-in helper (no Office counterpart): pagination and the PDF and XPS files that fixed-format exports write.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace OfficeStandIn
{
	/// <summary>
	/// Lays text out on fixed pages (wrapped lines, a fixed number per page) and writes them as a
	/// PDF with one text page per page, or as an XPS package with the same pages.
	/// </summary>
	public static class FixedFormat
	{
		/// <summary>
		/// Breaks paragraphs into lines of at most 90 characters, 50 lines to a page, and writes
		/// those pages as a small text-only PDF or XPS package.
		/// </summary>
		public const int LineWidth = 90;
		public const int LinesPerPage = 50;
		private static readonly XNamespace Xps = "http://schemas.microsoft.com/xps/2005/06";

		public static List<List<string>> Paginate(IEnumerable<string> paragraphs)
		{
			var pages = new List<List<string>> { new List<string>() };
			foreach (string para in paragraphs)
			{
				string rest = para ?? "";
				do
				{
					if (pages[pages.Count - 1].Count == LinesPerPage)
						pages.Add(new List<string>());
					int cut = rest.Length <= LineWidth ? rest.Length : LineWidth;
					pages[pages.Count - 1].Add(rest.Substring(0, cut));
					rest = rest.Substring(cut);
				}
				while (rest.Length > 0);
			}
			return pages;
		}

		public static void WritePdf(string path, List<List<string>> pages, string footer)
		{
			var objects = new List<string>
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
			};
			foreach (List<string> page in pages)
			{
				// Each PDF page holds only its lines of text in Helvetica, with no slide graphics,
				// unlike a PDF exported by PowerPoint.
				var text = new StringBuilder("BT /F1 10 Tf 50 800 Td 14 TL");
				foreach (string line in page)
					text.Append(" (").Append(Escape(line)).Append(") '");
				text.Append(" ET");
				if (!string.IsNullOrEmpty(footer))
					text.Append(" BT /F1 8 Tf 50 40 Td (").Append(Escape(footer.Replace('\r', ' '))).Append(") Tj ET");
				objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count + 2) + " 0 R >>");
				objects.Add("<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream");
			}
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (int i = 0; i < objects.Count; i++)
			{
				offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
				pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
			}
			int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
			pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
			foreach (int offset in offsets)
				pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
			pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllBytes(path, Encoding.ASCII.GetBytes(pdf.ToString()));
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
		}

		public static void WriteXps(string path, List<List<string>> pages, string footer)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.Delete(path);
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				Put(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"fdseq\" ContentType=\"application/vnd.ms-package.xps-fixeddocumentsequence+xml\"/><Default Extension=\"fdoc\" ContentType=\"application/vnd.ms-package.xps-fixeddocument+xml\"/><Default Extension=\"fpage\" ContentType=\"application/vnd.ms-package.xps-fixedpage+xml\"/><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/></Types>");
				Put(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Type=\"http://schemas.microsoft.com/xps/2005/06/fixedrepresentation\" Target=\"/FixedDocumentSequence.fdseq\" Id=\"R0\"/></Relationships>");
				Put(zip, "FixedDocumentSequence.fdseq", "<FixedDocumentSequence xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><DocumentReference Source=\"Documents/1/FixedDocument.fdoc\"/></FixedDocumentSequence>");
				Put(zip, "Documents/1/FixedDocument.fdoc", "<FixedDocument xmlns=\"http://schemas.microsoft.com/xps/2005/06\">" + string.Concat(pages.Select((p, i) => "<PageContent Source=\"Pages/" + (i + 1) + ".fpage\"/>")) + "</FixedDocument>");
				// Each XPS page keeps its text only in an XML comment inside an empty Canvas, so
				// it shows blank, unlike an XPS export from PowerPoint.
				for (int i = 0; i < pages.Count; i++)
					Put(zip, "Documents/1/Pages/" + (i + 1) + ".fpage", new XElement(Xps + "FixedPage", new XAttribute("Width", 816), new XAttribute("Height", 1056),
						new XElement(Xps + "Canvas", new XComment(string.Join("\n", pages[i].Concat(new[] { footer ?? "" })).Replace("--", "- -")))).ToString());
			}
		}

		private static void Put(ZipArchive zip, string name, string content)
		{
			using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
				writer.Write(content);
		}
	}
}
