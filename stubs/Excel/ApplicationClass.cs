// Stand-in for the Excel program: one instance per ApplicationClass, with a hidden main window of
// class XLMAIN made through the Windows API stand-in, and its workbooks kept by ClosedXML. It raises
// the application events that Excel raises for the same programmatic actions; there is no user here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        internal static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowText(IntPtr hWnd, string text);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }

    public class ApplicationClass : Application
    {
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_SheetCalculateEventHandler SheetCalculate;
        public event AppEvents_AfterCalculateEventHandler AfterCalculate;
        // Declared and never raised: there is no user, pivot table or sync here.
#pragma warning disable CS0067
        public event AppEvents_WorkbookSyncEventHandler WorkbookSync;
        public event AppEvents_SheetPivotTableUpdateEventHandler SheetPivotTableUpdate;
        public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
#pragma warning restore CS0067
        public event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        private readonly IntPtr hWnd;
        private readonly XlWorkbooks books;
        private readonly XlAddIns addIns;
        private XlWorkbook active;
        private string caption = "Excel";
        private bool visible;

        public ApplicationClass()
        {
            books = new XlWorkbooks(this);
            addIns = new XlAddIns(this);
            ScreenUpdating = true;
            DisplayAlerts = true;
            hWnd = NativeMethods.CreateWindowEx(0, "XLMAIN", caption, 0, 0, 0, 1024, 768, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value ?? ""; UpdateTitle(); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; NativeMethods.ShowWindow(hWnd, value ? 5 : 0); }
        }

        /// <summary>
        /// This stub always reports 16.0, whatever is installed, while Excel reports its own
        /// version. XlAddIn builds its registry key from this value.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public bool ScreenUpdating { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get { return books; } }
        public Workbook ActiveWorkbook { get { return active; } }
        public object ActiveSheet { get { return active == null ? null : active.ActiveSheet; } }
        public object Selection { get { return ActiveWorksheet == null ? null : ActiveWorksheet.Selection; } }
        public Window ActiveWindow { get { return active == null ? null : active.Window; } }
        public Sheets Worksheets { get { return active == null ? null : active.Worksheets; } }
        public Sheets Sheets { get { return Worksheets; } }
        public Names Names { get { return active == null ? null : active.NameList; } }
        public Range Rows { get { return ActiveWorksheet.EntireSheet(XlRange.Mode.Rows); } }
        public Range Columns { get { return ActiveWorksheet.EntireSheet(XlRange.Mode.Columns); } }
        public AddIns AddIns { get { return addIns; } }

        internal XlWorksheet ActiveWorksheet { get { return active == null ? null : active.ActiveSheet as XlWorksheet; } }

        /// <summary>
        /// Neither Union nor Intersect checks that both ranges lie on one sheet; the result takes
        /// the first range's sheet. Excel fails for ranges on different sheets.
        /// </summary>
        public Range Union(Range Arg1, Range Arg2)
        {
            XlRange first = (XlRange)Arg1;
            return new XlRange(first.Sheet, first.Areas.Concat(((XlRange)Arg2).Areas));
        }

        public Range Intersect(Range Arg1, Range Arg2)
        {
            XlRange first = (XlRange)Arg1;
            List<XlArea> common = new List<XlArea>();
            foreach (XlArea a in first.Areas)
                foreach (XlArea b in ((XlRange)Arg2).Areas)
                    if (a.Intersects(b))
                        common.Add(a.Intersection(b));
            return common.Count == 0 ? null : new XlRange(first.Sheet, common);
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            return ActiveWorksheet.get_Range(Cell1, Cell2);
        }

        public void Calculate()
        {
            foreach (XlWorkbook book in books.List.ToList())
            {
                book.Book.RecalculateAllFormulas();
                foreach (XlWorksheet sheet in book.SheetList.ToList())
                    if (sheet.Sheet.CellsUsed(c => c.HasFormula).Any() && SheetCalculate != null)
                        SheetCalculate(sheet);
            }
            if (AfterCalculate != null)
                AfterCalculate();
        }

        /// <summary>
        /// CalculateFull and CalculateFullRebuild do only what Calculate does here. In Excel, the
        /// first forces every formula to recalculate and the second also rebuilds the dependency
        /// chain.
        /// </summary>
        public void CalculateFull()
        {
            Calculate();
        }

        public void CalculateFullRebuild()
        {
            Calculate();
        }

        /// <summary>
        /// No user is here: a range request (type 8) is answered as by a user who presses OK, with
        /// the current selection; any other type gives back the default.
        /// </summary>
        public object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type)
        {
            if (Type is int && (int)Type == 8)
                return Selection;
            return Default;
        }

        /// <summary>
        /// Workbooks are dropped without WorkbookBeforeClose and without any save prompt. Excel
        /// instead closes each open workbook and raises that event as it does.
        /// </summary>
        public void Quit()
        {
            books.List.Clear();
            active = null;
            NativeMethods.DestroyWindow(hWnd);
        }

        internal void Opened(XlWorkbook book, bool isNew)
        {
            books.List.Add(book);
            if (isNew && NewWorkbook != null)
                NewWorkbook(book);
            if (!isNew && WorkbookOpen != null)
                WorkbookOpen(book);
            Activate(book);
        }

        internal void Activate(XlWorkbook book)
        {
            if (book == active)
                return;
            XlWorkbook old = active;
            if (old != null && WorkbookDeactivate != null)
                WorkbookDeactivate(old);
            active = book;
            UpdateTitle();
            if (WorkbookActivate != null)
                WorkbookActivate(book);
        }

        internal bool BeforeSave(XlWorkbook book)
        {
            bool cancel = false;
            if (WorkbookBeforeSave != null)
                WorkbookBeforeSave(book, false, ref cancel);
            return !cancel;
        }

        internal bool BeforeClose(XlWorkbook book)
        {
            bool cancel = false;
            if (WorkbookBeforeClose != null)
                WorkbookBeforeClose(book, ref cancel);
            return !cancel;
        }

        internal void Closed(XlWorkbook book)
        {
            books.List.Remove(book);
            if (active == book)
            {
                active = books.List.LastOrDefault();
                UpdateTitle();
            }
        }

        internal void SheetSwitched(XlWorksheet from, XlWorksheet to)
        {
            if (from != null && SheetDeactivate != null)
                SheetDeactivate(from);
            if (to != null && SheetActivate != null)
                SheetActivate(to);
        }

        internal void SheetAdded(XlWorkbook book, XlWorksheet sheet)
        {
            if (WorkbookNewSheet != null)
                WorkbookNewSheet(book, sheet);
        }

        internal void Changed(XlRange range)
        {
            range.Book.Saved = false;
            if (SheetChange != null)
                SheetChange(range.Sheet, range);
        }

        internal void Selected(XlRange range)
        {
            if (SheetSelectionChange != null)
                SheetSelectionChange(range.Sheet, range);
        }

        internal void UpdateTitle()
        {
            NativeMethods.SetWindowText(hWnd, active == null ? caption : active.Name + " - " + caption);
        }
    }

    internal class XlWorkbooks : Workbooks
    {
        internal readonly List<XlWorkbook> List = new List<XlWorkbook>();
        private readonly ApplicationClass application;
        private int bookNumber;

        internal XlWorkbooks(ApplicationClass application)
        {
            this.application = application;
        }

        public int Count { get { return List.Count; } }

        /// <summary>
        /// Template is ignored and the book always starts with one blank sheet; Excel bases the new
        /// workbook on Template when one is given.
        /// </summary>
        public Workbook Add(object Template)
        {
            XlWorkbook book = new XlWorkbook(application, new ClosedXML.Excel.XLWorkbook(), "Book" + (++bookNumber), null);
            book.AddSheet(null);
            book.Saved = true;
            application.Opened(book, true);
            return book;
        }

        /// <summary>
        /// Only Filename is used; ReadOnly, Password and the other arguments have no effect here,
        /// unlike in Excel.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            string path = System.IO.Path.GetFullPath(Filename);
            XlWorkbook book = new XlWorkbook(application, new ClosedXML.Excel.XLWorkbook(path), System.IO.Path.GetFileName(path), path);
            application.Opened(book, false);
            return book;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    internal class XlAddIns : AddIns
    {
        private readonly List<XlAddIn> list = new List<XlAddIn>();
        private readonly ApplicationClass application;

        internal XlAddIns(ApplicationClass application)
        {
            this.application = application;
        }

        /// <summary>
        /// CopyFile is ignored in this stub.
        /// </summary>
        public AddIn Add(string Filename, object CopyFile)
        {
            XlAddIn addIn = new XlAddIn(Filename, application.Version);
            list.Add(addIn);
            return addIn;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// An add-in is recorded from its path and never loaded. Unchecking it (Installed false) lists
    /// its full path under the Add-in Manager key of the current user, as Excel does, and checking
    /// it again removes that value.
    /// </summary>
    internal class XlAddIn : AddIn
    {
        private readonly string version;
        private bool installed;

        internal XlAddIn(string fullPath, string version)
        {
            int cut = Math.Max(fullPath.LastIndexOf('\\'), fullPath.LastIndexOf('/'));
            Path = cut < 0 ? "" : fullPath.Substring(0, cut);
            Name = fullPath.Substring(cut + 1);
            this.version = version;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }

        public bool Installed
        {
            get { return installed; }
            set
            {
                installed = value;
                string key = "Software\\Microsoft\\Office\\" + version + "\\Excel\\Add-in Manager";
                using (Microsoft.Win32.RegistryKey manager = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    if (value)
                        manager.DeleteValue(Path + "\\" + Name, false);
                    else
                        manager.SetValue(Path + "\\" + Name, "");
                }
            }
        }
    }
}
