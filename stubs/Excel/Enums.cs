// Stand-in for the Excel interop assembly: the enumerations that the control uses, nothing more.

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse = 0,
        msoTrue = -1,
    }

    public enum MsoSyncEventType
    {
        msoSyncEventDownloadInitiated = 0,
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150,
    }

    public enum XlHAlign
    {
        xlHAlignGeneral = 1,
        xlHAlignLeft = -4131,
        xlHAlignCenter = -4108,
        xlHAlignRight = -4152,
    }

    public enum XlVAlign
    {
        xlVAlignTop = -4160,
        xlVAlignCenter = -4108,
        xlVAlignBottom = -4107,
    }

    public enum XlBordersIndex
    {
        xlDiagonalDown = 5,
        xlDiagonalUp = 6,
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10,
        xlInsideVertical = 11,
        xlInsideHorizontal = 12,
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlDash = -4115,
        xlDashDot = 4,
        xlDashDotDot = 5,
        xlDot = -4118,
        xlDouble = -4119,
        xlSlantDashDot = 13,
        xlLineStyleNone = -4142,
    }

    public enum XlBorderWeight
    {
        xlHairline = 1,
        xlThin = 2,
        xlMedium = -4138,
        xlThick = 4,
    }

    public enum XlUnderlineStyle
    {
        xlUnderlineStyleNone = -4142,
        xlUnderlineStyleSingle = 2,
        xlUnderlineStyleDouble = -4119,
        xlUnderlineStyleSingleAccounting = 4,
        xlUnderlineStyleDoubleAccounting = 5,
    }

    public enum XlFileFormat
    {
        xlExcel12 = 50,
        xlOpenXMLWorkbook = 51,
    }

    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
    }

    public enum XlSheetType
    {
        xlWorksheet = -4167,
    }

    /// <summary>
    /// Excel's XlYesNoGuess also has xlGuess, 0, which this stub leaves out.
    /// </summary>
    public enum XlYesNoGuess
    {
        xlYes = 1,
        xlNo = 2,
    }

    public enum XlListObjectSourceType
    {
        xlSrcRange = 1,
    }

    public enum XlWindowState
    {
        xlMaximized = -4137,
        xlMinimized = -4140,
        xlNormal = -4143,
    }
}
