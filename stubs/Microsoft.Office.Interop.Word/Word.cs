// Stands for the Word object model (Application, Documents, Document, PageSetup): no Word is started. A document
// opened from an RTF file holds its text; SaveAs writes that text as a PDF (wdFormatPDF, on the page set up in
// points) or as plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatText = 2,
        wdFormatRTF = 6,
        wdFormatPDF = 17
    }

    public enum WdSaveOptions
    {
        wdPromptToSaveChanges = -2,
        wdSaveChanges = -1,
        wdDoNotSaveChanges = 0
    }

    public enum WdOrientation
    {
        wdOrientPortrait = 0,
        wdOrientLandscape = 1
    }

    public class Application
    {
        public Application()
        {
            Documents = new Documents();
        }

        public bool Visible { get; set; }

        public Documents Documents { get; private set; }

        public float InchesToPoints(float inches)
        {
            return inches * 72f;
        }

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            Documents.Clear();
        }
    }

    public class Documents
    {
        private readonly List<Document> open = new List<Document>();

        public int Count
        {
            get { return open.Count; }
        }

        public Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles,
            ref object passwordDocument, ref object passwordTemplate, ref object revert, ref object writePasswordDocument,
            ref object writePasswordTemplate, ref object format, ref object encoding, ref object visible, ref object openAndRepair,
            ref object documentDirection, ref object noEncodingDialog, ref object xmlTransform)
        {
            Document document = new Document(this, RtfText.Read(File.ReadAllText((string)fileName, Encoding.Default)));
            open.Add(document);
            return document;
        }

        internal void Remove(Document document)
        {
            open.Remove(document);
        }

        internal void Clear()
        {
            open.Clear();
        }
    }

    public class PageSetup
    {
        public PageSetup()
        {
            PageWidth = 612f;
            PageHeight = 792f;
            TopMargin = BottomMargin = 72f;
            LeftMargin = RightMargin = 90f;
        }

        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
        public float PageWidth { get; set; }
        public float PageHeight { get; set; }
        public WdOrientation Orientation { get; set; }
    }

    public class Document
    {
        private const float FontSize = 10f;
        private readonly Documents owner;

        internal Document(Documents owner, string text)
        {
            this.owner = owner;
            Text = text;
            PageSetup = new PageSetup();
        }

        public string Text { get; private set; }

        public PageSetup PageSetup { get; private set; }

        public void Activate()
        {
        }

        public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
            ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts,
            ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAOCELetter, ref object encoding,
            ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks)
        {
            if (fileFormat is WdSaveFormat && (WdSaveFormat)fileFormat == WdSaveFormat.wdFormatPDF)
                File.WriteAllBytes((string)fileName, WritePdf());
            else
                File.WriteAllText((string)fileName, Text);
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            owner.Remove(this);
        }

        /// <summary>
        /// The text in Helvetica, one page after another, lines wrapped to the width between the
        /// margins.
        /// </summary>
        private byte[] WritePdf()
        {
            bool landscape = PageSetup.Orientation == WdOrientation.wdOrientLandscape;
            float width = landscape ? PageSetup.PageHeight : PageSetup.PageWidth;
            float height = landscape ? PageSetup.PageWidth : PageSetup.PageHeight;
            float leading = FontSize * 1.2f;
            int perLine = Math.Max(10, (int)((width - PageSetup.LeftMargin - PageSetup.RightMargin) / (FontSize * 0.5f)));
            int perPage = Math.Max(1, (int)((height - PageSetup.TopMargin - PageSetup.BottomMargin) / leading));

            List<string> lines = new List<string>();
            foreach (string paragraph in Text.Replace("\r", string.Empty).Split('\n'))
            {
                string rest = paragraph.Replace('\t', ' ');
                do
                {
                    int take = Math.Min(perLine, rest.Length);
                    lines.Add(rest.Substring(0, take));
                    rest = rest.Substring(take);
                }
                while (rest.Length > 0);
            }

            List<string> objects = new List<string> { null, null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            List<int> pages = new List<int>();
            for (int first = 0; first < lines.Count || first == 0; first += perPage)
            {
                StringBuilder content = new StringBuilder();
                content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} TL {2} {3} Td\n", FontSize, leading, PageSetup.LeftMargin, height - PageSetup.TopMargin - FontSize);
                for (int i = first; i < Math.Min(first + perPage, lines.Count); i++)
                    content.Append('(').Append(lines[i].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                content.Append("ET");
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", Encoding.Default.GetByteCount(content.ToString()), content));
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", width, height, objects.Count));
                pages.Add(objects.Count);
                if (lines.Count == 0)
                    break;
            }
            objects[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", pages.ConvertAll(p => p + " 0 R")) + "] /Count " + pages.Count + " >>";

            Encoding ansi = Encoding.GetEncoding(1252);
            MemoryStream pdf = new MemoryStream();
            List<long> offsets = new List<long>();
            Action<string> write = s => { byte[] b = ansi.GetBytes(s); pdf.Write(b, 0, b.Length); };
            write("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Position);
                write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = pdf.Position;
            write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                write(offset.ToString("0000000000") + " 00000 n \n");
            write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }
    }

    /// <summary>
    /// The text of an RTF document: groups of fonts, colours, pictures and the like are skipped,
    /// paragraphs, rows and cells become line breaks and tabs.
    /// </summary>
    internal static class RtfText
    {
        public static string Read(string rtf)
        {
            StringBuilder text = new StringBuilder();
            Stack<bool> skip = new Stack<bool>();
            bool skipping = false;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i++];
                if (c == '{')
                {
                    skip.Push(skipping);
                    if (i < rtf.Length && rtf[i] == '\\' && i + 1 < rtf.Length && rtf[i + 1] == '*')
                        skipping = true;
                }
                else if (c == '}')
                    skipping = skip.Count > 0 ? skip.Pop() : false;
                else if (c == '\\' && i < rtf.Length)
                {
                    char next = rtf[i];
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        if (!skipping) text.Append(next);
                        i++;
                    }
                    else if (next == '\'')
                    {
                        if (!skipping && i + 2 < rtf.Length)
                            text.Append(Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(rtf.Substring(i + 1, 2), 16) }));
                        i += 3;
                    }
                    else
                    {
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                        string word = rtf.Substring(start, i - start);
                        int numStart = i;
                        if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i]))) i++;
                        while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                        string number = rtf.Substring(numStart, i - numStart);
                        if (i < rtf.Length && rtf[i] == ' ') i++;
                        if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "pict" || word == "info")
                            skipping = true;
                        else if (!skipping && (word == "par" || word == "line" || word == "row"))
                            text.Append('\n');
                        else if (!skipping && (word == "tab" || word == "cell"))
                            text.Append('\t');
                        else if (!skipping && word == "u" && number.Length > 0)
                        {
                            text.Append((char)(short)int.Parse(number));
                            if (i < rtf.Length && rtf[i] == '?') i++;
                        }
                        else if (word.Length == 0 && i < rtf.Length)
                            i++;
                    }
                }
                else if (!skipping && c != '\r' && c != '\n')
                    text.Append(c);
            }
            return text.ToString();
        }
    }
}
