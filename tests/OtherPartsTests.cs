/*
 * Checks the parts that run without a HostSession: ExternalExcelControl driving an Excel instance
 * it starts itself, ExcelUtil's listing of running workbooks, and the MSG text table. The external
 * test connects, works through the static externalXl, externalWorkSheet and externalExcelHwnd,
 * then disconnects. In finally it quits that Excel through a local reference, because
 * DisConnectExternalExcel sets the static one to null. Workbook files that the test writes are
 * read back with ClosedXML.
 */
using System;
using System.Collections;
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
    /// ExternalExcelControl, ExcelUtil and MSG.
    /// </summary>
    public class OtherPartsTests
    {
        [Fact]
        public void ExternalExcelIsStartedWrittenReadAndDisconnected()
        {
            ExternalExcelControl external = ExternalExcelControl.GetInstance();
            Assert.True(external.ConnectExternalExcel());
            Application excel = ExternalExcelControl.externalXl;
            try
            {
                Assert.True(excel.Visible);
                Assert.NotEqual(IntPtr.Zero, ExternalExcelControl.externalExcelHwnd);
                // Alignment codes 2 and 1 give A1 centred horizontal and top vertical alignment,
                // and a cell that was never written reads as an empty string.
                Assert.True(external.WriteExternalExcelData(1, 1, "ext", 2, 1, null));
                Assert.Equal("ext", external.ReadExternalExcelData(1, 1));
                Assert.Equal("", external.ReadExternalExcelData(9, 9));
                Range written = ExternalExcelControl.externalWorkSheet.get_Range("A1", Type.Missing);
                Assert.Equal(XlHAlign.xlHAlignCenter, written.HorizontalAlignment);
                Assert.Equal(XlVAlign.xlVAlignTop, written.VerticalAlignment);
                // A sheet name that does not exist still writes to the current sheet instead of
                // failing.
                Assert.True(external.WriteExternalExcelData(1, 4, "kept", 0, 0, "Missing"));
                Assert.Equal("kept", external.ReadExternalExcelData(1, 4));

                // The merge uses the same four numbers that GetRange then reads back as one merged
                // box.
                external.MergeExternalExcelCell(2, 1, 3, 2, 2, 2);
                Assert.Equal(true, external.GetRange(2, 1, 3, 2).MergeCells);
                // Mask 4 draws only the right edge, here double and thick, and the left edge stays
                // without a line.
                external.SetExternalExcelBorderStyle(5, 1, 5, 2, 4, (int)ExternalExcelControl.EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DOUBLE, (int)ExternalExcelControl.EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thick, 0);
                Borders borders = external.GetRange(5, 1, 5, 2).Borders;
                Assert.Equal(XlLineStyle.xlDouble, borders[XlBordersIndex.xlEdgeRight].LineStyle);
                Assert.Equal(XlLineStyle.xlLineStyleNone, borders[XlBordersIndex.xlEdgeLeft].LineStyle);

                // The GUID in the file name keeps runs from sharing a picture or workbook file.
                string picture = Path.Combine(Path.GetTempPath(), "norbevia-external-" + Guid.NewGuid().ToString("N") + ".png");
                using (Bitmap bitmap = new Bitmap(4, 4))
                    bitmap.Save(picture, ImageFormat.Png);
                Assert.True(external.InsertExternalExcelPicture(2, 2, 20f, 20f, picture, ""));
                string saved = Path.ChangeExtension(picture, ".xlsx");
                // The workbook is saved to disk so that ClosedXML can confirm the inserted picture
                // is in the file.
                external.GetMyWorkBook().SaveAs(saved, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlExclusive, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                using (XLWorkbook book = new XLWorkbook(saved))
                    Assert.Single(book.Worksheet(1).Pictures);

                ExternalExcelControl.externalWorkSheet.get_Range("B3", "D7").Select();
                int left = 0, top = 0, right = 0, bottom = 0;
                // Unlike the hosted control's zero-based ranges, B3:D7 comes back one-based:
                // column 2, row 3, column 4, row 7.
                Assert.True(external.GetExternalExcelRange(ref left, ref top, ref right, ref bottom));
                Assert.Equal(new[] { 2, 3, 4, 7 }, new[] { left, top, right, bottom });
                // A chart sheet active at connect leaves no worksheet to write to.
                ExternalExcelControl.externalWorkSheet = null;
                Assert.False(external.WriteExternalExcelData(1, 1, "x", 0, 0, null));

                // After disconnecting, reads give an empty string, and writes and range lookups
                // give false.
                external.DisConnectExternalExcel();
                Assert.Null(ExternalExcelControl.externalXl);
                Assert.Null(external.GetMyWorkBook());
                Assert.Equal("", external.ReadExternalExcelData(1, 1));
                Assert.False(external.WriteExternalExcelData(1, 1, "x", 0, 0, null));
                Assert.False(external.GetExternalExcelRange(ref left, ref top, ref right, ref bottom));
            }
            finally
            {
                excel.Quit();
            }
        }

        [Fact]
        public void ExcelUtilFindsNoRunningExcel()
        {
            // Both lists start with a stale entry to show that a false result still empties them.
            ArrayList books = new ArrayList { "stale" };
            ArrayList sheets = new ArrayList { "stale" };
            Assert.False(ExcelUtil.GetInstance().GetAllWorkBookNameAndActiveSheetName(ref books, ref sheets));
            Assert.Empty(books);
            Assert.Empty(sheets);
        }

        [Fact]
        public void MsgGivesEachCulturesTextTheKeyWhenMissingAndRealLineBreaks()
        {
            MSG messages = MSG.INSTANCE;
            // Korean and US texts are checked for the same keys. The stored line breaks come back
            // as real newline characters, and an unknown key returns the key itself.
            messages.ChangeLanguage(MSG.KR);
            Assert.Equal("Addin {0}을 등록할 수 없습니다.", MSG._LS("ADDIN_REGISTER_FAIL"));
            Assert.Equal("Excel과의 연결에 실패하였습니다.\n대화상자가 떠있기 때문에 연결에 실패했을 수도 있습니다.\n다시 시도하시겠습니까?", MSG._LS("CONNECT_RETRY"));
            messages.ChangeLanguage(MSG.US);
            Assert.Equal("Can't Register {0} Addin.", MSG._LS("ADDIN_REGISTER_FAIL"));
            Assert.Equal("Failed to connect with Excel.\nIt might fail because of Dialog.\nRetry?", MSG._LS("CONNECT_RETRY"));
            Assert.Equal("NO_SUCH_KEY", MSG._LS("NO_SUCH_KEY"));
        }
    }
}
