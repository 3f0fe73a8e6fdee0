// Stand-in for an Excel worksheet, kept by ClosedXML: cells, the selection, page headers and
// footers, pictures and tables, and the references between formulas (precedents and dependents).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace Microsoft.Office.Interop.Excel
{
    internal class XlWorksheet : Worksheet, PageSetup, Pictures, Shapes, ListObjects
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
        private static readonly Regex reference = new Regex(
            @"(?:(?:'(?<sheet>[^']+)'|(?<sheet>[A-Za-z_][\w\.]*))!)?(?<![\w$])\$?(?<c1>[A-Z]{1,3})\$?(?<r1>\d+)(?::\$?(?<c2>[A-Z]{1,3})\$?(?<r2>\d+))?(?![\w(])|(?<![\w!$.])(?<name>[A-Za-z_][\w\.]*)(?![\w(!])");

        internal readonly XlWorkbook Book;
        internal readonly IXLWorksheet Sheet;
        internal readonly Dictionary<string, string> Ids = new Dictionary<string, string>();
        internal XlRange Selection;

        internal XlWorksheet(XlWorkbook book, IXLWorksheet sheet)
        {
            Book = book;
            Sheet = sheet;
            Selection = new XlRange(this, new[] { new XlArea(1, 1, 1, 1) });
        }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; Book.Saved = false; }
        }

        public int Index { get { return Sheet.Position; } }
        public Range Cells { get { return EntireSheet(XlRange.Mode.Cells); } }
        public PageSetup PageSetup { get { return this; } }
        public Shapes Shapes { get { return this; } }
        public ListObjects ListObjects { get { return this; } }

        /// <summary>
        /// The rectangle of the cells that hold a value, a formula, a format or a merge; A1 on an empty
        /// sheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                IXLRange used = Sheet.RangeUsed(XLCellsUsedOptions.All);
                return new XlRange(this, new[] { used == null ? new XlArea(1, 1, 1, 1) : new XlArea(used) });
            }
        }

        internal XlRange EntireSheet(XlRange.Mode mode)
        {
            return new XlRange(this, new[] { new XlArea(1, 1, MaxRows, MaxColumns) }, mode);
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            XlRange first = Cell1 as XlRange ?? Resolve(Cell1.ToString());
            if (Cell2 == null || Cell2 == Type.Missing || Cell2 is System.Reflection.Missing)
                return first;
            XlRange second = Cell2 as XlRange ?? Resolve(Cell2.ToString());
            XlArea a = first.Areas[0];
            XlArea b = second.Areas[0];
            return new XlRange(first.Sheet, new[] { new XlArea(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2)) });
        }

        /// <summary>
        /// Reads an address as Excel does: A1 cells and ranges, whole rows (3:5) and columns (A:C),
        /// an optional sheet before '!', a defined name, or a comma list of those (a union).
        /// </summary>
        internal XlRange Resolve(string address)
        {
            XlWorksheet sheet = this;
            List<XlArea> areas = new List<XlArea>();
            foreach (string item in Regex.Split(address, ",(?=(?:[^']*'[^']*')*[^']*$)"))
            {
                string part = item.Trim();
                int bang = part.LastIndexOf('!');
                if (bang >= 0)
                {
                    string sheetName = Regex.Replace(part.Substring(0, bang).Trim('\''), @"^\[[^\]]*\]", "");
                    sheet = Book.FindSheet(sheetName);
                    if (sheet == null)
                        throw new ArgumentException("No sheet is named " + sheetName + ".");
                    part = part.Substring(bang + 1);
                }
                XlArea area;
                if (XlArea.TryParse(part, out area))
                {
                    areas.Add(area);
                    continue;
                }
                IXLNamedRange name = Book.Book.NamedRanges.FirstOrDefault(n => string.Equals(n.Name, part, StringComparison.OrdinalIgnoreCase));
                IXLRange target = name != null && name.IsValid ? name.Ranges.FirstOrDefault() : null;
                if (target == null)
                    throw new ArgumentException("The address " + address + " names no range.");
                sheet = Book.Wrap(target.Worksheet);
                areas.Add(new XlArea(target));
            }
            return new XlRange(sheet, areas);
        }

        public object Pictures(object Index)
        {
            // Index is ignored and the sheet itself is returned, whereas Excel returns the single
            // picture at Index when one is given.
            return this;
        }

        public void Select(object Replace)
        {
            // Replace is ignored; in Excel, false extends the current selection to include this
            // sheet instead of replacing it.
            Book.Select(this);
        }

        public void Delete()
        {
            Book.Delete(this);
        }

        /// <summary>
        /// The cells whose formulas the given cells read, directly or through other formulas on
        /// this sheet. Excel throws when there are none, and so does this.
        /// </summary>
        internal Range Precedents(XlRange range)
        {
            List<XlArea> found = new List<XlArea>();
            Queue<IXLCell> pending = new Queue<IXLCell>(range.XLCells().Where(c => c.HasFormula));
            HashSet<string> seen = new HashSet<string>();
            while (pending.Count > 0)
            {
                foreach (XlArea area in References(pending.Dequeue()))
                {
                    if (!seen.Add(area.ToString()))
                        continue;
                    found.Add(area);
                    foreach (IXLCell cell in area.Of(Sheet).CellsUsed(c => c.HasFormula))
                        pending.Enqueue(cell);
                }
            }
            if (found.Count == 0)
                throw new InvalidOperationException("No cells were found.");
            return new XlRange(this, found);
        }

        /// <summary>
        /// The formula cells on this sheet that read the given cells, directly or through other
        /// formulas. Excel throws when there are none, and so does this.
        /// </summary>
        internal Range Dependents(XlRange range)
        {
            List<IXLCell> formulas = Sheet.CellsUsed(c => c.HasFormula).ToList();
            List<XlArea> reached = range.Sheet == this ? range.Areas.ToList() : new List<XlArea>();
            List<XlArea> found = new List<XlArea>();
            bool grew = true;
            while (grew)
            {
                grew = false;
                foreach (IXLCell cell in formulas.ToList())
                {
                    if (References(cell).Any(a => reached.Any(r => r.Intersects(a))))
                    {
                        XlArea area = new XlArea(cell.Address.RowNumber, cell.Address.ColumnNumber, cell.Address.RowNumber, cell.Address.ColumnNumber);
                        found.Add(area);
                        reached.Add(area);
                        formulas.Remove(cell);
                        grew = true;
                    }
                }
            }
            if (found.Count == 0)
                throw new InvalidOperationException("No cells were found.");
            return new XlRange(this, found);
        }

        private IEnumerable<XlArea> References(IXLCell cell)
        {
            string formula = Regex.Replace(cell.FormulaA1, "\"[^\"]*\"", "");
            foreach (Match match in reference.Matches(formula))
            {
                if (match.Groups["name"].Success)
                {
                    XlRange named;
                    try
                    {
                        named = Resolve(match.Groups["name"].Value);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    if (named.Sheet == this)
                        yield return named.Areas[0];
                    continue;
                }
                if (match.Groups["sheet"].Success && !string.Equals(match.Groups["sheet"].Value, Name, StringComparison.OrdinalIgnoreCase))
                    continue;
                int r1 = int.Parse(match.Groups["r1"].Value);
                int c1 = XlArea.ColumnNumber(match.Groups["c1"].Value);
                int r2 = match.Groups["r2"].Success ? int.Parse(match.Groups["r2"].Value) : r1;
                int c2 = match.Groups["c2"].Success ? XlArea.ColumnNumber(match.Groups["c2"].Value) : c1;
                yield return new XlArea(Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
            }
        }

        public string LeftHeader { get { return Text(Sheet.PageSetup.Header.Left); } set { SetText(Sheet.PageSetup.Header.Left, value); } }
        public string CenterHeader { get { return Text(Sheet.PageSetup.Header.Center); } set { SetText(Sheet.PageSetup.Header.Center, value); } }
        public string RightHeader { get { return Text(Sheet.PageSetup.Header.Right); } set { SetText(Sheet.PageSetup.Header.Right, value); } }
        public string LeftFooter { get { return Text(Sheet.PageSetup.Footer.Left); } set { SetText(Sheet.PageSetup.Footer.Left, value); } }
        public string CenterFooter { get { return Text(Sheet.PageSetup.Footer.Center); } set { SetText(Sheet.PageSetup.Footer.Center, value); } }
        public string RightFooter { get { return Text(Sheet.PageSetup.Footer.Right); } set { SetText(Sheet.PageSetup.Footer.Right, value); } }

        private static string Text(IXLHFItem item)
        {
            return item.GetText(XLHFOccurrence.OddPages);
        }

        private void SetText(IXLHFItem item, string text)
        {
            item.Clear();
            item.AddText(text);
            Book.Saved = false;
        }

        /// <summary>
        /// The picture goes at the top-left corner of the selected cell.
        /// </summary>
        public object Insert(string Filename, object Converter)
        {
            XlArea cell = Selection.Areas[0];
            Book.Saved = false;
            return Sheet.AddPicture(Filename).MoveTo(Sheet.Cell(cell.R1, cell.C1));
        }

        /// <summary>
        /// Left, top, width and height are in points, as Excel takes them.
        /// </summary>
        public object AddPicture(string Filename, Microsoft.Office.Core.MsoTriState LinkToFile, Microsoft.Office.Core.MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            // LinkToFile and SaveWithDocument are ignored, whereas Excel uses them to link the
            // picture to its file rather than, or as well as, storing it in the workbook.
            IXLPicture picture = Sheet.AddPicture(Filename).MoveTo(Pixels(Left), Pixels(Top));
            Book.Saved = false;
            return picture.WithSize(Pixels(Width), Pixels(Height));
        }

        private static int Pixels(float points)
        {
            return (int)Math.Round(points * 4 / 3);
        }

        public object Add(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination)
        {
            // SourceType, LinkSource and Destination are ignored, and Source must be a range
            // object.
            XlArea area = ((XlRange)Source).Areas[0];
            // xlGuess is handled here like xlNo, whereas Excel guesses from the data whether its
            // first row is a header.
            if (XlListObjectHasHeaders != XlYesNoGuess.xlYes)
            {
                // Without a header row in the data, a row for one is put in above it.
                area.Of(Sheet).InsertRowsAbove(1);
                area = new XlArea(area.R1, area.C1, area.R2 + 1, area.C2);
            }
            Book.Saved = false;
            return area.Of(Sheet).CreateTable();
        }
    }
}
