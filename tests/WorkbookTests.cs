/*
 * Drives the Excel embedding layer end to end. Each test opens a HostSession, which supplies a
 * host frame window, a scratch folder and an event log, then calls ExcelControl and asserts on
 * window handles, workbook contents, host events and registry values. ExcelControl keeps the Excel
 * application, workbook, worksheet and window handle in static fields, so the tests read that
 * shared state directly rather than through the session. Saved files are read back with ClosedXML,
 * apart from Excel, to confirm what actually reached disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using Microsoft.Office.Interop.Excel;
using Utility;
using Xunit;
using ZALTANIA;

namespace Tests
{
    /// <summary>
    /// Starting Excel for the host, embedding a workbook, saving, closing, and the workbook's
    /// state and IPC window.
    /// </summary>
    public class WorkbookTests
    {
        /// <summary>
        /// Key under the current user whose value names are add-in paths; the close test plants a
        /// value here and expects CloseControl to remove it.
        /// </summary>
        private const string AddinManager = "Software\\Microsoft\\Office\\16.0\\Excel\\Add-in Manager";

        [Fact]
        public void CreateExcelStartsExcelWithTheCultureUpperCase()
        {
            // The empty first argument opens no existing workbook; the second is a culture code
            // that ExcelControl is expected to store upper-cased, so "kr" becomes "KR".
            using (HostSession host = new HostSession("", "kr"))
            {
                Assert.NotEqual(0, host.ExcelWindow);
                // ExcelHwnd is an IntPtr, so it is cast to int to compare with the session's
                // window value.
                Assert.Equal(host.ExcelWindow, (int)ExcelControl.ExcelHwnd);
                Assert.Equal("KR", ExcelControl.strCulture);
            }
        }

        [Fact]
        public void LoadDocumentEmbedsExcelInTheHostWindow()
        {
            using (HostSession host = new HostSession())
            {
                IntPtr excel = ExcelControl.ExcelHwnd;
                // Excel's main window must be reparented into the host frame, and then sized to
                // the frame's 800 by 600 client area with an emptied system menu.
                Assert.Equal(host.Frame, HostSession.GetParent(excel));
                Win32API.RECT rect = new Win32API.RECT();
                Win32API.GetWindowRect((int)excel, ref rect);
                Assert.Equal(new[] { 0, 0, 800, 600 }, new[] { rect.left, rect.top, rect.right, rect.bottom });
                Assert.Equal(0, Win32API.GetMenuItemCount(Win32API.GetSystemMenu((int)excel, false)));
                Assert.True(ExcelControl.xl.Visible);
                // Single throws if no add-in or more than one is registered, so this also checks
                // that exactly one add-in is loaded.
                AddIn addIn = ExcelControl.xl.AddIns.Cast<AddIn>().Single();
                Assert.Equal("ZALTANIA64.xll", addIn.Name);
                Assert.True(addIn.Installed);
                Assert.Equal("Sheet1", ExcelControl.MyWorkSheet.Name);
            }
        }

        [Fact]
        public void LoadDocumentOpensAnExistingWorkbookAndFailsForAMissingOne()
        {
            // A fresh GUID folder keeps reruns from finding a model.xlsx left by an earlier run.
            string folder = Path.Combine(Path.GetTempPath(), "norbevia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "model.xlsx");
            // The workbook is written with ClosedXML rather than Excel, so LoadDocument is tested
            // on a file that Excel did not create.
            using (XLWorkbook book = new XLWorkbook())
            {
                book.Worksheets.Add("Pipes").Cell(1, 1).Value = "kept";
                book.SaveAs(path);
            }
            using (HostSession host = new HostSession(path))
            {
                Assert.Equal("kept", host.Control.Read(1, 1, null));
                Assert.Equal(path, host.Control.GetCurrentWorkbookFullFileName());
                Assert.Contains("WorkBookActivate model.xlsx", HostSession.Events);
                // A missing file makes LoadDocument return 0 without disturbing the session
                // already open.
                Assert.Equal(0, ExcelControl.LoadDocument((int)host.Frame, Path.Combine(folder, "missing.xlsx"), 0, false));
            }
        }

        [Fact]
        public void DocumentSaveSavesUnderTheNameGivenThenInPlace()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.Write(1, 1, "first", 0, 0, null);
                // Any write marks the workbook dirty, which IsSaved reports as false.
                Assert.False(host.Control.IsSaved());
                string path = Path.Combine(host.Folder, "a.xlsx");
                ExcelControl.DocumentSave(path);
                Assert.True(host.Control.IsSaved());
                Assert.Equal(path, host.Control.GetCurrentWorkbookFullFileName());
                host.Control.Write(1, 1, "second", 0, 0, null);
                // An empty name saves in place under the path set by the earlier save, so the file
                // on disk now holds "second".
                ExcelControl.DocumentSave("");
                Assert.True(host.Control.IsSaved());
                using (XLWorkbook saved = new XLWorkbook(path))
                    Assert.Equal("second", saved.Worksheet(1).Cell(1, 1).GetString());
            }
        }

        [Fact]
        public void CloseControlClosesTheWorkbookQuitsExcelAndDeletesTheAddinValue()
        {
            // No using block here because CloseControl tears Excel down mid-test; the session is
            // disposed explicitly at the end.
            HostSession host = new HostSession();
            // The application object and window handle are captured before closing, because
            // CloseControl is expected to null the static fields.
            ApplicationClass excel = ExcelControl.xl;
            IntPtr window = ExcelControl.ExcelHwnd;
            string addin = ExcelControl.strProdPath + "\\ZALTANIA64.xll";
            Assert.False(host.Control.IsNeedDisconnect());
            host.Control.Write(1, 1, "unsaved", 0, 0, null);
            using (Microsoft.Win32.RegistryKey manager = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(AddinManager))
                manager.SetValue(addin, "");

            // The workbook has an unsaved write, and the file check below expects it to be saved
            // as Book1.xlsx in the session folder.
            Assert.True(ExcelControl.CloseControl((int)host.Frame, true));

            Assert.Equal(0, excel.Workbooks.Count);
            Win32API.RECT rect = new Win32API.RECT();
            // GetWindowRect fails once the window is destroyed, so false shows that Excel's window
            // is gone.
            Assert.False(Win32API.GetWindowRect((int)window, ref rect));
            Assert.Null(ExcelControl.xl);
            Assert.Null(ExcelControl.MyWorkBook);
            Assert.Null(ExcelControl.MyWorkSheet);
            Assert.Equal(IntPtr.Zero, ExcelControl.ExcelHwnd);
            Assert.True(host.Control.IsNeedDisconnect());
            Assert.True(File.Exists(Path.Combine(host.Folder, "Book1.xlsx")));
            using (Microsoft.Win32.RegistryKey manager = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(AddinManager))
                Assert.Null(manager.GetValue(addin));
            host.Dispose();
        }

        [Fact]
        public void ClosingTheWorkbookInExcelTellsTheHostAndDisconnects()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.Write(1, 1, "kept", 0, 0, null);
                // Closing from Excel's side without saving must still reach the host as a
                // CloseWorkBook event, shut the application and leave the data saved as
                // Book1.xlsx.
                ExcelControl.MyWorkBook.Close(false, Type.Missing, Type.Missing);
                Assert.Contains("CloseWorkBook Book1.xlsx", HostSession.Events);
                Assert.Null(ExcelControl.xl);
                using (XLWorkbook saved = new XLWorkbook(Path.Combine(host.Folder, "Book1.xlsx")))
                    Assert.Equal("kept", saved.Worksheet(1).Cell(1, 1).GetString());
            }
        }

        [Fact]
        public void TheMxlFilePublishesTheIpcWindowForTheExcelThread()
        {
            using (HostSession host = new HostSession())
            {
                Assert.Equal(IPCForm.GetInstance().Handle, host.Control.ReadMXLFile(ExcelControl.ExcelHwnd));
                IntPtr other = IntPtr.Zero;
                // The window is created on a separate thread so that its thread id differs from
                // Excel's and has no published IPC entry.
                Thread thread = new Thread(() => other = HostSession.CreateWindowEx(0, "OTHER", "", 0, 0, 0, 10, 10, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
                thread.Start();
                thread.Join();
                Assert.Equal(IntPtr.Zero, host.Control.ReadMXLFile(other));
                // A null handle also yields IntPtr.Zero rather than an error.
                Assert.Equal(IntPtr.Zero, host.Control.ReadMXLFile(IntPtr.Zero));
                HostSession.DestroyWindow(other);
            }
        }

        [Fact]
        public void GetFileNameMMFNamesTheMappingAfterTheExcelThread()
        {
            using (HostSession host = new HostSession())
            {
                uint process;
                // The mapping names are built from the Excel window's thread id followed by a
                // kind-specific suffix.
                string thread = Win32API.GetWindowThreadProcessId(ExcelControl.ExcelHwnd, out process).ToString();
                string[] names = new string[5];
                // Kinds 1 to 5 map in order to .itag, .otag, .mtag, .ptag and .itxt.
                for (int kind = 1; kind <= 5; kind++)
                    Assert.True(host.Control.GetFileNameMMF(ExcelControl.ExcelHwnd, kind, ref names[kind - 1]));
                Assert.Equal(new[] { ".itag", ".otag", ".mtag", ".ptag", ".itxt" }.Select(e => thread + e), names);
                string unknown = "unset";
                // An unknown kind returns false and leaves the ref argument untouched.
                Assert.False(host.Control.GetFileNameMMF(ExcelControl.ExcelHwnd, 6, ref unknown));
                Assert.Equal("unset", unknown);
            }
        }

        [Fact]
        public void IsMyWorkbookActivatedFollowsTheActiveWorkbook()
        {
            using (HostSession host = new HostSession())
            {
                Assert.True(host.Control.IsMyWorkbookActivated());
                // Adding a workbook makes it the active one, so the control's own workbook is no
                // longer active.
                ExcelControl.xl.Workbooks.Add(Type.Missing);
                Assert.False(host.Control.IsMyWorkbookActivated());
                // SetMyWorkBook activates the control's workbook again.
                host.Control.SetMyWorkBook();
                Assert.True(host.Control.IsMyWorkbookActivated());
            }
        }

        [Fact]
        public void IsInstalledExcelFollowsTheRegistryKey()
        {
            ExcelControl control = ExcelControl.GetInstance();
            // The check follows the Excel.Application ProgID key under ClassesRoot; passing false
            // lets the delete succeed quietly when the key is absent.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("Excel.Application", false);
            Assert.False(control.IsInstalledExcel());
            Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("Excel.Application").Close();
            Assert.True(control.IsInstalledExcel());
            // The key is removed again at the end, so this test leaves it absent.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("Excel.Application", false);
        }
    }
}
