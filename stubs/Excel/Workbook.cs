// Stand-in for Excel's workbooks, sheet collections, defined names and windows, kept by ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal class XlWorkbook : Workbook
    {
        internal readonly ApplicationClass App;
        internal readonly XLWorkbook Book;
        internal readonly XlWindow Window;
        internal readonly XlNames NameList;
        private readonly XlSheets sheets;
        private readonly Dictionary<IXLWorksheet, XlWorksheet> wrappers = new Dictionary<IXLWorksheet, XlWorksheet>();
        private XlWorksheet active;
        private int sheetNumber;

        internal XlWorkbook(ApplicationClass app, XLWorkbook book, string name, string fullName)
        {
            App = app;
            Book = book;
            Name = name;
            FullName = fullName ?? name;
            Window = new XlWindow(this);
            NameList = new XlNames(this);
            sheets = new XlSheets(this);
            sheetNumber = book.Worksheets.Count;
            active = SheetList.FirstOrDefault(s => s.Sheet.TabActive) ?? SheetList.FirstOrDefault();
            Saved = true;
        }

        public string Name { get; private set; }
        public string FullName { get; private set; }
        public bool Saved { get; set; }
        public object ActiveSheet { get { return active; } }
        public Sheets Worksheets { get { return sheets; } }
        public Sheets Sheets { get { return sheets; } }
        public Windows Windows { get { return Window; } }
        public Application Application { get { return App; } }

        public string Comments
        {
            get { return Book.Properties.Comments; }
            set { Book.Properties.Comments = value; Saved = false; }
        }

        internal List<XlWorksheet> SheetList
        {
            get { return Book.Worksheets.OrderBy(s => s.Position).Select(Wrap).ToList(); }
        }

        internal XlWorksheet Wrap(IXLWorksheet sheet)
        {
            XlWorksheet wrapper;
            if (!wrappers.TryGetValue(sheet, out wrapper))
                wrappers[sheet] = wrapper = new XlWorksheet(this, sheet);
            return wrapper;
        }

        /// <summary>
        /// A workbook never saved has no folder: like Excel, Save puts it in the current folder
        /// under its own name.
        /// </summary>
        public void Save()
        {
            SaveTo(FullName == Name ? Path.Combine(Environment.CurrentDirectory, Name + ".xlsx") : FullName);
        }

        /// <summary>
        /// Whatever FileFormat says, the file is written as .xlsx.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            // Only Filename is used; Password, WriteResPassword, ReadOnlyRecommended,
            // CreateBackup, AccessMode and the other arguments are ignored, whereas Excel applies
            // them.
            SaveTo(Path.GetFullPath(Filename.ToString()));
        }

        private void SaveTo(string path)
        {
            if (!App.BeforeSave(this))
                return;
            if (active != null)
                active.Sheet.SetTabActive();
            // ClosedXML reads the stream of its last save again on the next one, so that stream
            // stays open.
            MemoryStream stream = new MemoryStream();
            Book.SaveAs(stream);
            File.WriteAllBytes(path, stream.ToArray());
            FullName = path;
            Name = Path.GetFileName(path);
            Saved = true;
            App.UpdateTitle();
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (!App.BeforeClose(this))
                return;
            // Filename is ignored, and a missing or false SaveChanges closes without saving and
            // without asking. Excel saves under Filename when one is given, and asks the user when
            // SaveChanges is omitted on a changed workbook.
            if (SaveChanges is bool && (bool)SaveChanges)
                Save();
            App.Closed(this);
        }

        public void Activate()
        {
            App.Activate(this);
        }

        internal XlWorksheet AddSheet(int? position)
        {
            string name;
            do
            {
                name = "Sheet" + (++sheetNumber);
            }
            while (Book.Worksheets.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)));
            XlWorksheet sheet = Wrap(position.HasValue ? Book.Worksheets.Add(name, position.Value) : Book.Worksheets.Add(name));
            if (active == null)
                active = sheet;
            Saved = false;
            return sheet;
        }

        internal void Select(XlWorksheet sheet)
        {
            if (sheet == active)
                return;
            XlWorksheet old = active;
            active = sheet;
            App.SheetSwitched(old, sheet);
        }

        /// <summary>
        /// Deleting the active sheet deactivates it, removes it, then activates its neighbour.
        /// </summary>
        internal void Delete(XlWorksheet sheet)
        {
            if (Book.Worksheets.Count == 1)
                throw new InvalidOperationException("A workbook must contain at least one visible worksheet.");
            bool wasActive = sheet == active;
            int index = sheet.Index;
            if (wasActive)
                App.SheetSwitched(sheet, null);
            sheet.Sheet.Delete();
            wrappers.Remove(sheet.Sheet);
            Saved = false;
            if (wasActive)
            {
                List<XlWorksheet> sheets = SheetList;
                active = sheets[Math.Min(index, sheets.Count) - 1];
                App.SheetSwitched(null, active);
            }
        }

        internal XlWorksheet FindSheet(string name)
        {
            return SheetList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class XlSheets : Sheets
    {
        private readonly XlWorkbook book;

        internal XlSheets(XlWorkbook book)
        {
            this.book = book;
        }

        public int Count { get { return book.Book.Worksheets.Count; } }

        public object this[object Index]
        {
            get
            {
                string name = Index as string;
                // A name that matches no sheet gives null here, unlike Excel, which throws.
                return name != null ? book.FindSheet(name) : book.SheetList[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>
        /// The new sheet goes before Before, after After, or else before the active sheet, and
        /// becomes the active one.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            XlWorksheet before = Before as XlWorksheet;
            XlWorksheet after = After as XlWorksheet;
            XlWorksheet active = (XlWorksheet)book.ActiveSheet;
            // Count and Type are ignored, so exactly one worksheet is added, whereas Excel adds
            // Count sheets of the given Type.
            XlWorksheet sheet = book.AddSheet(before != null ? before.Index : after != null ? after.Index + 1 : active.Index);
            book.App.SheetAdded(book, sheet);
            book.Select(sheet);
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return book.SheetList.GetEnumerator();
        }
    }

    internal class XlNames : Names
    {
        private readonly XlWorkbook book;

        internal XlNames(XlWorkbook book)
        {
            this.book = book;
        }

        public int Count { get { return book.Book.NamedRanges.Count(); } }

        public Name Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category, object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            // RefersTo must be a range object here, and only its first area is named; Excel also
            // takes a formula string and applies Visible and the other arguments, which this stub
            // ignores.
            XlRange range = (XlRange)RefersTo;
            book.Saved = false;
            return new XlName(book, book.Book.NamedRanges.Add(Name.ToString(), range.Areas[0].Of(range.Sheet.Sheet)));
        }

        public IEnumerator GetEnumerator()
        {
            return book.Book.NamedRanges.Select(n => new XlName(book, n)).ToList().GetEnumerator();
        }
    }

    internal class XlName : Name
    {
        private readonly XlWorkbook book;
        private readonly IXLNamedRange name;

        internal XlName(XlWorkbook book, IXLNamedRange name)
        {
            this.book = book;
            this.name = name;
        }

        public string Name { get { return name.Name; } }
        public string Value { get { return "=" + name.RefersTo; } }

        public Range RefersToRange
        {
            get
            {
                // A name that is not valid, or that covers no range, gives null here, whereas
                // Excel throws.
                IXLRange range = name.IsValid ? name.Ranges.FirstOrDefault() : null;
                return range == null ? null : new XlRange(book.Wrap(range.Worksheet), new[] { new XlArea(range) });
            }
        }

        public void Delete()
        {
            name.Delete();
            book.Saved = false;
        }
    }

    internal class XlWindow : Window, Windows
    {
        private readonly XlWorkbook book;

        internal XlWindow(XlWorkbook book)
        {
            this.book = book;
            WindowState = XlWindowState.xlMaximized;
        }

        public XlWindowState WindowState { get; set; }

        public object Activate()
        {
            book.Activate();
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return new[] { this }.GetEnumerator();
        }
    }
}
