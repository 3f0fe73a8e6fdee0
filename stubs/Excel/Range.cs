// Stand-in for Excel's ranges, fonts, fills and borders, over ClosedXML cells. A range is one or
// more rectangular areas of one sheet, seen as cells, as rows or as columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal struct XlArea
    {
        private static readonly Regex cells = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");
        private static readonly Regex rows = new Regex(@"^\$?(\d+):\$?(\d+)$");
        private static readonly Regex columns = new Regex(@"^\$?([A-Za-z]{1,3}):\$?([A-Za-z]{1,3})$");

        internal readonly int R1, C1, R2, C2;

        internal XlArea(int r1, int c1, int r2, int c2)
        {
            R1 = r1;
            C1 = c1;
            R2 = r2;
            C2 = c2;
        }

        internal XlArea(IXLRange range)
            : this(range.RangeAddress.FirstAddress.RowNumber, range.RangeAddress.FirstAddress.ColumnNumber,
                   range.RangeAddress.LastAddress.RowNumber, range.RangeAddress.LastAddress.ColumnNumber)
        {
        }

        internal long Rows { get { return R2 - R1 + 1; } }
        internal long Columns { get { return C2 - C1 + 1; } }

        internal bool Intersects(XlArea other)
        {
            return R1 <= other.R2 && other.R1 <= R2 && C1 <= other.C2 && other.C1 <= C2;
        }

        internal XlArea Intersection(XlArea other)
        {
            return new XlArea(Math.Max(R1, other.R1), Math.Max(C1, other.C1), Math.Min(R2, other.R2), Math.Min(C2, other.C2));
        }

        internal bool Contains(XlArea other)
        {
            return R1 <= other.R1 && other.R2 <= R2 && C1 <= other.C1 && other.C2 <= C2;
        }

        internal IXLRange Of(IXLWorksheet sheet)
        {
            return sheet.Range(R1, C1, R2, C2);
        }

        internal static bool TryParse(string text, out XlArea area)
        {
            Match match = cells.Match(text);
            if (match.Success)
            {
                int r1 = int.Parse(match.Groups[2].Value);
                int c1 = ColumnNumber(match.Groups[1].Value);
                int r2 = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : r1;
                int c2 = match.Groups[3].Success ? ColumnNumber(match.Groups[3].Value) : c1;
                area = new XlArea(Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
                return true;
            }
            if ((match = rows.Match(text)).Success)
            {
                area = new XlArea(int.Parse(match.Groups[1].Value), 1, int.Parse(match.Groups[2].Value), XlWorksheet.MaxColumns);
                return true;
            }
            if ((match = columns.Match(text)).Success)
            {
                area = new XlArea(1, ColumnNumber(match.Groups[1].Value), XlWorksheet.MaxRows, ColumnNumber(match.Groups[2].Value));
                return true;
            }
            area = default(XlArea);
            return false;
        }

        internal static int ColumnNumber(string letters)
        {
            int number = 0;
            foreach (char c in letters.ToUpperInvariant())
                number = number * 26 + (c - 'A' + 1);
            return number;
        }

        internal static string ColumnLetters(int number)
        {
            string letters = "";
            for (; number > 0; number = (number - 1) / 26)
                letters = (char)('A' + (number - 1) % 26) + letters;
            return letters;
        }

        internal string ToString(bool rowAbsolute, bool columnAbsolute)
        {
            string row = rowAbsolute ? "$" : "";
            string column = columnAbsolute ? "$" : "";
            if (C1 == 1 && C2 == XlWorksheet.MaxColumns)
                return row + R1 + ":" + row + R2;
            if (R1 == 1 && R2 == XlWorksheet.MaxRows)
                return column + ColumnLetters(C1) + ":" + column + ColumnLetters(C2);
            string first = column + ColumnLetters(C1) + row + R1;
            return R1 == R2 && C1 == C2 ? first : first + ":" + column + ColumnLetters(C2) + row + R2;
        }

        public override string ToString()
        {
            return ToString(true, true);
        }
    }

    internal class XlRange : Range, Font, Interior, Borders
    {
        internal enum Mode
        {
            Cells,
            Rows,
            Columns,
        }

        private const int ErrorValue = -2146826273;
        // Excel's code and text for each of ClosedXML's error values, in the order of its enumeration.
        private static readonly (int Code, string Text)[] errors =
        {
            (-2146826265, "#REF!"),
            (ErrorValue, "#VALUE!"),
            (-2146826281, "#DIV/0!"),
            (-2146826259, "#NAME?"),
            (-2146826246, "#N/A"),
            (-2146826288, "#NULL!"),
            (-2146826252, "#NUM!"),
        };
        private static readonly (XLBorderStyleValues Style, XlLineStyle Line, XlBorderWeight Weight)[] borderStyles =
        {
            (XLBorderStyleValues.None, XlLineStyle.xlLineStyleNone, XlBorderWeight.xlThin),
            (XLBorderStyleValues.Thin, XlLineStyle.xlContinuous, XlBorderWeight.xlThin),
            (XLBorderStyleValues.Hair, XlLineStyle.xlContinuous, XlBorderWeight.xlHairline),
            (XLBorderStyleValues.Medium, XlLineStyle.xlContinuous, XlBorderWeight.xlMedium),
            (XLBorderStyleValues.Thick, XlLineStyle.xlContinuous, XlBorderWeight.xlThick),
            (XLBorderStyleValues.Dashed, XlLineStyle.xlDash, XlBorderWeight.xlThin),
            (XLBorderStyleValues.MediumDashed, XlLineStyle.xlDash, XlBorderWeight.xlMedium),
            (XLBorderStyleValues.DashDot, XlLineStyle.xlDashDot, XlBorderWeight.xlThin),
            (XLBorderStyleValues.MediumDashDot, XlLineStyle.xlDashDot, XlBorderWeight.xlMedium),
            (XLBorderStyleValues.DashDotDot, XlLineStyle.xlDashDotDot, XlBorderWeight.xlThin),
            (XLBorderStyleValues.MediumDashDotDot, XlLineStyle.xlDashDotDot, XlBorderWeight.xlMedium),
            (XLBorderStyleValues.Dotted, XlLineStyle.xlDot, XlBorderWeight.xlThin),
            (XLBorderStyleValues.Double, XlLineStyle.xlDouble, XlBorderWeight.xlThick),
            (XLBorderStyleValues.SlantDashDot, XlLineStyle.xlSlantDashDot, XlBorderWeight.xlMedium),
        };

        internal readonly XlWorksheet Sheet;
        internal readonly List<XlArea> Areas;
        private readonly Mode mode;
        private readonly XlBordersIndex edge;

        internal XlRange(XlWorksheet sheet, IEnumerable<XlArea> areas, Mode mode = Mode.Cells, XlBordersIndex edge = XlBordersIndex.xlEdgeLeft)
        {
            Sheet = sheet;
            Areas = areas.ToList();
            this.mode = mode;
            this.edge = edge;
        }

        internal XlWorkbook Book { get { return Sheet.Book; } }
        internal XlRange TopLeft { get { return Cell(Areas[0].R1, Areas[0].C1); } }
        /// <summary>
        /// Getters that go through First read only the top-left cell of the first area, and
        /// ColumnWidth and RowHeight likewise read only its first column or row. Excel instead
        /// gives null when the cells of a multi-cell range differ, and a two-dimensional array from
        /// Value2.
        /// </summary>
        private IXLCell First { get { return Sheet.Sheet.Cell(Areas[0].R1, Areas[0].C1); } }

        private XlRange Cell(int row, int column)
        {
            return new XlRange(Sheet, new[] { new XlArea(row, column, row, column) });
        }

        internal IEnumerable<IXLCell> XLCells()
        {
            foreach (XlArea area in Areas)
                foreach (IXLCell cell in area.Of(Sheet.Sheet).Cells(false))
                    yield return cell;
        }

        private void SetStyle(Action<IXLStyle> set)
        {
            foreach (XlArea area in Areas)
                set(area.Of(Sheet.Sheet).Style);
            Book.Saved = false;
        }

        private void Changed()
        {
            Book.App.Changed(this);
        }

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return get_Item(RowIndex, ColumnIndex); }
        }

        /// <summary>
        /// Row and column count from the range's top-left cell, from 1; a missing one is 1.
        /// </summary>
        public object get_Item(object RowIndex, object ColumnIndex)
        {
            int row = RowIndex is int ? (int)RowIndex : 1;
            int column = ColumnIndex is int ? (int)ColumnIndex : 1;
            return Cell(Areas[0].R1 + row - 1, Areas[0].C1 + column - 1);
        }

        /// <summary>
        /// Numbers read as double, text as string, an empty cell as null, and a formula as its
        /// result; a formula that cannot be worked out gives Excel's #VALUE! error code, and one
        /// whose result is an error gives Excel's code for that error.
        /// </summary>
        public object Value2
        {
            get
            {
                IXLCell cell = First;
                object value;
                try
                {
                    value = cell.Value;
                }
                catch (Exception)
                {
                    return ErrorValue;
                }
                if (value is Enum)
                    return errors[Convert.ToInt32(value)].Code;
                if (value is DateTime)
                    return ((DateTime)value).ToOADate();
                if (value is TimeSpan)
                    return ((TimeSpan)value).TotalDays;
                if (value is string && ((string)value).Length == 0)
                    return null;
                if (value is string || value is bool)
                    return value;
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            // A two-dimensional array is not spread over the cells as Excel spreads it. Like any
            // other value that is not a string, it is handed whole to each cell.
            set
            {
                foreach (IXLCell cell in XLCells())
                    SetValue(cell, value, false);
                Changed();
            }
        }

        /// <summary>
        /// Text that starts with '=' becomes a formula; text that reads as a number in the current
        /// culture becomes a number.
        /// </summary>
        private static void SetValue(IXLCell cell, object value, bool r1c1)
        {
            string text = value as string;
            double number;
            if (value == null || text == "")
                cell.Clear(XLClearOptions.Contents);
            else if (text != null && text.StartsWith("=") && r1c1)
                cell.FormulaR1C1 = text.Substring(1);
            else if (text != null && text.StartsWith("="))
                cell.FormulaA1 = text.Substring(1);
            else if (text != null && double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out number))
                cell.Value = number;
            else if (text != null)
                cell.SetValue(text);
            else
                cell.Value = value;
        }

        /// <summary>
        /// The value as shown, in the cell's number format; a formula that cannot be worked out
        /// shows #VALUE!, and one whose result is an error shows Excel's text for that error.
        /// </summary>
        public object Text
        {
            // Excel shows a run of # signs when the formatted value is too wide for its column,
            // but this getter takes no account of column width.
            get
            {
                try
                {
                    object value = First.Value;
                    if (value is Enum)
                        return errors[Convert.ToInt32(value)].Text;
                    ExcelNumberFormat.NumberFormat format = new ExcelNumberFormat.NumberFormat(First.Style.NumberFormat.Format ?? "");
                    if (value is string || !format.IsValid)
                        return First.GetFormattedString();
                    return format.Format(value, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    return "#VALUE!";
                }
            }
        }

        /// <summary>
        /// A formula reads as "=" and its R1C1 text; any other cell as its value's text.
        /// </summary>
        public object FormulaR1C1
        {
            get
            {
                if (First.HasFormula)
                    return "=" + First.FormulaR1C1;
                object value = Value2;
                return value == null ? "" : value.ToString();
            }
            set
            {
                foreach (IXLCell cell in XLCells())
                    SetValue(cell, value, true);
                Changed();
            }
        }

        public object NumberFormatLocal
        {
            get
            {
                string format = First.Style.NumberFormat.Format;
                return string.IsNullOrEmpty(format) ? "General" : format;
            }
            set { SetStyle(s => s.NumberFormat.Format = value.ToString()); }
        }

        public Font Font { get { return this; } }
        public Interior Interior { get { return this; } }
        public Borders Borders { get { return this; } }

        object Font.Name
        {
            get { return First.Style.Font.FontName; }
            set { SetStyle(s => s.Font.FontName = value.ToString()); }
        }

        object Font.Size
        {
            get { return First.Style.Font.FontSize; }
            set { SetStyle(s => s.Font.FontSize = Convert.ToDouble(value)); }
        }

        /// <summary>
        /// A theme colour reads as 0 here, and a theme fill as white, whereas Excel returns the
        /// colour the theme resolves to.
        /// </summary>
        object Font.Color
        {
            get { return FromColor(First.Style.Font.FontColor, 0); }
            set { SetStyle(s => s.Font.FontColor = ToColor(value)); }
        }

        object Font.Bold
        {
            get { return First.Style.Font.Bold; }
            set { SetStyle(s => s.Font.Bold = Convert.ToBoolean(value)); }
        }

        object Font.Italic
        {
            get { return First.Style.Font.Italic; }
            set { SetStyle(s => s.Font.Italic = Convert.ToBoolean(value)); }
        }

        object Font.Underline
        {
            get
            {
                switch (First.Style.Font.Underline)
                {
                    case XLFontUnderlineValues.Single: return XlUnderlineStyle.xlUnderlineStyleSingle;
                    case XLFontUnderlineValues.Double: return XlUnderlineStyle.xlUnderlineStyleDouble;
                    case XLFontUnderlineValues.SingleAccounting: return XlUnderlineStyle.xlUnderlineStyleSingleAccounting;
                    case XLFontUnderlineValues.DoubleAccounting: return XlUnderlineStyle.xlUnderlineStyleDoubleAccounting;
                    default: return XlUnderlineStyle.xlUnderlineStyleNone;
                }
            }
            set
            {
                XLFontUnderlineValues underline = XLFontUnderlineValues.None;
                switch ((XlUnderlineStyle)value)
                {
                    case XlUnderlineStyle.xlUnderlineStyleSingle: underline = XLFontUnderlineValues.Single; break;
                    case XlUnderlineStyle.xlUnderlineStyleDouble: underline = XLFontUnderlineValues.Double; break;
                    case XlUnderlineStyle.xlUnderlineStyleSingleAccounting: underline = XLFontUnderlineValues.SingleAccounting; break;
                    case XlUnderlineStyle.xlUnderlineStyleDoubleAccounting: underline = XLFontUnderlineValues.DoubleAccounting; break;
                }
                SetStyle(s => s.Font.Underline = underline);
            }
        }

        /// <summary>
        /// No fill reads as white, as in Excel.
        /// </summary>
        object Interior.Color
        {
            get { return First.Style.Fill.PatternType == XLFillPatternValues.None ? 0xFFFFFF : FromColor(First.Style.Fill.BackgroundColor, 0xFFFFFF); }
            set { SetStyle(s => s.Fill.SetBackgroundColor(ToColor(value))); }
        }

        /// <summary>
        /// Excel's colours are 0xBBGGRR.
        /// </summary>
        internal static XLColor ToColor(object value)
        {
            int color = Convert.ToInt32(value);
            return XLColor.FromArgb(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
        }

        internal static int FromColor(XLColor color, int unset)
        {
            if (color == null || color.ColorType == XLColorType.Theme)
                return unset;
            System.Drawing.Color c = color.Color;
            return c.R | (c.G << 8) | (c.B << 16);
        }

        /// <summary>
        /// Only left, center and right are mapped. Excel's other horizontal alignments, such as
        /// justify or distributed, read back and are written as general here. In the same way,
        /// vertical alignments other than top and center become bottom.
        /// </summary>
        public object HorizontalAlignment
        {
            get
            {
                switch (First.Style.Alignment.Horizontal)
                {
                    case XLAlignmentHorizontalValues.Left: return XlHAlign.xlHAlignLeft;
                    case XLAlignmentHorizontalValues.Center: return XlHAlign.xlHAlignCenter;
                    case XLAlignmentHorizontalValues.Right: return XlHAlign.xlHAlignRight;
                    default: return XlHAlign.xlHAlignGeneral;
                }
            }
            set
            {
                XLAlignmentHorizontalValues horizontal = XLAlignmentHorizontalValues.General;
                switch ((XlHAlign)value)
                {
                    case XlHAlign.xlHAlignLeft: horizontal = XLAlignmentHorizontalValues.Left; break;
                    case XlHAlign.xlHAlignCenter: horizontal = XLAlignmentHorizontalValues.Center; break;
                    case XlHAlign.xlHAlignRight: horizontal = XLAlignmentHorizontalValues.Right; break;
                }
                SetStyle(s => s.Alignment.Horizontal = horizontal);
            }
        }

        public object VerticalAlignment
        {
            get
            {
                switch (First.Style.Alignment.Vertical)
                {
                    case XLAlignmentVerticalValues.Top: return XlVAlign.xlVAlignTop;
                    case XLAlignmentVerticalValues.Center: return XlVAlign.xlVAlignCenter;
                    default: return XlVAlign.xlVAlignBottom;
                }
            }
            set
            {
                XLAlignmentVerticalValues vertical = XLAlignmentVerticalValues.Bottom;
                switch ((XlVAlign)value)
                {
                    case XlVAlign.xlVAlignTop: vertical = XLAlignmentVerticalValues.Top; break;
                    case XlVAlign.xlVAlignCenter: vertical = XLAlignmentVerticalValues.Center; break;
                }
                SetStyle(s => s.Alignment.Vertical = vertical);
            }
        }

        public object ColumnWidth
        {
            get { return Sheet.Sheet.Column(Areas[0].C1).Width; }
            set
            {
                foreach (XlArea area in Areas)
                    for (int c = area.C1; c <= area.C2; c++)
                        Sheet.Sheet.Column(c).Width = Convert.ToDouble(value);
                Book.Saved = false;
            }
        }

        public object RowHeight
        {
            get { return Sheet.Sheet.Row(Areas[0].R1).Height; }
            set
            {
                foreach (XlArea area in Areas)
                    for (int r = area.R1; r <= area.R2; r++)
                        Sheet.Sheet.Row(r).Height = Convert.ToDouble(value);
                Book.Saved = false;
            }
        }

        /// <summary>
        /// Heights and offsets are in points; a column of width w characters is (7w + 5) pixels
        /// wide, at 0.75 point a pixel.
        /// </summary>
        public object Height { get { return RowsHeight(Areas[0].R1, Areas[0].R2); } }
        public object Top { get { return RowsHeight(1, Areas[0].R1 - 1); } }

        public object Left
        {
            get
            {
                double points = 0;
                for (int c = 1; c < Areas[0].C1; c++)
                    points = points + (Sheet.Sheet.Column(c).Width * 7 + 5) * 0.75;
                return points;
            }
        }

        private double RowsHeight(int first, int last)
        {
            double points = 0;
            for (int r = first; r <= last; r++)
                points = points + Sheet.Sheet.Row(r).Height;
            return points;
        }

        /// <summary>
        /// True when the range lies inside one merge, false when it touches none, and null
        /// (DBNull) when it is partly merged, as Excel answers.
        /// </summary>
        public object MergeCells
        {
            get
            {
                List<XlArea> merges = Sheet.Sheet.MergedRanges.Select(m => new XlArea(m)).ToList();
                if (Areas.All(a => merges.Any(m => m.Contains(a))))
                    return true;
                if (Areas.Any(a => merges.Any(m => m.Intersects(a))))
                    return DBNull.Value;
                return false;
            }
        }

        public Range MergeArea
        {
            get
            {
                XlArea cell = TopLeft.Areas[0];
                foreach (IXLRange merge in Sheet.Sheet.MergedRanges)
                    if (new XlArea(merge).Contains(cell))
                        return new XlRange(Sheet, new[] { new XlArea(merge) });
                return TopLeft;
            }
        }

        /// <summary>
        /// Across is ignored. Excel, given True, merges each row of the range on its own, while
        /// this always merges each area whole.
        /// </summary>
        public void Merge(object Across)
        {
            foreach (XlArea area in Areas)
                area.Of(Sheet.Sheet).Merge();
            Book.Saved = false;
        }

        public void UnMerge()
        {
            foreach (IXLRange merge in Sheet.Sheet.MergedRanges.ToList())
                if (Areas.Any(a => a.Intersects(new XlArea(merge))))
                    merge.Unmerge();
            Book.Saved = false;
        }

        public string ID
        {
            get
            {
                string id;
                return Sheet.Ids.TryGetValue(TopLeft.Areas[0].ToString(), out id) ? id : "";
            }
            set { Sheet.Ids[TopLeft.Areas[0].ToString()] = value; }
        }

        /// <summary>
        /// The defined name that refers to exactly this range; Excel throws when there is none.
        /// </summary>
        public object Name
        {
            get
            {
                foreach (Name name in Book.NameList)
                {
                    XlRange target = name.RefersToRange as XlRange;
                    if (target != null && target.Sheet == Sheet && target.Areas[0].ToString() == Areas[0].ToString())
                        return name;
                }
                // Excel raises a COM error here, not InvalidOperationException.
                throw new InvalidOperationException("No name refers to this range.");
            }
        }

        public int Count
        {
            get { return checked((int)(long)CountLarge); }
        }

        public object CountLarge
        {
            get
            {
                if (mode == Mode.Rows)
                    return Areas.Sum(a => a.Rows);
                if (mode == Mode.Columns)
                    return Areas.Sum(a => a.Columns);
                return Areas.Sum(a => a.Rows * a.Columns);
            }
        }

        public Range Cells { get { return new XlRange(Sheet, Areas, Mode.Cells); } }
        public Range Rows { get { return new XlRange(Sheet, Areas, Mode.Rows); } }
        public Range Columns { get { return new XlRange(Sheet, Areas, Mode.Columns); } }
        public int Row { get { return Areas[0].R1; } }
        public int Column { get { return Areas[0].C1; } }
        public Worksheet Worksheet { get { return Sheet; } }
        public Range Dependents { get { return Sheet.Dependents(this); } }
        public Range Precedents { get { return Sheet.Precedents(this); } }

        /// <summary>
        /// Absolute by default; External puts the book and sheet in front, as [Book1]Sheet1!$A$1.
        /// </summary>
        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            bool rowAbsolute = !(RowAbsolute is bool) || (bool)RowAbsolute;
            bool columnAbsolute = !(ColumnAbsolute is bool) || (bool)ColumnAbsolute;
            string address = string.Join(",", Areas.Select(a => a.ToString(rowAbsolute, columnAbsolute)));
            if (External is bool && (bool)External)
            {
                string sheet = "[" + Book.Name + "]" + Sheet.Name;
                address = (Regex.IsMatch(sheet, @"^[\w\[\]\.]+$") ? sheet : "'" + sheet + "'") + "!" + address;
            }
            return address;
        }

        public object Select()
        {
            Sheet.Selection = new XlRange(Sheet, Areas);
            Book.App.Selected(Sheet.Selection);
            return true;
        }

        public object Clear()
        {
            foreach (XlArea area in Areas)
                area.Of(Sheet.Sheet).Clear();
            Changed();
            return true;
        }

        public object ClearContents()
        {
            foreach (XlArea area in Areas)
                area.Of(Sheet.Sheet).Clear(XLClearOptions.Contents);
            Changed();
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (XlArea area in Areas)
            {
                if (mode == Mode.Rows)
                    for (int r = area.R1; r <= area.R2; r++)
                        yield return new XlRange(Sheet, new[] { new XlArea(r, area.C1, r, area.C2) });
                else if (mode == Mode.Columns)
                    for (int c = area.C1; c <= area.C2; c++)
                        yield return new XlRange(Sheet, new[] { new XlArea(area.R1, c, area.R2, c) });
                else
                    for (int r = area.R1; r <= area.R2; r++)
                        for (int c = area.C1; c <= area.C2; c++)
                            yield return Cell(r, c);
            }
        }

        Border Borders.this[XlBordersIndex Index]
        {
            get { return new XlBorder(new XlRange(Sheet, Areas, mode, Index)); }
        }

        /// <summary>
        /// The cells and side that one of Excel's border indexes stands for: an edge of each area,
        /// or the right and bottom sides of the cells inside it.
        /// </summary>
        internal IEnumerable<IXLBorder> EdgeBorders(out XlBordersIndex side)
        {
            side = edge;
            List<IXLRange> parts = new List<IXLRange>();
            foreach (XlArea a in Areas)
            {
                switch (edge)
                {
                    case XlBordersIndex.xlEdgeLeft: parts.Add(Sheet.Sheet.Range(a.R1, a.C1, a.R2, a.C1)); break;
                    case XlBordersIndex.xlEdgeRight: parts.Add(Sheet.Sheet.Range(a.R1, a.C2, a.R2, a.C2)); break;
                    case XlBordersIndex.xlEdgeTop: parts.Add(Sheet.Sheet.Range(a.R1, a.C1, a.R1, a.C2)); break;
                    case XlBordersIndex.xlEdgeBottom: parts.Add(Sheet.Sheet.Range(a.R2, a.C1, a.R2, a.C2)); break;
                    case XlBordersIndex.xlInsideVertical:
                        side = XlBordersIndex.xlEdgeRight;
                        if (a.C2 > a.C1)
                            parts.Add(Sheet.Sheet.Range(a.R1, a.C1, a.R2, a.C2 - 1));
                        break;
                    case XlBordersIndex.xlInsideHorizontal:
                        side = XlBordersIndex.xlEdgeBottom;
                        if (a.R2 > a.R1)
                            parts.Add(Sheet.Sheet.Range(a.R1, a.C1, a.R2 - 1, a.C2));
                        break;
                    default: parts.Add(a.Of(Sheet.Sheet)); break;
                }
            }
            Book.Saved = false;
            return parts.SelectMany(p => p.Cells(false)).Select(c => c.Style.Border).ToList();
        }

        internal static XLBorderStyleValues ToStyle(XlLineStyle line, XlBorderWeight weight)
        {
            foreach (var entry in borderStyles)
                if (entry.Line == line && entry.Weight == weight)
                    return entry.Style;
            return borderStyles.FirstOrDefault(e => e.Line == line).Style;
        }

        internal static (XlLineStyle Line, XlBorderWeight Weight) FromStyle(XLBorderStyleValues style)
        {
            var entry = borderStyles.FirstOrDefault(e => e.Style == style);
            return (entry.Line, entry.Weight);
        }
    }

    /// <summary>
    /// One of a range's borders. Line style and weight together make one ClosedXML border style,
    /// so each is read back from the style the other left.
    /// </summary>
    internal class XlBorder : Border
    {
        private readonly XlRange range;

        internal XlBorder(XlRange range)
        {
            this.range = range;
        }

        private XLBorderStyleValues Style
        {
            get
            {
                XlBordersIndex side;
                IXLBorder border = range.EdgeBorders(out side).FirstOrDefault();
                return border == null ? XLBorderStyleValues.None : Side(border, side, null);
            }
            set
            {
                XlBordersIndex side;
                foreach (IXLBorder border in range.EdgeBorders(out side))
                    Side(border, side, value);
            }
        }

        public object LineStyle
        {
            get { return XlRange.FromStyle(Style).Line; }
            set { Style = XlRange.ToStyle((XlLineStyle)value, XlRange.FromStyle(Style).Weight); }
        }

        public object Weight
        {
            get { return XlRange.FromStyle(Style).Weight; }
            set
            {
                XlLineStyle line = XlRange.FromStyle(Style).Line;
                Style = XlRange.ToStyle(line == XlLineStyle.xlLineStyleNone ? XlLineStyle.xlContinuous : line, (XlBorderWeight)value);
            }
        }

        public object Color
        {
            get
            {
                XlBordersIndex side;
                IXLBorder border = range.EdgeBorders(out side).FirstOrDefault();
                return XlRange.FromColor(border == null ? null : SideColor(border, side, null), 0);
            }
            set
            {
                XlBordersIndex side;
                foreach (IXLBorder border in range.EdgeBorders(out side))
                    SideColor(border, side, XlRange.ToColor(value));
            }
        }

        private static XLBorderStyleValues Side(IXLBorder border, XlBordersIndex side, XLBorderStyleValues? set)
        {
            switch (side)
            {
                case XlBordersIndex.xlEdgeLeft: return set.HasValue ? border.LeftBorder = set.Value : border.LeftBorder;
                case XlBordersIndex.xlEdgeRight: return set.HasValue ? border.RightBorder = set.Value : border.RightBorder;
                case XlBordersIndex.xlEdgeTop: return set.HasValue ? border.TopBorder = set.Value : border.TopBorder;
                case XlBordersIndex.xlEdgeBottom: return set.HasValue ? border.BottomBorder = set.Value : border.BottomBorder;
            }
            if (set.HasValue)
            {
                bool drawn = set.Value != XLBorderStyleValues.None;
                if (side == XlBordersIndex.xlDiagonalUp)
                    border.DiagonalUp = drawn;
                else
                    border.DiagonalDown = drawn;
                border.DiagonalBorder = set.Value;
            }
            bool shown = side == XlBordersIndex.xlDiagonalUp ? border.DiagonalUp : border.DiagonalDown;
            return shown ? border.DiagonalBorder : XLBorderStyleValues.None;
        }

        private static XLColor SideColor(IXLBorder border, XlBordersIndex side, XLColor set)
        {
            switch (side)
            {
                case XlBordersIndex.xlEdgeLeft: return set != null ? border.LeftBorderColor = set : border.LeftBorderColor;
                case XlBordersIndex.xlEdgeRight: return set != null ? border.RightBorderColor = set : border.RightBorderColor;
                case XlBordersIndex.xlEdgeTop: return set != null ? border.TopBorderColor = set : border.TopBorderColor;
                case XlBordersIndex.xlEdgeBottom: return set != null ? border.BottomBorderColor = set : border.BottomBorderColor;
                default: return set != null ? border.DiagonalBorderColor = set : border.DiagonalBorderColor;
            }
        }
    }
}
