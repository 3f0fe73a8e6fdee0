using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Utility;

namespace ZALTANIA
{
    public partial class ExcelControl
    {
        /// <summary>
        /// Index codes shared by WriteData, ReadData and GetFileNameMMF; GetFileNameMMF maps each
        /// one to one of the suffixes below and rejects any other value, so an index of 0 or 6
        /// makes those calls return false.
        /// </summary>
        public const int DALVITIX_IDX_ITAG    = 1;
        public const int DALVITIX_IDX_OTAG    = 2;
        public const int DALVITIX_IDX_MTAG    = 3;
        public const int DALVITIX_IDX_PTAG    = 4;
        public const int DALVITIX_IDX_ITEXT   = 5;
        /// <summary>
        /// Suffix appended to the Excel UI thread id to name a memory-mapped file; for thread id
        /// 4120 and DALVITIX_IDX_OTAG the name is "4120.otag", and because WriteData and ReadData
        /// only open existing mappings, the other process must already have created one under
        /// exactly that name.
        /// </summary>
        private const string DALVITIX_EXT_ITAG  = ".itag";
        private const string DALVITIX_EXT_OTAG  = ".otag";
        private const string DALVITIX_EXT_MTAG  = ".mtag";
        private const string DALVITIX_EXT_PTAG  = ".ptag";
        private const string DALVITIX_EXT_ITEXT = ".itxt";

        public static int DALVITIX_MSG_NONE  = 0;
        public static int DALVITIX_MSG_PTAG = 1;
        public static int DALVITIX_MSG_OTAG = 2;
        public static int DALVITIX_MSG_ITEXT= 3;

        /// <summary>
        /// Terminator line written after every payload by WriteData; ReadData stops at the first
        /// line equal to it, so a payload line with exactly this text would end the read early, and
        /// whatever the view holds after the marker is never read.
        /// </summary>
        private const string DALVITIX_MMF_EOF   = "#@DALVITIX_MMF_EOF@#";
        /// <summary>
        /// Prefix of the single line CreateMXLFile writes into the .mxl file; ReadMXLFile looks for
        /// a line containing it, deletes the prefix and parses the rest as a window handle.
        /// </summary>
        private const string strIPCHANDLE  = "$ DALVITIX : ";

        /// <summary>
        /// Bit flags for the nType argument of SetBorderStyle, which tests every bit on its own;
        /// nType 9 (1 | 8) styles only the left and bottom edges, and no bit controls the
        /// diagonals.
        /// </summary>
        private const int EXCEL_BORDER_INDEX_LEFT        = 1;
        private const int EXCEL_BORDER_INDEX_TOP         = 2;
        private const int EXCEL_BORDER_INDEX_RIGHT       = 4;
        private const int EXCEL_BORDER_INDEX_BOTTOM      = 8;
        private const int EXCEL_BORDER_INDEX_INSIDE_VER  = 16;
        private const int EXCEL_BORDER_INDEX_INSIDE_HOR  = 32;
        /// <summary>
        /// The composite masks are plain sums of the single flags: 15 = 1 + 2 + 4 + 8 for the outer
        /// edges, 48 = 16 + 32 for the inner lines, and 63 = 15 + 48 for all six.
        /// </summary>
        private const int EXCEL_BORDER_INDEX_OUTSIDE_ALL = 15;
        private const int EXCEL_BORDER_INDEX_INSIDE_ALL  = 48;
        private const int EXCEL_BORDER_INDEX_ALL         = 63;

