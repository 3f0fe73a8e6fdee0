/*
 * Runs the host-facing sheet and cell calls of ExcelControl against a fresh HostSession. It checks
 * each result on the live worksheet, through the control's own getters, or, for pictures, header,
 * footer and table, in the saved workbook read back with ClosedXML. Cells go in one-based as (row,
 * column), and ranges as (top row, left column, bottom row, right column). Used, merged and
 * selected ranges come back zero-based as left, top, right and bottom. A trailing sheet-name
 * argument picks the sheet the call works on.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ClosedXML.Excel;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZALTANIA;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace Tests
{
    /// <summary>
    /// Sheets, cells, formats, merges, pictures and selection, as the host drives them.
    /// </summary>
    public class SheetAndCellTests
    {
        /// <summary>
        /// Reads from ExcelControl.MyWorkSheet, so it follows whatever sheet the control's last
        /// call switched to.
        /// </summary>
        private static Range Cell(string address)
        {
            return ExcelControl.MyWorkSheet.get_Range(address, Type.Missing);
        }

        [Fact]
        public void SheetsAreAddedFoundRenamedSelectedAndDeleted()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.AddSheet("Data");
                string name = "data";
                // ExistSheet matches without regard to case and rewrites its argument to the
                // sheet's real name. GetSheet matches the same way, and the added sheet comes
                // first in the workbook's order.
                Assert.True(host.Control.ExistSheet(ref name));
                Assert.Equal("Data", name);
                Assert.Equal(1, host.Control.GetSheet("DATA").Index);
                host.Control.RenameSheet("Data", "Input");
                name = "Input";
                Assert.True(host.Control.ExistSheet(ref name));
                host.Control.SelectSheet("Sheet1");
                string current = "";
                Assert.True(host.Control.GetCurrentSheetName(ref current));
                Assert.Equal("Sheet1", current);
                host.Control.DeleteSheet("Input");
                // After deletion, ExistSheet is false and GetSheet returns null rather than
                // throwing.
                Assert.False(host.Control.ExistSheet(ref name));
                Assert.Null(host.Control.GetSheet("Input"));
            }
        }

        [Fact]
        public void UsedRangeIsZeroBasedAndClearSheetEmptiesIt()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.Write(2, 2, "a", 0, 0, null);
                host.Control.Write(5, 4, "b", 0, 0, null);
                int left = 0, top = 0, right = 0, bottom = 0;
                // Values at (2, 2) and (5, 4) span rows 2 to 5 and columns 2 to 4. The zero-based
                // used range is therefore left 1, top 1, right 3, bottom 4, and SelectAll covers
                // its 4 rows by 3 columns, 12 cells.
                Assert.True(host.Control.GetUsedRange("Sheet1", ref left, ref top, ref right, ref bottom));
                Assert.Equal(new[] { 1, 1, 3, 4 }, new[] { left, top, right, bottom });
                Assert.Equal(12, host.Control.SelectAll("Sheet1").Count);
                host.Control.ClearSheet("Sheet1");
                Assert.Equal("", host.Control.Read(2, 2, null));
                Assert.Equal("", host.Control.Read(5, 4, null));
            }
        }

        [Fact]
        public void WriteAndReadKeepTheFormatAlignmentAndCellTag()
        {
            using (HostSession host = new HostSession())
            {
                // Write takes the value, a number format, then horizontal and vertical alignment
                // codes. Read with a format argument returns the formatted text and the format;
                // without it, Read returns the raw value.
                Assert.True(host.Control.Write(2, 3, "1234.5", "#,##0.00", 3, 2, null));
                string format = "";
                Assert.Equal("1,234.50", host.Control.Read(2, 3, ref format, null));
                Assert.Equal("#,##0.00", format);
                Assert.Equal("1234.5", host.Control.Read(2, 3, null));
                int hAlign = 0, vAlign = 0;
                host.Control.GetCellAlign(2, 3, ref hAlign, ref vAlign);
                Assert.Equal(new[] { 3, 2 }, new[] { hAlign, vAlign });
                // After SetFormat to "0.0", the formatted text is also 1234.5.
                Assert.True(host.Control.SetFormat(2, 3, "0.0", null));
                Assert.Equal("1234.5", host.Control.Read(2, 3, ref format, null));
                double size = 0;
                string value = "";
                // This call returns the same alignment codes and the raw value; the size it fills
                // is not checked here.
                Assert.True(host.Control.GetCellData_ForCellTag(2, 3, ref size, ref hAlign, ref vAlign, ref value));
                Assert.Equal(new[] { 3, 2 }, new[] { hAlign, vAlign });
                Assert.Equal("1234.5", value);
            }
        }

        [Fact]
        public void SheetNameArgumentKeepsTakesTheActiveOrSelectsTheSheet()
        {
            using (HostSession host = new HostSession())
            {
                // AddSheet leaves Other active. Naming Sheet1 points the control at Sheet1 without
                // changing the active sheet, and null keeps Sheet1, so "named" and "kept" land
                // there. The empty string takes the active sheet, Other, and leaves the control on
                // it. Reading row 3 from Sheet1 is therefore empty, and reading it with an empty
                // string finds "active".
                host.Control.AddSheet("Other");
                host.Control.Write(1, 1, "named", 0, 0, "Sheet1");
                host.Control.Write(2, 1, "kept", 0, 0, null);
                host.Control.Write(3, 1, "active", 0, 0, "");
                Assert.Equal("Other", ExcelControl.MyWorkSheet.Name);
                Assert.Equal("", host.Control.Read(3, 1, "Sheet1"));
                Assert.Equal("named", host.Control.Read(1, 1, null));
                Assert.Equal("kept", host.Control.Read(2, 1, null));
                Assert.Equal("active", host.Control.Read(3, 1, ""));
            }
        }

        [Fact]
        public void ReadFunctionTellsFormulasFromLiterals()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.Write(1, 1, "5", 0, 0, null);
                Assert.True(host.Control.WriteFunction(1, 2, "=RC[-1]*2", null));
                string formula = "none";
                // ReadFunction is false for a literal and for an empty cell, and it leaves the ref
                // argument unchanged.
                Assert.False(host.Control.ReadFunction(1, 1, ref formula, null));
                Assert.Equal("none", formula);
                Assert.False(host.Control.ReadFunction(4, 4, ref formula, null));
                // For a formula, ReadFunction returns the R1C1 text, while Read gives the computed
                // result, 10.
                Assert.True(host.Control.ReadFunction(1, 2, ref formula, null));
                Assert.Equal("=RC[-1]*2", formula);
                Assert.Equal("10", host.Control.Read(1, 2, null));
                // Write accepts formulas too. The two error results read back differently: NA()
                // comes back as a number string, and the failed VALUE call as its #VALUE! text.
                host.Control.Write(2, 1, "=NA()", 0, 0, null);
                host.Control.Write(2, 2, "=VALUE(\"pipe\")", 0, 0, null);
                Assert.Equal("-2146826246", host.Control.Read(2, 1, null));
                Assert.Equal("#VALUE!", host.Control.Read(2, 2, null));
            }
        }

        [Fact]
        public void FontsColoursAndStylesAreSetOnTheRange()
        {
            using (HostSession host = new HostSession())
            {
                // SetFont covers A1:B2, so B2 reads back the same font, size and colour integer.
                host.Control.SetFont(1, 1, 2, 2, "Arial", 14, 0x0000FF);
                string font = "";
                int size = 0, color = 0;
                Assert.True(host.Control.GetFont(2, 2, 2, 2, ref font, ref size, ref color));
                Assert.Equal(new object[] { "Arial", 14, 0x0000FF }, new object[] { font, size, color });
                host.Control.SetFontColor(1, 1, 1, 1, 0xFF0000);
                Assert.True(host.Control.GetFontColor(1, 1, 1, 1, ref color));
                Assert.Equal(0xFF0000, color);
                host.Control.SetCellColor(1, 1, 1, 1, 0x00FF00);
                Assert.True(host.Control.GetCellColor(1, 1, 1, 1, ref color));
                Assert.Equal(0x00FF00, color);
                host.Control.SetBold(1, 1, 1, 1, true);
                host.Control.SetItalic(1, 1, 1, 1, true);
                // Underline code 2 gives the double underline. Bold, italic and underline are read
                // through Cell straight from the sheet.
                host.Control.SetUnderline(1, 1, 1, 1, 2);
                Assert.Equal(true, Cell("A1").Font.Bold);
                Assert.Equal(true, Cell("A1").Font.Italic);
                Assert.Equal(XlUnderlineStyle.xlUnderlineStyleDouble, Cell("A1").Font.Underline);
            }
        }

        [Fact]
        public void BorderMaskPicksTheEdgesAndTheWeightIsMapped()
        {
            using (HostSession host = new HostSession())
            {
                // The mask bits pick the edges: 1 is left and 8 is bottom, so the top, right and
                // inside lines of B2:C3 stay without lines.
                host.Control.SetBorderStyle(2, 2, 3, 3, 1 | 8, (int)ExcelControl.EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_CONTINUOUS, (int)ExcelControl.EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thick, 0x0000FF);
                Borders borders = Cell("B2:C3").Borders;
                Assert.Equal(XlLineStyle.xlContinuous, borders[XlBordersIndex.xlEdgeLeft].LineStyle);
                Assert.Equal(XlBorderWeight.xlThick, borders[XlBordersIndex.xlEdgeBottom].Weight);
                Assert.Equal(0x0000FF, borders[XlBordersIndex.xlEdgeLeft].Color);
                Assert.Equal(XlLineStyle.xlLineStyleNone, borders[XlBordersIndex.xlEdgeTop].LineStyle);
                Assert.Equal(XlLineStyle.xlLineStyleNone, borders[XlBordersIndex.xlEdgeRight].LineStyle);
                Assert.Equal(XlLineStyle.xlLineStyleNone, borders[XlBordersIndex.xlInsideVertical].LineStyle);

                // Bits 16 and 32 pick the inside vertical and horizontal lines of B5:C6 and leave
                // the outer edges alone; Medium maps to xlMedium.
                host.Control.SetBorderStyle(5, 2, 6, 3, 16 | 32, (int)ExcelControl.EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASH, (int)ExcelControl.EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Medium, 0);
                borders = Cell("B5:C6").Borders;
                Assert.Equal(XlLineStyle.xlDash, borders[XlBordersIndex.xlInsideVertical].LineStyle);
                Assert.Equal(XlBorderWeight.xlMedium, borders[XlBordersIndex.xlInsideHorizontal].Weight);
                Assert.Equal(XlLineStyle.xlLineStyleNone, borders[XlBordersIndex.xlEdgeLeft].LineStyle);

                // 63 sets all six bits, so a single cell gets its top edge as well, and Hairline
                // maps to xlHairline.
                host.Control.SetBorderStyle(8, 2, 8, 2, 63, (int)ExcelControl.EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_CONTINUOUS, (int)ExcelControl.EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Hairline, 0);
                Assert.Equal(XlBorderWeight.xlHairline, Cell("B8").Borders[XlBordersIndex.xlEdgeTop].Weight);
            }
        }

        [Fact]
        public void AlignmentCodesOneToThreeAreAppliedAndOthersLeaveIt()
        {
            using (HostSession host = new HostSession())
            {
                // Codes 1 to 3 are applied and read back unchanged in both directions.
                for (int code = 1; code <= 3; code++)
                {
                    host.Control.SetRangeHorizontalAlign(1, 1, 1, 1, code);
                    host.Control.SetRangeVerticalAlign(1, 1, 1, 1, code);
                    Assert.Equal(code, host.Control.GetCellHorizontalAlign(1, 1));
                    Assert.Equal(code, host.Control.GetCellVerticalAlign(1, 1));
                }
                // Codes outside that range, horizontal 4 here and vertical 9 passed through Write,
                // leave the last alignment, 3, in place. A cell that was never aligned reads 0.
                host.Control.SetRangeHorizontalAlign(1, 1, 1, 1, 4);
                host.Control.Write(1, 1, "x", 0, 9, null);
                Assert.Equal(3, host.Control.GetCellHorizontalAlign(1, 1));
                Assert.Equal(3, host.Control.GetCellVerticalAlign(1, 1));
                Assert.Equal(0, host.Control.GetCellHorizontalAlign(2, 2));
            }
        }

        [Fact]
        public void WidthAndHeightAreClampedToExcelsLimits()
        {
            using (HostSession host = new HostSession())
            {
                // Widths above the limit come back as 254 and heights as 409, while in-range
                // values stay as given. Column 2 is read to show that the width reaches the whole
                // column span.
                host.Control.SetCellWidth(1, 1, 1, 2, 300);
                host.Control.SetCellHeight(1, 1, 1, 1, 500);
                Assert.Equal(254, host.Control.GetCellWidth(1, 2, 1, 2));
                Assert.Equal(409, host.Control.GetCellHeight(1, 1, 1, 1));
                host.Control.SetCellWidth(1, 1, 1, 1, 20);
                host.Control.SetCellHeight(1, 1, 1, 1, 30);
                Assert.Equal(20, host.Control.GetCellWidth(1, 1, 1, 1));
                Assert.Equal(30, host.Control.GetCellHeight(1, 1, 1, 1));
            }
        }

        [Fact]
        public void MergeInfoIsZeroBasedAndUnmergeUndoesIt()
        {
            using (HostSession host = new HostSession())
            {
                // MergeCell(2, 2, 3, 4, 2, 1) merges rows 2 to 3 and columns 2 to 4, with the text
                // centred and at the top. HasMergeInfo is also true for a larger range around the
                // merge. From inside the merge, GetMergeInfo returns the 6 merged cells and the
                // zero-based box left 1, top 1, right 3, bottom 2; an unmerged cell returns 0.
                host.Control.MergeCell(2, 2, 3, 4, 2, 1);
                Assert.True(host.Control.HasMergeInfo(2, 2, 3, 4));
                Assert.True(host.Control.HasMergeInfo(1, 1, 3, 4));
                Assert.False(host.Control.HasMergeInfo(1, 1, 1, 1));
                int left = 0, top = 0, right = 0, bottom = 0;
                Assert.Equal(6, host.Control.GetMergeInfo(3, 3, ref left, ref top, ref right, ref bottom));
                Assert.Equal(new[] { 1, 1, 3, 2 }, new[] { left, top, right, bottom });
                Assert.Equal(0, host.Control.GetMergeInfo(1, 1, ref left, ref top, ref right, ref bottom));
                Assert.Equal(XlHAlign.xlHAlignCenter, Cell("B2").HorizontalAlignment);
                Assert.Equal(XlVAlign.xlVAlignTop, Cell("B2").VerticalAlignment);
                host.Control.UnMergeCell(2, 2, 3, 4);
                Assert.False(host.Control.HasMergeInfo(2, 2, 3, 4));

                // The value at F6 extends the used range over both merges before UnMergeAll, and
                // the check then covers A1:F6.
                host.Control.Write(6, 6, "end", 0, 0, null);
                host.Control.MergeCell(1, 1, 1, 2, 0, 0);
                host.Control.MergeCell(5, 5, 6, 6, 0, 0);
                host.Control.UnMergeAll("Sheet1");
                Assert.False(host.Control.HasMergeInfo(1, 1, 6, 6));
            }
        }

        [Fact]
        public void PicturesHeaderFooterAndTableGoIntoTheWorkbook()
        {
            using (HostSession host = new HostSession())
            {
                string picture = Path.Combine(host.Folder, "logo.png");
                using (Bitmap bitmap = new Bitmap(8, 8))
                    bitmap.Save(picture, ImageFormat.Png);
                // Both InsertPicture forms are used, without and with a width and height. Header
                // code 2 lands in the centre section and footer code 3 in the right, as the saved
                // file shows.
                Assert.True(host.Control.InsertPicture(2, 2, picture, null));
                Assert.True(host.Control.InsertPicture(4, 3, 30f, 20f, picture, null));
                Assert.True(host.Control.SetHeader("Pipe list", 2, null));
                Assert.True(host.Control.SetFooter("Page", 3, null));
                host.Control.Write(1, 1, "Name", 0, 0, null);
                host.Control.Write(1, 2, "Size", 0, 0, null);
                host.Control.Write(2, 1, "P-1", 0, 0, null);
                // The table over rows 1 to 2 and columns 1 to 2 is read back from the saved file
                // as A1:B2.
                host.Control.MakeTable(1, 1, 2, 2, true);
                string path = Path.Combine(host.Folder, "out.xlsx");
                ExcelControl.DocumentSave(path);

                using (XLWorkbook saved = new XLWorkbook(path))
                {
                    IXLWorksheet sheet = saved.Worksheet(1);
                    Assert.Equal(2, sheet.Pictures.Count);
                    Assert.Equal("Pipe list", sheet.PageSetup.Header.Center.GetText(XLHFOccurrence.OddPages));
                    Assert.Equal("Page", sheet.PageSetup.Footer.Right.GetText(XLHFOccurrence.OddPages));
                    Assert.Equal("A1:B2", sheet.Tables.Table(0).RangeAddress.ToString());
                }
            }
        }

        [Fact]
        public void SelectedRangeFollowsTheWholeSelection()
        {
            using (HostSession host = new HostSession())
            {
                // Select(3, 2, 7, 4) covers rows 3 to 7 and columns 2 to 4, 15 cells.
                // GetSelectedRange returns it zero-based as left 1, top 2, right 3, bottom 6.
                Range selected = host.Control.Select(3, 2, 7, 4);
                Assert.Equal(15, selected.Count);
                int left = 0, top = 0, right = 0, bottom = 0;
                Assert.True(host.Control.GetSelectedRange(ref left, ref top, ref right, ref bottom));
                Assert.Equal(new[] { 1, 2, 3, 6 }, new[] { left, top, right, bottom });
                Assert.Equal(4, host.Control.GetRange("Sheet1", 1, 1, 2, 2).Count);
                // Row 0 and an unknown sheet both give null instead of a range.
                Assert.Null(host.Control.GetRange("Sheet1", 0, 1, 2, 2));
                Assert.Null(host.Control.GetRange("Missing", 1, 1, 2, 2));
            }
        }
    }
}
