/*
 * Drives a separate, visible Excel application over COM. ConnectExternalExcel attaches to a
 * running Excel or starts a new one, then stores the application, workbook, active worksheet and
 * main window handle in static fields. The read, write, merge, border, picture and range-picking
 * methods all work on that shared state. Because the fields are static, every caller sees one
 * connection, and the methods that take a sheet name also change the current worksheet for later
 * calls. ConnectExternalExcel must run first; until then the guards make most calls return false
 * or an empty string. DisConnectExternalExcel releases the COM references and clears the state so
 * a new connection can be made.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZALTANIA
{
    /// <summary>
    /// Has a private constructor, so GetInstance is the only way to get an object; all connection
    /// state lives in static fields rather than in the instance.
    /// </summary>
    public class ExternalExcelControl
    {
        //ShowWindowAsync의 인자
        private const int SW_SHOWNORMAL = 1;        //윈도우 숨김해제
        private const int SW_SHOWMINIMIZED = 2;     //최소화
        private const int SW_SHOWMAXIMIZED = 3;     //최대화

        /// <summary>
        /// Each single edge has its own bit, so the combined values are sums: 15 = 1+2+4+8 for the
        /// four outer edges, 48 = 16+32 for the inner lines, and 63 for all six.
        /// SetExternalExcelBorderStyle tests each bit on its own, so any mix can be passed in one
        /// call.
        /// </summary>
        private const int EXCEL_BORDER_INDEX_LEFT       = 1;  //셀의 왼쪽 테두리
        private const int EXCEL_BORDER_INDEX_TOP        = 2;  //셀의 상단 테두리
        private const int EXCEL_BORDER_INDEX_RIGHT      = 4;  //셀의 오른쪽 테두리
        private const int EXCEL_BORDER_INDEX_BOTTOM     = 8;  //셀의 하단 테두리
        private const int EXCEL_BORDER_INDEX_INSIDE_VER = 16; //셀 범위 내의 모든 세로 셀 테두리
        private const int EXCEL_BORDER_INDEX_INSIDE_HOR = 32; //셀 범위 내의 모든 가로 셀 테두리
        private const int EXCEL_BORDER_INDEX_OUTSIDE_ALL= 15; //전체 바깥 테두리
        private const int EXCEL_BORDER_INDEX_INSIDE_ALL = 48; //셀 범위 내에 위치 한 테두리
        private const int EXCEL_BORDER_INDEX_ALL        = 63; //해당 셀 모든 테두리 ( left, top, right, bottom, inside_ver, inside_hor )

        /// <summary>
        /// These three references are set by ConnectExternalExcel and cleared by
        /// DisConnectExternalExcel. The write and picture methods can repoint externalWorkSheet to
        /// another sheet of the same workbook.
        /// </summary>
        public static Excel.Application externalXl = null;    //global excel instance
        public static Excel.Workbook externalWorkBook = null; //global workbook
        public static Excel.Worksheet externalWorkSheet = null; //global worksheet

        /// <summary>
        /// Main Excel window found by caption at connect time. It stays IntPtr.Zero when no window
        /// with that caption exists, and it is reset to IntPtr.Zero on disconnect.
        /// </summary>
        public static IntPtr externalExcelHwnd = IntPtr.Zero;
        
        /// <summary>
        /// Created lazily by GetInstance and never cleared, so every call after the first returns
        /// the same object.
        /// </summary>
        public static ExternalExcelControl MyControl = null;

        /// <summary>
        /// Callers pass these as plain ints in nLineStyle. The implicit values continue from 2, so
        /// DASH = 3, CONTINUOUS = 4, DASHDOT = 5, DASHDOTDOT = 6 and SLANT_DASHDOT = 7.
        /// </summary>
        public enum EN_XL_LINE_STYLE
        {
            EN_XL_LINE_STYLE_NONE = 0,
            EN_XL_LINE_STYLE_DOUBLE = 1,
            EN_XL_LINE_STYLE_DOT = 2,
            EN_XL_LINE_STYLE_DASH,
            EN_XL_LINE_STYLE_CONTINUOUS,
            EN_XL_LINE_STYLE_DASHDOT,
            EN_XL_LINE_STYLE_DASHDOTDOT,
            EN_XL_LINE_STYLE_SLANT_DASHDOT
        };

        /// <summary>
        /// Passed as ints in nWeight: Medium = 0, Hairline = 1, Thin = 2, Thick = 3.
        /// </summary>
        public enum EN_XL_BORDER_LINE_WEIGHT
        {
            EN_XL_BORDER_LINE_WEIGHT_Medium = 0,
            EN_XL_BORDER_LINE_WEIGHT_Hairline,
            EN_XL_BORDER_LINE_WEIGHT_Thin,
            EN_XL_BORDER_LINE_WEIGHT_Thick
        };

        /// <summary>
        /// Returns IntPtr.Zero when no top-level window has the given caption.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern void SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        
        private ExternalExcelControl()
        {
        }

        ~ExternalExcelControl()
        {
        }

        /// <summary>
        /// Creates the object on the first call and returns the stored one on every later call.
        /// </summary>
        public static ExternalExcelControl GetInstance()
        {

            if (MyControl == null)
            {
                MyControl = new ExternalExcelControl();
            }
             

            return MyControl;
        }

        /// <summary>
        /// Returns true when an external workbook is ready and false when the only workbook
        /// reachable is the one ExcelControl already owns. It also returns false when attaching
        /// fails after an application reference was already obtained.
        /// </summary>
        public bool ConnectExternalExcel()
        {
            // Earlier references are only cleared here, not released. Releasing them is what
            // DisConnectExternalExcel does.
            if (externalXl != null)
            {
                externalXl = null;
            }
            if (externalWorkBook != null || externalWorkSheet != null)
            {
                externalWorkBook = null;
                externalWorkSheet = null;
            }

            try
            {
                bool isExcelOpened = false;


                // A process named exactly "EXCEL" only decides whether to try attaching. If no
                // such process exists, a new instance is started instead.
                foreach (System.Diagnostics.Process theprocess in System.Diagnostics.Process.GetProcesses())
                {
                    if (theprocess.ProcessName.ToString() == "EXCEL")
                    {
                        isExcelOpened = true;
                        break;
                    }
                }

                if ( isExcelOpened == true )
                {
                    // Throws when no Excel application is registered as active. The catch below
                    // then starts a new instance, because externalXl is still null at that point.
                    externalXl = (Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");

                    externalXl.Visible = true;

                    externalWorkBook = externalXl.ActiveWorkbook;

                    // A running Excel with no open workbook gets a new blank one, so the later
                    // steps always have a workbook to use.
                    if (externalWorkBook == null)
                    {
                        externalWorkBook = externalXl.Workbooks.Add(Type.Missing);
                    }

                    // Excel's main window caption has the form "<workbook name> - Excel", so the
                    // handle is looked up from the active workbook's name.
                    externalExcelHwnd = FindWindow(null, externalWorkBook.Name + " - Excel");

                    ExcelControl excelControl = ExcelControl.GetInstance();
                    // Attaching to the active Excel can return the same workbook that ExcelControl
                    // drives. Comparing the COM references is what keeps this class from writing
                    // into that workbook.
                    if (externalWorkBook == excelControl.GetMyWorkBook())
                    {
                        // The workbook and application belong to ExcelControl, so they are dropped
                        // here without being released.
                        externalWorkBook = null;
                        externalXl = null;
                        externalExcelHwnd = IntPtr.Zero;
                        return false;
                    }

                    // The cast with 'as' leaves the sheet null if the active sheet is not a
                    // worksheet. The write and picture methods check for that and return false.
                    externalWorkSheet = externalWorkBook.ActiveSheet as Excel.Worksheet;
                }

                else
                {
                    // No Excel process was found, so a fresh visible instance with one new
                    // workbook is created and its first active sheet becomes the target.
                    externalXl = new Excel.ApplicationClass();

                    externalXl.Visible = true;

                    externalWorkBook = externalXl.Workbooks.Add(Type.Missing);

                    externalExcelHwnd = FindWindow(null, externalWorkBook.Name + " - Excel");

                    externalWorkSheet = (Excel.Worksheet)(externalWorkBook.ActiveSheet);

                    return true;
                }
            }
            catch
            {
                // externalXl is null only when attaching failed before an application was
                // obtained, for example when GetActiveObject threw. In that case a new instance is
                // started. Any failure after that point returns false with the state partly
                // filled.
                if (externalXl == null)
                {
                    externalXl = new Excel.ApplicationClass();

                    externalXl.Visible = true;

                    externalWorkBook = externalXl.Workbooks.Add(Type.Missing);

                    externalExcelHwnd = FindWindow(null, externalWorkBook.Name + " - Excel");

                    externalWorkSheet = (Excel.Worksheet)(externalWorkBook.ActiveSheet);

                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Reached only after a successful attach to an already running Excel.
            return true;
        }


        /// <summary>
        /// Reads one cell of the current worksheet, with 1-based row and column. Any COM or
        /// null-reference failure, for example a null worksheet after connecting while a chart
        /// sheet was active, is caught and gives "".
        /// </summary>
        public string ReadExternalExcelData(int row, int column)
        {
            if (externalWorkBook == null)
            {
                return "";
            }
            try
            {
                // A range from the cell to itself gives a single-cell Range, which is the only
                // shape ReadValidValue turns into text.
                Excel.Range rangeCell = externalWorkSheet.get_Range(externalWorkSheet.Cells[row, column], externalWorkSheet.Cells[row, column]);
                return ReadValidValue(rangeCell);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the string into one cell and then applies alignment codes. For both HAlign and
        /// VAlign, 1, 2 and 3 mean left/top, center and right/bottom. Any other value leaves that
        /// alignment as it is.
        /// </summary>
        public bool WriteExternalExcelData(int row, int column, string value, int HAlign, int VAlign, string sheetName)
        {
            if (externalXl == null)
            {
                return false;
            }

            if (externalWorkBook == null)
            {
                return false;
            }

            // A null sheetName keeps the current worksheet, and "" switches to the workbook's
            // active sheet. Any other name is matched without regard to case. If no sheet matches,
            // the write goes to whichever sheet was current before, and the choice made here stays
            // current for later calls.
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Excel.Worksheet sheetItem in externalWorkBook.Worksheets)
                    {
                        if (sheetItem.Name.ToString().ToUpper() == sheetName.ToUpper())
                        {
                            externalWorkSheet = sheetItem;
                        }
                    }
                }
                else
                {
                    externalWorkSheet = externalWorkBook.ActiveSheet as Excel.Worksheet;
                    if (externalWorkSheet == null)
                    {
                        return false;
                    }
                }
            }

            // The sheet stays null when a chart sheet was active at connect.
            if (externalWorkSheet == null)
            {
                return false;
            }

            //XlCellType.xlCellTypeLastCell 사용 시 메모리 증가 현상 발견
            //이를 피하기 위해 Range 재조립 방법 사용
            Excel.Range rangeCell = externalWorkSheet.Cells.get_Item(row, column) as Excel.Range;
            

            // get_Item returns an object; the 'as' cast yields null if it is not a Range, and the
            // write is then refused.
            if (rangeCell == null)
            {
                return false;
            }

            // The text is assigned through Value2, so Excel parses it as it would typed input. For
            // example, "12" ends up stored as a number.
            rangeCell.Value2 = value;

            if (HAlign == 1)
            {
                // 왼쪽 정렬 = xlHAlignLeft
                rangeCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            }
            else if (HAlign == 2)
            {
                // 가운데 정열 = xlHAlignCenter
                rangeCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            }
            else if (HAlign == 3)
            {
                // 오른쪽 정렬 = xlHAlignRight
                rangeCell.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            }

            if (VAlign == 1)
            {
                // Alignment Top = xlVAlignTop
                rangeCell.VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
            }
            else if (VAlign == 2)
            {
                // Alignment Center = xlVAlignCenter
                rangeCell.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
            }
            else if (VAlign == 3)
            {
                // Alignment Bottom = xlVAlignBottom
                rangeCell.VerticalAlignment = Excel.XlVAlign.xlVAlignBottom;
            }

            return true;
        }

        /// <summary>
        /// Merges the block between the two corner cells and then aligns it, using the same 1/2/3
        /// codes as WriteExternalExcelData. Nothing happens when GetRange returns null because no
        /// workbook is connected.
        /// </summary>
        public void MergeExternalExcelCell(int row1, int col1, int row2, int col2, int nHorAlign, int nVerAlign)
        {
            // Get Range
            Excel.Range range = GetRange(row1, col1, row2, col2);
            
            if (range != null)
            {
                // Merge cells
                range.Merge(Type.Missing);

                if (nHorAlign == 1)
                {
                    // 왼쪽 정렬 = xlHAlignLeft
                    range.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
                }
                else if (nHorAlign == 2)
                {
                    // 가운데 정열 = xlHAlignCenter
                    range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                }
                else if (nHorAlign == 3)
                {
                    // 오른쪽 정렬 = xlHAlignRight
                    range.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
                }

                if (nVerAlign == 1)
                {
                    // Alignment Top = xlVAlignTop
                    range.VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
                }
                else if (nVerAlign == 2)
                {
                    // Alignment Center = xlVAlignCenter
                    range.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                }
                else if (nVerAlign == 3)
                {
                    // Alignment Bottom = xlVAlignBottom
                    range.VerticalAlignment = Excel.XlVAlign.xlVAlignBottom;
                }
            }
        }

        //nType : per EXCEL_BORDER_INDEX_LEFT   to EXCEL_BORDER_INDEX_INSIDE_HOR
        //nLineStyle : per EN_XL_LINE_STYLE
        //nWeight : per EN_XL_BORDER_LINE_WEIGHT
        public void SetExternalExcelBorderStyle(int row1, int col1, int row2, int col2, int nType, int nLineStyle, int nWeight, int color)
        {
            // Get Range
            Excel.Range range = GetRange(row1, col1, row2, col2);

            // nType is a bitmask of the EXCEL_BORDER_INDEX constants, nLineStyle and nWeight are
            // the enum ints, and color is an Excel color value (red + green*256 + blue*65536, so
            // 255 is red). Both diagonals are always cleared first, whatever nType asks for.
            if (range != null)
            {
                //Reset
                range.Borders[Excel.XlBordersIndex.xlDiagonalUp].LineStyle = Excel.XlLineStyle.xlLineStyleNone;
                range.Borders[Excel.XlBordersIndex.xlDiagonalDown].LineStyle = Excel.XlLineStyle.xlLineStyleNone;

                //LineStyle
                Excel.XlLineStyle enLinestyle = Excel.XlLineStyle.xlLineStyleNone;

                // Maps the enum int to Excel's line style. EN_XL_LINE_STYLE_NONE (0) and any
                // unknown value stay xlLineStyleNone, which removes the selected borders instead
                // of drawing them.
                if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DOUBLE)
                {
                    enLinestyle = Excel.XlLineStyle.xlDouble;
                }
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DOT)
                {
                    enLinestyle = Excel.XlLineStyle.xlDot;
                }
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASH)
                {
                    enLinestyle = Excel.XlLineStyle.xlDash;
                }
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASHDOT)
                {
                    enLinestyle = Excel.XlLineStyle.xlDashDot;
                }
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_DASHDOTDOT)
                {
                    enLinestyle = Excel.XlLineStyle.xlDashDotDot;
                }
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_CONTINUOUS)
                {
                    enLinestyle = Excel.XlLineStyle.xlContinuous;
                }
                else if (nLineStyle == (int)EN_XL_LINE_STYLE.EN_XL_LINE_STYLE_SLANT_DASHDOT)
                {
                    enLinestyle = Excel.XlLineStyle.xlSlantDashDot;
                }

                //Weight
                Excel.XlBorderWeight enWeight = Excel.XlBorderWeight.xlMedium;
                
                // Any value outside 0 to 3 keeps the xlMedium default.
                if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Medium)
                {
                    enWeight = Excel.XlBorderWeight.xlMedium;
                }
                else if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Hairline)
                {
                    enWeight = Excel.XlBorderWeight.xlHairline;
                }
                else if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thick)
                {
                    enWeight = Excel.XlBorderWeight.xlThick;
                }
                else if (nWeight == (int)EN_XL_BORDER_LINE_WEIGHT.EN_XL_BORDER_LINE_WEIGHT_Thin)
                {
                    enWeight = Excel.XlBorderWeight.xlThin;
                }

                // Each edge is handled on its own. For example, nType 15 sets left, top, right and
                // bottom but leaves the inner lines unchanged, and 63 sets all six.
                if ((nType & EXCEL_BORDER_INDEX_LEFT) > 0)
                {
                    range.Borders[Excel.XlBordersIndex.xlEdgeLeft].LineStyle = enLinestyle;
                    // Style, color and weight are written to the same Border object for each
                    // selected edge, so one call gives all chosen edges one look.
                    range.Borders[Excel.XlBordersIndex.xlEdgeLeft].Color = color;
                    range.Borders[Excel.XlBordersIndex.xlEdgeLeft].Weight = enWeight;
                }

                if ((nType & EXCEL_BORDER_INDEX_TOP) > 0)
                {
                    range.Borders[Excel.XlBordersIndex.xlEdgeTop].LineStyle = enLinestyle;
                    range.Borders[Excel.XlBordersIndex.xlEdgeTop].Color = color;
                    range.Borders[Excel.XlBordersIndex.xlEdgeTop].Weight = enWeight;
                }

                if ((nType & EXCEL_BORDER_INDEX_RIGHT) > 0)
                {
                    range.Borders[Excel.XlBordersIndex.xlEdgeRight].LineStyle = enLinestyle;
                    range.Borders[Excel.XlBordersIndex.xlEdgeRight].Color = color;
                    range.Borders[Excel.XlBordersIndex.xlEdgeRight].Weight = enWeight;
                }

                if ((nType & EXCEL_BORDER_INDEX_BOTTOM) > 0)
                {
                    range.Borders[Excel.XlBordersIndex.xlEdgeBottom].LineStyle = enLinestyle;
                    range.Borders[Excel.XlBordersIndex.xlEdgeBottom].Color = color;
                    range.Borders[Excel.XlBordersIndex.xlEdgeBottom].Weight = enWeight;
                }

                if ((nType & EXCEL_BORDER_INDEX_INSIDE_VER) > 0)
                {
                    range.Borders[Excel.XlBordersIndex.xlInsideVertical].LineStyle = enLinestyle;
                    range.Borders[Excel.XlBordersIndex.xlInsideVertical].Color = color;
                    range.Borders[Excel.XlBordersIndex.xlInsideVertical].Weight = enWeight;
                }

                if ((nType & EXCEL_BORDER_INDEX_INSIDE_HOR) > 0)
                {
                    range.Borders[Excel.XlBordersIndex.xlInsideHorizontal].LineStyle = enLinestyle;
                    range.Borders[Excel.XlBordersIndex.xlInsideHorizontal].Color = color;
                    range.Borders[Excel.XlBordersIndex.xlInsideHorizontal].Weight = enWeight;
                }
            }
        }

        /// <summary>
        /// Places a picture with its top-left corner at a cell. The cell's position in points is
        /// read on the chosen sheet, and then the float overload does the insert. Sheet selection
        /// follows the same null / "" / name rules as WriteExternalExcelData.
        /// </summary>
        public bool InsertExternalExcelPicture(int row, int col,
                                       float fWidth, float fHeight,
                                       string strPath,
                                       string sheetName)
        {
            if ( IsValidateWorkBook() == false )
            {
                return false;
            }

            //!----------------------------------------------------------------------
            //! Set Target Sheet
            //!
            //!----------------------------------------------------------------------
            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Excel.Worksheet sheetItem in externalWorkBook.Worksheets)
                    {
                        if (sheetItem.Name.ToString().ToUpper() == sheetName.ToUpper())
                        {
                            externalWorkSheet = sheetItem;
                        }
                    }
                }
                else
                {
                    externalWorkSheet = externalWorkBook.ActiveSheet as Excel.Worksheet;
                    if (externalWorkSheet == null)
                    {
                        return false;
                    }
                }
            }


            if (externalWorkSheet == null)
            {
                return false;
            }

            //!----------------------------------------------------------------------
            //! Save Left ,,Top
            //!
            //!----------------------------------------------------------------------
            Excel.Range rangeCell = externalWorkSheet.get_Range(externalWorkSheet.Cells[row, col], externalWorkSheet.Cells[row, col]);

            if ( rangeCell == null)
            {
                return false;
            }

            // Left and Top come back as COM objects. Converting to a string and parsing it with
            // the current culture gives the float the overload needs, for example "48" becomes
            // 48.0f.
            String strLeft = rangeCell.Left.ToString();
            String strTop = rangeCell.Top.ToString();

            float fLeft = float.Parse(strLeft);
            float fTop = float.Parse(strTop);

            //!----------------------------------------------------------------------
            //! Insert Picture with Left, Top
            //!
            //!----------------------------------------------------------------------
            InsertExternalExcelPicture(fLeft, fTop, fWidth, fHeight, strPath, sheetName);

            return true;
        }

        /// <summary>
        /// Inserts the image file at an absolute position in points. The picture is embedded in the
        /// workbook (saveWithDocument true) and not linked to the file (linkToFile false).
        /// </summary>
        public bool InsertExternalExcelPicture(float fLeft, float fTop,
                                               float fWidth, float fHeight,
                                               string strPath,
                                               string sheetName)
        {
            if ( IsValidateWorkBook() == false )
            {
                return false;
            }

            if (sheetName != null)
            {
                if (sheetName != "")
                {
                    foreach (Excel.Worksheet sheetItem in externalWorkBook.Worksheets)
                    {
                        if (sheetItem.Name.ToString().ToUpper() == sheetName.ToUpper())
                        {
                            externalWorkSheet = sheetItem;
                        }
                    }
                }
                else
                {
                    externalWorkSheet = externalWorkBook.ActiveSheet as Excel.Worksheet;
                    if (externalWorkSheet == null)
                    {
                        return false;
                    }
                }
            }

            if (externalWorkSheet == null)
            {
                return false;
            }

            Microsoft.Office.Core.MsoTriState enShowLink = Microsoft.Office.Core.MsoTriState.msoFalse;
            Microsoft.Office.Core.MsoTriState enSaveWithDoc = Microsoft.Office.Core.MsoTriState.msoTrue;

            externalWorkSheet.Shapes.AddPicture(strPath,
                                                enShowLink,
                                                enSaveWithDoc,
                                                fLeft,      //left,
                                                fTop,       //top,
                                                fWidth,     //width,
                                                fHeight);   //height)

            return true;
        }

        /// <summary>
        /// True only when both the application and the workbook are set. The worksheet is not
        /// checked here.
        /// </summary>
        public bool IsValidateWorkBook()
        {
            if (externalXl == null)
            {
                return false;
            }

            if (externalWorkBook == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a Range from two 1-based corner cells. A non-positive row or column is passed to
        /// Cells.Item as an omitted argument (Type.Missing). It returns null, and fails a debug
        /// assertion, when no workbook is connected.
        /// </summary>
        public Excel.Range GetRange(int row1, int col1, int row2, int col2)
        {
            if (IsValidateWorkBook() == false)
            {
                System.Diagnostics.Debug.Assert(false);
                return null;
            }

            // Falls back to the active sheet when none is selected yet. The result can still be
            // null if the active sheet is a chart.
            if (externalWorkSheet == null)
            {
                externalWorkSheet = externalWorkBook.ActiveSheet as Excel.Worksheet;
            }

            // Each corner is turned into a relative A1 address, for example (2,3) gives "C2". With
            // the second corner (5,5) giving "E5", the returned range is C2:E5.
            String address1 = (externalWorkSheet.Cells.get_Item(row1 <= 0 ? Type.Missing : (object)row1,
                                                       col1 <= 0 ? Type.Missing : (object)col1) as Excel.Range)
                                                       .get_Address(false,
                                                       false,
                                                       Excel.XlReferenceStyle.xlA1,
                                                       false,
                                                       false).ToString();
            String address2 = (externalWorkSheet.Cells.get_Item(row2 <= 0 ? Type.Missing : (object)row2,
                                                       col2 <= 0 ? Type.Missing : (object)col2) as Excel.Range)
                                                       .get_Address(false,
                                                       false,
                                                       Excel.XlReferenceStyle.xlA1,
                                                       false,
                                                       false).ToString();

            return externalWorkSheet.get_Range(address1, address2);
        }

        /// <summary>
        /// Lets the user pick cells in the external Excel window and reports the block as 1-based
        /// column and row bounds. It returns false when no workbook is connected or the prompt
        /// fails.
        /// </summary>
        public bool GetExternalExcelRange(ref int left, ref int top, ref int right, ref int bottom)
        {
            if (externalWorkBook == null)
            {
                return false;
            }
            try
            {
                // Brings the Excel window forward so the prompt shows over other windows. The
                // handle is IntPtr.Zero if the caption was not found at connect time.
                SetForegroundWindow(externalExcelHwnd);

                // select range
                Excel.Range range;
                // InputBox type 8 asks for a cell reference and returns a Range. Cancelling
                // returns a boolean instead, so the cast throws and the catch returns false.
                range = (Excel.Range)externalWorkBook.Application.InputBox("Select Cell Range", "Select Cells", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8);
                range.Select();

                if (range != null)
                {
                    // Bounds come from the top-left cell plus the size. For example, selecting
                    // C2:E5 gives left 3, top 2, right 3+3-1 = 5 and bottom 2+4-1 = 5.
                    left = range.Column;
                    top = range.Row;
                    right = left + range.Columns.Count - 1;
                    bottom = top + range.Rows.Count - 1;
                }
                else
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


        /// <summary>
        /// Releases the COM references held for the external Excel and clears all static state,
        /// including the window handle. Excel is not told to close or quit, so the window stays
        /// open for the user. This needs externalXl to be set whenever a workbook or sheet is set,
        /// because the Worksheets and Workbooks collections are reached through it.
        /// </summary>
        public void DisConnectExternalExcel()
        {
            if (externalWorkBook != null ||
                externalWorkSheet != null)
            {
                // The worksheet is released first, then the sheet collection, then the workbook
                // and the workbook collection, and the application last. FinalReleaseComObject
                // drops each runtime wrapper's count to zero at once.
                if (externalWorkSheet != null && Marshal.IsComObject(externalWorkSheet))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(externalWorkSheet);
                if (Marshal.IsComObject(externalXl.Worksheets))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(externalXl.Worksheets);

                if (Marshal.IsComObject(externalWorkBook))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(externalWorkBook);
                if (Marshal.IsComObject(externalXl.Workbooks))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(externalXl.Workbooks);

                externalWorkBook = null;
                externalWorkSheet = null;
            }

            // The application is released after everything fetched from it.
            if (externalXl != null)
            {
                if (Marshal.IsComObject(externalXl))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(externalXl);
                externalXl = null;
            }

            externalExcelHwnd = IntPtr.Zero;

            // The collect, wait for finalizers, collect sequence lets wrappers that are no longer
            // referenced, such as temporary Ranges from earlier calls, finalize and release their
            // COM objects now instead of at some later collection.
            GC.GetTotalMemory(false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.GetTotalMemory(true);
        }


        /// <summary>
        /// Returns the current external workbook, which is null when not connected.
        /// </summary>
        public Excel.Workbook GetMyWorkBook()
        {
            return externalWorkBook;
        }

        /// <summary>
        /// Gives text only for a single cell; multi-cell ranges and null give "". A displayed
        /// "#VALUE!" or "#REF!" is returned exactly as shown. Otherwise the raw Value2 is used, so
        /// a cell shown as "1,234.50" returns "1234.5" and a date returns its serial number.
        /// </summary>
        private string ReadValidValue(Excel.Range rangeCell)
        {
            if (rangeCell == null)
            {
                return "";
            }

            if (rangeCell.Count == 1)
            {
                if (rangeCell.Text != null)
                {
                    String strResult = rangeCell.Text.ToString();
                    if (strResult.Contains("#VALUE!") || strResult.Contains("#REF!"))
                    {
                        return strResult;
                    }
                }

                if (rangeCell.Value2 != null)
                {
                    return rangeCell.Value2.ToString();
                }
            }
            return "";
        }
    }
}
