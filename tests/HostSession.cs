/*
 * Runs the host side of each test. The static constructor registers the recording callbacks once
 * per process. Each HostSession then gets a fresh temporary folder as the current directory, a
 * frame window, and an Excel view with a document loaded. Dispose closes the control and destroys
 * the window. Events is static and is cleared by every constructor, so only one session should be
 * alive at a time, or a new one wipes the record of the one before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ZALTANIA;

namespace Tests
{
    /// <summary>
    /// Does the CAD host's part for a test: a frame window through the user32 stand-in, the
    /// control's callbacks handed over as function pointers that record what they receive,
    /// CreateExcel and LoadDocument on start, and the static CloseControl at the end.
    /// </summary>
    internal sealed class HostSession : IDisposable
    {
        /// <summary>
        /// Each callback appends one line, a keyword followed by its arguments, so a test can
        /// compare this list with the calls it expects, in order.
        /// </summary>
        internal static readonly List<string> Events = new List<string>();
        // The control keeps only the function pointers, so the delegates are kept alive here.
        private static readonly List<Delegate> callbacks = new List<Delegate>();

        internal readonly IntPtr Frame;
        internal readonly ExcelControl Control;
        internal readonly int ExcelWindow;
        internal readonly string Folder;

        /// <summary>
        /// This runs once, before the first session is made, so the handlers stay registered on the
        /// control GetInstance returns for every later session.
        /// </summary>
        static HostSession()
        {
            ExcelControl control = ExcelControl.GetInstance();
            control.SetWorkBookActivateEventHandler(Pointer<ExcelControl.OnWorkBookActivateEventHandlerCS>(name => Events.Add("WorkBookActivate " + name)));
            control.SetWorkBookDeactivateEventHandler(Pointer<ExcelControl.OnWorkBookDeactivateEventHandlerCS>(name => Events.Add("WorkBookDeactivate " + name)));
            control.SetWorkSheetActivateEventHandler(Pointer<ExcelControl.OnWorkSheetActivateEventHandlerCS>(name => Events.Add("SheetActivate " + name)));
            control.SetWorkSheetDeactivateEventHandler(Pointer<ExcelControl.OnWorkSheetDeactivateEventHandlerCS>(name => Events.Add("SheetDeactivate " + name)));
            control.SetWorkSheetCalculateEventHandler(Pointer<ExcelControl.OnWorkSheetCalculateEventHandlerCS>(name => Events.Add("Calculate " + name)));
            control.SetRemoveWorkSheetEventHandler(Pointer<ExcelControl.OnRemoveWorkSheetEventHandlerCS>(name => Events.Add("RemoveSheet " + name)));
            control.SetRenameWorkSheetEventHandler(Pointer<ExcelControl.OnRenameWorkSheetEventHandlerCS>((oldName, newName) => Events.Add("Rename " + oldName + " " + newName)));
            control.SetNewSheetEventHandler(Pointer<ExcelControl.OnNewSheetEventHandlerCS>((book, sheet) => Events.Add("NewSheet " + book + " " + sheet)));
            control.SetCloseWorkBookEventHandler(Pointer<ExcelControl.OnCloseWorkBookEventHandlerCS>(name => Events.Add("CloseWorkBook " + name)));
            control.SetWorkbookAfterCalculateCS(Pointer<ExcelControl.OnWorkbookAfterCalculateCS>(() => Events.Add("AfterCalculate")));
            control.SetSheetDataUpdated(Pointer<ExcelControl.OnSheetDataUpdate>(() => Events.Add("DataUpdated")));
            control.SetCellTagUpdateByNameValue(Pointer<ExcelControl.OnUpdateCellTagByNameValueCS>((name, value, update) => Events.Add("NameValue " + name + "=" + value + " " + update)));
            // These two callbacks record nothing: the name add or delete callback always answers
            // true, and the recursive check returns the check flag it was given.
            control.SetCellTagNameAddDel(Pointer<ExcelControl.OnCellNameAddDel>((test, added) => true));
            control.SetCheckRecursive(Pointer<ExcelControl.CheckRecursive>((check, entity, database) => check));
            // The before-close callback calls back into OnPTAG only when the flag is true and
            // records its result in brackets, so a test can see what OnPTAG gives while closing.
            control.SetBeforeCloseCalculation(Pointer<ExcelControl.OnBeforeCloseCalculation>(before =>
            {
                if (before)
                    Events.Add("PTAG while closing=[" + ExcelControl.GetInstance().OnPTAG("tag", "attribute") + "]");
            }));
            control.SetWorkSheetSelectChangeEventHandler(Pointer<ExcelControl.OnWorkSheetSelectionChangeEventHandlerCS>((sheet, rows, cols, size) =>
                Events.Add("Selection " + sheet + " " + Cells(rows, cols, null, size))));
            control.SetWorkSheetChangeValueEventHandler(Pointer<ExcelControl.OnWorkSheetChangeValueEventHandlerCS>((sheet, rows, cols, values, size) =>
                Events.Add("Change " + sheet + " " + Cells(rows, cols, values, size))));
            control.SetWorkSheetInsertDeleteRowColumnEventHandler(Pointer<ExcelControl.OnWorkSheetInsertDeleteRowColumnEventAdapterCS>((sheet, row, insert, indexes, size) =>
                Events.Add((insert ? "Insert " : "Delete ") + (row ? "rows " : "columns ") + sheet + " " + string.Join(",", indexes.Take(size)))));
        }

        internal HostSession(string file = "", string culture = "us")
        {
            Events.Clear();
            // The "N" format gives the Guid as 32 hex digits without hyphens, so every session
            // gets a folder of its own.
            Folder = Path.Combine(Path.GetTempPath(), "norbevia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Workbook.Save in the stub puts a never-saved workbook in the current directory, so
            // such files land in this session's folder.
            Environment.CurrentDirectory = Folder;
            Frame = CreateWindowEx(0, "DALVITIX", "DALVITIX", 0x10000000, 100, 50, 800, 600, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            Control = ExcelControl.GetInstance();
            Control.SetDALVITIXProgramHwnd(Frame);
            Control.SetUseChangeSelection(false);
            ExcelWindow = ExcelControl.CreateExcel((int)Frame, Folder, "DALVITIX", Folder, culture, true);
            ExcelControl.LoadDocument((int)Frame, file, 0, false);
        }

        /// <summary>
        /// GetFunctionPointerForDelegate rejects generic delegate types, so each T here is one of
        /// the control's named delegate types.
        /// </summary>
        private static IntPtr Pointer<T>(T callback) where T : Delegate
        {
            callbacks.Add(callback);
            return Marshal.GetFunctionPointerForDelegate(callback);
        }

        private static string Cells(int[] rows, int[] cols, string[] values, int size)
        {
            // values is null for selection events, which then give only row and column pairs. For
            // example, rows {2,3}, cols {1,1}, values {"a","b"} and size 2 give "2,1=a;3,1=b", and
            // with null values they give "2,1;3,1".
            return string.Join(";", Enumerable.Range(0, size).Select(i => rows[i] + "," + cols[i] + (values == null ? "" : "=" + values[i])));
        }

        public void Dispose()
        {
            // CloseControl is called only while xl is set; the frame window is destroyed in either
            // case.
            if (ExcelControl.xl != null)
                ExcelControl.CloseControl((int)Frame, false);
            DestroyWindow(Frame);
        }

        [DllImport("user32.dll")]
        internal static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        internal static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetParent(IntPtr hWnd);
    }
}
