/*
 * Drives the control end to end from a console. It makes a visible top-level frame, registers
 * console-printing callbacks, creates Excel for that frame and loads the given workbook. It then
 * writes, formats, calculates and reads back cells, with row before column, so (1, 2) is B1. For
 * PTAG it gets a mapping name from the control, creates that shared memory itself, and holds it
 * open while OnPTAG runs and ReadData reads the reply. Exit code 1 means loading gave 0 or closing
 * gave false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using ZALTANIA;

namespace Host
{
    /// <summary>
    /// Plays the CAD host's part: makes the frame window, hands the control its callbacks as
    /// function pointers, embeds Excel, writes and reads cells, answers one PTAG request through
    /// the shared memory it creates, saves and closes. Arguments: [workbook to open] [save path].
    /// </summary>
    internal class Program
    {
        private const int WS_VISIBLE = 0x10000000;

        // The control holds only function pointers, so the delegates behind them are kept here.
        private static readonly List<Delegate> callbacks = new List<Delegate>();

        [DllImport("user32.dll")]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        /// <summary>
        /// Each call adds one entry and the list is never cleared, so every delegate handed out
        /// stays reachable until the process ends.
        /// </summary>
        private static IntPtr Callback<T>(T callback) where T : Delegate
        {
            callbacks.Add(callback);
            return Marshal.GetFunctionPointerForDelegate(callback);
        }

        private static int Main(string[] args)
        {
            // A relative argument such as book.xlsx becomes a full path under the current
            // directory. With no first argument, or an empty one, input stays empty.
            string input = args.Length > 0 && args[0] != "" ? Path.GetFullPath(args[0]) : "";
            // Without a second argument, the workbook is saved as out.xlsx in the current
            // directory.
            string output = Path.GetFullPath(args.Length > 1 ? args[1] : "out.xlsx");
            IntPtr frame = CreateWindowEx(0, "DALVITIX", "DALVITIX", WS_VISIBLE, 0, 0, 1280, 800, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            ExcelControl control = ExcelControl.GetInstance();
            control.SetDALVITIXProgramHwnd(frame);
            // All callbacks are set before CreateExcel and LoadDocument run, so events raised
            // while Excel starts or the workbook loads already reach a callback.
            control.SetWorkBookActivateEventHandler(Callback<ExcelControl.OnWorkBookActivateEventHandlerCS>(name => Console.WriteLine("callback: workbook activated " + name)));
            control.SetWorkBookDeactivateEventHandler(Callback<ExcelControl.OnWorkBookDeactivateEventHandlerCS>(name => Console.WriteLine("callback: workbook deactivated " + name)));
            control.SetWorkSheetActivateEventHandler(Callback<ExcelControl.OnWorkSheetActivateEventHandlerCS>(name => Console.WriteLine("callback: sheet activated " + name)));
            control.SetWorkSheetDeactivateEventHandler(Callback<ExcelControl.OnWorkSheetDeactivateEventHandlerCS>(name => Console.WriteLine("callback: sheet deactivated " + name)));
            control.SetWorkSheetCalculateEventHandler(Callback<ExcelControl.OnWorkSheetCalculateEventHandlerCS>(name => Console.WriteLine("callback: sheet calculated " + name)));
            control.SetWorkbookAfterCalculateCS(Callback<ExcelControl.OnWorkbookAfterCalculateCS>(() => Console.WriteLine("callback: after calculate")));
            control.SetSheetDataUpdated(Callback<ExcelControl.OnSheetDataUpdate>(() => Console.WriteLine("callback: sheet data updated")));
            control.SetCellTagUpdateByNameValue(Callback<ExcelControl.OnUpdateCellTagByNameValueCS>((name, value, update) => Console.WriteLine("callback: named cell " + name + " = " + value)));
            // rows, cols and values are parallel arrays, of which the first size entries are read.
            // Entry i is one changed cell, so a size of 2 prints two lines.
            control.SetWorkSheetChangeValueEventHandler(Callback<ExcelControl.OnWorkSheetChangeValueEventHandlerCS>((sheet, rows, cols, values, size) =>
            {
                for (int i = 0; i < size; i++)
                    Console.WriteLine("callback: value changed " + sheet + " row " + rows[i] + " column " + cols[i] + " = " + values[i]);
            }));
            control.SetCloseWorkBookEventHandler(Callback<ExcelControl.OnCloseWorkBookEventHandlerCS>(name => Console.WriteLine("callback: workbook closed " + name)));
            // This is set as a delegate field, not through Callback, so it needs no entry in
            // callbacks. For PIPE-001 and DN it answers "value of PIPE-001.DN".
            control.m_PTAGEvent = (tag, attribute) => "value of " + tag + "." + attribute;

            int excel = ExcelControl.CreateExcel((int)frame, Environment.CurrentDirectory, "DALVITIX", Environment.CurrentDirectory, "us", true);
            Console.WriteLine("Excel window: " + excel);
            int embedded = ExcelControl.LoadDocument((int)frame, input, 0, false);
            if (embedded == 0)
            {
                // A missing or locked workbook is not opened: there is nothing to write into.
                Console.WriteLine("loaded: False");
                ExcelControl.CloseControl((int)frame, false);
                DestroyWindow(frame);
                return 1;
            }
            Console.WriteLine("loaded: " + (embedded != 0) + ", workbook " + control.GetMyWorkBook().Name);

            control.Write(1, 1, "Length", 1, 2, null);
            // With the number format #,##0.00, the value 1234.5 shows as 1,234.50.
            control.Write(1, 2, "1234.5", "#,##0.00", 3, 2, null);
            // This is an R1C1 reference: in C1, RC[-1] is B1 on the same row. Once calculated, C1
            // holds 2469 if B1 holds the number 1234.5.
            control.WriteFunction(1, 3, "=RC[-1]*2", null);
            control.SetFont(1, 1, 1, 3, "Arial", 12, 0x0000FF);
            control.SetBorderStyle(1, 1, 1, 3, 15, (int)ExcelControl.EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_CONTINUOUS, (int)ExcelControl.EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thin, 0);
            control.MergeCell(2, 1, 2, 3, 2, 2);
            // Calculation runs before the reads so that the value read from C1 reflects its
            // formula.
            control.Calculate();
            string format = "";
            Console.WriteLine("A1 = " + control.Read(1, 1, null));
            Console.WriteLine("B1 = " + control.Read(1, 2, ref format, null) + " (format " + format + ")");
            string formula = "";
            control.ReadFunction(1, 3, ref formula, null);
            Console.WriteLine("C1 = " + control.Read(1, 3, null) + " (formula " + formula + ")");
            int left = 0, top = 0, right = 0, bottom = 0;
            Console.WriteLine("A2 merged cells: " + control.GetMergeInfo(2, 1, ref left, ref top, ref right, ref bottom) + " (" + left + "," + top + ")-(" + right + "," + bottom + ")");

            string mapping = "";
            control.GetFileNameMMF(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_PTAG, ref mapping);
            // CreateNew fails with an IOException if a mapping of that name already exists. The
            // using block keeps the mapping open only until the answer has been read.
            using (MemoryMappedFile shared = MemoryMappedFile.CreateNew(mapping, 4096))
            {
                control.OnPTAG("PIPE-001", "DN");
                string answer;
                control.ReadData(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_PTAG, out answer);
                Console.WriteLine("PTAG answer read from " + mapping + ": " + answer);
            }

            ExcelControl.DocumentSave(output);
            Console.WriteLine("saved: " + File.Exists(output) + " " + output);
            bool closed = ExcelControl.CloseControl((int)frame, false);
            Console.WriteLine("closed: " + closed);
            // The frame is destroyed only after the control is closed, both here and on the early
            // exit above.
            DestroyWindow(frame);
            return closed ? 0 : 1;
        }
    }
}
