/*
 * Keeps a tree of the open Excel workbooks, with their sheets as child nodes, and carries out the
 * pane's commands on them through Excel interop. Level 0 nodes hold a workbook's name and level 1
 * nodes a sheet. A sheet node's Tag is null, Hidden or HiddenVery and mirrors the sheet's
 * visibility in Excel. Every command fetches workbooks and sheets by name, acts on them by early
 * or late binding, and releases each COM object in a finally block. While the pane itself drives
 * Excel it sets dosort, and when Excel and the tree stop matching it rebuilds the tree with
 * GetAppContents.
 */
namespace ObroVik.AddIns.xlWorkbookManager {
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using DevExpress.XtraBars;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Nodes;
    using Excel = Microsoft.Office.Interop.Excel;

    public partial class WBManagerMainForm {

        /// <summary>
        /// Takes any number of COM references, so each finally block can release everything it
        /// fetched in one call, listed from the innermost object out to the collection it came
        /// from.
        /// </summary>
        private static void Release(params object[] objects) {
            foreach (object o in objects) {
                ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(o);
            }
        }

        // Sheets of different kinds share no typed interface, so their common members are reached by late binding.
        private static object LateBound(object target, string member, BindingFlags flags, params object[] args) {
            // Calls a property or method by name on the object's runtime type and passes args in
            // order. A failure inside Excel comes back as a TargetInvocationException that wraps
            // the COM error, which is why SetNewName shows the inner exception's message.
            return target.GetType().InvokeMember(member, flags, null, target, args);
        }

        /// <summary>
        /// Opens one of Excel's built-in dialogs and returns Excel's answer: true when the user
        /// confirmed it, false when it was cancelled. Callers use the answer to decide whether to
        /// rebuild the tree.
        /// </summary>
        private bool ShowBuiltInDialog(Excel.XlBuiltInDialog kind) {
            Excel.Dialog dialog = null;
            Excel.Dialogs dialogs = excelApp.Dialogs;
            try {
                dialog = dialogs[kind];
                object m = Type.Missing;
                // Dialog.Show takes thirty optional arguments, all passed as Type.Missing, so the
                // dialog opens with Excel's own defaults.
                return dialog.Show(m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m, m);
            } finally {
                Release(dialog, dialogs);
            }
        }