        /// <summary>
        /// ProgID whose key under HKEY_CLASSES_ROOT IsInstalledExcel looks for; only the presence
        /// of the key is checked.
        /// </summary>
        private const string REGISTRY_EXCEL_KEY = "Excel.Application";
        /***************************[[ CALLBACK Methods ]]**************************/
        #region Callback
        #region Public Member
        #region delegate
        public enum EN_XL_LINE_STYLE
        {
            /// <summary>
            /// Line-style codes received by SetBorderStyle; they are this interface's own
            /// numbering, translated one by one into XlLineStyle there, and a code outside 0 to 7
            /// leaves the border at xlLineStyleNone.
            /// </summary>
            EN_XL_LINE_STYLE_NONE           = 0,
            EN_XL_LINE_STYLE_DOUBLE			= 1,
            EN_XL_LINE_STYLE_DOT            = 2,
            EN_XL_LINE_STYLE_DASH           = 3,
            EN_XL_LINE_STYLE_CONTINUOUS     = 4,
            EN_XL_LINE_STYLE_DASHDOT        = 5,
            EN_XL_LINE_STYLE_DASHDOTDOT     = 6,
            EN_XL_LINE_STYLE_SLANT_DASHDOT  = 7,
        };
        public enum EN_XL_BORDER_LINE_WEIGHT
        {
            /// <summary>
            /// Weight codes for SetBorderStyle; Medium is 0 and is also what SetBorderStyle falls
            /// back to when a code matches none of the four.
            /// </summary>
            EN_XL_BORDER_LINE_WEIGHT_Medium     = 0,
            EN_XL_BORDER_LINE_WEIGHT_Hairline   = 1,
            EN_XL_BORDER_LINE_WEIGHT_Thin       = 2,
            EN_XL_BORDER_LINE_WEIGHT_Thick      = 3,
        };
        /// <summary>
        /// Signatures of the native callbacks: strings travel as UTF-16 pointers (LPWStr), bools
        /// marked U1 as one byte, and int arrays as pointers to pointer-sized elements (SysInt).
        /// Each Set...EventHandler method wraps a raw function pointer in one of these types.
        /// </summary>
        public delegate IntPtr OnNewWorkBookEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string ActiveWorkBookName);
        public delegate void OnCloseWorkBookEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string ActiveWorkBookName);
        public delegate void OnWorkBookActivateEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string ActiveWorkBookName);
        public delegate void OnWorkBookDeactivateEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string DeactiveWorkBookName);
        public delegate void OnWorkSheetActivateEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string ActiveWorkSheetName);
        public delegate void OnWorkSheetDeactivateEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string DeactiveWorkSheetName);
        public delegate void OnWorkSheetCalculateEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkSheetName);
        public delegate void OnRemoveWorkSheetEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkSheetName);
        public delegate void OnRenameWorkSheetEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string oldName, [MarshalAs(UnmanagedType.LPWStr), In] string newName);
        public delegate void OnNewSheetEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkBookName, [MarshalAs(UnmanagedType.LPWStr), In] string newSheetName);
        /// <summary>
        /// Cancel is a plain by-value bool, so OnSheetDoubleClickBefore passes Excel's ref Cancel
        /// in as read and nothing the callee does to it reaches back to Excel.
        /// </summary>
        public delegate void OnWorkSheetDoubleClickBeforeHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkSheetName, [In] Int32 row, [In] Int32 col, [MarshalAs(UnmanagedType.U1), In, Out] bool bCancel);

        /// <summary>
        /// arRows and arCols are parallel arrays of zero-based indices with nSize entries;
        /// OnSheetSelectionChange fills one pair per selected cell.
        /// </summary>
        public delegate void OnWorkSheetSelectionChangeEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkSheetName, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt), In] int[] arRows, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt), In] int[] arCols, [In] int nSize);
        /// <summary>
        /// strValues runs parallel to arRows and arCols; each entry is ReadValidValue of the
        /// changed cell, so error cells carry their displayed text and all others their raw Value2.
        /// </summary>
        public delegate void OnWorkSheetChangeValueEventHandlerCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkSheetName, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt), In] int[] arRows, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt), In] int[] arCols, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr), In] string[] strValues, [In] int nSize);
        /// <summary>
        /// OnSheetChange passes bFullRow as bRowCol and bInserted as bInsert; arRowCols then holds
        /// distinct zero-based row indices when bRowCol is true and zero-based column indices
        /// otherwise.
        /// </summary>
        public delegate void OnWorkSheetInsertDeleteRowColumnEventAdapterCS([MarshalAs(UnmanagedType.LPWStr), In] string WorkSheetName, [MarshalAs(UnmanagedType.U1), In] bool bRowCol, [MarshalAs(UnmanagedType.U1), In] bool bInsert, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.SysInt), In] int[] arRowCols, [In] int nSize);
        public delegate void OnWorkbookAfterCalculateCS();
        public delegate void OnSheetDataUpdate();
        /// <summary>
        /// UpdateFromUDF calls this once per tracked named cell with bUpdate false and, when at
        /// least one was sent, once more with two empty strings and bUpdate true to close the
        /// batch.
        /// </summary>
        public delegate void OnUpdateCellTagByNameValueCS([MarshalAs(UnmanagedType.LPWStr), In] string strName, [MarshalAs(UnmanagedType.LPWStr), In] string strValue, [In] bool bUpdate);
        /// <summary>
        /// UpdateMovedNamedRange calls this with an empty sheet and -1, -1 when a name no longer
        /// resolves, and with the new sheet name and zero-based row and column when a named cell
        /// has moved.
        /// </summary>
        public delegate void OnUpdateCellNameAddress([MarshalAs(UnmanagedType.LPWStr), In] string strName, [MarshalAs(UnmanagedType.LPWStr), In] string strSheet, [In] int nR, [In] int nC);
        /// <summary>
        /// CheckNameChange calls it with bTestNoUpdate false and bAdded true when the name count
        /// grew; only a true result makes it rebuild the address and name maps.
        /// </summary>
        public delegate bool OnCellNameAddDel([In] bool bTestNoUpdate, [In] bool bAdded);
        /// <summary>
        /// CheckRecursiveCell calls it first as (false, handleEnt, handleDb) and then as (true, 0,
        /// 0) after re-entering each ITEXT or OTAG formula; a true result there ends the search as
        /// recursion found.
        /// </summary>
        public delegate bool CheckRecursive([In] bool bCheckRcv, [In] int handleEnt, [In] int handleHb);
        /// <summary>
        /// SaveITextDeps calls it with true just before a full rebuild of all formulas and with
        /// false right after.
        /// </summary>
        public delegate void OnBeforeCloseCalculation([In] bool bBefore);

        /// <summary>
        /// These three delegate types back the public fields m_PTAGEvent, m_OTAGEvent and
        /// m_ITEXTEvent, which callers assign directly instead of through a function pointer;
        /// OnPTAG, OnOTAG and OnITEXT call them and copy each returned string into shared memory.
        /// </summary>
        public delegate string OnPTAGEventCS([MarshalAs(UnmanagedType.LPWStr), In] string Args1, [MarshalAs(UnmanagedType.LPWStr), In] string Args2);
        public delegate string OnOTAGEventCS([MarshalAs(UnmanagedType.LPWStr), In] string Args1, [MarshalAs(UnmanagedType.LPWStr), In] string Args2, [MarshalAs(UnmanagedType.LPWStr), In] string Args3);
        public delegate string OnITEXTEventCS([MarshalAs(UnmanagedType.LPWStr), In] string Args1, [MarshalAs(UnmanagedType.LPWStr), In] string Args2, [MarshalAs(UnmanagedType.LPWStr), In] string Args3);
        #endregion
        /// <summary>
        /// Holds the bRegisterEvent argument of the last CreateExcel call.
        /// </summary>
        bool                                m_bRegisterEvent = true;
        /// <summary>
        /// The one Excel application every method works on; null means there is no session, and
        /// nearly every public method checks it first and then returns early or returns an empty
        /// result.
        /// </summary>
        public static ApplicationClass				        xl                      = null;
        /// <summary>
        /// MyWorkBook is the workbook this control loaded or attached to, and MyWorkSheet the sheet
        /// most methods act on; many methods re-point MyWorkSheet as a side effect, so a later call
        /// without a sheet name works on whatever sheet the previous call chose.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.Workbook			    MyWorkBook			    = null;
        public static Microsoft.Office.Interop.Excel.Worksheet			    MyWorkSheet             = null;
        /// <summary>
        /// Host window handle set by SetDALVITIXProgramHwnd; CreateMXLFile writes nothing while it
        /// is zero, and CheckValidConnectWithExcel brings this window to the foreground.
        /// </summary>
        public static IntPtr                                ParentDALVITIXProgramHwnd    = IntPtr.Zero;
        /// <summary>
        /// Excel's main window, found by the class name "XLMAIN"; its UI thread id names both the
        /// .mxl file and the shared-memory files, so another process can derive those names from
        /// the window handle alone.
        /// </summary>
        public static IntPtr                                ExcelHwnd               = IntPtr.Zero;
        public IPCForm                                      IPCManager;
        /// <summary>
        /// Path given to the last LoadDocument; null or empty means a new blank workbook is created
        /// instead of a file being opened.
        /// </summary>
        public static string				                strfilename             = null;
        /// <summary>
        /// strProdPath is the folder RegisterAddIn loads the add-in file from, and CreateExcel,
        /// LoadDocument and LoadAtVSTO replace a null or empty value with the current directory;
        /// strProdInfo (next) serves as the Excel caption and as the title of every message box.
        /// </summary>
        public static string				                strProdPath             = null;
        public static string				                strProdInfo             = null;
        public static string				                strModelPath            = null;
        /// <summary>
        /// Upper-cased culture code; only "KR" changes anything, switching message texts to Korean.
        /// </summary>
        public static string                                strCulture              = null;
        /// <summary>
        /// Flips on every double-click event, and OnSheetDoubleClickBefore forwards only when it
        /// has just become true, so the first, third and fifth double-clicks reach the callback
        /// while the second and fourth do not.
        /// </summary>
        public static bool                                  bDoubleClicked          = false;
        /// <summary>
        /// True only around the in-place Save in OnBeforeSave, so the BeforeSave event that this
        /// Save raises skips the save-as handling instead of running it again.
        /// </summary>
        public static bool                                  bSaving                 = false;
        /// <summary>
        /// When true, OnAfterCalculate skips the rename, name and UDF checks and only calls the
        /// after-calculate callback; set through SetSimpleAfterCalc.
        /// </summary>
        public static bool                                  bSimpleAfterCalc        = false;
        /// <summary>
        /// Reset to 0 on every selection change and after each insert or delete batch has been
        /// sent; its only other use is the Debug.Assert in OnSheetChange.
        /// </summary>
        public static int                                   m_globalSumRowCol       = 0;
        /// <summary>
        /// Worksheet count taken at the last sheet deactivation or activation; OnWorkSheetActivate
        /// compares it with the new count to notice that a sheet was deleted in between.
        /// </summary>
        private int         SheetCount                  = 0;
        /// <summary>
        /// Name of the sheet deactivated last; it is reported as removed when the next activation
        /// sees fewer sheets.
        /// </summary>
        private string      strRemoveSheetName          = null;
        /// <summary>
        /// Name the active sheet had when it became active; SheetNameChange compares it with a
        /// later reading of the name to detect a rename.
        /// </summary>
        private string      m_ActiveSheetPreviousName   = null;
        /// <summary>
        /// One-based index of the sheet being deactivated; 0 means none is pending.
        /// </summary>
        private int         m_DeactivatedSheetIndex     = 0;
        /// <summary>
        /// Name of the active sheet as last read by SheetNameChange; cleared with the others when
        /// the workbook is deactivated.
        /// </summary>
        private string      m_ActiveSheetName           = null;
        /// <summary>
        /// -1 until CheckNameChange first records xl.Names.Count; afterwards it holds the count
        /// seen at the previous check.
        /// </summary>
        private int         m_nNameCnt                  = -1;
        /// <summary>
        /// One past the last used row and column, taken as UsedRange.Row + Rows.Count and Column +
        /// Columns.Count on selection change or right-click; a used range of A3:C10 gives 3 + 8 =
        /// 11 and 1 + 3 = 4. OnSheetChange compares new values with these to tell inserts from
        /// deletes.
        /// </summary>
        private int         m_usedRowCount              = 0;
        private int         m_usedColumnCount           = 0;
        /// <summary>
        /// Gate for OnSheetSelectionChange; it starts false, so selection changes are ignored until
        /// SetUseChangeSelection(true) is called.
        /// </summary>
        private bool        m_bUseEventCellChanged;
        /// <summary>
        /// Buffer of zero-based indices from whole-row or whole-column changes whose used-range end
        /// did not yet match the expected value; they go out together with the next batch that does
        /// match.
        /// </summary>
        private ArrayList   m_arRowCol                  = new ArrayList();
        /// <summary>
        /// Two-way map between sheet-qualified absolute addresses such as "Sheet1!$B$2" and names
        /// containing "iCAD_"; both dictionaries are cleared, filled and edited together, so every
        /// key of one is a value of the other.
        /// </summary>
        private Dictionary<string, string>          m_mapAddr2Name          = new Dictionary<string, string>();
        private Dictionary<string, string>          m_mapName2Addr          = new Dictionary<string, string>();
        /// <summary>
        /// Sheet-name snapshot for IsSheetChanged; m_bInitSheetNames makes the first call only take
        /// the snapshot.
        /// </summary>
        private ArrayList                           m_arSheetNames          = new ArrayList();
        private bool                                m_bInitSheetNames       = true;
        /// <summary>
        /// Keyboard hook on the Y and Z keys, created once per Excel window in CreateExcel and
        /// removed by UnhookKeyboard, OnQuit or DisconnectExcel.
        /// </summary>
        globalKeyboardHook                          gkh                     = null;

        /// <summary>
        /// Excel's screen rectangle before it is first embedded; LoadDocument fills it only while
        /// right and bottom are still not positive, so later loads keep the first value.
        /// </summary>
        static private Win32API.RECT                oldExcelPos             = new Win32API.RECT();
        /// <summary>
        /// Window Excel is made a child of and sized to fit; ReDrawExcel reads its rectangle.
        /// </summary>
        static private IntPtr                       ParentWnd               = new IntPtr();
        /// <summary>
        /// The bVisiable argument of the last LoadDocument: 0 embeds and shows Excel inside
        /// ParentWnd, while any other value together with a parent keeps Excel hidden.
        /// </summary>
        static private int                          ViewHiddenMode          = 0;
        /// <summary>
        /// Full path of the .mxl file written by CreateMXLFile; the finalizer deletes files of the
        /// same name.
        /// </summary>
        private string                              strMXLFilePath;

        /// <summary>
        /// Addresses registered by SetFuncInfo, each mapped to the last id given for it;
        /// UpdateFromUDF walks the keys after a calculation and then clears the map.
        /// </summary>
        private Dictionary<string, int>     m_mapNamesFuncUpdate    = new Dictionary<string, int>();
        /// <summary>
        /// Last address passed to SetFuncInfo; the next field joins all of them with ", " so they
        /// can be resolved as one multi-area range.
        /// </summary>
        private string                      m_strCurrentFuncAddress = "";
        private string                      m_strSumFuncAddress     = "";
        /// <summary>
        /// Raised while a close runs; IsClosingExcel exposes it, OnPTAG, OnOTAG and OnITEXT return
        /// "" while it is set, and the long loops over cells and names stop early.
        /// </summary>
        private bool                        m_bClosingControl       = false;
        #region to managed
        /// <summary>
        /// Native callbacks, null until the matching Set... call; most handlers test for null
        /// first, so an unset callback simply means that event is not forwarded.
        /// </summary>
        private OnNewWorkBookEventHandlerCS               m_NewWorkBookEventHandler = null;
        private OnCloseWorkBookEventHandlerCS             m_CloseWorkBookEventHandler = null;
        private OnWorkBookActivateEventHandlerCS          m_WorkBookActivateEventHandler = null;
        private OnWorkBookDeactivateEventHandlerCS        m_WorkBookDeactivateEventHandler = null;
        private OnWorkSheetActivateEventHandlerCS         m_WorkSheetActivateEventHandler = null;
        private OnWorkSheetDeactivateEventHandlerCS       m_WorkSheetDeactivateEventHandler = null;
        private OnWorkSheetDoubleClickBeforeHandlerCS     m_WorkSheetDoubleClickBeforeHandler = null;
        private OnWorkSheetCalculateEventHandlerCS        m_WorkSheetCalculateEventHandler = null;
        private OnRemoveWorkSheetEventHandlerCS           m_RemoveWorkSheetEventHandler = null;
        private OnRenameWorkSheetEventHandlerCS           m_RenameWorkSheetEventHandler = null;
        private OnNewSheetEventHandlerCS                  m_NewSheetEventHandler = null;
        private OnWorkSheetSelectionChangeEventHandlerCS  m_WorkSheetSelectionChangeEventHandler = null;
        private OnWorkSheetChangeValueEventHandlerCS      m_WorkSheetChangeValueEventHandler = null;
        private OnWorkSheetInsertDeleteRowColumnEventAdapterCS    m_WorkSheetInsertDeleteRowColumnEventAdapter = null;
        private OnWorkbookAfterCalculateCS                m_WorkbookAfterCalculateCS = null;
        private OnSheetDataUpdate                         m_SheetDataUpdated = null;
        private OnUpdateCellTagByNameValueCS              m_CellTagUpdateByNameValue = null;
        private OnUpdateCellNameAddress                   m_UpdateCellNameAddress = null;
        private OnCellNameAddDel                          m_CellTagNameAddDel = null;
        private CheckRecursive                            m_CheckRecursive = null;
        private OnBeforeCloseCalculation                  m_BeforeCloseCalculation = null;
        /// <summary>
        /// Managed callbacks assigned directly by the host; while one is null, the matching OnPTAG,
        /// OnOTAG or OnITEXT returns an empty string and writes nothing.
        /// </summary>
        public OnPTAGEventCS                               m_PTAGEvent = null;
        public OnOTAGEventCS                               m_OTAGEvent = null;
        public OnITEXTEventCS                              m_ITEXTEvent = null;
        #endregion

        #region CSmartFlagExcelClosing
        /// <summary>
        /// This is a reference-counted guard that sets m_bClosingControl while a close is running,
        /// so long loops elsewhere can stop early through IsClosingExcel. The count is static, so
        /// nested guards share it; every guard stores the control, only the first sets the flag, and
        /// only the finalizer run that brings the count back to zero clears it.
        /// </summary>
        public class CSmartFlagExcelClosing
        {
            private ExcelControl m_excelCtrl;
            static private int m_nRef;
            public CSmartFlagExcelClosing(ExcelControl excelCtrl)
            {
                m_nRef++;
                m_excelCtrl = excelCtrl;
                if (m_nRef > 1)
                    return;
                if (m_excelCtrl != null)
                    m_excelCtrl.m_bClosingControl = true;
            }
            ~CSmartFlagExcelClosing()
            {
                m_nRef--;
                if (m_nRef > 0)
                    return;
                if (m_excelCtrl != null)
                    m_excelCtrl.m_bClosingControl = false;
            }
        }
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// Lazily created singleton; the constructor is private, so GetInstance is the only way to
        /// get the control, and every static entry point acts on this one object.
        /// </summary>
        static public ExcelControl MyControl = null;
        /// <summary>
        /// user32 SetForegroundWindow, used by CheckValidConnectWithExcel to bring Excel or the
        /// host window to the front.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void SetForegroundWindow(IntPtr hWnd);
        
        /// <summary>
        /// Builds empty row-column, sheet-name, UDF and name-address collections; all other state
        /// comes from the field initializers and from CreateExcel or LoadDocument.
        /// </summary>
        private ExcelControl()
        {
            m_arRowCol          = new ArrayList();
            m_arSheetNames      = new ArrayList();
            m_mapNamesFuncUpdate = new Dictionary<string, int>();
            m_mapAddr2Name = new Dictionary<string, string>();
            m_mapName2Addr = new Dictionary<string, string>();
        }
        /// <summary>
        /// The finalizer deletes this instance's .mxl handle file under the per-user NORBEVIA
        /// folder; the files of other instances stay, since they let other components find their
        /// IPC windows.
        /// </summary>
        ~ExcelControl()
        {
            // The folder is the per-user application data folder plus a fixed subfolder, the same
            // place CreateMXLFile writes to and ReadMXLFile reads from.
            string mxlFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            mxlFilePath += "\\NORBEVIA\\";
            if (Directory.Exists(mxlFilePath))
            {
                // The search also walks subfolders and compares file names only, so a file of the
                // same name in a subfolder is deleted too; while strMXLFilePath is null,
                // GetFileName returns null and nothing matches.
                foreach (string strFile in Directory.GetFiles(mxlFilePath, "*.mxl", SearchOption.AllDirectories))
                    if (Path.GetFileName(strFile) == Path.GetFileName(strMXLFilePath))
                        File.Delete(strFile);
            }
        }
        /// <summary>
        /// Creates the control on the first call and returns that same object on every later one.
        /// </summary>
        public static ExcelControl GetInstance()
        {
            if (MyControl == null)
                MyControl = new ExcelControl();
            return MyControl;
        }
        #region Eventhandler set
        /// <summary>
        /// Each setter wraps a native function pointer in a delegate with
        /// Marshal.GetDelegateForFunctionPointer and replaces any earlier callback; a zero pointer
        /// makes that call throw ArgumentNullException, and the Debug.Assert acts only in debug
        /// builds. The native function has to stay valid as long as Excel events can fire.
        /// </summary>
        public void SetNewWorkBookEventHandler(IntPtr pFunc)
        {
            m_NewWorkBookEventHandler = (OnNewWorkBookEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnNewWorkBookEventHandlerCS));
            Debug.Assert(m_NewWorkBookEventHandler != null);
        }
        public void SetCloseWorkBookEventHandler(IntPtr pFunc)
        {
            m_CloseWorkBookEventHandler = (OnCloseWorkBookEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnCloseWorkBookEventHandlerCS));
            Debug.Assert(m_CloseWorkBookEventHandler != null);
        }
        public void SetWorkBookActivateEventHandler(IntPtr pFunc)
        {
            m_WorkBookActivateEventHandler = (OnWorkBookActivateEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkBookActivateEventHandlerCS));
            Debug.Assert(m_WorkBookActivateEventHandler != null);
        }
        public void SetWorkBookDeactivateEventHandler(IntPtr pFunc)
        {
            m_WorkBookDeactivateEventHandler = (OnWorkBookDeactivateEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkBookDeactivateEventHandlerCS));
            Debug.Assert(m_WorkBookDeactivateEventHandler != null);
        }
        public void SetWorkSheetActivateEventHandler(IntPtr pFunc)
        {
            m_WorkSheetActivateEventHandler = (OnWorkSheetActivateEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetActivateEventHandlerCS));
            Debug.Assert(m_WorkSheetActivateEventHandler != null);
        }
        public void SetWorkSheetDeactivateEventHandler(IntPtr pFunc)
        {
            m_WorkSheetDeactivateEventHandler = (OnWorkSheetDeactivateEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetDeactivateEventHandlerCS));
            Debug.Assert(m_WorkSheetDeactivateEventHandler != null);
        }
        public void SetWorkSheetCalculateEventHandler(IntPtr pFunc)
        {
            m_WorkSheetCalculateEventHandler = (OnWorkSheetCalculateEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetCalculateEventHandlerCS));
            Debug.Assert(m_WorkSheetCalculateEventHandler != null);
        }
        public void SetWorkSheetDoubleClickBeforeEventHandler(IntPtr pFunc)
        {
            m_WorkSheetDoubleClickBeforeHandler = (OnWorkSheetDoubleClickBeforeHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetDoubleClickBeforeHandlerCS));
            Debug.Assert(m_WorkSheetDoubleClickBeforeHandler != null);
        }
        public void SetWorkSheetSelectChangeEventHandler(IntPtr pFunc)
        {
            m_WorkSheetSelectionChangeEventHandler = (OnWorkSheetSelectionChangeEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetSelectionChangeEventHandlerCS));
            Debug.Assert(m_WorkSheetSelectionChangeEventHandler != null);
        }
        public void SetWorkSheetChangeValueEventHandler(IntPtr pFunc)
        {
            m_WorkSheetChangeValueEventHandler = (OnWorkSheetChangeValueEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetChangeValueEventHandlerCS));
            Debug.Assert(m_WorkSheetChangeValueEventHandler != null);
        }
        public void SetWorkSheetInsertDeleteRowColumnEventHandler(IntPtr pFunc)
        {
            m_WorkSheetInsertDeleteRowColumnEventAdapter = (OnWorkSheetInsertDeleteRowColumnEventAdapterCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkSheetInsertDeleteRowColumnEventAdapterCS));
            Debug.Assert(m_WorkSheetInsertDeleteRowColumnEventAdapter != null);
        }
        public void SetWorkbookAfterCalculateCS(IntPtr pFunc)
        {
            m_WorkbookAfterCalculateCS = (OnWorkbookAfterCalculateCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnWorkbookAfterCalculateCS));
            Debug.Assert(m_WorkbookAfterCalculateCS != null);
        }
        public void SetSheetDataUpdated(IntPtr pFunc)
        {
            m_SheetDataUpdated = (OnSheetDataUpdate)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnSheetDataUpdate));
            Debug.Assert(m_SheetDataUpdated != null);
        }
        public void SetRemoveWorkSheetEventHandler(IntPtr pFunc)
        {
            m_RemoveWorkSheetEventHandler = (OnRemoveWorkSheetEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnRemoveWorkSheetEventHandlerCS));
            Debug.Assert(m_RemoveWorkSheetEventHandler != null);
        }
        public void SetRenameWorkSheetEventHandler(IntPtr pFunc)
        {
            m_RenameWorkSheetEventHandler = (OnRenameWorkSheetEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnRenameWorkSheetEventHandlerCS));
            Debug.Assert(m_RenameWorkSheetEventHandler != null);
        }
        public void SetNewSheetEventHandler(IntPtr pFunc)
        {
            m_NewSheetEventHandler = (OnNewSheetEventHandlerCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnNewSheetEventHandlerCS));
            Debug.Assert(m_NewSheetEventHandler != null);
        }
        public void SetCellTagUpdateByNameValue(IntPtr pFunc)
        {
            m_CellTagUpdateByNameValue = (OnUpdateCellTagByNameValueCS)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnUpdateCellTagByNameValueCS));
            Debug.Assert(m_CellTagUpdateByNameValue != null);
        }
        public void SetUpdateCellNameAddress(IntPtr pFunc)
        {
            m_UpdateCellNameAddress = (OnUpdateCellNameAddress)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnUpdateCellNameAddress));
            Debug.Assert(m_UpdateCellNameAddress != null);
        }
        public void SetCellTagNameAddDel(IntPtr pFunc)
        {
            m_CellTagNameAddDel = (OnCellNameAddDel)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnCellNameAddDel));
            Debug.Assert(m_CellTagNameAddDel != null);
        }
        public void SetCheckRecursive(IntPtr pFunc)
        {
            m_CheckRecursive = (CheckRecursive)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(CheckRecursive));
            Debug.Assert(m_CheckRecursive != null);
        }
        public void SetBeforeCloseCalculation(IntPtr pFunc)
        {
            m_BeforeCloseCalculation = (OnBeforeCloseCalculation)Marshal.GetDelegateForFunctionPointer(pFunc, typeof(OnBeforeCloseCalculation));
            Debug.Assert(m_BeforeCloseCalculation != null);
        }
        #endregion
        #region Eventhandler
        /// <summary>
        /// Runs when Excel is about to close a workbook. The steps go in this order: save, rebuild
        /// ITEXT dependencies, drop the keyboard hook, uninstall the add-in, notify the native
        /// side, close the control, then release Excel and delete the add-in's registry value.
        /// </summary>
        private void OnClose(Microsoft.Office.Interop.Excel.Workbook wb, ref bool cancel) 
        {
            // The guard raises m_bClosingControl for the rest of the close so that UpdateFromUDF,
            // ResetNameMap, OnSheetChange and the tag callbacks stop early; the flag drops again
            // only when the guard is finalized, which the forced collections in DisconnectExcel
            // can bring about.
            CSmartFlagExcelClosing smartFlag = new CSmartFlagExcelClosing(ExcelControl.GetInstance());

            String strDel = "";
            String strVer = "";
            // Closing any other workbook leaves this control alone; IsMyWorkbookActivated compares
            // the active workbook's name with MyWorkBook's, ignoring case.
            if (false == GetInstance().IsMyWorkbookActivated())
                return;
            
            try
            {

                // An empty file name makes DocumentSave_Managed call Save in place, so the
                // workbook is written before anything is torn down.
                GetInstance().DocumentSave_Managed("");
				GetInstance().SaveITextDeps();
            	GetInstance().UnhookKeyboard();
                // DisableAddin returns the add-in's full path, and Version is read now, because
                // DeleteAddinIn needs both after DisconnectExcel has released xl.
                strDel = DisableAddin(false);
                strVer = ExcelControl.xl.Version;
                // The native side receives the workbook name before CloseControl runs.
                if (m_CloseWorkBookEventHandler != null)
                {
                    m_CloseWorkBookEventHandler(wb.Name.ToString());
                }

                GetInstance().CloseControl(false);
            }
            catch (Exception ) { }
            // These two run even when a step in the try block threw; DeleteAddinIn returns false
            // without touching the registry while strDel or strVer is still empty.
            GetInstance().DisconnectExcel();
            DeleteAddinIn(strDel, strVer);
        }
        private void OnOpenWorkBook(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            OnNewWorkBook(wb);
        }
        private void OnNewWorkBook(Microsoft.Office.Interop.Excel.Workbook wb)
        {
        }
        /// <summary>
        /// When the user picks Save As on the loaded workbook, warns that the saved copy will be
        /// disconnected, saves the original in place first, and leaves Cancel untouched so Excel's
        /// own Save As still continues afterwards.
        /// </summary>
        private void OnBeforeSave(Microsoft.Office.Interop.Excel.Workbook wb, bool SaveAsUI, ref bool Cancel)
        {
            try
            {
                // bSaving is true only during the nested Save below, so the BeforeSave event
                // raised by that Save skips this block.
                if (ExcelControl.MyWorkBook != null && bSaving == false)
                {
                    // Only a Save As request for a workbook with a non-empty name and full name
                    // gets the warning; plain saves pass straight through.
                    if (SaveAsUI == true && ExcelControl.MyWorkBook.FullName != null &&
                        ExcelControl.MyWorkBook.Name != null &&
                        ExcelControl.MyWorkBook.FullName.Length > 0 &&
                        ExcelControl.MyWorkBook.Name.Length > 0)
                    {
                        string strMessage = "It will be disconnected with norbevia CAD after saveas";
                        // For culture "KR" the same warning is shown in Korean; the box is owned
                        // by the Excel window and titled with strProdInfo.
                        if (strCulture == "KR")
                            strMessage = "다른 이름으로 저장된 엑셀파일은 정보캐드와의 연동이 해제됩니다.";
                        System.Windows.Forms.MessageBox.Show(
                                            new WindowWrapper(ExcelHwnd), 
                                            strMessage,
                                            strProdInfo,
                                            System.Windows.Forms.MessageBoxButtons.OK,
                                            System.Windows.Forms.MessageBoxIcon.Exclamation);
                        // FullName equals Name for a workbook never saved to disk, so there is no
                        // file to save in place and the method stops after the warning.
                        if (ExcelControl.MyWorkBook.FullName == ExcelControl.MyWorkBook.Name)
                            return;

                        bSaving = true;
                        ExcelControl.MyWorkBook.Save();
                        bSaving = false;
                        return;
                        
                    }
                    
                }
            }
            catch (Exception e)
            {
                // Any COM failure while reading names or saving is shown to the user and does not
                // cancel the save.
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        /// <summary>
        /// Handles Excel quitting: removes the keyboard hook, asks Excel to quit and clears the
        /// application, workbook and window handles, while MyWorkSheet keeps its value. Exceptions
        /// are caught and dropped.
        /// </summary>
        private void OnQuit()
        {
            try
            {
                if (gkh != null)
                {
                    gkh.unhook();
                    gkh = null;
                }
                ExcelControl.xl.Quit();
                ExcelControl.xl = null;
                ExcelControl.MyWorkBook = null;
                ExcelControl.ExcelHwnd = IntPtr.Zero;
                ExcelControl.ParentWnd = IntPtr.Zero;
                ExcelControl.ParentDALVITIXProgramHwnd = IntPtr.Zero;
            }
            catch (Exception err)
            {
                err.Message.ToString();
            }
        }
        /// <summary>
        /// Records the active sheet's name as the rename baseline before notifying, so later
        /// SheetNameChange checks compare against the name at activation; without an activate
        /// callback nothing at all happens here.
        /// </summary>
        private void OnWorkBookActivate(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            if (m_WorkBookActivateEventHandler != null)
            {
                Worksheet ws = wb.ActiveSheet as Worksheet;
                if (ws != null)
                {
                    m_ActiveSheetPreviousName = ws.Name;
                }
                string wbName = wb.Name.ToString();
                m_WorkBookActivateEventHandler(wbName);
            }
        }
        /// <summary>
        /// After notifying, runs the workbook-deactivate rename check (SheetNameChange(2)) and
        /// clears the baseline, index and name so the next activation starts fresh; like
        /// activation, it is skipped entirely without a callback.
        /// </summary>
        private void OnWorkBookDeactivate(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            if (m_WorkBookDeactivateEventHandler != null)
            {
                string cFilename = wb.Name.ToString();
                m_WorkBookDeactivateEventHandler(cFilename);
                Worksheet ws = wb.ActiveSheet as Worksheet;
                if (ws != null)
                {
                    m_DeactivatedSheetIndex = ws.Index;
                    SheetNameChange(2);
                    m_ActiveSheetPreviousName = null;
                    m_DeactivatedSheetIndex = 0;
                    m_ActiveSheetName = null;
                }
            }
        }
        /// <summary>
        /// Brings the loaded workbook to the front inside Excel; does nothing when none is loaded.
        /// </summary>
        public void SetMyWorkBook()
        {
            if (ExcelControl.MyWorkBook == null)
                return;

            ExcelControl.MyWorkBook.Activate();
        }
        public Microsoft.Office.Interop.Excel.Workbook GetMyWorkBook()
        {
            return ExcelControl.MyWorkBook;
        }
        /// <summary>
        /// Chart sheets are ignored because the Worksheet cast gives null. While a workbook is
        /// loaded, a smaller worksheet count than at the last deactivation is reported as removal
        /// of the sheet left then: a count of 3 when "Sheet2" was deactivated and 2 now calls the
        /// remove callback with "Sheet2".
        /// </summary>
        private void OnWorkSheetActivate( object sheet )
        {
            Worksheet ws = sheet as Worksheet;
            if (ws == null)
                return;
            if (true == IsValidateWorkSheet())
            {
                ExcelControl.MyWorkSheet = ws;
                int nOldSheetCount = SheetCount;
                // SheetCount starts at 0, so the very first activation never reports a removal.
                SheetCount = ExcelControl.xl.ActiveWorkbook.Worksheets.Count;
                if (nOldSheetCount > SheetCount && m_RemoveWorkSheetEventHandler != null)
                {
                    m_RemoveWorkSheetEventHandler(strRemoveSheetName);
                }
                // The newly active sheet's name then becomes the rename baseline.
                SheetNameChange(1);
            }
            
            // The activate callback fires for every worksheet, even when IsValidateWorkSheet
            // failed above.
            if (m_WorkSheetActivateEventHandler != null)
            {
                string csName = ws.Name.ToString();
                m_WorkSheetActivateEventHandler(csName);
            }
        }
        /// <summary>
        /// Stores the worksheet count, name and index of the sheet being left, so the following
        /// activation can detect its deletion and SheetNameChange(0) can detect a rename made while
        /// it was active.
        /// </summary>
        private void OnWorkSheetDeactivate( object sheet )
        {
            Worksheet ws = sheet as Worksheet;
            if (ws == null)
                return;
            if (true == IsValidateWorkSheet())
            {
                SheetCount = ExcelControl.xl.ActiveWorkbook.Worksheets.Count;
                strRemoveSheetName = ws.Name;
                m_DeactivatedSheetIndex = ws.Index;
                SheetNameChange(0);
            }
            
            if (m_WorkSheetDeactivateEventHandler != null)
            {
                string csName = ws.Name.ToString();
                m_WorkSheetDeactivateEventHandler(csName);
            }
        }
        /// <summary>
        /// Detects sheet renames for three kinds of caller: 0 on sheet deactivation, 1 on
        /// activation, 2 on workbook deactivation, calculation and selection change. A rename is
        /// found by comparing the baseline m_ActiveSheetPreviousName with a name read later.
        /// </summary>
        private void SheetNameChange(int caller)
        {
            if (false == IsValidateWorkSheet())
                return;

            Workbook wb = ExcelControl.xl.ActiveWorkbook;
            Worksheet ws = ExcelControl.xl.ActiveWorkbook.ActiveSheet as Worksheet;
            switch (caller)
            {
                case 0: //when sheet deactivated 
                    // When the active sheet still has the deactivated index, the deactivation did
                    // not come from switching sheets and nothing is compared; leaving sheet 2 for
                    // sheet 3 looks up sheet 2 by index and compares its current name with the
                    // baseline.
                    if (m_DeactivatedSheetIndex != ws.Index) // deactivation can be occurred by activation of another sheet
                    {
                        Worksheet deactivated_ws = wb.Worksheets[m_DeactivatedSheetIndex] as Worksheet;
                        if (deactivated_ws.Name != m_ActiveSheetPreviousName) //if sheet name is changed 
                        {
                            SheetNameChanged(m_ActiveSheetPreviousName, deactivated_ws.Name);
                            // The baseline then moves on to the name of the sheet now active.
                            m_ActiveSheetPreviousName = ws.Name;
                        }
                    }
                    break;
                case 1: //when sheet activated 
                    m_ActiveSheetPreviousName = ws.Name;
                    m_ActiveSheetName = ws.Name;
                    break;
                case 2: //when workbook deactivated 
                    // Compares the active sheet's current name with the baseline; "Old" now read
                    // as "New" reports ("Old", "New") and makes "New" the baseline, so each rename
                    // is reported once.
                    m_ActiveSheetName = ws.Name;
                    if (m_ActiveSheetName != m_ActiveSheetPreviousName) //if sheet name is changed 
                    {
                        SheetNameChanged(m_ActiveSheetPreviousName, m_ActiveSheetName);
                        m_ActiveSheetPreviousName = m_ActiveSheetName;
                    }
                    break;

            }
        }
        /// <summary>
        /// Forwards a detected rename to the native side when a callback is set.
        /// </summary>
        private void SheetNameChanged(string oldName, string newName)
        {
            if (m_RenameWorkSheetEventHandler != null)
            {
                m_RenameWorkSheetEventHandler(oldName, newName);
            }
        }
        /// <summary>
        /// After Excel finishes a calculation: unless bSimpleAfterCalc is set, checks for a rename,
        /// for added or removed names and pushes UDF cell values, all before the after-calculate
        /// callback so the native side sees the updated state.
        /// </summary>
        private void OnAfterCalculate()
        {
            if( false == IsValidateWorkSheet() )
                return;
            if (bSimpleAfterCalc == true)
            {
                if (m_WorkbookAfterCalculateCS != null)
                    m_WorkbookAfterCalculateCS();

                return;
            }

            SheetNameChange(2);
            CheckNameChange();
            UpdateFromUDF();
            if (m_WorkbookAfterCalculateCS != null)
            {
                m_WorkbookAfterCalculateCS();
            }
        }
        private void OnWorkbookSyncEvent(Microsoft.Office.Interop.Excel.Workbook Wb, Microsoft.Office.Core.MsoSyncEventType SyncEventType)
        {
        }
        /// <summary>
        /// The hook only watches Y and Z; both handlers leave Handled false so those keys still
        /// reach Excel.
        /// </summary>
        private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int hWnd = (int)ExcelHwnd;
            
            Keys key = System.Windows.Forms.Control.ModifierKeys;
            e.Handled = false;
        }
        private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int hWnd = (int)ExcelHwnd;
            Keys key = System.Windows.Forms.Control.ModifierKeys;
            e.Handled = false;
        }
        /// <summary>
        /// Reports a new worksheet together with its workbook name; new chart sheets are not
        /// reported.
        /// </summary>
        private void OnNewSheet(Microsoft.Office.Interop.Excel.Workbook Wb, object Sh)
        {
            Worksheet ws = Sh as Worksheet;
            if (m_NewSheetEventHandler != null && ws != null)
            {
                m_NewSheetEventHandler(Wb.Name, ws.Name);
            }
        }
        private void OnSheetPivotTableUpdate(object Sh, Microsoft.Office.Interop.Excel.PivotTable Target)
        {
        }
        /// <summary>
        /// Handles value changes in Excel. Ordinary edits go to the change-value callback with
        /// every changed cell; a change spanning whole rows or whole columns is treated as an
        /// insert or delete and goes to the insert-delete callback; anything neither of those
        /// reported ends in the generic sheet-data callback.
        /// </summary>
        private void OnSheetChange(object Sh, Microsoft.Office.Interop.Excel.Range Target)
        {
            // Stays true until a specific callback has reported the change; every early exit and
            // the end of the method call m_SheetDataUpdated only while it is still true.
            bool bDataUpdated = true;
            Worksheet ws = Sh as Worksheet;
            // A Target of at least 17179869184 cells skips all per-cell work and only calls the
            // generic callback; when that callback is unset, the method carries on with the checks
            // below.
            if ((long)Target.Cells.CountLarge >= 17179869184 && m_SheetDataUpdated != null)
            {
                m_SheetDataUpdated();
                return;
            }

            // With screen updating off, no change is analysed and only the generic callback at the
            // end runs.
            if (ExcelControl.xl.ScreenUpdating)
            {
                if (ws != null)
                {
                    // nChangeRow and nChangeCol are the sheet's total row and column counts, so
                    // bFullRow means Target spans every column and bFullCol means it spans every
                    // row.
                    ulong nChangeCell = (ulong)Target.Cells.Count;
                    ulong nChangeRow = (ulong)ExcelControl.xl.Rows.Count;
                    ulong nChangeCol = (ulong)ExcelControl.xl.Columns.Count;
                    long nRows = Target.Cells.Rows.Count;
                    bool bFullRow = Target.Cells.Columns.Count == (long)nChangeCol;
                    bool bFullCol = nRows == (long)nChangeRow;

                    // A change counts as insert or delete only when it covers whole rows or whole
                    // columns; with R rows per sheet, two whole columns hold 2R cells and 2R % R
                    // == 0, so they go to the insert-delete branch, while a block such as A1:C3
                    // sets neither flag and takes the per-cell branch.
                    if (!((bFullCol && nChangeCell % nChangeRow == 0) ||
                        (bFullRow && nChangeCell % nChangeCol == 0)))
                    {
                        // Both callbacks must be set; otherwise the edit is reported only through
                        // the generic callback.
                        if (m_WorkSheetChangeValueEventHandler != null && m_CellTagUpdateByNameValue != null)
                        {
                            Range rangeChanged = Target;
                            if (rangeChanged == null)
                            {
                                if (bDataUpdated && m_SheetDataUpdated != null)
                                    m_SheetDataUpdated();
                                return;
                            }

                            // The three arrays are parallel and sized to the changed cell count,
                            // filled in Excel's cell order.
                            int[] arRows = new int[rangeChanged.Cells.Count];
                            int[] arCols = new int[rangeChanged.Cells.Count];
                            string[] arValues = new string[rangeChanged.Cells.Count];
                            int n = 0;
                            bool bUpdated = false;
                            foreach (Range cell in rangeChanged.Cells)
                            {
                                // Returning here during a close skips every callback, the generic
                                // one included.
                                if (IsClosingExcel() == true)
                                    return;
                                #region Named Range update
                                // Positions go out zero-based, so cell B3 becomes row 2, column 1.
                                arRows[n] = cell.Row - 1;
                                arCols[n] = cell.Column - 1;
                                string strValue = ReadValidValue(cell);
                                arValues[n] = strValue;

                                // An edited cell carrying a tracked name may have moved;
                                // UpdateMovedNamedRange re-resolves the name and reports any new
                                // address.
                                if (m_mapAddr2Name.Count > 0)
                                {
                                    string strCellAddr = GetCellAddress(cell);
                                    if (strCellAddr.Length > 0 && m_mapAddr2Name.ContainsKey(strCellAddr))
                                    {
                                        // UpdateMovedNamedRange may remap m_mapAddr2Name while this
                                        // loop is running, so it is called only after the cell's
                                        // value and address have been captured.
                                        UpdateMovedNamedRange(strCellAddr, ref bUpdated);
                                        bUpdated = true;
                                    }
                                }
                                #endregion

                                ++n;
                            }
                            // All changed cells go out in one call, and the generic callback is
                            // then suppressed.
                            m_WorkSheetChangeValueEventHandler(ws.Name.ToString(), arRows, arCols, arValues, rangeChanged.Cells.Count);
                            bDataUpdated = false;
                        }
                    }
                    else
                    {
                        // Whole-row or whole-column change: decide between insert and delete by
                        // comparing the used range's end with the value recorded on the last
                        // selection change or right-click, then report the affected indices.
                        if (m_WorkSheetInsertDeleteRowColumnEventAdapter != null)
                        {
                            bool bInserted = false;
                            int nRowColCnt = 0;
                            Range rangeUsed = ws.UsedRange;
                            if (bFullRow)
                            {
                                // Rows grew when the recorded end (one past the last used row) is
                                // smaller than the current one: recorded 11 and a used range of
                                // A3:C12 now (3 + 10 = 13) counts as an insert.
                                bInserted = m_usedRowCount < ws.UsedRange.Row + ws.UsedRange.Rows.Count;
                                // When data starts below row 1, the cells from A1 to the first
                                // used row are joined to the used range so changes above the data
                                // still intersect it; a used range starting at row 3 adds A1:A3.
                                if (ws.UsedRange.Row > 1)
                                {
                                    string first = (ws.Cells[1, 1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    string last = (ws.Cells[ws.UsedRange.Row, 1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    Range rangeBefore = ws.get_Range(first, last);
                                    rangeUsed = ExcelControl.xl.Union(rangeBefore, ws.UsedRange);
                                    if (rangeUsed == null)
                                    {
                                        if (bDataUpdated && m_SheetDataUpdated != null)
                                            m_SheetDataUpdated();
                                        return;
                                    }
                                }
                            }
                            // Same test for columns; when both flags are set, this later result
                            // decides bInserted.
                            if (bFullCol)
                            {
                                bInserted = m_usedColumnCount < ws.UsedRange.Column + ws.UsedRange.Columns.Count;
                                if (ws.UsedRange.Column > 1)
                                {
                                    string first = (ws.Cells[1, 1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    string last = (ws.Cells[1, ws.UsedRange.Column] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    Range rangeBefore = ws.get_Range(first, last);
                                    rangeUsed = ExcelControl.xl.Union(rangeBefore, ws.UsedRange);
                                    if (rangeUsed == null)
                                    {
                                        if (bDataUpdated && m_SheetDataUpdated != null)
                                            m_SheetDataUpdated();
                                        return;
                                    }
                                }
                            }
                            // For a delete the used range has shrunk, so removed rows or columns
                            // can lie past its new end, and the union is widened from A1 to a cell
                            // beyond it: recorded 13 and now 3 + 8 = 11 gives nRowColCnt 2 and a
                            // last row of 13 + 2 = 15.
                            if (bInserted == false)
                            {
                                Range rangeAdded = null;
                                if (bFullRow)
                                {
                                    nRowColCnt = m_usedRowCount - (ws.UsedRange.Row + ws.UsedRange.Rows.Count);
                                    string first = (ws.Cells[1, 1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    string last = (ws.Cells[m_usedRowCount + nRowColCnt, ws.UsedRange.Columns.Count] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    rangeAdded = ws.get_Range(first, last);
                                }
                                else
                                {
                                    // The column case mirrors it, ending at column
                                    // m_usedColumnCount + nRowColCnt in the last used-range row.
                                    nRowColCnt = m_usedColumnCount - (ws.UsedRange.Column + ws.UsedRange.Columns.Count);
                                    string first = (ws.Cells[1, 1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    string last = (ws.Cells[ws.UsedRange.Rows.Count, m_usedColumnCount + nRowColCnt] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
                                    rangeAdded = ws.get_Range(first, last);
                                }
                                rangeUsed = ExcelControl.xl.Union(rangeAdded, ws.UsedRange);
                                if (rangeUsed == null)
                                {
                                    if (bDataUpdated && m_SheetDataUpdated != null)
                                        m_SheetDataUpdated();
                                    return;
                                }
                            }

                            // Only the part of Target inside the widened used range is reported;
                            // with no overlap the change falls back to the generic callback.
                            Range rangeCommon = ExcelControl.xl.Intersect(Target, rangeUsed);
                            if (rangeCommon == null)
                            {
                                if (bDataUpdated && m_SheetDataUpdated != null)
                                    m_SheetDataUpdated();
                                return;
                            }

                            List<int> arRowCols = new List<int>();
                            // Collects each affected index once, zero-based, so a change of rows 5
                            // and 6 yields 4 and 5; for column changes the same list holds column
                            // indices despite the nRow name.
                            foreach (Range cell in rangeCommon.Cells)
                            {
                                int nFirst = 0;
                                int nLast = 0;

                                if (bFullRow)
                                {
                                    nFirst = cell.Row;
                                    nLast = nFirst + cell.Rows.Count - 1;
                                }
                                else
                                {
                                    nFirst = cell.Column;
                                    nLast = nFirst + cell.Columns.Count - 1;
                                }
                                for (int n = nFirst; n <= nLast; n++)
                                {
                                    int nRow = n - 1;
                                    // List.Contains keeps the indices distinct at the cost of a
                                    // linear scan for every cell.
                                    if (!arRowCols.Contains(nRow))
                                        arRowCols.Add(nRow);
                                }
                            }

                            {
                                int[] arRowColsInt = new int[arRowCols.Count];
                                {
                                    int nCounter = 0;
                                    foreach (int nRow in arRowCols)
                                        arRowColsInt[nCounter++] = nRow;

                                    // The recorded end moves by the number of indices found; when
                                    // it then equals the actual end, the change is complete and is
                                    // sent together with any buffered indices, otherwise the
                                    // indices wait in the buffer. Recorded 11 with two rows
                                    // deleted gives 9, and a used range now ending at 9 sends
                                    // them.
                                    if (bFullRow)
                                    {
                                        if (bInserted)
                                            m_usedRowCount += arRowCols.Count;
                                        else
                                            m_usedRowCount -= arRowCols.Count;
                                        if (m_usedRowCount == ws.UsedRange.Row + ws.UsedRange.Rows.Count)
                                        {
                                            // Earlier partial batches are sent along with this one
                                            // in a single call, and the buffer is emptied
                                            // afterwards.
                                            if (m_arRowCol.Count > 0)
                                            {
                                                for (int i = 0; i < arRowCols.Count; ++i)
                                                    m_arRowCol.Add(arRowColsInt[i]);

                                                // Debug-only check; release builds do not evaluate
                                                // it.
                                                Debug.Assert(m_arRowCol.Count != m_globalSumRowCol);
                                                int[] arBufferedRowCols = new int[m_arRowCol.Count];

                                                for (int i = 0; i < m_arRowCol.Count; ++i)
                                                    arBufferedRowCols[i] = (int)m_arRowCol[i];
                                                m_WorkSheetInsertDeleteRowColumnEventAdapter(ws.Name.ToString(), bFullRow, bInserted, arBufferedRowCols, m_arRowCol.Count);
                                                bDataUpdated = false;
                                            }
                                            else
                                            {
                                                m_WorkSheetInsertDeleteRowColumnEventAdapter(ws.Name.ToString(), bFullRow, bInserted, arRowColsInt, arRowCols.Count);
                                                bDataUpdated = false;
                                            }
                                            m_globalSumRowCol = 0;
                                            m_arRowCol.Clear();

                                        }
                                        else
                                        {
                                            // Counts do not line up yet: keep the indices for a
                                            // later event.
                                            for (int i = 0; i < arRowCols.Count; ++i)
                                                m_arRowCol.Add(arRowColsInt[i]);
                                        }
                                    }

                                    // Columns follow the same bookkeeping with m_usedColumnCount.
                                    if (bFullCol)
                                    {
                                        if (bInserted)
                                            m_usedColumnCount += arRowCols.Count;
                                        else
                                            m_usedColumnCount -= arRowCols.Count;
                                        if (m_usedColumnCount == ws.UsedRange.Column + ws.UsedRange.Columns.Count)
                                        {
                                            if (m_arRowCol.Count > 0)
                                            {
                                                for (int i = 0; i < arRowCols.Count; ++i)
                                                    m_arRowCol.Add(arRowColsInt[i]);

                                                int[] arBufferedRowCols = new int[m_arRowCol.Count];

                                                for (int i = 0; i < m_arRowCol.Count; ++i)
                                                    arBufferedRowCols[i] = (int)m_arRowCol[i];
                                                m_WorkSheetInsertDeleteRowColumnEventAdapter(ws.Name.ToString(), bFullRow, bInserted, arBufferedRowCols, m_arRowCol.Count);
                                                bDataUpdated = false;
                                            }
                                            else
                                            {
                                                m_WorkSheetInsertDeleteRowColumnEventAdapter(ws.Name.ToString(), bFullRow, bInserted, arRowColsInt, arRowCols.Count);
                                                bDataUpdated = false;
                                            }
                                            m_globalSumRowCol = 0;
                                            m_arRowCol.Clear();
                                        }
                                        else
                                        {
                                            for (int i = 0; i < arRowCols.Count; ++i)
                                                m_arRowCol.Add(arRowColsInt[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached by every path that did not return early; the generic callback runs only when
            // no specific callback reported the change.
            if (bDataUpdated && m_SheetDataUpdated != null)
                m_SheetDataUpdated();
        }
        /// <summary>
        /// Runs the rename check on each worksheet calculation and then reports the sheet name;
        /// chart sheets are ignored.
        /// </summary>
        private void OnSheetCalculate(object Sh)
        {
            Worksheet ws = Sh as Worksheet;
            if (ws != null)
            {
                SheetNameChange(2);
                if (m_WorkSheetCalculateEventHandler != null)
                {
                    m_WorkSheetCalculateEventHandler(ws.Name);
                }
            }
        }
        /// <summary>
        /// Forwards every other double-click with the zero-based position of Target's first cell.
        /// </summary>
        private void OnSheetDoubleClickBefore(object Sh, Microsoft.Office.Interop.Excel.Range Target, ref bool Cancel)
        {
            Worksheet ws = Sh as Worksheet;
            if (ws != null)
            {
                bDoubleClicked = !bDoubleClicked;
                if (bDoubleClicked == true)
                {
                    if (m_WorkSheetDoubleClickBeforeHandler != null)
                    {
                        m_WorkSheetDoubleClickBeforeHandler(ws.Name, Target.Row - 1, Target.Column - 1, Cancel);
                       
                    }
                }
            }
        }
        /// <summary>
        /// Records the used range's end before a context menu opens, so an insert or delete picked
        /// from that menu can be classified in OnSheetChange.
        /// </summary>
        private void OnSheetRightClickBefore(object Sh, Microsoft.Office.Interop.Excel.Range Target, ref bool Cancel)
        {
            Worksheet ws = Sh as Worksheet;
            if (ws != null)
            {
                m_usedRowCount = ws.UsedRange.Row + ws.UsedRange.Rows.Count;
                m_usedColumnCount = ws.UsedRange.Column + ws.UsedRange.Columns.Count;
            }
        }
        /// <summary>
        /// Does nothing unless SetUseChangeSelection(true) was called; otherwise runs the rename
        /// check, resets the insert-delete counter, records the used range's end and reports every
        /// selected cell zero-based.
        /// </summary>
        private void OnSheetSelectionChange(object Sh, Microsoft.Office.Interop.Excel.Range Target)
        {
            if (m_bUseEventCellChanged == false)
                return;
            Worksheet ws = Sh as Worksheet;
            if (ws != null)
            {
                SheetNameChange(2);
                
                m_globalSumRowCol = 0;

                m_usedRowCount = ws.UsedRange.Row + ws.UsedRange.Rows.Count;
                m_usedColumnCount = ws.UsedRange.Column + ws.UsedRange.Columns.Count;

                if (m_WorkSheetSelectionChangeEventHandler != null)
                {
                    Range rangeChanged = Target;
                    // One array entry per selected cell, so selecting whole columns builds arrays
                    // as large as the selection itself.
                    int[] arRows = new int[rangeChanged.Cells.Count];
                    int[] arCols = new int[rangeChanged.Cells.Count];

                    int n = 0;
                    foreach (Range cell in rangeChanged.Cells)
                    {
                        arRows[n] = cell.Row - 1;
                        arCols[n] = cell.Column - 1;
                        ++n;
                    }
                    m_WorkSheetSelectionChangeEventHandler(ws.Name.ToString(), arRows, arCols, rangeChanged.Cells.Count);
                }
            }
        }

        
        #endregion
        #region External functions
        /// <summary>
        /// Sets the workbook's Comments document property; does nothing without Excel or a loaded
        /// workbook.
        /// </summary>
        public void SetComment(string Comment)
        {
            if (ExcelControl.xl == null)
                return;
            if (ExcelControl.MyWorkBook == null)
                return;

            ExcelControl.MyWorkBook.Comments = Comment;
        }
        /// <summary>
        /// Returns the Comments property, or "" when no workbook is loaded.
        /// </summary>
        public string GetComment()
        {
            if (ExcelControl.xl == null)
                return "";
            if (ExcelControl.MyWorkBook == null)
                return "";
            return ExcelControl.MyWorkBook.Comments;
        }
        /// <summary>
        /// Shows or hides the whole Excel application window.
        /// </summary>
        public void SetVisible( bool bShow )
        {
            if (ExcelControl.xl == null)
                return;
            ExcelControl.xl.Visible = bShow;
        }
        public bool GetVisible()
        {
            if (ExcelControl.xl == null)
                return false;
            return ExcelControl.xl.Visible;
        }
        /// <summary>
        /// Asks the managed PTAG callback for a result, copies it into the shared memory for
        /// DALVITIX_IDX_PTAG and returns it. During a close it returns "" without calling anything,
        /// and a failed write only trips a debug assertion while the value is still returned.
        /// </summary>
        public string OnPTAG(string args1,string args2)
        {
            string strType = "";
            if (m_bClosingControl == true)
                return strType;
            if (m_PTAGEvent != null)
            {
                strType = m_PTAGEvent(args1, args2);
                if( false == WriteData( DALVITIX_IDX_PTAG, strType ) )
                    Debug.Assert( false );
            }
            
            return strType;
        }
        /// <summary>
        /// Same flow as OnPTAG for OTAG results, written under DALVITIX_IDX_OTAG.
        /// </summary>
        public string OnOTAG(string args1, string args2, string args3)
        {
            string strType = "";
            if (m_bClosingControl == true)
                return strType;
            if (m_OTAGEvent != null)
            {
                strType = m_OTAGEvent(args1, args2, args3);
                if (false == WriteData(DALVITIX_IDX_OTAG, strType))
                    Debug.Assert(false);
            }
            
            return strType;
        }
        /// <summary>
        /// Same flow as OnPTAG for ITEXT results, written under DALVITIX_IDX_ITEXT.
        /// </summary>
        public string OnITEXT(string args1, string args2, string args3)
        {
            string strType = "";
            if (m_bClosingControl == true)
                return strType;
            if (m_ITEXTEvent != null)
            {
                strType = m_ITEXTEvent(args1, args2, args3);
                if (false == WriteData(DALVITIX_IDX_ITEXT, strType))
                    Debug.Assert(false);
            }

            return strType;
        }
        #endregion
        #region external function
        /// <summary>
        /// Shows a fixed confirmation text and then the caller's message in two message boxes.
        /// </summary>
        public static void TestMethod(string cMsg)
        {
            string cFirst = "Receive Message success - NORBEVIA_ExcelCtrl14.dll";

            System.Windows.Forms.MessageBox.Show(cFirst);
            cFirst.Remove(0);
            System.Windows.Forms.MessageBox.Show(cMsg);
            cMsg.Remove(0);
        }
        /// <summary>
        /// Picks the add-in file name that matches Excel's bitness: on a 64-bit OS, an Excel
        /// process not running under WOW64 gets "ZALTANIA64.xll", while a 32-bit OS, a process that
        /// cannot be opened or a failed IsWow64Process call all keep "ZALTANIA.xll".
        /// </summary>
        private static string GetVSTOName()
        {
            string cName = "ZALTANIA.xll";
            if (!Utility.OS.Is32bitOS())
            {
                uint nPID = 0;

                bool bIsWow64 = false;

                IntPtr handle = IntPtr.Zero;

                // Before ExcelHwnd is known, the process is taken from the first top-level window
                // of class XLMAIN.
                if (ExcelHwnd == IntPtr.Zero)
                    handle = Win32API.FindWindow("XLMAIN", null);

                Win32API.GetWindowThreadProcessId((ExcelHwnd != IntPtr.Zero) ? ExcelHwnd : handle, out nPID);

                // Once opened, the process handle is closed on both following paths.
                IntPtr handleProc = Win32API.OpenProcess(0x1FFFFF, 0, nPID);

                if (handleProc == IntPtr.Zero)
                {
                    return cName;
                }

                if (!Win32API.IsWow64Process(handleProc, out bIsWow64))
                {
                    Win32API.CloseHandle(handleProc);
                    return cName;
                }
                Win32API.CloseHandle(handleProc);
                if (!bIsWow64)
                   cName = "ZALTANIA64.xll";
            }

            return cName;
        }
        /// <summary>
        /// Removes the value named cPath from the current user's Excel Add-in Manager key for
        /// Office version strVer. Returns false when either argument is null or empty, when the key
        /// is missing or when the value is missing, and true only after deleting it.
        /// </summary>
        private static bool DeleteAddinIn(String cPath, String strVer)
        {
            if (cPath == null || strVer == null)
                return false;
            if (cPath.Length <= 0 || strVer.Length <= 0)
                return false;
            // strVer comes from xl.Version, so the key matches the registry branch of the Excel
            // that was running.
            string strHKCU = "Software\\Microsoft\\Office\\" + strVer + "\\Excel\\Add-in Manager";
            var regKeyHKCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strHKCU, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (null == regKeyHKCU)
                return false;
                
            Object CheckForError = regKeyHKCU.GetValue(cPath);
            if (CheckForError == null)
            {
                regKeyHKCU.Close();
                return false;
            }
            regKeyHKCU.DeleteValue(cPath, false);
            regKeyHKCU.Close();
            return true;
        }
        /// <summary>
        /// Uninstalls the first add-in whose name contains the name from GetVSTOName and returns
        /// its folder plus that file name, which DeleteAddinIn later uses as the registry value
        /// name; returns "" without Excel or without such an add-in.
        /// </summary>
        private static string DisableAddin(bool bStart)
        {
            String strPath = "";
            if (ExcelControl.xl == null)
                return strPath;

            string cName = GetVSTOName();
            foreach (AddIn oad in ExcelControl.xl.AddIns)
            {
                if (oad.Name.IndexOf(cName) != -1)
                {
                    oad.Installed = false;
                    strPath = oad.Path + "\\" + cName;
                    break;
                }
            }
            return strPath;
        }
        /// <summary>
        /// Host entry point: stores the host's window as parent, starts or reuses Excel and returns
        /// Excel's main window handle as an int, 0 when none was found.
        /// </summary>
        public static int CreateExcel( int  hParentWnd, String FullPath, String ProdInfo , String ModelPath , String paraCulture, bool bRegisterEvent)
        {
            ParentWnd = new IntPtr(hParentWnd);
            GetInstance().CreateExcel(FullPath, ProdInfo, ModelPath, paraCulture, bRegisterEvent);


            return (int)ExcelControl.ExcelHwnd;
        }
        /// <summary>
        /// Starts Excel when none is running, optionally registers event handlers, and the first
        /// time finds Excel's window and installs the keyboard hook. The settings are stored before
        /// Excel starts because the caption and later message boxes read them.
        /// </summary>
        public void CreateExcel(String sProdPath, String sProdInfo, String sModelPath, String sCulture, bool bRegisterEvent)
        {
            strProdPath = sProdPath;
            strProdInfo = sProdInfo;
            strModelPath = sModelPath;
            strCulture = sCulture;
            // The later comparisons with "KR" are case-sensitive, so the culture is kept upper-case.
            strCulture = strCulture.ToUpper();
            // A new session starts with the closing flag cleared, in case an earlier close left it
            // raised.
            m_bClosingControl = false;

            // A null or empty product or model path falls back to the process's current directory.
            if (string.Equals(strProdPath, "") || strProdPath == null)
                strProdPath = System.Environment.CurrentDirectory;

            if (string.Equals(strModelPath, "") || strModelPath == null)
                strModelPath = System.Environment.CurrentDirectory;

            // An existing application is reused; if starting Excel fails, the error is shown and
            // xl stays null, so the later steps that check it do nothing.
            if (ExcelControl.xl == null)
            {
                try
                {
                    ExcelControl.xl = new ApplicationClass();
                    ExcelControl.xl.Caption = strProdInfo;
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
            }
            if( bRegisterEvent )
                RegisterExcelEventHandler();
            m_bRegisterEvent = bRegisterEvent;
            // The window handle is looked up only once; FindWindow returns the first top-level
            // window of class XLMAIN, which may belong to another Excel instance when several are
            // open.
            if ((int)(ExcelControl.ExcelHwnd) == 0)
            {
                ExcelControl.ExcelHwnd = Win32API.FindWindow("XLMAIN",null);
                // If hooking fails, any partly built hook is removed and Excel runs without one.
                if (gkh == null)
                {
                    try
                    {
                        gkh = new globalKeyboardHook(ExcelControl.ExcelHwnd);
                        gkh.HookedKeys.Add(Keys.Y);
                        gkh.HookedKeys.Add(Keys.Z);
                        gkh.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
                        gkh.KeyUp += new System.Windows.Forms.KeyEventHandler(OnKeyUp);
                    }
                    catch (Exception )
                    {
                        if (gkh != null)
                        {
                            gkh.unhook();
                            gkh = null;
                        }
                    } 
                }
            }
        }
        /// <summary>
        /// Removes the keyboard hook when present; repeated calls do nothing.
        /// </summary>
        public void UnhookKeyboard()
        {
            if (gkh != null)
            {
                gkh.unhook();
                gkh = null;
            }
        }
        /// <summary>
        /// Ends this control's hold on Excel: removes the hook, releases the workbook and
        /// application COM wrappers, clears every static handle and forces collections. The
        /// collect, wait-for-finalizers, collect sequence also runs pending CSmartFlagExcelClosing
        /// finalizers, which can clear the closing flag.
        /// </summary>
        public void DisconnectExcel()
        {
            UnhookKeyboard();

            // ReleaseComObject applies only to runtime callable wrappers, hence the IsComObject
            // checks.
            if (ExcelControl.MyWorkBook != null && Marshal.IsComObject(ExcelControl.MyWorkBook))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ExcelControl.MyWorkBook);
            }
            if (ExcelControl.xl != null && Marshal.IsComObject(ExcelControl.xl))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ExcelControl.xl);
            }

            ExcelControl.xl = null;
            ExcelControl.MyWorkSheet = null;
            ExcelControl.MyWorkBook = null;
            ExcelControl.ExcelHwnd = System.IntPtr.Zero;
            ExcelControl.ParentWnd = System.IntPtr.Zero;
            ExcelControl.ParentDALVITIXProgramHwnd = System.IntPtr.Zero;

            GC.GetTotalMemory(false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }
        /// <summary>
        /// Closes the loaded workbook at the host's request with the same steps as OnClose minus
        /// the save, returning the instance CloseControl result. Returns false without Excel or a
        /// workbook, and true without closing when MyWorkBook is still not the active workbook
        /// after Activate.
        /// </summary>
        public static bool CloseControl(int hWnd, bool bSaveCheck)
        {
            // The guard keeps the closing flag raised while ITEXT dependencies are rebuilt and the
            // workbook is closed.
            CSmartFlagExcelClosing smartFlag = new CSmartFlagExcelClosing(ExcelControl.GetInstance());

            if (ExcelControl.xl == null)
            {
                return false;
            }
            bool bRet = false;
            if (ExcelControl.MyWorkBook == null)
            {
                return false;
            }
            // Activating first means the check below normally compares MyWorkBook with itself.
            ExcelControl.MyWorkBook.Activate();
            
            if (false == GetInstance().IsMyWorkbookActivated())
                return true;
            
            String strDel = "";
            String strVer = "";
            try
            {
				GetInstance().SaveITextDeps();
                GetInstance().UnhookKeyboard();
                strDel = DisableAddin(false);
                strVer = ExcelControl.xl.Version;

                bRet = GetInstance().CloseControl(bSaveCheck);
            }
            catch (Exception )
            {
                bRet = false;
            }
            // Release and registry cleanup happen whether or not closing threw.
            GetInstance().DisconnectExcel();
            DeleteAddinIn(strDel, strVer);
            return bRet;
        }
        /// <summary>
        /// Makes sure the add-in from GetVSTOName is loaded: an entry already listed is switched
        /// off and on again, otherwise the file is added from strProdPath and installed. Returns
        /// false only without Excel or when a COM call throws; a failed add shows a message yet
        /// still returns true.
        /// </summary>
        private bool RegisterAddIn()
        {
            if (ExcelControl.xl == null)
                return false;

            try
            {
                string cName = GetVSTOName();
                bool bFoundAddin = false;
                
                foreach (AddIn oad in ExcelControl.xl.AddIns)
                {
                    if (oad.Name.IndexOf(cName) != -1)
                    {
                        oad.Installed = false;
                        oad.Installed = true;
                        bFoundAddin = true;
                        break;
                    }
                }
                if (false == bFoundAddin)
                {
                    string strFullPath = strProdPath + "\\" + cName;
                    // Replacing each pair of backslashes with one removes the doubled separator
                    // produced when strProdPath already ends with a backslash.
                    strFullPath = strFullPath.Replace("\\\\", "\\");
                    AddIn adAddIn = ExcelControl.xl.AddIns.Add(strFullPath, true);
                    if (adAddIn != null)
                    {
                        adAddIn.Installed = false;
                        adAddIn.Installed = true;
                    }
                    else
                    {
                        string strNoti = "Can't Register " + strFullPath + " Addin.";
                        if (strCulture == "KR")
                            strNoti = "Addin " + strFullPath + "을 등록할 수 없습니다.";
                        System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), strNoti, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads MyWorkBook.Saved directly, so it may only be called while a workbook is loaded.
        /// </summary>
        public bool IsSaved()
        {
            return MyWorkBook.Saved;
        }
        /// <summary>
        /// Returns false only when Excel still has an open workbook whose name matches
        /// MyWorkBook's, ignoring case; no Excel, no workbook, a null entry or any COM error all
        /// give true.
        /// </summary>
        public bool IsNeedDisconnect()
        {
            try
            {
                if (ExcelControl.xl != null)
                {
                    if (ExcelControl.MyWorkBook == null)
                        throw (new Exception());
                    foreach (Workbook wb in ExcelControl.xl.Workbooks)
                    {
                        if (wb == null)
                            throw (new Exception());
                        if (wb.Name.ToString().ToUpper() == ExcelControl.MyWorkBook.Name.ToString().ToUpper())
                            return false;
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }
            return true;
        }
        /// <summary>
        /// Attaches to a workbook already open in some Excel instance, found through the running
        /// object table by file name. If ExternalExcelControl already holds that same workbook, it
        /// stops after MyWorkBook has been set. With bInternalExcel it also registers events, loads
        /// the add-in, writes the .mxl file and shows Excel.
        /// </summary>
        public static void LoadAtVSTO(string strProgramPath, string strfileName, bool bInternalExcel)
        {
            if ((MyWorkBook = GetInstance().RetrieveDocument(strfileName)) == null)
            {
                return;
            }
            Workbook workbook = ExternalExcelControl.GetInstance().GetMyWorkBook();
            if (workbook != null && workbook == MyWorkBook)
            {
                return;
            }
            try
            {
                // The workbook's own Application becomes xl when it is an ApplicationClass;
                // otherwise a new Excel instance is started.
                if (ExcelControl.MyWorkBook.Application is ApplicationClass)
                {
                    ExcelControl.xl = ExcelControl.MyWorkBook.Application as
                                              Microsoft.Office.Interop.Excel.ApplicationClass;
                }
                else
                    ExcelControl.xl = new ApplicationClass();

                // strProdPath keeps an earlier value when it has one; otherwise strProgramPath is
                // used, then the current directory.
                if (string.Equals(strProdPath, "") || strProdPath == null)
                {
                    if (string.Equals(strProgramPath, "") || strProgramPath == null)
                    {
                        strProdPath = System.Environment.CurrentDirectory;
                    }
                    else
                        strProdPath = strProgramPath;
                }

                
                if (bInternalExcel)
                {
                    GetInstance().RegisterExcelEventHandler();
                    GetInstance().RegisterAddIn();
                    GetInstance().CreateMXLFile();
                }

                ExcelControl.MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                if (bInternalExcel == true)
                    ExcelControl.xl.Visible = true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Finds a workbook in the running object table, either by a moniker display name
        /// containing the file name or by a workbook FullName containing it. Case is ignored for
        /// the display name only, because the file name is upper-cased while FullName is not.
        /// </summary>
        private Workbook RetrieveDocument(string xlfile)
        {
            // The table and the enumerator are released in the finally block on every path,
            // including returns from inside the loop.
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot = null;
            System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnumerator = null;
            try
            {
                IntPtr fetched = IntPtr.Zero;
                if (Win32API.GetRunningObjectTable(0, out rot) != 0 || rot == null)
                    return null;

                rot.EnumRunning(out monikerEnumerator);
                monikerEnumerator.Reset();
                System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                // Next returns 0 while it fetched a moniker; the fetched-count pointer is passed
                // as zero.
                while (monikerEnumerator.Next(1, monikers, fetched) == 0)
                {
                    System.Runtime.InteropServices.ComTypes.IBindCtx bindCtx;
                    Win32API.CreateBindCtx(0, out bindCtx);
                    string name;
                    monikers[0].GetDisplayName(bindCtx, null, out name);
                    // The bind context is released on each pass; only the display name is kept.
                    Marshal.ReleaseComObject(bindCtx);
                    string strUpperName = name.ToUpper();
                    string strUpperFile = xlfile.ToUpper();

                    object obj;
                    rot.GetObject(monikers[0], out obj);
                    if (obj != null)
                    {
                        // A display-name match is returned as a Workbook, which is null when the
                        // object registered under that name is not one.
                        if (strUpperName.IndexOf(strUpperFile) != -1)
                        {
                            return obj as Workbook;
                        }
                        else if (obj is Workbook)
                        {
                            Workbook wb = obj as Workbook;
                            if (wb != null && wb.FullName.IndexOf(strUpperFile) != -1)
                            {
                                return obj as Workbook;
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                if( rot != null )
                    Marshal.ReleaseComObject(rot);
                if( monikerEnumerator != null )
                    Marshal.ReleaseComObject(monikerEnumerator);
            }
            return null;
        }

        /// <summary>
        /// Host entry point: stores the parent window and returns Excel's window handle as an int
        /// when loading succeeded, otherwise 0.
        /// </summary>
        public static int LoadDocument(int hParentWnd, string t_fileName, int bVisiable, bool bOpenAfterFocusDALVITIX)
        {
            ParentWnd = new IntPtr(hParentWnd);
            if (GetInstance().LoadDocument(ParentWnd, t_fileName, bVisiable, bOpenAfterFocusDALVITIX) == true)
                return (int)ExcelControl.ExcelHwnd;
            else
                return 0;
        }
        /// <summary>
        /// Returns false when the file is locked for reading or missing, so LoadDocument fails
        /// without opening it.
        /// </summary>
        public bool isUsableFile(string filepath)
        {
            try
            {
                System.IO.File.Open(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read).Close();
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens strfilename, or a new workbook when it is null or empty, in the single Excel
        /// instance, starting it if needed, and with bVisiable 0 embeds Excel into hParentWnd. Any
        /// previously loaded workbook is closed first. Returns false for an unreadable file, a
        /// failed open, a failed window setup or a failed final step.
        /// </summary>
        public bool LoadDocument(IntPtr hParentWnd, string t_filename, int bVisiable, bool bOpenAfterFocusDALVITIX)
        {
            System.GC.Collect();
            // A named file must open for shared reading; a missing or locked file fails here
            // before Excel is touched.
            if(t_filename != null &&
                t_filename != string.Empty &&
                isUsableFile(t_filename) != true)
                return false;
            strfilename = t_filename;
            ViewHiddenMode = bVisiable;
            ParentWnd = hParentWnd;
            // Path fallbacks: the product path becomes the current directory, but a missing model
            // path stays "", so the notice below appears whenever no model path was given.
            if (string.Equals(strProdPath, "") || strProdPath == null)
                strProdPath  = System.Environment.CurrentDirectory;
            
            if (string.Equals(strModelPath, "") || strModelPath == null)
                strModelPath = "";
            
            if (string.Equals(strProdPath, "") || string.Equals(strModelPath, "")) 
                System.Windows.Forms.MessageBox.Show("제품Path와 모델Path가 없어서 임으로 현재 Directory를 설정했습니다.\r\nDebug모드에서만 현재 메시지를 볼 수 있습니다.");
            
            // Without a running Excel, CreateExcel starts one with event handlers registered.
            if (ExcelControl.xl == null)
                this.CreateExcel(strProdPath, strProdInfo, strModelPath, strCulture, true);
            // The previous workbook is closed with every argument omitted; failures are ignored.
            if (ExcelControl.MyWorkBook != null)
            {
                try
                {
                    MyWorkBook.Close(null, null, null);
                }
                catch
                {

                }
            }
            if ((int)(ExcelControl.ExcelHwnd) == 0)
                ExcelControl.ExcelHwnd = Win32API.FindWindow("XLMAIN", null);
            if ((int)(ExcelControl.ExcelHwnd) != 0)
            {
                // SetParent makes Excel a child of the host window, so later moves use coordinates
                // relative to that window.
                if (bVisiable == 0 && hParentWnd != IntPtr.Zero)
                {
                    Win32API.SetParent((int)ExcelControl.ExcelHwnd, (int)hParentWnd);
                }
                Object missing = System.Reflection.Missing.Value;

                try
                {
                    // These exceptions only route control to the catch below, which shows the
                    // message and returns false.
                    if (ExcelControl.xl == null)
                    {
                        throw (new ExcelInstanceException());
                    }
                    if (ExcelControl.xl.Workbooks == null)
                    {
                        throw (new DocumentInstanceException());
                    }

                    if (ExcelControl.xl != null && ExcelControl.xl.Workbooks != null)
                    {
                        // A null or empty name adds a blank workbook; otherwise the file is
                        // opened.
                        if (0 == String.Compare(strfilename, "") || strfilename == null)
                            ExcelControl.MyWorkBook = ExcelControl.xl.Workbooks.Add(Missing.Value);
                        else
                        {
                            ExcelControl.MyWorkBook =
                                        ExcelControl.xl.Workbooks.Open(strfilename,
                                                       missing, missing, missing, missing, missing,
                                                       missing, missing, missing, missing, missing,
                                                       true, missing, missing, missing);
                        }
                    }
                    if (ExcelControl.MyWorkBook == null)
                    {
                        throw (new ValidDocumentException());
                    }
                }
                catch (System.Exception Exception)
                {
                    string strMessage = "Error: Document open - " + Exception.Message;
                    System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), strMessage, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return false;
                }

                // When embedded, every item of Excel's system menu is removed and the menu bar
                // redrawn; any failure here makes the load return false even though the workbook
                // is already open.
                if (hParentWnd != IntPtr.Zero && ViewHiddenMode == 0)
                {
                    try
                    {
                        int hSubMenu = Win32API.GetSystemMenu((int)ExcelControl.ExcelHwnd, false);
                        if (hSubMenu > 0)
                        {
                            int nCount = Win32API.GetMenuItemCount(hSubMenu);
                            // Items are removed by position from the last one downward so that the
                            // earlier positions stay valid. 0x1000 is MF_REMOVE and 0x400 is
                            // MF_BYPOSITION. The loop runs nCount + 1 times, so its first pass uses
                            // position nCount, past the last item, and removes nothing.
                            for (int i = 0; i < (nCount + 1); i++)
                                Win32API.RemoveMenu(hSubMenu, nCount - i, 0x1000 | 0x400);

                            Win32API.DrawMenuBar((int)ExcelControl.ExcelHwnd);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                try
                {
                    if (bVisiable == 0 && hParentWnd != IntPtr.Zero)
                    {
                        // Excel's original rectangle is saved on the first embedding only.
                        if (oldExcelPos.right <= 0 && oldExcelPos.bottom <= 0)
                            Win32API.GetWindowRect((int)ExcelControl.ExcelHwnd, ref oldExcelPos);
                        // An exception here, such as from a parent window not yet shown, is
                        // reported and the load returns false.
                        this.ReDrawExcel();
                    }
                }
                catch
                {
                    string strMessage = "Error: do not load the document into the control until the parent window is shown!";

                    System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), strMessage, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    return false;
                }
                // Excel is shown unless a parent window was given together with a non-zero
                // bVisiable.
                if (ViewHiddenMode == 0 || ParentWnd == IntPtr.Zero)
                {
                    ExcelControl.xl.Visible = true;
                    ExcelControl.xl.ActiveWindow.Activate();
                }
                if (ViewHiddenMode == 0 && ParentWnd != IntPtr.Zero)
                {
                    Win32API.DrawMenuBar((int)ExcelControl.ExcelHwnd);
                }
            }
            try
            {


                // Final setup: current sheet, add-in registration, the .mxl handle file, then a
                // check that Excel accepts calls; any exception is shown and returns false.
                ExcelControl.MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                RegisterAddIn();
                CreateMXLFile();

                CheckValidConnectWithExcel(bOpenAfterFocusDALVITIX);

                return true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
        }
        /// <summary>
        /// Checks that Excel accepts automation calls by setting its caption twice, 300 ms apart,
        /// after a 200 ms wait. On an exception the user is asked to retry: Yes loops, No returns
        /// false. On success with bAfterFocusDrawing, Excel and then the host are brought forward,
        /// so the host ends up in front.
        /// </summary>
        private bool CheckValidConnectWithExcel(bool bAfterFocusDrawing)
        {

            System.Threading.Thread.Sleep(200);
            while (true)
            {
                try
                {
                    if (null != ExcelControl.xl)
                    {
                        ExcelControl.xl.Caption = strProdInfo;
                        System.Threading.Thread.Sleep(300);
                        ExcelControl.xl.Caption = strProdInfo;
                    }
                }
                catch (Exception )
                {
                    string strNoti = "Faill to Connect with Excel.\nIt might fail because of Dialog.\nRetry?";
                    if (strCulture == "KR")
                        strNoti = "Excel과의 연결에 실패하였습니다.\n대화상자가 떠있기 때문에 연결에 실패했을 수도 있습니다.\n다시 시도하시겠습니까?";


                    // Before the prompt, the host and then Excel are brought forward so the
                    // question appears over Excel.
                    IntPtr hWnd = ParentDALVITIXProgramHwnd;

                    SetForegroundWindow(hWnd);

                    hWnd = ExcelHwnd;

                    SetForegroundWindow(hWnd);

                    if (System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), strNoti, strProdInfo, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation)
                        == System.Windows.Forms.DialogResult.Yes)
                    {
                        continue;
                    }
                    else
                        return false;
                }
                break;
            }
            if (bAfterFocusDrawing)
            {
                IntPtr hWnd = ExcelHwnd;

                SetForegroundWindow(hWnd);


                hWnd = ParentDALVITIXProgramHwnd;

                SetForegroundWindow(hWnd);
            }
            return true;
        }
        /// <summary>
        /// Static wrapper around DocumentSave_Managed.
        /// </summary>
        public static void DocumentSave(string t_fileName)
        {
            GetInstance().DocumentSave_Managed(t_fileName);
        }
        /// <summary>
        /// Saves MyWorkBook: an empty name saves in place; any other name uses Save As with
        /// exclusive access and a format picked by extension. Names ending ".xlsx" get
        /// xlOpenXMLWorkbook, names ending ".xls" get xlExcel12, and anything else lets Excel
        /// decide. Every error, including a name shorter than five characters that makes Substring
        /// throw, is shown in a message box.
        /// </summary>
        public void DocumentSave_Managed(string saveFileName)
        {
            try
            {
                if (saveFileName == "")//Default,just save
                {
                    MyWorkBook.Save();
                }
                else
                {
                    object fileformat = null;
                    // "Book.XLSX" matches the first test whatever its case; "Book.xls" fails it
                    // and matches the four-character test.
                    if ((saveFileName.Substring(saveFileName.Length - 5, 5)).ToUpper().Equals(".XLSX"))
                        fileformat = Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook;
                    else if ((saveFileName.Substring(saveFileName.Length - 4, 4)).ToUpper().Equals(".XLS"))
                        fileformat = Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel12;
                    else
                        fileformat = Missing.Value;
                    MyWorkBook.SaveAs(saveFileName,    // FileName
                        fileformat, // FileFormat
                        Missing.Value,       // Password
                        Missing.Value,       // WriteResPassword
                        Missing.Value,       // ReadOnlyRecommended
                        Missing.Value,       // CreateBackup
                        Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive,    // AccessMode
                        Missing.Value,       // ConflictResolution
                        Missing.Value,       // AddToMru
                        Missing.Value,       // TextCodepage
                        Missing.Value,       // TextVisualLayout
                        Missing.Value);      // Local
                }
            }
            catch (System.Exception Exception)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), Exception.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }

        }
        public static void ReDrawExcel( int hParentWnd )
        {
            GetInstance().ReDrawExcel();
        }
        /// <summary>
        /// Sizes Excel to the parent's width and height at position 0, 0; since Excel is then a
        /// child window, it fills the parent. A parent at (100, 50)-(900, 650) gives an 800 by 600
        /// Excel window.
        /// </summary>
        private void ReDrawExcel()
        {
            Win32API.RECT parentRect = new Win32API.RECT();
            Win32API.GetWindowRect((int)ParentWnd, ref parentRect);
            Win32API.RECT newExcelPos = new Win32API.RECT();
            Win32API.GetWindowRect((int)ExcelControl.ExcelHwnd, ref newExcelPos);
            newExcelPos = parentRect;	// change for best
            Win32API.MoveWindow((int)ExcelControl.ExcelHwnd, 0, 0,
                newExcelPos.right - newExcelPos.left, newExcelPos.bottom - newExcelPos.top, true);

        }
        /// <summary>
        /// Opens the path through the shell, so the program tied to the file type runs in a
        /// separate process, apart from xl.
        /// </summary>
        public static void ExecuteExcel(String srcDocName)
        {
            System.Diagnostics.Process.Start(srcDocName);
        }
        /// <summary>
        /// Full path of the loaded workbook, or "" without a workbook or on a COM error.
        /// </summary>
        public String GetCurrentWorkbookFullFileName()
        {
            if (false == IsValidateWorkBook())
                return "";
            try
            {
                if (MyWorkBook == null)
                    return "";
                return MyWorkBook.FullName;
            }
            catch (Exception e)
            {
                e.Message.ToString();
                return "";
            }
        }
        /// <summary>
        /// Only checks that the Excel ProgID is registered; a registry error counts as not
        /// installed.
        /// </summary>
        public bool IsInstalledExcel()
        {
            try
            {
                if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(REGISTRY_EXCEL_KEY) == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #region external function area
        /// <summary>
        /// Stores the host window; CreateMXLFile needs it before it writes anything.
        /// </summary>
        public void SetDALVITIXProgramHwnd(IntPtr hWnd)
        {
            ParentDALVITIXProgramHwnd = hWnd;
        }
        /// <summary>
        /// Walks the z-order from the top and returns the first visible window that belongs to a
        /// Form of this process, stopping at hWnd_mainFrm. The topmost window itself is never
        /// tested because the loop steps before checking, and a handle of a non-Form control makes
        /// the cast throw, which is caught.
        /// </summary>
        static public Form GetTopMostWindow(IntPtr hWnd_mainFrm)
        {
            Form frm = null;
            IntPtr handle = Win32API.GetTopWindow(IntPtr.Zero);
            if (handle != IntPtr.Zero)
            {
                while ((!Win32API.IsWindowVisible(handle) || frm == null) && handle != hWnd_mainFrm) 
                {
                    handle = Win32API.GetNextWindow(handle, Win32API.GW_HWNDNEXT);
                    try
                    {
                        frm = (Form)System.Windows.Forms.Control.FromHandle(handle);
                    }
                    catch { }
                }
            }
            return frm;
        }
        
        /// <summary>
        /// True when Excel and a workbook exist and MyWorkSheet is set, filling it from the active
        /// sheet when empty; false when the active sheet is a chart, because the Worksheet cast
        /// then gives null.
        /// </summary>
        public bool IsValidateWorkSheet()
        {
            if (ExcelControl.xl == null)
                return false;
            if (MyWorkBook == null)
                return false;
            if (MyWorkSheet == null)
            {
                MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                if (MyWorkSheet == null)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Checks only that xl and MyWorkBook are set, not that the workbook is still open in
        /// Excel.
        /// </summary>
        public bool IsValidateWorkBook()
        {
            if (ExcelControl.xl == null)
                return false;

            if (MyWorkBook == null)
                return false;
            return true;
        }
        /// <summary>
        /// Compares the active workbook's name with MyWorkBook's, ignoring case; any COM error,
        /// such as there being no active workbook, counts as false.
        /// </summary>
        public bool IsMyWorkbookActivated()
        {
            try
            {
                if (MyWorkBook == null)
                    return false;
                if (ExcelControl.xl.ActiveWorkbook.Name.ToString().ToUpper() == MyWorkBook.Name.ToString().ToUpper())
                    return true;
            }
            catch (Exception )
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Returns false without Excel or when Excel rejects the new caption.
        /// </summary>
        public bool ChangeProgramCaption(string strCaption)
        {
            if (ExcelControl.xl == null)
                return false;

            try
            {
                ExcelControl.xl.Caption = strCaption;
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }
        public void InitializeExcelView()
        {
        }
        /// <summary>
        /// Besides screen redraws, this flag also gates the change analysis in OnSheetChange.
        /// </summary>
        public void EnableScreenUpdate(bool bEnable)
        {
            if (ExcelControl.xl == null)
                return;
            ExcelControl.xl.ScreenUpdating = bEnable;
        }
        /// <summary>
        /// The three calculation wrappers do nothing without Excel and show any COM error instead
        /// of throwing; CalculateFullRebuild also rebuilds the dependency tree and is the variant
        /// SaveITextDeps uses.
        /// </summary>
        public void CalculateFullRebuild()
        {
            try
            {
                if (ExcelControl.xl == null)
                    return ;
                ExcelControl.xl.CalculateFullRebuild();
            }
            catch (Exception Exception)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), Exception.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        public void CalculateFull()
        {
            try
            {
                if (ExcelControl.xl == null)
                    return ;
                ExcelControl.xl.CalculateFull();
            }
            catch (Exception Exception)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), Exception.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        public void Calculate()
        {
            try
            {
                if (ExcelControl.xl == null)
                    return ;
                ExcelControl.xl.Calculate();
            }
            catch (Exception Exception)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), Exception.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        /// <summary>
        /// Reads xl directly, so Excel must be running.
        /// </summary>
        public bool IsEnableScreenUpdate()
        {
            return ExcelControl.xl.ScreenUpdating;
        }
        /// <summary>
        /// Case-insensitive lookup in MyWorkBook; on success the sheet's actual spelling is written
        /// back, so "sheet1" becomes "Sheet1". An empty name returns false.
        /// </summary>
        public bool ExistSheet(ref string sheetName)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return false;
            }
            if (sheetName != "")
            {
                string csCompare = sheetName.ToUpper();
                foreach (Worksheet ws in MyWorkBook.Worksheets)
                {
                    if (ws.Name.ToString().ToUpper() == csCompare)
                    {
                        sheetName = ws.Name;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Deletes every sheet of MyWorkBook whose name matches case-insensitively; alerts are
        /// switched off meanwhile so Excel asks for no confirmation.
        /// </summary>
        public void DeleteSheet(string sheetName)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return;
            }
            if (sheetName != "")
            {
                ExcelControl.xl.DisplayAlerts = false;
                foreach (Worksheet ws in MyWorkBook.Worksheets)
                {
                    if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                    {
                        ws.Delete();
                    }
                }
                ExcelControl.xl.DisplayAlerts = true;
            }
        }
        /// <summary>
        /// Adds the sheet before the first worksheet of Excel's active workbook, which is
        /// MyWorkBook only while that workbook is active, and then names it.
        /// </summary>
        public void AddSheet(string sheetName)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return;
            }
            if (sheetName != "")
            {
                Worksheet ws = (Worksheet)ExcelControl.xl.Worksheets.Add(ExcelControl.xl.Worksheets[1], Type.Missing, Type.Missing, Microsoft.Office.Interop.Excel.XlSheetType.xlWorksheet);

                ws.Name = sheetName;
            }
        }
        /// <summary>
        /// Renames every sheet whose name matches oldName case-insensitively.
        /// </summary>
        public void RenameSheet(string oldName, string newName)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return;
            }
            if (oldName != "")
            {
                foreach (Worksheet ws in MyWorkBook.Worksheets)
                {
                    if (ws.Name.ToString().ToUpper() == oldName.ToUpper())
                    {
                        ws.Name = newName;
                    }
                }
            }
        }
        /// <summary>
        /// Selects each matching sheet; Missing for the Replace argument keeps Excel's default.
        /// </summary>
        public void SelectSheet(string sheetName)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return;
            }
            if (sheetName != "")
                foreach (Worksheet ws in MyWorkBook.Worksheets)
                {
                    if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                    {
                        ws.Select(System.Type.Missing);
                    }
                }

        }
        /// <summary>
        /// Returns true whenever a workbook is loaded, even when no worksheet name could be read;
        /// strSheet is then "".
        /// </summary>
        public bool GetCurrentSheetName(ref string strSheet)
        {
            strSheet = "";
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return false;
            }
            if (MyWorkSheet == null)
            {
                MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
            }
            if (MyWorkSheet != null && MyWorkSheet.Name != null)
                strSheet = MyWorkSheet.Name.ToString();
            return true;
        }
        /// <summary>
        /// Points MyWorkSheet at the named sheet, selects its used range and returns it; an unknown
        /// name leaves MyWorkSheet on its previous sheet, which is then used instead.
        /// </summary>
        public Range SelectAll(string sheetName)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return null;
            }
            if (sheetName != "")
                foreach (Worksheet ws in MyWorkBook.Worksheets)
                {
                    if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                    {
                        MyWorkSheet = ws;
                        break;
                    }
                }
            if (MyWorkSheet == null)
            {
                MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                if (MyWorkSheet == null)
                    return null;
            }
            MyWorkSheet.UsedRange.Select();
            return MyWorkSheet.UsedRange;
        }
        /// <summary>
        /// Zero-based inclusive bounds of the named sheet's used range: B3:D10 gives left 1, top 2,
        /// right 3, bottom 9. The sheet must exist, because GetSheet's null result is dereferenced.
        /// </summary>
        public bool GetUsedRange(string sheetName, ref int left, ref int top, ref int right, ref int bottom)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return false;
            }
            Range rangeUsed = GetSheet(sheetName).UsedRange;
            if (rangeUsed != null)
            {
                left = rangeUsed.Column - 1;
                top = rangeUsed.Row - 1;
                right = left + rangeUsed.Columns.Count - 1;
                bottom = top + rangeUsed.Rows.Count - 1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Case-insensitive lookup over all sheets of MyWorkBook; null when none matches.
        /// </summary>
        public Worksheet GetSheet(string strSheet)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return null;
            }
            string strUpperCase = strSheet.ToUpper();
            foreach (Worksheet ws in MyWorkBook.Sheets)
            {
                if (ws.Name.ToString().ToUpper() == strUpperCase)
                {
                    return ws;
                }
            }
            return null;
        }
        /// <summary>
        /// One-based corners on the named sheet; null for an unknown sheet or any index below 1.
        /// </summary>
        public Range GetRange(string strSheetName, int row1, int col1, int row2, int col2)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return null;
            }
            Worksheet ws = GetSheet(strSheetName);
            if (ws == null)
            {
                return null;
            }
            if (row1 <= 0 || row2 <= 0 || col1 <= 0 || col2 <= 0)
                return null;
            return ws.get_Range(ws.Cells[row1, col1], ws.Cells[row2, col2]);
        }
        /// <summary>
        /// One-based corners on MyWorkSheet; an index of 0 or less is passed to Cells as Missing
        /// rather than rejected. Both corners become relative A1 addresses that are joined into one
        /// range.
        /// </summary>
        public Range GetRange(int row1, int col1, int row2, int col2)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return null;
            }
            if (MyWorkSheet == null)
                MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
            string cell1 = (MyWorkSheet.Cells[row1 <= 0 ? System.Type.Missing : row1, col1 <= 0 ? System.Type.Missing : col1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            string cell2 = (MyWorkSheet.Cells[row2 <= 0 ? System.Type.Missing : row2, col2 <= 0 ? System.Type.Missing : col2] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            Range range = MyWorkSheet.get_Range(cell1, cell2);
            return range;
        }
        /// <summary>
        /// Selects and returns the one-based range on MyWorkSheet; no bounds are checked.
        /// </summary>
        public Range Select(int row1, int col1, int row2, int col2)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return null;
            }
            if (MyWorkSheet == null)
                MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
            string cell1 = (MyWorkSheet.Cells[row1, col1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            string cell2 = (MyWorkSheet.Cells[row2, col2] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            Range range = MyWorkSheet.get_Range(cell1, cell2);
            range.Select();
            return range;
        }
        /// <summary>
        /// Zero-based inclusive bounds of Excel's current selection: selecting B2:D4 gives left 1,
        /// top 1, right 3, bottom 3.
        /// </summary>
        public bool GetSelectedRange(ref int left, ref int top, ref int right, ref int bottom)
        {
            if (false == IsValidateWorkBook())
            {
                Debug.Assert(false);
                return false;
            }
            if (MyWorkSheet == null)
                MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
            if (MyWorkSheet != null)
            {

                // The bounds follow the whole selection, not only its active cell.
                Range ActiveRange = ExcelControl.xl.Selection as Range;
                left = ActiveRange.Column - 1;
                top = ActiveRange.Row - 1;
                right = left + ActiveRange.Columns.Count - 1;
                bottom = top + ActiveRange.Rows.Count - 1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The font and color setters and getters below all work on MyWorkSheet through GetRange
        /// and do nothing, or return false, when that range is null.
        /// </summary>
        public void SetFont(int row1, int col1, int row2, int col2, string strFont, int nSize, int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Font.Name = strFont;
                range.Font.Size = nSize;
                range.Font.Color = color;
            }
        }
        /// <summary>
        /// A property that comes back null leaves its output unchanged while the others are still
        /// read.
        /// </summary>
        public bool GetFont(int row1, int col1, int row2, int col2, ref string strFont, ref int nSize, ref int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range == null)
                return false;
            if (range.Font == null)
                return false;
            if (range.Font.Name != null)
                strFont = range.Font.Name.ToString();
            if (range.Font.Size != null)
                nSize = Convert.ToInt32(range.Font.Size);
            if (range.Font.Color != null)
                color = Convert.ToInt32(range.Font.Color);
            return true;
        }
        public bool GetFont(int row, int col, ref int nSize)
        {
            Range range = GetRange(row, col, row, col);
            if (range == null)
                return false;
            if (range.Font == null)
                return false;
            nSize = Convert.ToInt32(range.Font.Size);
            return true;
        }
        public void SetFontColor(int row1, int col1, int row2, int col2, int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Font.Color = color;
            }
        }
        public bool GetFontColor(int row1, int col1, int row2, int col2, ref int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                color = Convert.ToInt32(range.Font.Color);
                return true;
            }
            return false;
        }
        public void SetCellColor(int row1, int col1, int row2, int col2, int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Interior.Color = color;
            }
        }
        public bool GetCellColor(int row1, int col1, int row2, int col2, ref int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                color = Convert.ToInt32(range.Interior.Color);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears both diagonals, then applies one line style, weight and color to each edge whose
        /// bit is set in nType; nType 48 with style 4 and weight 2 draws continuous thin lines on
        /// the inner borders only.
        /// </summary>
        public void SetBorderStyle(int row1, int col1, int row2, int col2, int nType, int nLineStyle, int nWeight, int color)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlDiagonalUp].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone;
                range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlDiagonalDown].LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone;
                Microsoft.Office.Interop.Excel.XlLineStyle line = Microsoft.Office.Interop.Excel.XlLineStyle.xlLineStyleNone;
                if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASH)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlDash;
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DOT)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlDot;
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DOUBLE)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlDouble;
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASHDOT)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlDashDot;
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASHDOTDOT)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlDashDotDot;
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_CONTINUOUS)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_SLANT_DASHDOT)
                    line = Microsoft.Office.Interop.Excel.XlLineStyle.xlSlantDashDot;

                Microsoft.Office.Interop.Excel.XlBorderWeight weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;
                if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Medium)
                    weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlMedium;
                else if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Hairline)
                    weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlHairline;
                else if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thick)
                    weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlThick;
                else if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thin)
                    weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;



                // Each selected edge gets its style first, then color, then weight.
                if ((nType & EXCEL_BORDER_INDEX_LEFT) > 0)
                {
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].LineStyle = line;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].Color = color;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft].Weight = weight;
                }
                if ((nType & EXCEL_BORDER_INDEX_TOP) > 0)
                {
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].LineStyle = line;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].Color = color;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop].Weight = weight;
                }
                if ((nType & EXCEL_BORDER_INDEX_RIGHT) > 0)
                {
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].LineStyle = line;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].Color = color;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight].Weight = weight;
                }
                if ((nType & EXCEL_BORDER_INDEX_BOTTOM) > 0)
                {
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].LineStyle = line;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].Color = color;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom].Weight = weight;
                }
                if ((nType & EXCEL_BORDER_INDEX_INSIDE_VER) > 0)
                {
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideVertical].LineStyle = line;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideVertical].Color = color;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideVertical].Weight = weight;
                }
                if ((nType & EXCEL_BORDER_INDEX_INSIDE_HOR) > 0)
                {
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideHorizontal].LineStyle = line;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideHorizontal].Color = color;
                    range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideHorizontal].Weight = weight;
                }
            }
        }
        public void SetBold(int row1, int col1, int row2, int col2, bool bBold)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Font.Bold = bBold;
            }
        }
        public void SetItalic(int row1, int col1, int row2, int col2, bool bItalic)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Font.Italic = bItalic;
            }
        }
        /// <summary>
        /// nStyle 0 none, 1 single, 2 double, 3 single accounting, 4 double accounting; any other
        /// value removes the underline.
        /// </summary>
        public void SetUnderline(int row1, int col1, int row2, int col2, int nStyle)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                Microsoft.Office.Interop.Excel.XlUnderlineStyle style = Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleNone;
                if (nStyle == 0)
                    style = Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleNone;
                else if (nStyle == 1)
                    style = Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleSingle;
                else if (nStyle == 2)
                    style = Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleDouble;
                else if (nStyle == 3)
                    style = Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleSingleAccounting;
                else if (nStyle == 4)
                    style = Microsoft.Office.Interop.Excel.XlUnderlineStyle.xlUnderlineStyleDoubleAccounting;
                range.Font.Underline = style;
            }
        }
        public void UnMergeCell(int row1, int col1, int row2, int col2)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.UnMerge();
            }
        }

        /// <summary>
        /// Unmerges the used range of the named sheet, selecting it on the way.
        /// </summary>
        public void UnMergeAll(string strSheetName)
        {
            Range range = SelectAll(strSheetName);
            if (range != null)
            {
                range.UnMerge();
            }
        }
        /// <summary>
        /// Merges the range, then aligns it with 1 for left or top, 2 for center, 3 for right or
        /// bottom; other values keep the current alignment.
        /// </summary>
        public void MergeCell(int row1, int col1, int row2, int col2, int nHorAlign, int nVerAlign)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range != null)
            {
                range.Merge(System.Type.Missing);
                if (nHorAlign == 1)
                    range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
                else if (nHorAlign == 2)
                    range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
                else if (nHorAlign == 3)
                    range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
                if (nVerAlign == 1)
                    range.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
                else if (nVerAlign == 2)
                    range.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
                else if (nVerAlign == 3)
                    range.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom;
            }
            
        }
        /// <summary>
        /// Clears contents and formats of the named sheet's used range and leaves it selected.
        /// </summary>
        public void ClearSheet(string sheetName)
        {
            Range rangeALL = SelectAll(sheetName);
            if (rangeALL != null)
            {
                rangeALL.Clear();
                rangeALL.Select();
            }
        }
        /// <summary>
        /// Selects the range, then removes its contents and formats; false only when the range is
        /// null.
        /// </summary>
        public bool Clear(int row1, int col1, int row2, int col2)
        {
            Range range = GetRange(row1, col1, row2, col2);
            if (range == null)
                return false;

            range.Cells.Select();
            range.ClearContents();
            range.Clear();
            return true;
        }
        /// <summary>
        /// Returns true when the range's MergeCells is true; a null MergeCells converts to false,
        /// and an exception from GetRange or the property read returns true.
        /// </summary>
        public bool HasMergeInfo(int row1, int col1, int row2, int col2)
        {
            try
            {
                Range range = GetRange(row1, col1, row2, col2);
                if (range == null)
                    return false;
                if (Convert.ToBoolean(range.MergeCells) == false)
                    return false;
            }
            catch (Exception )
            {
            }
            
            return true;
        }
        /// <summary>
        /// Returns the cell count of the merge area around the one-based cell together with its
        /// zero-based bounds, or 0 when the cell is not merged; a merge of B2:C3 gives 4 and bounds
        /// 1, 1, 2, 2.
        /// </summary>
        public int GetMergeInfo(int row, int col, ref int left, ref int top, ref int right, ref int bottom)
        {
            Range range = GetRange(row, col, row, col);
            if (range == null)
            {
                return 0;
            }
            if (Convert.ToBoolean(range.MergeCells) == false)
            {
                return 0;
            }
            int n = range.MergeArea.Count;
            if (n > 0)
            {
                int maxRow = System.Int32.MinValue;
                int minRow = System.Int32.MaxValue;
                int maxCol = System.Int32.MinValue;
                int minCol = System.Int32.MaxValue;
                foreach (Range cell in range.MergeArea)
                {
                    if (cell.Row > maxRow)
                        maxRow = cell.Row;
                    if (cell.Row < minRow)
                        minRow = cell.Row;
                    if (cell.Column > maxCol)
                        maxCol = cell.Column;
                    if (cell.Column < minCol)
                        minCol = cell.Column;
                }
                left = minCol - 1;
                top = minRow - 1;
                right = maxCol - 1;
                bottom = maxRow - 1;
            }
            return n;

        }
        /// <summary>
        /// Sets the width of every column the one-based range covers, capped at 254.
        /// </summary>
        public void SetCellWidth(int row1, int col1, int row2, int col2, double dWidth)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return;
            }
            string cell1 = (MyWorkSheet.Cells[row1, col1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            string cell2 = (MyWorkSheet.Cells[row2, col2] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            Range range = MyWorkSheet.get_Range(cell1, cell2);
            if (dWidth > 254)
                dWidth = 254;
            range.ColumnWidth = dWidth;
        }

        /// <summary>
        /// Reads ColumnWidth and converts it to double.
        /// </summary>
        public double GetCellWidth(int row1, int col1, int row2, int col2)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return 0;
            }
            string cell1 = (MyWorkSheet.Cells[row1, col1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            string cell2 = (MyWorkSheet.Cells[row2, col2] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            Range range = MyWorkSheet.get_Range(cell1, cell2);
            return Convert.ToDouble(range.ColumnWidth);
        }
        /// <summary>
        /// Sets the height of every row the range covers, capped at 409.
        /// </summary>
        public void SetCellHeight(int row1, int col1, int row2, int col2, double dHeight)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return;
            }
            string cell1 = (MyWorkSheet.Cells[row1, col1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            string cell2 = (MyWorkSheet.Cells[row2, col2] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            Range range = MyWorkSheet.get_Range(cell1, cell2);
            if (dHeight > 409)
                dHeight = 409;
            range.RowHeight = dHeight;
        }

        public double GetCellHeight(int row1, int col1, int row2, int col2)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return 0;
            }
            string cell1 = (MyWorkSheet.Cells[row1, col1] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            string cell2 = (MyWorkSheet.Cells[row2, col2] as Range).get_Address(false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, false, false).ToString();
            Range range = MyWorkSheet.get_Range(cell1, cell2);
            return Convert.ToDouble(range.RowHeight);
        }
        /// <summary>
        /// Codes 1 for left or top, 2 for center, 3 for right or bottom; any other alignment, such
        /// as general, gives 0.
        /// </summary>
        public void GetCellAlign(int row, int col, ref int HAlign, ref int VAlign)
        {
            HAlign = 0;
            VAlign = 0;
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return;
            }
            Range range = MyWorkSheet.Cells[row, col] as Range;
            if (range == null)
                return;
            Microsoft.Office.Interop.Excel.XlHAlign eHAlign = (Microsoft.Office.Interop.Excel.XlHAlign)range.HorizontalAlignment;
            Microsoft.Office.Interop.Excel.XlVAlign eVAlign = (Microsoft.Office.Interop.Excel.XlVAlign)range.VerticalAlignment;
            if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft)
                HAlign = 1;
            else if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter)
                HAlign = 2;
            else if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight)
                HAlign = 3;
            if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop)
                VAlign = 1;
            else if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter)
                VAlign = 2;
            else if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom)
                VAlign = 3;

        }
        public int GetCellHorizontalAlign(int row, int col)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return 0;
            }
            Range range = MyWorkSheet.Cells[row, col] as Range;
            if (range == null)
                return 0;
            Microsoft.Office.Interop.Excel.XlHAlign eHAlign = (Microsoft.Office.Interop.Excel.XlHAlign)( range.HorizontalAlignment);

            if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft)
                return 1;
            else if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter)
                return 2;
            else if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight)
                return 3;
            return 0;
        }
        /// <summary>
        /// Applies codes 1 to 3 to the range from GetRange; other values leave it unchanged.
        /// </summary>
        public void SetRangeHorizontalAlign(int row1, int col1, int row2, int col2, int nAlign)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return;
            }
            Range range = GetRange(row1, col1, row2, col2);
            if (nAlign == 1)
                range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
            else if (nAlign == 2)
                range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            else if (nAlign == 3)
                range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
        }
        public int GetCellVerticalAlign(int row, int col)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return 0;
            }
            Range range = MyWorkSheet.Cells[row, col] as Range;
            if (range == null)
                return 0;
            Microsoft.Office.Interop.Excel.XlVAlign eVAlign = (Microsoft.Office.Interop.Excel.XlVAlign)range.VerticalAlignment;
            if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop)
                return 1;
            else if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter)
                return 2;
            else if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom)
                return 3;
            return 0;
        }

        public void SetRangeVerticalAlign(int row1, int col1, int row2, int col2, int nAlign)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return;
            }
            Range range = GetRange(row1, col1, row2, col2);
            if (nAlign == 1)
                range.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
            else if (nAlign == 2)
                range.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            else if (nAlign == 3)
                range.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom;
        }
        /// <summary>
        /// Sheet choice shared by the Read, Write, InsertPicture, header, footer, format and
        /// function methods: a null name keeps MyWorkSheet, an empty name uses the active sheet,
        /// and a name re-points MyWorkSheet to each match, while an unknown name keeps the previous
        /// sheet. The cell is one-based and read through ReadValidValue.
        /// </summary>
        public string Read(int row, int column, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return null;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return null;
                }
            }
            Range rangeCell = MyWorkSheet.Cells[row, column] as Range;
            return ReadValidValue(rangeCell);
        }
        /// <summary>
        /// Reads the Range.ID of a one-based cell on MyWorkSheet; "" when none is set.
        /// </summary>
        public string GetID(int row, int col)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return "";
            }
            Range rangeCell = MyWorkSheet.Cells[row, col] as Range;
            if (rangeCell == null)
                return "";
            if (rangeCell.ID == null)
                return "";
            return rangeCell.ID;
        }
        /// <summary>
        /// Stores strID on the one-based cell's Range.ID.
        /// </summary>
        public void SetID(int row, int col, string strID)
        {
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return;
            }
            Range rangeCell = MyWorkSheet.Cells[row, col] as Range;
            if (rangeCell == null)
                return;
            rangeCell.ID = strID;
        }
        /// <summary>
        /// Collects the font size, alignment codes and value of a one-based cell on MyWorkSheet.
        /// </summary>
        public bool GetCellData_ForCellTag(int row, int col, ref double dFontSize, ref int HAlign, ref int VAlign, ref string strVal)
        {
            HAlign = 0;
            VAlign = 0;
            if (false == IsValidateWorkSheet())
            {
                Debug.Assert(false);
                return false;
            }
            Range rangeCell = MyWorkSheet.Cells[row, col] as Range;
            if (rangeCell == null)
                return false;
            if (rangeCell.Font == null)
                return false;
            try
            {
                // When Font.Size cannot be converted, the size is estimated as 0.7 of the cell
                // height (15 gives 10.5), and 11 is used when even that fails.
                dFontSize = Convert.ToDouble(rangeCell.Font.Size);
            }
            catch (Exception)
            {
                try
                {
                    dFontSize = Convert.ToDouble(rangeCell.Height) * 0.7;
                }
                catch (Exception)
                {
                    dFontSize = 11f;
                }
            }

            Microsoft.Office.Interop.Excel.XlHAlign eHAlign = (Microsoft.Office.Interop.Excel.XlHAlign)rangeCell.HorizontalAlignment;
            Microsoft.Office.Interop.Excel.XlVAlign eVAlign = (Microsoft.Office.Interop.Excel.XlVAlign)rangeCell.VerticalAlignment;

            if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft)
                HAlign = 1;
            else if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter)
                HAlign = 2;
            else if (eHAlign == Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight)
                HAlign = 3;
            if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop)
                VAlign = 1;
            else if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter)
                VAlign = 2;
            else if (eVAlign == Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom)
                VAlign = 3;
            strVal = this.ReadValidValue(rangeCell);
            return true;
        }
        /// <summary>
        /// Returns the cell's displayed Text and puts its local number format in strFormat; "" when
        /// Text is null.
        /// </summary>
        public string Read(int row, int column, ref string strFormat, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return null;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return null;
                }
            }

            Range rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return "";

            strFormat = rangeCell.NumberFormatLocal.ToString();
            if (rangeCell.Text == null)
                return "";
            return rangeCell.Text.ToString();
        }
        /// <summary>
        /// Writes the string into Value2 and applies alignment codes 1 to 3; other codes keep the
        /// current alignment.
        /// </summary>
        public bool Write(int row, int column, string value, int HAlign, int VAlign, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return false;
            rangeCell.Value2 = value;
            if (HAlign == 1)
                rangeCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
            else if (HAlign == 2)
                rangeCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            else if (HAlign == 3)
                rangeCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
            if (VAlign == 1)
                rangeCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
            else if (VAlign == 2)
                rangeCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            else if (VAlign == 3)
                rangeCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom;
            return true;
        }
        public bool Write(int row, int column, string value, string strFormat, int HAlign, int VAlign, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return false;
            // The format is set before the value so the value is entered under the new format.
            rangeCell.NumberFormatLocal = strFormat;
            rangeCell.Value2 = value;
            if (HAlign == 1)
                rangeCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
            else if (HAlign == 2)
                rangeCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenter;
            else if (HAlign == 3)
                rangeCell.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
            if (VAlign == 1)
                rangeCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;
            else if (VAlign == 2)
                rangeCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignCenter;
            else if (VAlign == 3)
                rangeCell.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignBottom;
            return true;
        }

        /// <summary>
        /// Selects the one-based cell and inserts the picture through the sheet's Pictures
        /// collection, which places it at the selection.
        /// </summary>
        public bool InsertPicture(int row, int column, string strPath, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return false;
            rangeCell.Select();
            (MyWorkSheet.Pictures(System.Type.Missing) as Pictures).Insert(strPath, System.Type.Missing);
            return true;
        }
        /// <summary>
        /// Uses the one-based cell's Left and Top as the picture position and returns true once the
        /// cell is found, whatever the inner call returns.
        /// </summary>
        public bool InsertPicture(int row, int col, float fWidth, float fHeight, string strPath, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            rangeCell = MyWorkSheet.Cells[row, col] as Range;
            if (rangeCell == null)
                return false;
            string left = rangeCell.Left.ToString();
            string top = rangeCell.Top.ToString();
            float fLeft = float.Parse(left);
            float fTop = float.Parse(top);
            this.InsertPicture(fLeft, fTop, fWidth, fHeight, strPath, sheetName);
            return true;
        }
        /// <summary>
        /// Embeds a copy of the picture, not linked and saved with the workbook, at the given point
        /// position and size on the chosen sheet.
        /// </summary>
        public bool InsertPicture(float fLeft, float fTop, float fWidth, float fHeight, string strPath, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            Microsoft.Office.Core.MsoTriState LinkToFile = Microsoft.Office.Core.MsoTriState.msoFalse;
            Microsoft.Office.Core.MsoTriState SaveWithDocument = Microsoft.Office.Core.MsoTriState.msoTrue;
            MyWorkSheet.Shapes.AddPicture(strPath, LinkToFile, SaveWithDocument, fLeft, fTop, fWidth, fHeight);
            return true;
        }
        /// <summary>
        /// align 1, 2 or 3 sets the left, center or right header; other values change nothing yet
        /// still return true.
        /// </summary>
        public bool SetHeader(string strHeader, int align, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            if (align == 1)
                MyWorkSheet.PageSetup.LeftHeader = strHeader;
            else if (align == 2)
                MyWorkSheet.PageSetup.CenterHeader = strHeader;
            else if (align == 3)
                MyWorkSheet.PageSetup.RightHeader = strHeader;
            return true;


        }
        /// <summary>
        /// Same scheme as SetHeader, applied to the footer.
        /// </summary>
        public bool SetFooter(string strFooter, int align, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            if (align == 1)
                MyWorkSheet.PageSetup.LeftFooter = strFooter;
            else if (align == 2)
                MyWorkSheet.PageSetup.CenterFooter = strFooter;
            else if (align == 3)
                MyWorkSheet.PageSetup.RightFooter = strFooter;
            return true;
        }

        /// <summary>
        /// Sets the local number format of one one-based cell.
        /// </summary>
        public bool SetFormat(int row, int column, string strFormat, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return false;
            rangeCell.NumberFormatLocal = strFormat;
            return true;
        }

        /// <summary>
        /// Puts the R1C1 formula into strFunc and returns true only for cells whose formula text
        /// differs from their value: a constant 5 has formula "5" and value "5" and returns false,
        /// "=R1C1+1" evaluating to 6 returns true, and an empty cell returns false.
        /// </summary>
        public bool ReadFunction(int row, int column, ref string strFunc, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }

            rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return false;

            if (rangeCell.FormulaR1C1 == null || rangeCell.Value2 == null)
                return false;

            string strFormula1 = rangeCell.FormulaR1C1.ToString();
            string strFormula2 = rangeCell.Value2.ToString();

            if (strFormula1 == strFormula2)	// Number and String
            {
                return false;
            }
            else
            {
                strFunc = rangeCell.FormulaR1C1.ToString();
            }
            return true;
        }
        /// <summary>
        /// The text is stored as an R1C1 formula, so relative references must use R[n]C[n]
        /// notation.
        /// </summary>
        public bool WriteFunction(int row, int column, string value, string sheetName)
        {
            if (false == IsValidateWorkBook())
                return false;
            Range rangeCell;
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Worksheet ws in MyWorkBook.Worksheets)
                    {
                        if (ws.Name.ToString().ToUpper() == sheetName.ToUpper())
                            MyWorkSheet = ws;
                    }
                }
                else
                {
                    MyWorkSheet = ExcelControl.MyWorkBook.ActiveSheet as Worksheet;
                    if (MyWorkSheet == null)
                        return false;
                }
            }
            rangeCell = MyWorkSheet.Cells[row, column] as Range;
            if (rangeCell == null)
                return false;

            rangeCell.FormulaR1C1 = value;
            return true;
        }
        /// <summary>
        /// Selects the one-based range on MyWorkSheet and turns it into an Excel table on the
        /// active sheet; bIncludeHeader says whether the first row holds headers.
        /// </summary>
        public void MakeTable(int row1, int col1, int row2, int col2, bool bIncludeHeader)
        {
            Range range = Select(row1, col1, row2, col2);
            if (range != null)
            {
                Worksheet ws = ExcelControl.xl.ActiveSheet as Worksheet;
                Microsoft.Office.Interop.Excel.XlYesNoGuess hasHeader = bIncludeHeader ? Microsoft.Office.Interop.Excel.XlYesNoGuess.xlYes : Microsoft.Office.Interop.Excel.XlYesNoGuess.xlNo;
                ws.ListObjects.Add(Microsoft.Office.Interop.Excel.XlListObjectSourceType.xlSrcRange, range, System.Type.Missing, hasHeader, System.Type.Missing);
            }
        }
        public void SetUseChangeSelection(bool bSet)
        {
            m_bUseEventCellChanged = bSet;
        }
        /// <summary>
        /// The first call only snapshots the sheet names and returns false; later calls return true
        /// when the count or the order of names differs from the snapshot, and then refresh it.
        /// </summary>
        private bool IsSheetChanged()
        {
            if (false == IsValidateWorkBook())
                return false;
            if (false == IsMyWorkbookActivated())
            {
                return false;
            }
            bool bDiff = false;
            if (this.m_bInitSheetNames)
            {
                this.m_arSheetNames.Clear();
                foreach (Worksheet ws in ExcelControl.xl.Sheets)
                {
                    this.m_arSheetNames.Add(ws.Name);
                }
                this.m_bInitSheetNames = false;
            }
            else
            {
                if (this.m_arSheetNames.Count != ExcelControl.xl.Sheets.Count)
                {
                    bDiff = true;
                }
                else
                {
                    int n = 0;
                    foreach (Worksheet ws in ExcelControl.xl.Sheets)
                    {
                        if (ws.Name != this.m_arSheetNames[n++].ToString())
                        {
                            bDiff = true;
                            break;
                        }
                    }
                }
                if (bDiff)
                {
                    this.m_arSheetNames.Clear();
                    foreach (Worksheet ws in ExcelControl.xl.Sheets)
                    {
                        this.m_arSheetNames.Add(ws.Name);
                    }
                }
            }			
            return bDiff;
        }
        /// <summary>
        /// Returns the Name attached to the range a name or address resolves to; Excel throws when
        /// there is none, and that becomes null.
        /// </summary>
        private Name GetNameByCellName(string strName)
        {
            try
            {
                return (Name)ExcelControl.xl.get_Range(strName, System.Type.Missing).Name;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Name defined on the one-based cell of the given sheet; false when there is none or the
        /// sheet is unknown.
        /// </summary>
        public bool GetNameByAdress(ref string strName, int nRow, int nCol, string strSheet)
        {

            if (false == IsValidateWorkBook())
                return false;
            try
            {
                Name name = (Name)GetRange(strSheet, nRow, nCol, nRow, nCol).Name;
                if (name.Name.Length > 0)
                {
                    strName = name.Name;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Case-sensitive comparison against every entry of xl.Names.
        /// </summary>
        public bool ExistCellName(string strName)
        {
            if (false == IsValidateWorkBook())
                return false;
            foreach (Name name in ExcelControl.xl.Names)
            {
                if (name.Name == strName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Defines strName for one one-based cell; false when the name already exists or the range
        /// is invalid.
        /// </summary>
        public bool SetCellName(string strName, int nRow, int nCol, string strSheet)
        {
            if (this.ExistCellName(strName))
                return false;
            Range range = this.GetRange(strSheet, nRow, nCol, nRow, nCol);
            if (range == null)
                return false;
            ExcelControl.xl.Names.Add(strName, range, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            return true;
        }
        /// <summary>
        /// Resolves a name to its sheet and zero-based row and column; false when the name does not
        /// resolve.
        /// </summary>
        public bool GetAddress(string strName, ref int nRow, ref int nCol, ref string strSheet)
        {
            if (false == IsValidateWorkBook())
                return false;
            Name name = GetNameByCellName(strName);
            if (name == null)
                return false;
            nRow = name.RefersToRange.Row - 1;
            nCol = name.RefersToRange.Column - 1;
            strSheet = name.RefersToRange.Worksheet.Name;
            return true;
        }
        /// <summary>
        /// Text used for all value reporting. Only a single cell yields a value: its displayed text
        /// when that contains "#VALUE!" or "#REF!", otherwise its raw Value2 as a string, so a date
        /// gives its serial number and a formatted number its plain digits. Null or multi-cell
        /// ranges give "".
        /// </summary>
        private string ReadValidValue(Range rangeCell)
        {
            if (rangeCell == null)
                return "";
            if (rangeCell.Count == 1)
            {
                if (rangeCell.Text != null)
                {
                    string csVal = rangeCell.Text.ToString();
                    if (csVal.Contains("#VALUE!") || csVal.Contains("#REF!"))
                        return csVal;
                }
                if (rangeCell.Value2 != null)
                {
                    return rangeCell.Value2.ToString();
                }
            }

            return "";
        }
        /// <summary>
        /// Registers an address touched by a UDF; calls with "A1" then "B2" leave "A1, B2" in
        /// m_strSumFuncAddress, and a repeated address is appended again.
        /// </summary>
        public void SetFuncInfo(string strAddress, int nID)
        {
            m_strCurrentFuncAddress = strAddress;
            m_mapNamesFuncUpdate[strAddress] = nID;
            if(m_strSumFuncAddress.Length > 0 )
                m_strSumFuncAddress = m_strSumFuncAddress + ", " + strAddress;
            else
                m_strSumFuncAddress = strAddress;
        }
        /// <summary>
        /// After a calculation, sends the current value of each tracked named cell among the
        /// registered addresses, then of each tracked cell depending on them, and finally the end
        /// marker when anything was sent. The registrations are cleared afterwards, except when a
        /// close interrupts, which returns before clearing.
        /// </summary>
        public void UpdateFromUDF()
        {
            bool bUpdated = false;
            string strCellAddr;
            try
            {
				foreach (string strName in m_mapNamesFuncUpdate.Keys)
				{
					if (IsClosingExcel() == true)
						return;
					// A cell that fails is skipped, and the others are still sent.
					try
					{
						// Resolves the registered address; only single cells present in the name
						// map are reported.
						Range rangeSource = ExcelControl.xl.get_Range(strName, System.Type.Missing);
						strCellAddr = GetCellAddress(rangeSource);
						if (strCellAddr.Length > 0 && m_mapAddr2Name.ContainsKey(strCellAddr))
						{
							m_CellTagUpdateByNameValue(m_mapAddr2Name[strCellAddr], ReadByName(m_mapAddr2Name[strCellAddr]), false);
							bUpdated = true;
						}
					}
					catch (Exception )
					{
					}
				}
			}
            catch (Exception )
            {
            }
            if (m_strSumFuncAddress.Length > 0)
            {
                try
                {
                    // The comma-joined addresses resolve to one multi-area range; Dependents
                    // covers direct and indirect dependents and throws when there are none, which
                    // the catch absorbs.
                    Range rangeSrc = ExcelControl.xl.get_Range(m_strSumFuncAddress, System.Type.Missing);
                    if (rangeSrc.Dependents != null)
                    {
                        foreach (Range cell in rangeSrc.Dependents.Cells)
                        {
							if (IsClosingExcel() == true)
								return;
							strCellAddr = GetCellAddress(cell);

                            if (strCellAddr.Length > 0 && m_mapAddr2Name.ContainsKey(strCellAddr))
                            {
                                m_CellTagUpdateByNameValue(m_mapAddr2Name[strCellAddr], ReadByName(m_mapAddr2Name[strCellAddr]), false);
                                bUpdated = true;
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }
            }
            // Empty name and value with bUpdate true mark the end of the batch.
            if (bUpdated)
                m_CellTagUpdateByNameValue("", "", true);

			if (IsClosingExcel() == true)
				return;
            m_mapNamesFuncUpdate.Clear();
            m_strCurrentFuncAddress = "";
            m_strSumFuncAddress     = "";
        }
        /// <summary>
        /// Value of the cell a name refers to, through ReadValidValue; "" when the name is unknown.
        /// </summary>
        public string ReadByName(string strName)
        {
            if (false == IsValidateWorkBook())
                return "";
            Name name = GetNameByCellName(strName);
            if (name == null)
                return "";

            return ReadValidValue(name.RefersToRange);
        }
        /// <summary>
        /// Asks the native side whether a cell takes part in a recursion through ITEXT or OTAG
        /// formulas. After priming the callback with the handles, each such precedent and then the
        /// cell itself gets its formula written back unchanged so Excel re-enters it, and the
        /// callback is asked after each; the first true ends the search.
        /// </summary>
        public bool CheckRecursiveCell(string strCellName, int handleEnt, int handleDb)
        {
            if (m_CheckRecursive == null)
                return false;
            try
            {
                m_CheckRecursive(false, handleEnt, handleDb);
                Range rangeSrc = ExcelControl.xl.get_Range(strCellName, System.Type.Missing);
                if (rangeSrc != null)
                {
                    string cVal, cFormula;
                    // Precedents throws when there are none; the cell itself is still checked then.
                    try
                    {
                        foreach (Range cell in rangeSrc.Precedents.Cells)
                        {
                            cVal = cell.FormulaR1C1.ToString();
                            cFormula = cVal.ToUpper();
                            if (cFormula.Contains("=ITEXT") || cFormula.Contains("=OTAG"))
                            {
                                cell.FormulaR1C1 = cVal;
                                if (m_CheckRecursive(true, 0, 0))
                                    return true;
                            }
                        }
                    }
                    catch (Exception )
                    {
                    }
                    cVal = rangeSrc.FormulaR1C1.ToString();
                    cFormula = cVal.ToUpper();
                    if (cFormula.Contains("=ITEXT") || cFormula.Contains("=OTAG"))
                    {
                        rangeSrc.FormulaR1C1 = cVal;
                        if (m_CheckRecursive(true, 0, 0))
                            return true;
                    }
                    return false;
                }
            }
            catch (Exception )
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Sheet-qualified absolute address of a single cell, such as "Sheet1!$A$1"; multi-cell
        /// ranges give "". The sheet name is never quoted, and every key in the name maps follows
        /// this same form.
        /// </summary>
        public string GetCellAddress(Range cell)
        {
            string cellAddr = "";
            if (cell.Count == 1)
            {
                if (cell.get_Address(System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing).Contains("!"))
                {
                    cellAddr = cell.get_Address(System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                }
                else
                {
                    cellAddr = cell.Worksheet.Name + "!" + cell.get_Address(System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                }
                return cellAddr;
            }
            return cellAddr;
        }
        /// <summary>
        /// Re-resolves the name tracked at strCellAddr. If its new address is also tracked for a
        /// name that no longer resolves, that stale entry is reported with -1, -1 and dropped. If
        /// the address changed, both maps move to it and the new position goes out zero-based:
        /// "iCAD_x" moving from Sheet1!$B$2 to $B$3 reports ("iCAD_x", "Sheet1", 2, 1). Errors are
        /// ignored.
        /// </summary>
        private void UpdateMovedNamedRange(string strCellAddr, ref bool bUpdated)
        {
            try
            {
                if (m_mapAddr2Name.ContainsKey(strCellAddr))
                {
                    string strName = m_mapAddr2Name[strCellAddr];
                    Range range = ExcelControl.xl.get_Range(strName, System.Type.Missing);
                    string strNew = GetCellAddress(range);
                    if (m_mapAddr2Name.ContainsKey(strNew) && GetNameByCellName(m_mapAddr2Name[strNew]) == null && m_UpdateCellNameAddress != null)
                    {
                        m_UpdateCellNameAddress(m_mapAddr2Name[strNew], "", -1, -1);
                        bUpdated = true;
                        m_mapName2Addr.Remove(m_mapAddr2Name[strNew]);
                        m_mapAddr2Name.Remove(strNew);
                    }
                    if (strCellAddr != strNew)
                    {
                        m_mapAddr2Name.Remove(strCellAddr);
                        m_mapAddr2Name[strNew] = strName;
                        m_mapName2Addr[strName] = strNew;
                        if (m_UpdateCellNameAddress != null)
                        {
                            m_UpdateCellNameAddress(strName, range.Worksheet.Name, range.Row - 1, range.Column - 1);
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Detects added or removed names by their count. The first call only records the count; on
        /// a later change the native side is asked, with bAdded giving the direction, and a true
        /// answer rebuilds both maps from names containing "iCAD_" that refer to exactly one cell.
        /// </summary>
        private void CheckNameChange()
        {
            if (false == IsValidateWorkBook())
                return;
            if (false == IsMyWorkbookActivated())
            {
                return;
            }
            if (m_nNameCnt < 0)
            {
                m_nNameCnt = ExcelControl.xl.Names.Count;
                return;
            }
            string strCellAddr;
            if (m_nNameCnt != ExcelControl.xl.Names.Count)
            {
                bool bAdded = false;
                if (m_nNameCnt < ExcelControl.xl.Names.Count)
                    bAdded = true;
                m_nNameCnt = ExcelControl.xl.Names.Count;
                if (m_CellTagNameAddDel != null  && true == m_CellTagNameAddDel(false, bAdded))
                {
                    m_mapAddr2Name.Clear();
                    m_mapName2Addr.Clear();
                    foreach (Name name in ExcelControl.xl.Names)
                    {
                        if (IsClosingExcel() == true)
                            break;
                        if (name.Name.Contains("iCAD_") == true)
                        {
                            Range range = name.RefersToRange;
                            strCellAddr = GetCellAddress(range);
                            if (range != null && range.Count == 1 && strCellAddr.Length > 0)
                            {
                                m_mapAddr2Name[strCellAddr] = name.Name;
                                m_mapName2Addr[name.Name] = strCellAddr;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With bCheckAddOnly, only runs CheckNameChange. Otherwise deletes every name whose value
        /// contains "#REF", then rebuilds both maps from the remaining "iCAD_" names; both loops
        /// stop when the workbook or sheet is dropped or a close begins.
        /// </summary>
        public void ResetNameMap(bool bCheckAddOnly)
        {
            if (false == IsValidateWorkBook())
                return;
            if (false == IsMyWorkbookActivated())
            {
                return;
            }
			if (IsClosingExcel() == true)
				return;
            if (bCheckAddOnly)
            {
                CheckNameChange();
                return;
            }
            string strCellAddr;
            // The names are copied first: deleting one while Excel enumerates them shifts the rest.
            foreach (Name name in new List<Name>(System.Linq.Enumerable.Cast<Name>(ExcelControl.xl.Names)))
            {
                if (ExcelControl.MyWorkBook == null)
                    break;

                if (ExcelControl.MyWorkSheet == null)
                    break;
				if (IsClosingExcel() == true)
					return;
				if (name.Value.Contains("#REF"))
                {
                    name.Delete();
                }
            }
            m_mapAddr2Name.Clear();
            m_mapName2Addr.Clear();
            foreach (Name name in ExcelControl.xl.Names)
            {
                if (ExcelControl.MyWorkBook == null)
                    break;

                if (ExcelControl.MyWorkSheet == null)
                    return;
				if (IsClosingExcel() == true)
					return;
                if (name.Name.Contains("iCAD_") == true)
                {
                    Range range = name.RefersToRange;
                    strCellAddr = GetCellAddress(range);
                    if (range != null && range.Count == 1 && strCellAddr.Length > 0)
                    {
                        m_mapAddr2Name[strCellAddr] = name.Name;
                        m_mapName2Addr[name.Name] = strCellAddr;
                    }
                }
            }

        }

		public bool IsClosingExcel()
		{
			return this.m_bClosingControl;
		}
		/// <summary>
		/// Lets the native side record ITEXT dependencies during a full rebuild: it is told before
		/// and after, with the rebuild in between; nothing runs without the callback.
		/// </summary>
		private void SaveITextDeps()
		{
			if (this.m_BeforeCloseCalculation == null)
				return;
			this.m_BeforeCloseCalculation(true);
			this.CalculateFullRebuild();
			this.m_BeforeCloseCalculation(false);
		}
        public void SetSimpleAfterCalc(bool bSet)
        {
            bSimpleAfterCalc = bSet;
        }
        #region Create and Read MXL data
        /// <summary>
        /// Returns the IPCForm singleton, caching it in IPCManager.
        /// </summary>
        public IPCForm GetIPCManager()
        {
            if (IPCManager == null)
                IPCManager = IPCForm.GetInstance();
            return IPCManager;
        }
        /// <summary>
        /// Writes this process's IPC window handle to AppData\NORBEVIA\&lt;Excel UI thread
        /// id&gt;.mxl, so other components can find it from the Excel window alone. It does nothing
        /// until both the Excel and host window handles are known.
        /// </summary>
        public void CreateMXLFile()
        {
            if (ExcelHwnd != IntPtr.Zero && ParentDALVITIXProgramHwnd != IntPtr.Zero)
            {
                IPCManager = IPCForm.GetInstance();
                // The hidden IPC form is created once, as a child of the host window when that
                // window is a WinForms control of this process; its handle is the value written to
                // the file.
                if (IPCManager.IsHandleCreated == false)
                {
                    IPCManager.Parent = System.Windows.Forms.Control.FromHandle(ParentDALVITIXProgramHwnd);
                    IPCManager.Visible = false;
                    IPCManager.CreateControl();
                    IPCManager.Hide();
                }
                string mxlFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                mxlFilePath += "\\NORBEVIA\\";
                if (!Directory.Exists(mxlFilePath))
                    Directory.CreateDirectory(mxlFilePath);
                uint nProcessID = 0;
                // Thread id 4120 gives "4120.mxl"; an existing file of that name is overwritten.
                uint nThreadID = Win32API.GetWindowThreadProcessId(ExcelHwnd, out nProcessID);
                string fileName = nThreadID.ToString() + ".mxl";
                strMXLFilePath = mxlFilePath + fileName;
                using (StreamWriter sw = File.CreateText(strMXLFilePath))
                {
                    //	Handle save
                    sw.WriteLine(strIPCHANDLE + IPCManager.Handle.ToString());
                    sw.Close();
                }
            }
        }
        /// <summary>
        /// Reverse of CreateMXLFile: derives the file name from any Excel window's UI thread id and
        /// returns the handle stored there; zero when the window is zero, the file is missing, no
        /// line has the prefix or the number does not parse as an int.
        /// </summary>
        public IntPtr ReadMXLFile(IntPtr hExcel)
        {
            if (hExcel == IntPtr.Zero)
                return IntPtr.Zero;
            string mxlFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            mxlFilePath += "\\NORBEVIA\\";
            uint nProcessID = 0;
            uint nThreadID = Win32API.GetWindowThreadProcessId(hExcel, out nProcessID);
            string fileName = nThreadID.ToString() + ".mxl";
            mxlFilePath += fileName;
            if (File.Exists(mxlFilePath))
            {
                using (StreamReader sr = File.OpenText(mxlFilePath))
                {
                    string cLineData = null;
                    while ((cLineData = sr.ReadLine()) != null)
                    {
                        if (cLineData.IndexOf(strIPCHANDLE) >= 0)
                        {
                            string cIntPtrData = cLineData.Replace(strIPCHANDLE, "");
                            cIntPtrData.Trim();
                            int nHandle;
                            if (int.TryParse(cIntPtrData, out nHandle))
                                return new IntPtr(nHandle);
                        }
                    }
                }
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Builds the shared-memory name from the window's UI thread id plus the suffix for idx, so
        /// thread 4120 with DALVITIX_IDX_ITAG gives "4120.itag"; false for an unknown idx.
        /// </summary>
        public bool GetFileNameMMF(IntPtr hWnd, int idx, ref string strFileName)
        {
            string cExt = DALVITIX_EXT_ITAG;
            switch (idx)
            {
                case DALVITIX_IDX_ITAG:
                    cExt = DALVITIX_EXT_ITAG;
                    break;
                case DALVITIX_IDX_PTAG:
                    cExt = DALVITIX_EXT_PTAG;
                    break;
                case DALVITIX_IDX_OTAG:
                    cExt = DALVITIX_EXT_OTAG;
                    break;
                case DALVITIX_IDX_MTAG:
                    cExt = DALVITIX_EXT_MTAG;
                    break;
                case DALVITIX_IDX_ITEXT:
                    cExt = DALVITIX_EXT_ITEXT;
                    break;
                default:
                    return false;
            }
            uint nProcessID = 0;
            uint nThreadID = Win32API.GetWindowThreadProcessId(hWnd, out nProcessID);
            strFileName = nThreadID.ToString() + cExt;
            return true;
        }
        /// <summary>
        /// Writes strData followed by the end marker at the start of an existing shared-memory
        /// mapping named after ExcelHwnd and idx. A missing mapping returns false quietly, other
        /// errors are shown and return false, and null data writes nothing.
        /// </summary>
        public bool WriteData( int idx, string strData )
        {
            if (strData == null)
                return false;
            try
            {
                string strMMFName = "";
                if (false == GetFileNameMMF(ExcelHwnd, idx, ref strMMFName))
                    return false;
                
                try
                {
                    using (var f = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(strMMFName, System.IO.MemoryMappedFiles.MemoryMappedFileRights.ReadWrite))
                    {
                        using (var m = f.CreateViewStream())
                        {
                            // The writer uses StreamWriter's default UTF-8 encoding; Flush pushes
                            // the text into the view before it is disposed.
                            StreamWriter swMMF = new StreamWriter(m);

                            swMMF.WriteLine(strData);
                            swMMF.WriteLine(DALVITIX_MMF_EOF);
                            swMMF.Flush();
                        }
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the mapping named after hWnd and idx line by line up to the end marker and joins
        /// the lines without separators, so "a" and "b" on two lines come back as "ab". A missing
        /// mapping returns false with strData empty; other errors are shown.
        /// </summary>
        public bool ReadData(IntPtr hWnd, int idx, out string strData)
        {
            try
            {
                strData = "";
                string strMMFName = "";
                if (false == GetFileNameMMF(hWnd, idx, ref strMMFName))
                    return false;

                try
                {
                    using (var f = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(strMMFName))
                    {
                        using (var m = f.CreateViewStream())
                        {
                            using (StreamReader srMMF = new StreamReader(m))
                            {
                                string cMMFData = null;
                                while ((cMMFData = srMMF.ReadLine()) != null && false == cMMFData.Equals( DALVITIX_MMF_EOF ))
                                    strData += cMMFData;
                            }
                        }
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                strData = "";
                System.Windows.Forms.MessageBox.Show(new WindowWrapper(ExcelHwnd), e.Message, strProdInfo, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
