/*
 * Drives a HostSession per test through the control's naming, recalculation, event and
 * shared-memory calls, and checks what reaches the host side. Tests that check events clear the
 * static HostSession.Events list just before the step under test, so the expectations cover only
 * what that step produced, in arrival order. Rows and columns go in one-based, while addresses,
 * change, selection and row-delete reports come back zero-based. The tag tests set the
 * m_PTAGEvent, m_OTAGEvent and m_ITEXTEvent handlers first, because OnPTAG, OnOTAG and OnITEXT
 * return whatever those handlers give.
 */
using System;
using System.IO.MemoryMappedFiles;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZALTANIA;

namespace Tests
{
    /// <summary>
    /// Named cells, recalculation, Excel's events as the host's callbacks receive them, and the
    /// PTAG, OTAG and ITEXT answers written to shared memory.
    /// </summary>
    public class NamesAndEventsTests
    {
        [Fact]
        public void NamedCellsAreSetFoundAndRead()
        {
            using (HostSession host = new HostSession())
            {
                // A name can be set once: naming a second cell with a name already in use fails,
                // and so does row 0, so rows start at 1.
                Assert.True(host.Control.SetCellName("iCAD_A", 2, 1, "Sheet1"));
                Assert.False(host.Control.SetCellName("iCAD_A", 3, 1, "Sheet1"));
                Assert.False(host.Control.SetCellName("iCAD_B", 0, 1, "Sheet1"));
                Assert.True(host.Control.ExistCellName("iCAD_A"));
                Assert.False(host.Control.ExistCellName("iCAD_B"));
                int row = 0, col = 0;
                string sheet = "";
                // GetAddress returns the position zero-based: the name set on row 2, column 1
                // comes back as row 1, column 0 with its sheet. The three values are boxed into
                // arrays so that one assertion compares them all.
                Assert.True(host.Control.GetAddress("iCAD_A", ref row, ref col, ref sheet));
                Assert.Equal(new object[] { 1, 0, "Sheet1" }, new object[] { row, col, sheet });
                Assert.False(host.Control.GetAddress("iCAD_B", ref row, ref col, ref sheet));
                string name = "";
                // The reverse lookup finds the name from the one-based address it was set on, and
                // an unnamed cell gives false.
                Assert.True(host.Control.GetNameByAdress(ref name, 2, 1, "Sheet1"));
                Assert.Equal("iCAD_A", name);
                Assert.False(host.Control.GetNameByAdress(ref name, 3, 1, "Sheet1"));
                // ReadByName reads the named cell's value, and an unknown name reads as an empty
                // string rather than failing.
                host.Control.Write(2, 1, "42", 0, 0, null);
                Assert.Equal("42", host.Control.ReadByName("iCAD_A"));
                Assert.Equal("", host.Control.ReadByName("iCAD_B"));
            }
        }