        /// <summary>
        /// Fills the Open menu from Excel's recent files and the New menu from the template files
        /// found on disk. Both kinds of item use CommonOpenItemClick and carry the full path in
        /// Description and Hint.
        /// </summary>
        private void WMmainForm_Load(object sender, EventArgs e) {
            Excel.RecentFiles files = excelApp.RecentFiles;
            if (files != null) {
                try {
                    // Excel collections are one-based, so the loop runs from 1 through Count; each
                    // RecentFile is released as soon as its menu item is built.
                    for (int i = 1; i <= files.Count; i++) {
                        Excel.RecentFile file = files[i];
                        try {
                            BarButtonItem bbi = new BarButtonItem();
                            bbi.Caption = file.Name;
                            bbi.Description = file.Path;
                            bbi.Hint = file.Path;
                            bbi.ItemClick += new ItemClickEventHandler(this.CommonOpenItemClick);
                            mnuOpen.AddItem(bbi);
                        } finally {
                            Release(file);
                        }
                    }
                } finally {
                    Release(files);
                }
            }

            // The first template takes the place of the "#" item at index 6 of mnuNew; with no template that item goes.
            bool needReplace = true;
            // The parent of Excel's program folder. It is null only when Excel sits at a drive
            // root, and then the language folder is left out of the list.
            DirectoryInfo officeDir = new DirectoryInfo(excelApp.Path).Parent;
            // The first folder is Templates under that parent, with a subfolder named by the UI
            // language ID; the second is Excel's TemplatesPath. A null or missing folder fails
            // Directory.Exists and is skipped.
            string[] folders = new string[] {
                officeDir == null ? null : Path.Combine(officeDir.FullName, "Templates",
                    excelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI).ToString()),
                excelApp.TemplatesPath };
            foreach (string folder in folders) {
                if (!Directory.Exists(folder)) {
                    continue;
                }
                foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*.xlt")) {
                    // Only *.xlt files are taken. With three templates across both folders, the
                    // first fills the existing item at index 6 and the other two are added at the
                    // end of mnuNew; all of them get ImageIndex 5.
                    BarButtonItem bbi = needReplace ? mnuNew.ItemLinks[6].Item as BarButtonItem : new BarButtonItem();
                    bbi.Caption = file.Name;
                    bbi.Description = file.FullName;
                    bbi.Hint = file.FullName;
                    bbi.ImageIndex = 5;
                    bbi.ItemClick += new ItemClickEventHandler(this.CommonOpenItemClick);
                    if (!needReplace) {
                        mnuNew.AddItem(bbi);
                    }
                    needReplace = false;
                }
            }
            // If needReplace is still true, no folder held a template, so the placeholder item is
            // removed instead of being shown.
            if (needReplace) {
                mnuNew.RemoveLink(mnuNew.ItemLinks[6]);
            }
        }

        /// <summary>
        /// Subscribes the pane to Excel's application events and to the add-in manager's events.
        /// DisconnectExcelEvents removes exactly the same handlers, so the two lists must stay in
        /// step whenever one changes.
        /// </summary>
        private void ConnectExcelEvents() {
            Excel.AppEvents_Event app = (Excel.AppEvents_Event)excelApp;
            app.WorkbookOpen += new Excel.AppEvents_WorkbookOpenEventHandler(this.Application_WorkbookOpen);
            app.WorkbookActivate += new Excel.AppEvents_WorkbookActivateEventHandler(this.Application_WorkbookActivate);
            app.WorkbookDeactivate += new Excel.AppEvents_WorkbookDeactivateEventHandler(this.Application_WorkbookDeactivate);
            app.WorkbookBeforeClose += new Excel.AppEvents_WorkbookBeforeCloseEventHandler(this.Application_WorkbookBeforeClose);
            app.WorkbookNewSheet += new Excel.AppEvents_WorkbookNewSheetEventHandler(this.Application_WorkbookNewSheet);
            app.SheetActivate += new Excel.AppEvents_SheetActivateEventHandler(this.Application_SheetActivate);

            AddinManager manager = AddinManager.Getinstance();
            manager.events.NewWorkbook += this.Application_NewWorkbook;
            manager.events.WorkbookAfterSave += this.obdelixExcelEvents_WorkbookAfterSave;
            manager.events.ProtectedViewWindowActivate += this.obdelixExcelEvents_ProtectedViewWindowActivate;
            manager.WorkbookClose += this.WorkbookClose;
            manager.WorkbookRefresh += this.WorkbookRefresh;
        }

        private void DisconnectExcelEvents() {
            Excel.AppEvents_Event app = (Excel.AppEvents_Event)excelApp;
            // Removing with a new delegate works because two delegates are equal when they wrap
            // the same method on the same object.
            app.WorkbookOpen -= new Excel.AppEvents_WorkbookOpenEventHandler(this.Application_WorkbookOpen);
            app.WorkbookActivate -= new Excel.AppEvents_WorkbookActivateEventHandler(this.Application_WorkbookActivate);
            app.WorkbookDeactivate -= new Excel.AppEvents_WorkbookDeactivateEventHandler(this.Application_WorkbookDeactivate);
            app.WorkbookBeforeClose -= new Excel.AppEvents_WorkbookBeforeCloseEventHandler(this.Application_WorkbookBeforeClose);
            app.WorkbookNewSheet -= new Excel.AppEvents_WorkbookNewSheetEventHandler(this.Application_WorkbookNewSheet);
            app.SheetActivate -= new Excel.AppEvents_SheetActivateEventHandler(this.Application_SheetActivate);

            AddinManager manager = AddinManager.Getinstance();
            manager.events.NewWorkbook -= this.Application_NewWorkbook;
            manager.events.WorkbookAfterSave -= this.obdelixExcelEvents_WorkbookAfterSave;
            manager.events.ProtectedViewWindowActivate -= this.obdelixExcelEvents_ProtectedViewWindowActivate;
            manager.WorkbookClose -= this.WorkbookClose;
            manager.WorkbookRefresh -= this.WorkbookRefresh;
        }

        // Rebuilds the sheet nodes under the workbook node of CurBook: icon by sheet kind, hidden state in Tag and label.
        private void GetWorkBookSheets(Excel._Workbook CurBook) {
            string bookName = CurBook.Name;
            for (int i = 0; i < trLeft.Nodes.Count; i++) {
                TreeListNode curNode = trLeft.Nodes[i];
                // Workbook nodes are matched by their label, and the loop does not stop at the
                // first match, so every node with this name is rebuilt.
                if (curNode.GetValue(0).ToString() != bookName) {
                    continue;
                }
                // Deleting index 0 until no child is left clears the children without the index
                // shifts a forward loop would meet.
                while (curNode.Nodes.Count > 0) {
                    trLeft.DeleteNode(curNode.Nodes[0]);
                }
                Excel.Sheets sheets = CurBook.Sheets;
                try {
                    // One-based; each sheet is released in its own finally, even when the continue
                    // below skips it.
                    for (int j = 1; j <= sheets.Count; j++) {
                        object sheet = sheets[j];
                        try {
                            int image = -1;
                            Excel.XlSheetVisibility visible = Excel.XlSheetVisibility.xlSheetVisible;
                            if (sheet is Excel._Worksheet) {
                                Excel.XlSheetType type = ((Excel._Worksheet)sheet).Type;
                                // Indexes into the tree's state images: 1 for a worksheet, 3 for
                                // either Excel 4 macro sheet, 0 for any other worksheet type, 2
                                // for a chart and 4 for a dialog sheet. A sheet of none of these
                                // kinds keeps -1 and gets no node.
                                image = type == Excel.XlSheetType.xlWorksheet ? 1 :
                                    (type == Excel.XlSheetType.xlExcel4MacroSheet || type == Excel.XlSheetType.xlExcel4IntlMacroSheet) ? 3 : 0;
                                visible = ((Excel._Worksheet)sheet).Visible;
                            } else if (sheet is Excel._Chart) {
                                image = 2;
                                visible = ((Excel._Chart)sheet).Visible;
                            } else if (sheet is Excel.DialogSheet) {
                                image = 4;
                                visible = ((Excel.DialogSheet)sheet).Visible;
                            }
                            if (image < 0) {
                                continue;
                            }
                            string sheetname = (string)LateBound(sheet, "Name", BindingFlags.GetProperty);
                            TreeListNode si = trLeft.AppendNode(new object[] { sheetname }, curNode);
                            si.StateImageIndex = image;
                            // A visible sheet leaves Tag null; Tag is of type object, so the tests
                            // against Hidden and HiddenVery throughout compare references.
                            if (visible == Excel.XlSheetVisibility.xlSheetHidden) {
                                si.Tag = Hidden;
                            } else if (visible == Excel.XlSheetVisibility.xlSheetVeryHidden) {
                                si.Tag = HiddenVery;
                            }
                            SetNameHidden(si, sheetname);
                        } finally {
                            Release(sheet);
                        }
                    }
                } finally {
                    Release(sheets);
                }
                // Expands the workbook node so the sheet nodes just added are shown.
                curNode.ExpandAll();
            }
        }

        // Activates in Excel the workbook or sheet of the focused node; dosort keeps the pane's own Excel handlers out.
        private void FocusedNodeChanged() {
            try {
                TreeListNode Item = trLeft.FocusedNode;
                if (Item != null) {
                    Excel._Workbook workbook = null;
                    Excel.Sheets sheets = null;
                    object sheet = null;
                    Excel.Workbooks workbooks = excelApp.Workbooks;
                    try {
                        // dosort is set before Excel is touched and cleared in the finally, so it
                        // ends up false even after an exception.
                        this.dosort = true;
                        if (Item.Level == 0) {
                            // Workbooks are indexed by the node's label; a name Excel no longer
                            // has throws, and the catch below rebuilds the tree.
                            workbook = workbooks[Item.GetValue(0).ToString()];
                            workbook.Activate();
                        } else {
                            workbook = workbooks[Item.ParentNode.GetValue(0).ToString()];
                            sheets = workbook.Sheets;
                            // The sheet is looked up through GetNodeSheetName, not through the raw
                            // label, which SetNameHidden may change for hidden sheets.
                            sheet = sheets[GetNodeSheetName(Item)];
                            // Excel can't activate a hidden sheet: its workbook is activated, and the node stays selected.
                            if (Item.Tag == null) {
                                LateBound(sheet, "Activate", BindingFlags.InvokeMethod);
                            } else {
                                workbook.Activate();
                            }
                        }
                    } finally {
                        this.dosort = false;
                        // Released from the sheet out to the Workbooks collection; for a workbook
                        // node, sheet and sheets are still null.
                        Release(sheet, sheets, workbook, workbooks);
                    }
                }
                // Hands keyboard focus back to the tree after Excel has been acted on.
                trLeft.Focus();
            } catch {
                // A failure means the tree no longer matches Excel.
                GetAppContents(null, false);
            }
        }

        // A workbook node is saved under the new name, a sheet node renames the sheet; an empty or unchanged name,
        // or one Excel refuses, puts the old label back.
        private void SetNewName(TreeListNode Item) {
            // Example: with editName "Sheet1", a newName that is null, blank or "Sheet1" leaves
            // changed false, so nothing is asked of Excel and the label is set back to Sheet1.
            bool changed = editName != newName && newName != null && newName.Trim() != string.Empty;
            string name = editName;
            Excel._Workbook workbook = null;
            Excel.Sheets sheets = null;
            object sheet = null;
            Excel.Workbooks workbooks = excelApp.Workbooks;
            try {
                if (changed) {
                    if (Item.Level == 0) {
                        workbook = workbooks[editName];
                        // For a workbook the new name is a file name: SaveAs writes the workbook
                        // under it, and Excel's own prompt decides what happens when that file
                        // already exists.
                        workbook.SaveAs(newName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Excel.XlSaveAsAccessMode.xlNoChange, Excel.XlSaveConflictResolution.xlUserResolution,
                            Type.Missing, Type.Missing, Type.Missing);
                        // The label takes the name Excel reports after saving, not the text that
                        // was typed.
                        name = workbook.Name;
                    } else {
                        workbook = workbooks[Item.ParentNode.GetValue(0).ToString()];
                        // Sheet names are cut to 31 characters, Excel's limit, so a 40-character
                        // entry keeps its first 31.
                        if (newName.Length > 31) {
                            newName = newName.Remove(31);
                        }
                        sheets = workbook.Sheets;
                        sheet = sheets[editName];
                        LateBound(sheet, "Name", BindingFlags.SetProperty, newName);
                        // Read back so the label shows what Excel actually stored.
                        name = (string)LateBound(sheet, "Name", BindingFlags.GetProperty);
                    }
                }
            } catch (Exception exc) {
                // When Excel refuses the change, name still holds editName, so the code after this
                // puts the old label back.
                ObroVik.AddIns.Common.Messages.ShowWarning((exc.InnerException ?? exc).Message, Localization.strings.ProductNameShort);
            } finally {
                Release(sheet, sheets, workbook, workbooks);
            }
            // Runs whether or not the rename worked. Workbook labels are set directly; sheet
            // labels go through SetNameHidden so they keep the hidden state.
            if (Item.Level == 0) {
                Item.SetValue(0, name);
            } else {
                SetNameHidden(Item, name);
            }
        }

        // Puts the sheets of every workbook in the order of the tree, then activates again the sheet that was active.
        private void SetPosLikeInTree() {
            Excel._Workbook activeBook = excelApp.ActiveWorkbook;
            // With no active workbook there is nothing to reorder and nothing to activate again.
            if (activeBook == null) {
                return;
            }
            // Moving sheets changes the active one, so it is found again at the end by its names.
            string currentBook;
            string currentSheet;
            object activeSheet = excelApp.ActiveSheet;
            try {
                currentBook = activeBook.Name;
                currentSheet = (string)LateBound(activeSheet, "Name", BindingFlags.GetProperty);
            } finally {
                Release(activeSheet, activeBook);
            }
            Excel._Workbook book = null;
            Excel.Sheets bookSheets = null;
            object sheetToActivate = null;
            Excel.Workbooks workbooks = excelApp.Workbooks;
            try {
                // Screen updating stays off for all the moves and is turned back on in the
                // finally, even after a failure.
                excelApp.ScreenUpdating = false;
                for (int i = 0; i < trLeft.Nodes.Count; i++) {
                    TreeListNode curWbook = trLeft.Nodes[i];
                    Excel._Workbook workbook = workbooks[curWbook.GetValue(0).ToString()];
                    Excel.Sheets sheets = workbook.Sheets;
                    // beforeSheet starts as the workbook's current first sheet, the anchor for the
                    // tree's first sheet.
                    object beforeSheet = sheets[1];
                    try {
                        // The first sheet goes to the front, each next one right after the one before it.
                        for (int j = 0; j < curWbook.Nodes.Count; j++) {
                            TreeListNode curSheet = curWbook.Nodes[j];
                            object sheet = sheets[GetNodeSheetName(curSheet)];
                            // A very hidden sheet can't be moved: it is shown for the move.
                            if (curSheet.Tag == HiddenVery) {
                                LateBound(sheet, "Visible", BindingFlags.SetProperty, Excel.XlSheetVisibility.xlSheetVisible);
                            }
                            // Example: tree order C, A, B in a workbook ordered A, B, C. C moves
                            // before A, then A after C, then B after A, which gives C, A, B.
                            if (j == 0) {
                                LateBound(sheet, "Move", BindingFlags.InvokeMethod, beforeSheet, Type.Missing);
                            } else {
                                LateBound(sheet, "Move", BindingFlags.InvokeMethod, Type.Missing, beforeSheet);
                            }
                            if (curSheet.Tag == HiddenVery) {
                                LateBound(sheet, "Visible", BindingFlags.SetProperty, Excel.XlSheetVisibility.xlSheetVeryHidden);
                            }
                            // The previous anchor is released and this sheet becomes the next
                            // anchor; the last anchor is released in the finally.
                            Release(beforeSheet);
                            beforeSheet = sheet;
                        }
                    } finally {
                        Release(beforeSheet, sheets, workbook);
                    }
                }
                book = workbooks[currentBook];
                bookSheets = book.Sheets;
                sheetToActivate = bookSheets[currentSheet];
                LateBound(sheetToActivate, "Activate", BindingFlags.InvokeMethod);
            } finally {
                Release(sheetToActivate, bookSheets, book, workbooks);
                excelApp.ScreenUpdating = true;
            }
        }

        // Copies (Ctrl, bit 8 of KeyState) or moves one sheet next to the drop target, which may be in another workbook.
        // Above places it after the target sheet, Below before it, AsChild before the first sheet of the target workbook.
        private void DoCopyMove(DragEventArgs e, TreeListNode dragNode, TreeListNode targetNode, Excel.Workbooks workbooks) {
            // Example: KeyState 9 (left button plus Ctrl) has bit 8 set and copies, while 1 moves.
            bool copy = (e.KeyState & 8) == 8;
            Excel.Sheets sheets = null;
            Excel.Sheets targetSheets = null;
            object dragSheet = null;
            object placeSheet = null;
            Excel._Workbook targetWbook = null;
            object lastSheetSelect = null;
            // The dragged node must be a sheet node, since its parent names the source workbook.
            Excel._Workbook workbook = workbooks[dragNode.ParentNode.GetValue(0).ToString()];
            try {
                sheets = workbook.Sheets;
                dragSheet = sheets[GetNodeSheetName(dragNode)];
                // Excel can't copy or move a very hidden sheet: it is shown first and hidden again after.
                if (dragNode.Tag == HiddenVery) {
                    LateBound(dragSheet, "Visible", BindingFlags.SetProperty, Excel.XlSheetVisibility.xlSheetVisible);
                }
                // A sheet target names its workbook through its parent; a workbook target names it
                // itself.
                targetWbook = workbooks[(targetNode.Level == 1 ? targetNode.ParentNode : targetNode).GetValue(0).ToString()];
                targetSheets = targetWbook.Sheets;
                // Copy and Move take the same (Before, After) arguments, so one method name serves
                // both and only the position of the anchor changes below.
                string method = copy ? "Copy" : "Move";
                if (this.dropTarget == DropTarget.Above) {
                    placeSheet = targetSheets[GetNodeSheetName(targetNode)];
                    LateBound(dragSheet, method, BindingFlags.InvokeMethod, Type.Missing, placeSheet);
                }
                if (this.dropTarget == DropTarget.Below) {
                    placeSheet = targetSheets[GetNodeSheetName(targetNode)];
                    LateBound(dragSheet, method, BindingFlags.InvokeMethod, placeSheet, Type.Missing);
                }
                if (this.dropTarget == DropTarget.AsChild) {
                    // AsChild needs the target workbook node to have at least one sheet node, its
                    // first child.
                    placeSheet = targetSheets[GetNodeSheetName(targetNode.Nodes[0])];
                    LateBound(dragSheet, method, BindingFlags.InvokeMethod, placeSheet, Type.Missing);
                }
                if (dragNode.Tag == HiddenVery) {
                    // The sheet just placed is the active one of the target workbook; a copy leaves the source to hide too.
                    lastSheetSelect = targetWbook.ActiveSheet;
                    LateBound(lastSheetSelect, "Visible", BindingFlags.SetProperty, Excel.XlSheetVisibility.xlSheetVeryHidden);
                    if (copy) {
                        LateBound(dragSheet, "Visible", BindingFlags.SetProperty, Excel.XlSheetVisibility.xlSheetVeryHidden);
                    }
                }
            } finally {
                Release(lastSheetSelect, placeSheet, dragSheet, targetSheets, sheets, targetWbook, workbook);
            }
        }

        // Tag "500" deletes sheets and closes workbooks, "510" unhides, "520" hides, "530" makes very hidden.
        private void barBtCommonMnu_ItemClick(object sender, ItemClickEventArgs e) {
            // Turns screen updating off, batches tree updates, sets dosort and unhooks the two
            // tree handlers; the finally undoes each of these, in reverse order, whatever happens.
            excelApp.ScreenUpdating = false;
            Excel.Workbooks workbooks = excelApp.Workbooks;
            try {
                trLeft.BeginUpdate();
                // dosort keeps the pane's Excel handlers from rebuilding the tree while it changes.
                this.dosort = true;
                // Unhooked so that nodes changed or deleted below don't raise the tree's focus and
                // selection handlers; they are hooked again in the finally.
                trLeft.FocusedNodeChanged -= new FocusedNodeChangedEventHandler(this.trLeft_FocusedNodeChanged);
                trLeft.SelectionChanged -= new System.EventHandler(this.trLeft_SelectionChanged);
                TreeListMultiSelection SelArray = this.trLeft.Selection;
                string command = e.Item.Tag.ToString();
                if (command == "500") {
                    DeleteSelected(workbooks, SelArray);
                } else {
                    // Any tag other than 500, 510 or 520 is handled like 530, very hidden.
                    Excel.XlSheetVisibility visible = command == "510" ? Excel.XlSheetVisibility.xlSheetVisible :
                        command == "520" ? Excel.XlSheetVisibility.xlSheetHidden : Excel.XlSheetVisibility.xlSheetVeryHidden;
                    object nodeTag = command == "510" ? null : command == "520" ? Hidden : HiddenVery;
                    try {
                        for (int i = 0; i < SelArray.Count; i++) {
                            TreeListNode SheetItem = SelArray[i];
                            // A workbook node applies the change to all its sheets. A sheet whose
                            // workbook is also selected is skipped, so it is not handled twice.
                            if (SheetItem.Level == 0) {
                                foreach (TreeListNode child in SheetItem.Nodes) {
                                    SetSheetVisible(workbooks, child, visible, nodeTag);
                                }
                            } else if (!SheetItem.ParentNode.Selected) {
                                SetSheetVisible(workbooks, SheetItem, visible, nodeTag);
                            }
                        }
                    } catch when (nodeTag != null) {
                        // Excel refuses to hide the last visible sheet of a workbook.
                        ObroVik.AddIns.Common.Messages.ShowInformation(Localization.messages.msgMustContainVisibleSheet, Localization.strings.ProductNameShort);
                    }
                }
            } finally {
                Release(workbooks);
                this.dosort = false;
                trLeft.SelectionChanged += new System.EventHandler(this.trLeft_SelectionChanged);
                trLeft.FocusedNodeChanged += new FocusedNodeChangedEventHandler(this.trLeft_FocusedNodeChanged);
                trLeft.EndUpdate();
                excelApp.ScreenUpdating = true;
                trLeft.Focus();
            }
        }

        // A sheet whose workbook is selected too is left to the workbook's close. A node goes only when Excel's count
        // went down, so a close or delete cancelled in Excel's prompt leaves the tree as it was.
        private void DeleteSelected(Excel.Workbooks workbooks, TreeListMultiSelection SelArray) {
            if (SelArray.Count == 0) {
                return;
            }
            // Nodes are collected first because deleting nodes changes the tree's selection while
            // it is being walked; a sheet under a selected workbook is left out.
            ArrayList items = new ArrayList();
            for (int i = 0; i < SelArray.Count; i++) {
                if (SelArray[i].Level == 0 || !SelArray[i].ParentNode.Selected) {
                    items.Add(SelArray[i]);
                }
            }
            foreach (TreeListNode SheetItem in items) {
                Excel._Workbook workbook = null;
                Excel.Sheets sheets = null;
                object DelSheet = null;
                try {
                    if (SheetItem.Level == 0) {
                        workbook = workbooks[SheetItem.GetValue(0).ToString()];
                        // Close may show Excel's save prompt, so the count is compared afterwards.
                        // Example: 3 workbooks, the user cancels, the count is still 3, and the
                        // node stays.
                        int CurBooksCount = workbooks.Count;
                        workbook.Close(Type.Missing, Type.Missing, Type.Missing);
                        if (CurBooksCount > workbooks.Count) {
                            trLeft.DeleteNode(SheetItem);
                        }
                    } else {
                        workbook = workbooks[SheetItem.ParentNode.GetValue(0).ToString()];
                        sheets = workbook.Sheets;
                        // Sheets.Count includes hidden sheets; a workbook's only sheet is never
                        // deleted and gets the warning instead.
                        if (sheets.Count == 1) {
                            ObroVik.AddIns.Common.Messages.ShowWarning(Localization.messages.msgMustContainVisibleSheet, Localization.strings.ProductNameShort);
                        } else {
                            DelSheet = sheets[GetNodeSheetName(SheetItem)];
                            int CurSheetsCount = sheets.Count;
                            // Delete may ask the user to confirm; the node goes only if the count
                            // dropped, for example from 4 to 3.
                            LateBound(DelSheet, "Delete", BindingFlags.InvokeMethod);
                            if (CurSheetsCount > sheets.Count) {
                                trLeft.DeleteNode(SheetItem);
                            }
                        }
                    }
                } catch {
                    // Deleting the last visible sheet fails in Excel and is reported with the same
                    // warning; a workbook that fails to close is passed over without a message.
                    if (SheetItem.Level == 1) {
                        ObroVik.AddIns.Common.Messages.ShowWarning(Localization.messages.msgMustContainVisibleSheet, Localization.strings.ProductNameShort);
                    }
                } finally {
                    Release(DelSheet, sheets, workbook);
                }
            }
            // Afterwards only the focused node stays selected.
            if (trLeft.Nodes.Count > 0 && trLeft.FocusedNode != null) {
                trLeft.Selection.Clear();
                trLeft.FocusedNode.Selected = true;
            }
        }

        // Sets a sheet's visibility in Excel and its node's tag and label; only hidden sheets are unhidden
        // (nodeTag null) and only visible ones hidden.
        private void SetSheetVisible(Excel.Workbooks workbooks, TreeListNode node, Excel.XlSheetVisibility visible, object nodeTag) {
            bool hidden = node.Tag == Hidden || node.Tag == HiddenVery;
            // Example: hiding (nodeTag Hidden) a visible node gives false != false, so it goes on.
            // Hiding a node already Hidden gives false != true and returns, so this path never
            // turns a hidden sheet into a very hidden one. Unhiding a visible node returns too.
            if ((nodeTag == null) != hidden) {
                return;
            }
            string sheetname = GetNodeSheetName(node);
            Excel.Sheets sheets = null;
            object sheet = null;
            Excel._Workbook workbook = workbooks[node.ParentNode.GetValue(0).ToString()];
            try {
                sheets = workbook.Sheets;
                sheet = sheets[sheetname];
                // The node's Tag and label change only after Excel has accepted the new
                // visibility, so a refused hide leaves the node as it was.
                LateBound(sheet, "Visible", BindingFlags.SetProperty, visible);
                node.Tag = nodeTag;
                SetNameHidden(node, sheetname);
            } finally {
                Release(sheet, sheets, workbook);
            }
        }

        // Tag 200 worksheet, 201 chart (then the chart wizard), 202 Excel 4 macro sheet, 203 international macro sheet,
        // 204 dialog sheet; before the focused sheet, or after the last sheet of the focused workbook.
        private void miSheet_ItemClick(object sender, ItemClickEventArgs e) {
            TreeListNode Item = this.trLeft.FocusedNode;
            if (Item == null) {
                ObroVik.AddIns.Common.Messages.ShowInformation(Localization.messages.msgEmptyItem_1, Localization.strings.ProductNameShort);
                trLeft.Focus();
                return;
            }
            // A workbook node uses its last sheet node, so it needs at least one; the new sheet
            // then goes after that sheet.
            TreeListNode selItem = Item.Level > 0 ? Item : Item.Nodes[Item.Nodes.Count - 1];
            string kind = e.Item.Tag.ToString();
            Excel.XlSheetType type = kind == "201" ? Excel.XlSheetType.xlChart :
                kind == "202" ? Excel.XlSheetType.xlExcel4MacroSheet :
                kind == "203" ? Excel.XlSheetType.xlExcel4IntlMacroSheet :
                kind == "204" ? Excel.XlSheetType.xlDialogSheet : Excel.XlSheetType.xlWorksheet;
            Excel._Workbook workbook = null;
            Excel.Sheets sheets = null;
            Excel.Sheets target = null;
            object before = null;
            object newSheet = null;
            Excel.Workbooks workbooks = excelApp.Workbooks;
            try {
                workbook = workbooks[selItem.ParentNode.GetValue(0).ToString()];
                sheets = workbook.Sheets;
                before = sheets[GetNodeSheetName(selItem)];
                // The application's collections work on the active workbook, the workbook of the focused node.
                target = type == Excel.XlSheetType.xlWorksheet ? excelApp.Worksheets :
                    type == Excel.XlSheetType.xlExcel4MacroSheet ? excelApp.Excel4MacroSheets :
                    type == Excel.XlSheetType.xlExcel4IntlMacroSheet ? excelApp.Excel4IntlMacroSheets : excelApp.Sheets;
                if (Item.Level > 0) {
                    // The arguments are Before, After, Count 1 and the type: before the focused
                    // sheet, or after the workbook's last sheet. Charts and dialog sheets go
                    // through Sheets, the other kinds through their own collection.
                    newSheet = target.Add(before, Type.Missing, 1, type);
                } else {
                    newSheet = target.Add(Type.Missing, before, 1, type);
                }
                if (type == Excel.XlSheetType.xlChart) {
                    // Versions without the chart wizard raise an error, which is ignored.
                    try {
                        ShowBuiltInDialog(Excel.XlBuiltInDialog.xlDialogChartWizard);
                    } catch {
                    }
                }
            } finally {
                // Every reference is released, including the new sheet returned by Add, and focus
                // goes back to the tree.
                Release(newSheet, target, before, sheets, workbook, workbooks);
                trLeft.Focus();
            }
        }

        // A sheet node opens Save As, a workbook node Save Workbook; the tree is rebuilt when the dialog was confirmed.
        private void saveAsExecute_ItemClick(object sender, ItemClickEventArgs e) {
            try {
                TreeListNode SaveItem = this.trLeft.FocusedNode;
                if (SaveItem != null &&
                    ShowBuiltInDialog(SaveItem.Level == 1 ? Excel.XlBuiltInDialog.xlDialogSaveAs : Excel.XlBuiltInDialog.xlDialogSaveWorkbook)) {
                    // A confirmed save can change a workbook's name, so the tree is read again.
                    GetAppContents(null, false);
                }
                trLeft.Focus();
            } catch {
            }
        }

        private void barBtnPageSetup_ItemClick(object sender, ItemClickEventArgs e) {
            // Errors from the dialog are ignored, and focus goes back to the tree either way.
            try {
                ShowBuiltInDialog(Excel.XlBuiltInDialog.xlDialogPageSetup);
            } catch {
            }
            trLeft.Focus();
        }

        private void barBtnPrint_ItemClick(object sender, ItemClickEventArgs e) {
            try {
                ShowBuiltInDialog(Excel.XlBuiltInDialog.xlDialogPrint);
            } catch {
            }
            trLeft.Focus();
        }

        private void barBtOpen_ItemClick(object sender, ItemClickEventArgs e) {
            // Screen updating is turned off around the Open dialog only for Excel 2010 and
            // earlier, and only then turned back on.
            bool screenUpdating = ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.appVersion <= ObroVik.AddIns.Common.XL.ExcelVersion.EXCEL_2010;
            if (screenUpdating) {
                excelApp.ScreenUpdating = false;
            }
            try {
                // CloseXlEvent stays true while the dialog is open and is reset in the finally,
                // even after a failure.
                this.CloseXlEvent = true;
                // A confirmed Open adds workbooks, so the tree is rebuilt; a cancelled one leaves
                // the tree unchanged.
                if (ShowBuiltInDialog(Excel.XlBuiltInDialog.xlDialogOpen)) {
                    GetAppContents(null, false);
                }
            } catch (Exception exc) {
                ObroVik.AddIns.Common.Messages.ShowWarning(exc.Message, Localization.strings.ProductNameShort);
            } finally {
                this.CloseXlEvent = false;
                if (screenUpdating) {
                    excelApp.ScreenUpdating = true;
                }
                trLeft.Focus();
            }
        }

        // Lists every workbook and sheet of the tree with its hidden state on sheet "Result" of a new workbook.
        private void ExportWorkbookStructure(object sender, ItemClickEventArgs e) {
            // Rows are gathered from the tree before the new workbook exists, so the export does
            // not list that workbook.
            exportResults = new ExportResults();
            for (int i = 0; i < trLeft.Nodes.Count; i++) {
                TreeListNode curNode = trLeft.Nodes[i];
                string workbookName = curNode.GetValue(0).ToString();
                foreach (TreeListNode childNode in curNode.Nodes) {
                    // Visible sheets get an empty Type cell.
                    string description = childNode.Tag == Hidden ? "Hidden" : childNode.Tag == HiddenVery ? "Very Hidden" : "";
                    exportResults.AddResult(new ExportResult(workbookName, GetNodeSheetName(childNode), description));
                }
            }
            Excel._Workbook newWorkbook = null;
            Excel.Sheets sheets = null;
            object first = null;
            Excel.Range cells = null;
            Excel.Range usedRange = null;
            Excel.Range columns = null;
            Excel.Workbooks workbooks = excelApp.Workbooks;
            try {
                newWorkbook = workbooks.Add(Type.Missing);
                sheets = newWorkbook.Sheets;
                // Only a first sheet that is a worksheet gets filled; otherwise the new workbook
                // stays empty, and the tree is still read again.
                first = sheets.Count > 0 ? sheets[1] : null;
                Excel._Worksheet newSheet = first as Excel._Worksheet;
                if (newSheet != null) {
                    newSheet.Name = "Result";
                    cells = newSheet.Cells;
                    string[] headers = new string[] { "Workbook", "Worksheet", "Type" };
                    for (int c = 0; c < headers.Length; c++) {
                        // Cells are one-based as (row, column): the headers fill A1 to C1, and
                        // result i goes to row i + 2, so the first result lands on row 2.
                        Excel.Range cell = (Excel.Range)cells.get_Item(1, c + 1);
                        cell.Value = headers[c];
                        cell.Font.Bold = true;
                        cell.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                        // Each cell is released as soon as it is written.
                        Release(cell);
                    }
                    for (int i = 0; i < exportResults.Count; i++) {
                        string[] values = new string[] { exportResults[i].WorkbookName, exportResults[i].SheetName, exportResults[i].Description };
                        for (int c = 0; c < values.Length; c++) {
                            Excel.Range cell = (Excel.Range)cells.get_Item(i + 2, c + 1);
                            cell.Value = values[c];
                            Release(cell);
                        }
                    }
                    usedRange = newSheet.UsedRange;
                    columns = usedRange.EntireColumn;
                    // Fits the width of each column in the used range to its contents.
                    columns.AutoFit();
                }
                // Lets Excel finish the new workbook before the tree is read again.
                System.Windows.Forms.Application.DoEvents();
                GetAppContents(null, false);
            } finally {
                Release(columns, usedRange, cells, first, sheets, newWorkbook, workbooks);
            }
        }
    }
}
