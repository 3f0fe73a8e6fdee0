/*
 * Connects the shared static Excel application xl to this control's handlers, and breaks that link
 * when the control shuts down. RegisterExcelEventHandler and UnregisterExcelEventHandler name the
 * same seventeen events with the same handler methods, so an event added to one must be added to
 * the other. CloseControl does its work in a fixed order: it detaches the handlers if they are
 * registered, saves on request, closes MyWorkBook, then quits xl.
 */
using System;
using System.Reflection;
using Microsoft.Office.Interop.Excel;

namespace ZALTANIA
{
    public partial class ExcelControl
    {
        #region Excel event registration
        /// <summary>
        /// Attaches the control's handlers to the application events of xl. Excel's application
        /// has no Quit event, so OnQuit is not attached.
        /// </summary>
        public void RegisterExcelEventHandler()
        {
            // Each += adds one more subscription. Calling this twice makes every handler run twice
            // per event, and a single UnregisterExcelEventHandler call then removes only one of
            // the two.
            ExcelControl.xl.WorkbookBeforeClose += new AppEvents_WorkbookBeforeCloseEventHandler(OnClose);
            ExcelControl.xl.WorkbookOpen += new AppEvents_WorkbookOpenEventHandler(OnOpenWorkBook);
            ExcelControl.xl.NewWorkbook += new AppEvents_NewWorkbookEventHandler(OnNewWorkBook);
            ExcelControl.xl.WorkbookBeforeSave += new AppEvents_WorkbookBeforeSaveEventHandler(OnBeforeSave);
            ExcelControl.xl.WorkbookActivate += new AppEvents_WorkbookActivateEventHandler(OnWorkBookActivate);
            ExcelControl.xl.WorkbookDeactivate += new AppEvents_WorkbookDeactivateEventHandler(OnWorkBookDeactivate);
            ExcelControl.xl.SheetActivate += new AppEvents_SheetActivateEventHandler(OnWorkSheetActivate);
            ExcelControl.xl.SheetDeactivate += new AppEvents_SheetDeactivateEventHandler(OnWorkSheetDeactivate);
            ExcelControl.xl.SheetCalculate += new AppEvents_SheetCalculateEventHandler(OnSheetCalculate);
            ExcelControl.xl.AfterCalculate += new AppEvents_AfterCalculateEventHandler(OnAfterCalculate);
            ExcelControl.xl.WorkbookSync += new AppEvents_WorkbookSyncEventHandler(OnWorkbookSyncEvent);
            ExcelControl.xl.WorkbookNewSheet += new AppEvents_WorkbookNewSheetEventHandler(OnNewSheet);
            ExcelControl.xl.SheetPivotTableUpdate += new AppEvents_SheetPivotTableUpdateEventHandler(OnSheetPivotTableUpdate);
            ExcelControl.xl.SheetChange += new AppEvents_SheetChangeEventHandler(OnSheetChange);
            ExcelControl.xl.SheetBeforeDoubleClick += new AppEvents_SheetBeforeDoubleClickEventHandler(OnSheetDoubleClickBefore);
            ExcelControl.xl.SheetBeforeRightClick += new AppEvents_SheetBeforeRightClickEventHandler(OnSheetRightClickBefore);
            ExcelControl.xl.SheetSelectionChange += new AppEvents_SheetSelectionChangeEventHandler(OnSheetSelectionChange);
        }
        /// <summary>
        /// A new delegate over the same method and the same instance compares equal to the one that
        /// was added, so each -= finds and removes its registered handler. Removing a handler that
        /// is not attached changes nothing.
        /// </summary>
        private void UnregisterExcelEventHandler()
        {
            ExcelControl.xl.WorkbookBeforeClose -= new AppEvents_WorkbookBeforeCloseEventHandler(OnClose);
            ExcelControl.xl.WorkbookOpen -= new AppEvents_WorkbookOpenEventHandler(OnOpenWorkBook);
            ExcelControl.xl.NewWorkbook -= new AppEvents_NewWorkbookEventHandler(OnNewWorkBook);
            ExcelControl.xl.WorkbookBeforeSave -= new AppEvents_WorkbookBeforeSaveEventHandler(OnBeforeSave);
            ExcelControl.xl.WorkbookActivate -= new AppEvents_WorkbookActivateEventHandler(OnWorkBookActivate);
            ExcelControl.xl.WorkbookDeactivate -= new AppEvents_WorkbookDeactivateEventHandler(OnWorkBookDeactivate);
            ExcelControl.xl.SheetActivate -= new AppEvents_SheetActivateEventHandler(OnWorkSheetActivate);
            ExcelControl.xl.SheetDeactivate -= new AppEvents_SheetDeactivateEventHandler(OnWorkSheetDeactivate);
            ExcelControl.xl.SheetCalculate -= new AppEvents_SheetCalculateEventHandler(OnSheetCalculate);
            ExcelControl.xl.AfterCalculate -= new AppEvents_AfterCalculateEventHandler(OnAfterCalculate);
            ExcelControl.xl.WorkbookSync -= new AppEvents_WorkbookSyncEventHandler(OnWorkbookSyncEvent);
            ExcelControl.xl.WorkbookNewSheet -= new AppEvents_WorkbookNewSheetEventHandler(OnNewSheet);
            ExcelControl.xl.SheetPivotTableUpdate -= new AppEvents_SheetPivotTableUpdateEventHandler(OnSheetPivotTableUpdate);
            ExcelControl.xl.SheetChange -= new AppEvents_SheetChangeEventHandler(OnSheetChange);
            ExcelControl.xl.SheetBeforeDoubleClick -= new AppEvents_SheetBeforeDoubleClickEventHandler(OnSheetDoubleClickBefore);
            ExcelControl.xl.SheetBeforeRightClick -= new AppEvents_SheetBeforeRightClickEventHandler(OnSheetRightClickBefore);
            ExcelControl.xl.SheetSelectionChange -= new AppEvents_SheetSelectionChangeEventHandler(OnSheetSelectionChange);
        }
        /// <summary>
        /// Closing the workbook raises WorkbookBeforeClose, which would run OnClose again, so the
        /// handlers that CreateExcel registered are detached first. Returns true once the workbook
        /// is closed and the control's Excel has quit.
        /// </summary>
        public bool CloseControl(bool bSaveCheck)
        {
            // Detaching comes before the save and the close below. When the handlers were
            // attached, neither OnBeforeSave nor OnClose then runs for this shutdown.
            if (m_bRegisterEvent)
                UnregisterExcelEventHandler();
            // A save happens only when the caller asks for the check and the workbook has unsaved
            // changes. With bSaveCheck false, or with Saved true, it is skipped.
            if (bSaveCheck && ExcelControl.MyWorkBook.Saved == false)
                DocumentSave_Managed("");
            // SaveChanges false closes without a prompt and drops whatever is still unsaved, so
            // with bSaveCheck false any edits since the last save are lost.
            ExcelControl.MyWorkBook.Close(false, Missing.Value, Missing.Value);
            ExcelControl.xl.Quit();
            // Every path that returns gives true; a failure in Close or Quit ends the call with an
            // exception instead.
            return true;
        }
        #endregion
    }
}