        [Fact]
        public void UpdateFromUDFSendsTheNamedCellsThatDependOnTheFunctions()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.Write(2, 1, "21", 0, 0, null);
                host.Control.WriteFunction(2, 2, "=RC[-1]*2", null);
                host.Control.SetCellName("iCAD_A", 2, 1, "Sheet1");
                host.Control.SetCellName("iCAD_B", 2, 2, "Sheet1");
                host.Control.SetCellName("Other", 3, 3, "Sheet1");
                // ResetNameMap runs after every name is set. Events is cleared after that call, so
                // only the UpdateFromUDF reports remain.
                host.Control.ResetNameMap(false);
                HostSession.Events.Clear();
                // B2 doubles A2, so marking A2 with SetFuncInfo sends two values: iCAD_A, which is
                // A2 itself with 21, and iCAD_B on B2 with 42. Other on C3 does not depend on A2
                // and is left out.
                host.Control.SetFuncInfo("Sheet1!$A$2", 1);
                host.Control.UpdateFromUDF();
                // Each report reads "NameValue name=value flag", and the batch closes with an
                // entry that has an empty name and value and the flag True.
                Assert.Equal(new[] { "NameValue iCAD_A=21 False", "NameValue iCAD_B=42 False", "NameValue = True" }, HostSession.Events);
                HostSession.Events.Clear();
                // With no SetFuncInfo in between, a second UpdateFromUDF sends nothing.
                host.Control.UpdateFromUDF();
                Assert.Empty(HostSession.Events);
            }
        }

        [Fact]
        public void ResetNameMapDeletesBrokenNames()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.AddSheet("Gone");
                host.Control.SetCellName("iCAD_G", 1, 1, "Gone");
                host.Control.SelectSheet("Sheet1");
                host.Control.DeleteSheet("Gone");
                // A name on a sheet that has since been deleted still exists until ResetNameMap
                // runs, and that call removes it.
                Assert.True(host.Control.ExistCellName("iCAD_G"));
                host.Control.ResetNameMap(false);
                Assert.False(host.Control.ExistCellName("iCAD_G"));
            }
        }

        [Fact]
        public void CheckRecursiveCellReentersItextAndOtagFormulas()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.WriteFunction(2, 1, "=ITEXT(\"P-1\")", null);
                host.Control.WriteFunction(2, 2, "=RC[-1]&\"!\"", null);
                host.Control.SetCellName("iCAD_B", 2, 2, "Sheet1");
                // iCAD_B's formula refers to A2, which holds an ITEXT call, so the check finds it
                // one level away.
                Assert.True(host.Control.CheckRecursiveCell("iCAD_B", 1, 2));
                host.Control.SetCellName("iCAD_A", 2, 1, "Sheet1");
                // Naming the ITEXT cell itself is found as well.
                Assert.True(host.Control.CheckRecursiveCell("iCAD_A", 1, 2));
                host.Control.WriteFunction(3, 2, "=1+1", null);
                host.Control.WriteFunction(3, 3, "=RC[-1]&\"!\"", null);
                host.Control.SetCellName("iCAD_C", 3, 3, "Sheet1");
                // The C3 chain ends at =1+1 with no ITEXT or OTAG call, so the check gives false.
                Assert.False(host.Control.CheckRecursiveCell("iCAD_C", 1, 2));
            }
        }

        [Fact]
        public void RecalculationReportsEachSheetThenTheEndAndSimpleModeLeavesTheUdfCells()
        {
            using (HostSession host = new HostSession())
            {
                host.Control.WriteFunction(1, 1, "=1+1", null);
                host.Control.SetCellName("iCAD_A", 1, 1, "Sheet1");
                host.Control.ResetNameMap(false);
                host.Control.SetFuncInfo("Sheet1!$A$1", 1);
                HostSession.Events.Clear();
                // With simple mode on, Calculate reports only the sheet and the end. The NameValue
                // reports for A1, which SetFuncInfo marked, are left out.
                host.Control.SetSimpleAfterCalc(true);
                host.Control.Calculate();
                host.Control.SetSimpleAfterCalc(false);
                Assert.Equal(new[] { "Calculate Sheet1", "AfterCalculate" }, HostSession.Events);
                HostSession.Events.Clear();
                // Without simple mode, the named UDF cell's value (=1+1, so 2) and the closing
                // True entry come between the sheet report and AfterCalculate.
                host.Control.Calculate();
                Assert.Equal(new[] { "Calculate Sheet1", "NameValue iCAD_A=2 False", "NameValue = True", "AfterCalculate" }, HostSession.Events);
            }
        }

        [Fact]
        public void ValueChangesAreSentWithZeroBasedRowsAndColumns()
        {
            using (HostSession host = new HostSession())
            {
                HostSession.Events.Clear();
                // Write(3, 2) is row 3, column 2, and it is reported as 2,1.
                host.Control.Write(3, 2, "x", 0, 0, null);
                host.Control.Write(3, 3, "y", 0, 0, null);
                // Clear(3, 2, 4, 3) spans rows 3 to 4 and columns 2 to 3. It is reported as four
                // zero-based cells with empty values, and the expectation holds that same report
                // twice.
                Assert.True(host.Control.Clear(3, 2, 4, 3));
                Assert.Equal(new[] { "Change Sheet1 2,1=x", "Change Sheet1 2,2=y", "Change Sheet1 2,1=;2,2=;3,1=;3,2=", "Change Sheet1 2,1=;2,2=;3,1=;3,2=" }, HostSession.Events);
            }
        }

        [Fact]
        public void FullRowChangesAreReportedAsRowDeletes()
        {
            using (HostSession host = new HostSession())
            {
                for (int row = 1; row <= 5; row++)
                    host.Control.Write(row, 1, "row " + row, 0, 0, null);
                host.Control.SetUseChangeSelection(true);
                // Change selection is turned on and a cell is selected before the events are
                // cleared, so the expectations hold only the reports from the clears.
                host.Control.Select(1, 1, 1, 1);
                HostSession.Events.Clear();
                // The clears go straight to the worksheet through interop, not through the
                // control. Clearing all of row 5 arrives as a row delete with its zero-based row,
                // 4.
                ExcelControl.MyWorkSheet.get_Range("5:5", Type.Missing).Clear();
                Assert.Equal(new[] { "Delete rows Sheet1 4" }, HostSession.Events);
                HostSession.Events.Clear();
                // Clearing a whole column, C, which holds no data, is reported as DataUpdated
                // instead of as a delete.
                ExcelControl.MyWorkSheet.get_Range("C:C", Type.Missing).ClearContents();
                Assert.Equal(new[] { "DataUpdated" }, HostSession.Events);
            }
        }

        [Fact]
        public void SelectionChangesAreSentWhenTheHostAsks()
        {
            using (HostSession host = new HostSession())
            {
                HostSession.Events.Clear();
                // Before SetUseChangeSelection(true), a selection sends nothing.
                host.Control.Select(2, 2, 2, 2);
                Assert.Empty(HostSession.Events);
                host.Control.SetUseChangeSelection(true);
                // Select(2, 2, 3, 3) covers rows 2 to 3 and columns 2 to 3. It is reported as its
                // four zero-based cells joined by semicolons.
                host.Control.Select(2, 2, 3, 3);
                Assert.Equal(new[] { "Selection Sheet1 1,1;1,2;2,1;2,2" }, HostSession.Events);
            }
        }

        [Fact]
        public void SheetEventsReportNewRenamedAndRemovedSheets()
        {
            using (HostSession host = new HostSession())
            {
                HostSession.Events.Clear();
                // A new sheet is first reported under Excel's default name, Sheet2, followed by
                // the switch from Sheet1 to it.
                host.Control.AddSheet("New");
                Assert.Equal(new[] { "NewSheet Book1 Sheet2", "SheetDeactivate Sheet1", "SheetActivate Sheet2" }, HostSession.Events);
                HostSession.Events.Clear();
                // The rename to New is reported only when the sheet is left, ahead of the
                // deactivate and activate pair.
                host.Control.SelectSheet("Sheet1");
                Assert.Equal(new[] { "Rename Sheet2 New", "SheetDeactivate New", "SheetActivate Sheet1" }, HostSession.Events);
                host.Control.SelectSheet("New");
                HostSession.Events.Clear();
                // Deleting the active sheet reports it deactivated, then removed, then the sheet
                // that takes its place activated.
                host.Control.DeleteSheet("New");
                Assert.Equal(new[] { "SheetDeactivate New", "RemoveSheet New", "SheetActivate Sheet1" }, HostSession.Events);
            }
        }

        [Fact]
        public void WorkbookDeactivationReportsARenameOfTheActiveSheet()
        {
            using (HostSession host = new HostSession())
            {
                // The rename goes straight through interop before the events are cleared. Adding a
                // second workbook then reports it between the deactivation of Book1 and the
                // activation of Book2.
                ExcelControl.MyWorkSheet.Name = "Pipes";
                HostSession.Events.Clear();
                ExcelControl.xl.Workbooks.Add(Type.Missing);
                Assert.Equal(new[] { "WorkBookDeactivate Book1", "Rename Sheet1 Pipes", "WorkBookActivate Book2" }, HostSession.Events);
            }
        }

        [Fact]
        public void TagAnswersAreWrittenToTheSharedMemoryOfTheirKind()
        {
            using (HostSession host = new HostSession())
            {
                // The handlers build their answers from their arguments, so each expected string
                // shows which handler ran and in what order it received the arguments.
                host.Control.m_PTAGEvent = (tag, attribute) => "P:" + tag + "." + attribute;
                host.Control.m_OTAGEvent = (a, b, c) => "O:" + a + b + c;
                host.Control.m_ITEXTEvent = (a, b, c) => "I:" + a + b + c;
                string[] names = new string[3];
                // GetFileNameMMF gives the mapping name for each tag kind under the Excel window
                // handle. The test creates those mappings itself, and they exist only inside the
                // using blocks that follow.
                host.Control.GetFileNameMMF(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_PTAG, ref names[0]);
                host.Control.GetFileNameMMF(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_OTAG, ref names[1]);
                host.Control.GetFileNameMMF(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_ITEXT, ref names[2]);
                using (MemoryMappedFile.CreateNew(names[0], 1024))
                using (MemoryMappedFile.CreateNew(names[1], 1024))
                using (MemoryMappedFile.CreateNew(names[2], 1024))
                {
                    // Each On call returns its handler's answer and also puts it in the mapping of
                    // its own kind, which ReadData then reads back.
                    Assert.Equal("P:PIPE.DN", host.Control.OnPTAG("PIPE", "DN"));
                    Assert.Equal("O:123", host.Control.OnOTAG("1", "2", "3"));
                    Assert.Equal("I:abc", host.Control.OnITEXT("a", "b", "c"));
                    string answer;
                    Assert.True(host.Control.ReadData(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_PTAG, out answer));
                    Assert.Equal("P:PIPE.DN", answer);
                    Assert.True(host.Control.ReadData(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_OTAG, out answer));
                    Assert.Equal("O:123", answer);
                    Assert.True(host.Control.ReadData(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_ITEXT, out answer));
                    Assert.Equal("I:abc", answer);
                    // A null answer is refused even while the mapping is open.
                    Assert.False(host.Control.WriteData(ExcelControl.DALVITIX_IDX_PTAG, null));
                }
                // No MTAG mapping is ever created, so writing and reading that kind fail, and
                // reading index 9 fails as well.
                Assert.False(host.Control.WriteData(ExcelControl.DALVITIX_IDX_MTAG, "x"));
                string missing;
                Assert.False(host.Control.ReadData(ExcelControl.ExcelHwnd, ExcelControl.DALVITIX_IDX_MTAG, out missing));
                Assert.False(host.Control.ReadData(ExcelControl.ExcelHwnd, 9, out missing));
            }
        }

        [Fact]
        public void TagRequestsGetNoAnswerWhileTheControlIsClosing()
        {
            HostSession host = new HostSession();
            host.Control.m_PTAGEvent = (tag, attribute) => "answer";
            GC.Collect();
            GC.WaitForPendingFinalizers();
            HostSession.Events.Clear();
            // Closing the control while a PTAG handler is set must leave a PTAG request in the log
            // with an empty answer, not the "answer" the handler would give.
            ExcelControl.CloseControl((int)host.Frame, false);
            Assert.Contains("PTAG while closing=[]", HostSession.Events);
            host.Dispose();
        }
    }
}
