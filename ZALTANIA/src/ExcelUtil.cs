using System;
using System.Collections;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZALTANIA
{
    /// <summary>
    /// Excel関連ユーティリティクラス
    /// </summary>
    public class ExcelUtil
    {

        #region 定義

        /// <summary>
        /// 枠線種別
        /// </summary>
        public enum EN_XL_LINE_STYLE
        {
            /// <summary>
            /// 線なし
            /// </summary>
            EN_XL_LINE_STYLE_NONE = 0,
            /// <summary>
            /// 2本線
            /// </summary>
            EN_XL_LINE_STYLE_DOUBLE = 1,
            /// <summary>
            /// 破線
            /// </summary>
            EN_XL_LINE_STYLE_DOT = 2,
            /// <summary>
            /// 大きい破線
            /// </summary>
            EN_XL_LINE_STYLE_DASH = 3,
            /// <summary>
            /// 実線
            /// </summary>
            EN_XL_LINE_STYLE_CONTINUOUS = 4,
            /// <summary>
            /// 一点鎖線
            /// </summary>
            EN_XL_LINE_STYLE_DASHDOT = 5,
            /// <summary>
            /// 二点鎖線
            /// </summary>
            EN_XL_LINE_STYLE_DASHDOTDOT = 6,
            /// <summary>
            /// 斜め一点鎖線
            /// </summary>
            EN_XL_LINE_STYLE_SLANT_DASHDOT = 7,
        }

        /// <summary>
        /// 枠線太さ
        /// </summary>
        public enum EN_XL_BORDER_LINE_WEIGHT
        {
            /// <summary>
            /// 普通
            /// </summary>
            EN_XL_BORDER_LINE_WEIGHT_Medium = 0,
            /// <summary>
            /// 細い
            /// </summary>
            EN_XL_BORDER_LINE_WEIGHT_Hairline = 1,
            /// <summary>
            /// 細い
            /// </summary>
            EN_XL_BORDER_LINE_WEIGHT_Thin = 2,
            /// <summary>
            /// 太い
            /// </summary>
            EN_XL_BORDER_LINE_WEIGHT_Thick = 3
        }

        /// <summary>
        /// 左枠線
        /// </summary>
        private const int EXCEL_BORDER_INDEX_LEFT = 1;
        /// <summary>
        /// 上枠線
        /// </summary>
        private const int EXCEL_BORDER_INDEX_TOP = 2;
        /// <summary>
        /// 右枠線
        /// </summary>
        private const int EXCEL_BORDER_INDEX_RIGHT = 4;
        /// <summary>
        /// 下枠線
        /// </summary>
        private const int EXCEL_BORDER_INDEX_BOTTOM = 8;
        /// <summary>
        /// 内縦枠線
        /// </summary>
        private const int EXCEL_BORDER_INDEX_INSIDE_VER = 16;
        /// <summary>
        /// 内横枠線
        /// </summary>
        private const int EXCEL_BORDER_INDEX_INSIDE_HOR = 32;
        /// <summary>
        /// 外枠線すべて
        /// </summary>
        private const int EXCEL_BORDER_INDEX_OUTSIDE_ALL = (EXCEL_BORDER_INDEX_LEFT | EXCEL_BORDER_INDEX_TOP | EXCEL_BORDER_INDEX_RIGHT | EXCEL_BORDER_INDEX_BOTTOM);
        /// <summary>
        /// 内枠線すべて
        /// </summary>
        private const int EXCEL_BORDER_INDEX_INSIDE_ALL = (EXCEL_BORDER_INDEX_INSIDE_VER | EXCEL_BORDER_INDEX_INSIDE_HOR);
        /// <summary>
        /// 枠線すべて
        /// </summary>
        private const int EXCEL_BORDER_INDEX_ALL = (EXCEL_BORDER_INDEX_OUTSIDE_ALL | EXCEL_BORDER_INDEX_INSIDE_ALL);

        /// <summary>
        /// FindWindow matches a window by class name, window title, or both, and returns
        /// IntPtr.Zero when nothing matches.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(
                string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern void SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// The ShowWindow commands: 1 normal, 2 minimized, 3 maximized.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        #endregion
        /// <summary>
        /// インスタンス
        /// </summary>
        public static ExcelUtil MyControl;

        /// <summary>
        /// プライベートコンストラクタ
        /// </summary>
        private ExcelUtil()
        {
            return;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ExcelUtil()
        {
            return;
        }

        /// <summary>
        /// シングルトンで管理
        /// </summary>
        public static ExcelUtil GetInstance()
        {
            // The check is not locked. Two threads calling at once could each create an instance,
            // and only the last one is kept in MyControl.
            if (MyControl == null)
            {
                MyControl = new ExcelUtil();
            }
            return MyControl;
        }

        /// <summary>
        /// 全ブック名
        /// </summary>
        public bool GetAllWorkBookNameAndActiveSheetName(ref ArrayList arWorkBookNames, ref ArrayList arSheetNames)
        {
            // Both lists are cleared before any check, so they hold only what this call reads.
            // On success, index i of one list pairs with index i of the other.
            arWorkBookNames.Clear();
            arSheetNames.Clear();
            try
            {
                bool bExcelProcessExists = false;
                //あるかどうか確認
                foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcesses())
                {
                    // The match is exact and case-sensitive against the process name without
                    // ".exe". Any running process of that name lets the COM attach below be
                    // attempted.
                    if (proc.ProcessName.ToString() == "EXCEL")
                    {
                        bExcelProcessExists = true;
                        break;
                    }
                }
                //あったら
                if (bExcelProcessExists)
                {
                    Excel.Application Xapp = null;
                    try
                    {
                        // GetActiveObject attaches to an instance already registered as running;
                        // it never starts one. If none is registered it throws, and the message
                        // box below reports that to the user.
                        Xapp = (Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");
                        // Showing the application makes workbook windows reachable even when the
                        // instance was started hidden.
                        Xapp.Visible = true;
                        //解析
                        foreach (Excel.Workbook workBook in Xapp.Workbooks)
                        {
                            // The "as" cast yields null when the active sheet is a chart sheet, and
                            // that workbook is then listed with an empty sheet name.
                            Excel.Worksheet sheetWork = workBook.ActiveSheet as Excel.Worksheet;
                            string activeSheetName = sheetWork != null ? sheetWork.Name : "";
                            arWorkBookNames.Add(workBook.Name);
                            arSheetNames.Add(activeSheetName);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                        return false;
                    }
                    finally
                    {
                        // Releases only the Application reference. Workbook, sheet and window
                        // objects obtained in the loop are left to the runtime.
                        if (Xapp != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Xapp);
                    }
                    // Reached only when the attach and the listing succeeded; a failure returns
                    // false from the catch above once the message box is closed.
                    return true;
                }
            }
            catch
            {
                return false;
            }
            // Reached when no matching process was found, so no COM call was made.
            return false;
        }

        public void Minimize()
        {
            try
            {
                bool bExcelProcessExists = false;
                //あるかどうか確認
                foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcesses())
                {
                    if (proc.ProcessName.ToString() == "EXCEL")
                    {
                        bExcelProcessExists = true;
                        break;
                    }
                }
                //あったら
                if (bExcelProcessExists)
                {
                    Excel.Application Xapp = null;
                    try
                    {
                        Xapp = (Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");
                        Xapp.Visible = true;
                        //解析
                        foreach (Excel.Workbook workBook in Xapp.Workbooks)
                        {
                            foreach (Excel.Window window in workBook.Windows)
                            {
                                // Every window of every workbook is minimized, including extra
                                // windows opened on the same workbook.
                                window.WindowState = Excel.XlWindowState.xlMinimized;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                    finally
                    {
                        if (Xapp != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(Xapp);
                    }
                }
            }
            catch
            {
                return;
            }
        }
    }
}
