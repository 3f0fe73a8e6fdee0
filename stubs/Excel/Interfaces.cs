// Stand-in for the Excel interop assembly: the interfaces and event delegates that the control
// calls, with only the members it calls. The classes in this folder implement them over ClosedXML.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_SheetCalculateEventHandler(object Sh);
    public delegate void AppEvents_AfterCalculateEventHandler();
    public delegate void AppEvents_WorkbookSyncEventHandler(Workbook Wb, Microsoft.Office.Core.MsoSyncEventType SyncEventType);
    public delegate void AppEvents_WorkbookNewSheetEventHandler(Workbook Wb, object Sh);
    public delegate void AppEvents_SheetPivotTableUpdateEventHandler(object Sh, PivotTable Target);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);

    /// <summary>
    /// Unlike Excel's Application, which also raises the workbook and sheet events whose delegates
    /// are declared above, this interface declares no events.
    /// </summary>
    public interface Application
    {
        string Caption { get; set; }
        bool Visible { get; set; }
        string Version { get; }
        bool ScreenUpdating { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        object Selection { get; }
        Window ActiveWindow { get; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        Names Names { get; }
        Range Rows { get; }
        Range Columns { get; }
        AddIns AddIns { get; }
        Range Union(Range Arg1, Range Arg2);
        Range Intersect(Range Arg1, Range Arg2);
        Range get_Range(object Cell1, object Cell2);
        void Calculate();
        void CalculateFull();
        void CalculateFullRebuild();
        object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type);
        void Quit();
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook Add(object Template);
        /// <summary>
        /// No parameter in these interfaces is optional, so every argument must be passed. Excel's
        /// interop marks the trailing parameters of methods such as this one optional, so C#
        /// callers can leave them out there.
        /// </summary>
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

    public interface Workbook
    {
        string Name { get; }
        string FullName { get; }
        string Comments { get; set; }
        bool Saved { get; set; }
        object ActiveSheet { get; }
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        Windows Windows { get; }
        Application Application { get; }
        void Save();
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
        void Activate();
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Before, object After, object Count, object Type);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        int Index { get; }
        Range Cells { get; }
        Range UsedRange { get; }
        PageSetup PageSetup { get; }
        Shapes Shapes { get; }
        ListObjects ListObjects { get; }
        Range get_Range(object Cell1, object Cell2);
        object Pictures(object Index);
        void Select(object Replace);
        void Delete();
    }

    public interface Range : IEnumerable
    {
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        object this[object RowIndex, object ColumnIndex] { get; }
        object Value2 { get; set; }
        object Text { get; }
        object FormulaR1C1 { get; set; }
        object NumberFormatLocal { get; set; }
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        object HorizontalAlignment { get; set; }
        object VerticalAlignment { get; set; }
        object ColumnWidth { get; set; }
        object RowHeight { get; set; }
        object Height { get; }
        object Left { get; }
        object Top { get; }
        object MergeCells { get; }
        Range MergeArea { get; }
        string ID { get; set; }
        object Name { get; }
        int Count { get; }
        object CountLarge { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        int Row { get; }
        int Column { get; }
        Worksheet Worksheet { get; }
        Range Dependents { get; }
        Range Precedents { get; }
        object get_Item(object RowIndex, object ColumnIndex);
        string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo);
        void Merge(object Across);
        void UnMerge();
        object Select();
        object Clear();
        object ClearContents();
    }

    public interface Font
    {
        object Name { get; set; }
        object Size { get; set; }
        object Color { get; set; }
        object Bold { get; set; }
        object Italic { get; set; }
        object Underline { get; set; }
    }

    public interface Interior
    {
        object Color { get; set; }
    }

    public interface Borders
    {
        Border this[XlBordersIndex Index] { get; }
    }

    public interface Border
    {
        object LineStyle { get; set; }
        object Weight { get; set; }
        object Color { get; set; }
    }

    public interface Names : IEnumerable
    {
        int Count { get; }
        Name Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category, object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local);
    }

    public interface Name
    {
        string Name { get; }
        string Value { get; }
        Range RefersToRange { get; }
        void Delete();
    }

    public interface AddIns : IEnumerable
    {
        AddIn Add(string Filename, object CopyFile);
    }

    public interface AddIn
    {
        string Name { get; }
        string Path { get; }
        bool Installed { get; set; }
    }

    /// <summary>
    /// Only enumeration is declared here, while Excel's Windows collection also has Count and an
    /// indexer.
    /// </summary>
    public interface Windows : IEnumerable
    {
    }

    public interface Window
    {
        XlWindowState WindowState { get; set; }
        object Activate();
    }

    public interface PageSetup
    {
        string LeftHeader { get; set; }
        string CenterHeader { get; set; }
        string RightHeader { get; set; }
        string LeftFooter { get; set; }
        string CenterFooter { get; set; }
        string RightFooter { get; set; }
    }

    public interface Pictures
    {
        object Insert(string Filename, object Converter);
    }

    public interface Shapes
    {
        object AddPicture(string Filename, Microsoft.Office.Core.MsoTriState LinkToFile, Microsoft.Office.Core.MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height);
    }

    public interface ListObjects
    {
        object Add(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination);
    }

    public interface PivotTable
    {
    }
}
