/*
 * Manages code violation groups as a web applet with a tree and grid editor. Each group appears as
 * a tree node whose children are three category nodes: code violations, inspection-type links and
 * review-type links. Selecting a category loads a collection, cached in CompList and filtered by
 * the group code, into a swapped-in grid control. Grid add, update and delete events run through
 * business components inside transactions and then reload that collection. Session state ties the
 * steps together: "CurrentPage", "AddOrUpdate", "TypeKey" and the group shown in the grid. Popups
 * save their source control id in the session so that PopupClosed can write the chosen value back.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense {
  /// <summary>
  /// Entry object of the applet.
  /// Instantiates the pages view and controls 
  /// </summary>
  public class TradeCodeViolationManagerApplet : VisualApplet {
    /// <summary>
    /// CompList id of the one group component shared by the group modal flow. OnCreateCVGroup and
    /// OnUpdateCVGroup fill it, the modal form shows it, and SaveCVGroup adds or updates it.
    /// </summary>
    private const string m_cvGroupId = "CodeViolationGroup";
    /// <summary>
    /// CompList id of the code violation collection behind the code violation grid. Its
    /// CodeViolationGroup filter is the group code taken from the selected CCAT_ tree node.
    /// </summary>
    private const string m_cvTypeCollId = "CodeViolationTypeCollection";
    /// <summary>
    /// CompList id of the inspection-type link collection. It is also a case label in
    /// UpdateGridRows(grid, name), so the name passed there must equal this string for the
    /// inspection update path to run.
    /// </summary>
    private const string m_inspCVGroupId = "InspectionTypeCodeViolationGroup";
    /// <summary>
    /// CompList id of the review-type link collection, and the matching case label in
    /// UpdateGridRows(grid, name).
    /// </summary>
    private const string m_revCVGroupId = "ReviewTypeCodeViolationGroup";
    /// <summary>
    /// State key holding the group code currently shown in the grid. The link add and update
    /// handlers use it as the group to link to. OnDeleteCVGroup compares it with the deleted code
    /// to decide whether to close the grid.
    /// </summary>
    private const string m_groupInGrid = "GroupInGrid";
    /// <summary>
    /// Id of the tree control. Selection state is read from it, and every tree command is addressed
    /// to it.
    /// </summary>
    private const string m_treeId = "trCodeViolationTree";
    private const string m_root_id = "";

    #region constructors
    public TradeCodeViolationManagerApplet() { }

    #endregion

    #region derrived

    /// <summary>
    /// Tree page shown by InitView, built relative to PagePath.
    /// </summary>
    protected override string PageUrl {
      get { return PagePath + @"/TradeCodeViolationManagerTree.aspx"; }
    }
    /// <summary>
    /// Session key for the control that opened a popup. The applet instance id is part of the key,
    /// so two instances in one session do not read each other's popup source.
    /// </summary>
    protected string SessionPopupSource {
      get { return VContext.InstanceId + "_SOURCE"; }
    }

    /// <summary>
    /// Runs after the base cleanup and removes each state key this applet writes, so a new run does
    /// not pick up a stale page, group, popup key or add/update mode.
    /// </summary>
    protected override void CleanUpStateSettings() {
      base.CleanUpStateSettings();
      ClearStateValue("CurrentPage");
      ClearStateValue(m_groupInGrid);
      ClearStateValue("TypeKey");
      ClearStateValue("AddOrUpdate");
    }

    /// <summary>
    /// Clears any leftover popup TypeKey. If the base defaults succeed, it creates each of the four
    /// cached components and registers it under its id. The GetByID checks mean a repeat call keeps
    /// the existing components and their loaded data. A component that NewComponent returns as null
    /// is not registered, and later lookups for it get null and show a message. An exception is
    /// reported in an error box, and the base result is returned.
    /// </summary>
    protected override Welririx.Core.Result SetDefaultValues() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;
      ClearStateValue("TypeKey");
      try {
        res = base.SetDefaultValues();
        if(res.IsSuccess) {
          #region intialize CodeViolation component
          if(CompList.GetByID(m_cvGroupId) == null) {
            // The component is created with the current user, and no state is passed in, so it
            // starts empty.
            ICodeViolationGroup obj = (ICodeViolationGroup)ServerApplication.NewComponent(@"Welririx.CDR.TradeLicense.CodeViolationGroup", null, CurrentUser);
            if(obj != null) {
              CompList.Add(obj, m_cvGroupId);
            }
          }
          if(CompList.GetByID(m_cvTypeCollId) == null) {
            ICodeViolationCollection obj = (ICodeViolationCollection)ServerApplication.NewComponent(@"Welririx.CDR.TradeLicense.CodeViolationCollection", null, CurrentUser);
            if(obj != null) {
              CompList.Add(obj, m_cvTypeCollId);
            }
          }
          if(CompList.GetByID(m_inspCVGroupId) == null) {
            IInspectionTypeCodeViolationGroupCollection obj = (IInspectionTypeCodeViolationGroupCollection)ServerApplication.NewComponent(@"Welririx.CDR.TradeLicense.InspectionTypeCodeViolationGroupCollection", null, CurrentUser);
            if(obj != null) {
              CompList.Add(obj, m_inspCVGroupId);
            }
          }
          if(CompList.GetByID(m_revCVGroupId) == null) {
            IReviewTypeCodeViolationGroupCollection obj = (IReviewTypeCodeViolationGroupCollection)ServerApplication.NewComponent(@"Welririx.CDR.TradeLicense.ReviewTypeCodeViolationGroupCollection", null, CurrentUser);
            if(obj != null) {
              CompList.Add(obj, m_revCVGroupId);
            }
          }
          #endregion
        }
      } catch(Exception exc) {
        OpenErrorBox(exc);
      }

      return res;
    }
    /// <summary>
    /// Sends any grid whose id contains "grCVTypes" to OnCreateCVType. The match is on a substring,
    /// not equality, and every other grid gets the base row-adding behaviour.
    /// </summary>
    protected override Result AddGridRows(GridState grid) {
      Result res = Result.Success;
      //Form Inspection Codes, Review Codes and Violation Codes grid simultaneously hence AddRowsInspection Grid for this condition.
      if(grid.ID.Contains("grCVTypes")) {
        res = OnCreateCVType(grid);
      } else {
        res = base.AddGridRows(grid);
      }
      return res;
    }
    /// <summary>
    /// Same routing as AddGridRows, for edited rows: a grid id containing "grCVTypes" goes to
    /// OnUpdateCVType, and every other grid goes to the base.
    /// </summary>
    protected override Result UpdateGridRows(GridState gs) {
      Result res = Result.Success;
      if(gs.ID.Contains("grCVTypes")) {
        res = OnUpdateCVType(gs);
      } else {
        res = base.UpdateGridRows(gs);
      }
      return res;
    }


    #endregion

    #region public methods

    /// <summary>
    /// Shows the tree page as the current view.
    /// </summary>
    public override Welririx.Core.Result InitView() {
      // Records the tree page as current, so a later InitialLoad does not take the group-modal
      // branch and lock the code box.
      SaveStateValue("CurrentPage", @"TradeCodeViolationManagerTree.aspx");
      return SetViewPage(PageUrl);
    }

    /// <summary>
    /// Create the foundation of the views
    /// </summary>
    protected override Result InitialLoad() {
      // After the base load succeeds, it runs the group-modal setup only when the saved current
      // page is the group modal page. Exceptions go to an error box, and the base result is
      // returned unchanged.
      Result res = Result.Success;
      try {
        res = base.InitialLoad();
        if(res.IsSuccess) {
          // The 'is string' test makes a missing or non-string state value skip the page check
          // instead of failing the cast below.
          object sCurrentPage = GetStateValue("CurrentPage");
          if(sCurrentPage is string) {
            string pageId = (string)GetStateValue("CurrentPage");
            if(pageId.Equals(@"TradeCodeViolationGroup.aspx")) {
              IntialLoadCVGroup();
            }
          }
        }
      } catch(Exception exc) {
        OpenErrorBox(exc);
      }

      return res;

    }    
    /// <summary>
    /// In Update mode it disables the group code box and makes it read-only. The code is what
    /// identifies the group when it is loaded and saved, so it must not change during an update. In
    /// Add mode, or with no mode stored, the box stays editable.
    /// </summary>
    private void IntialLoadCVGroup() {
      //Check if we are updating or Adding & disable the field if Update.
      string addOrUpdate = (string)GetStateValue("AddOrUpdate");
      if(addOrUpdate != null && addOrUpdate.Equals("Update")) {
        // A missing control makes the cast yield null and the next line throw. That exception is
        // caught by InitialLoad's handler.
        EditBox ebCode = (EditBox)FindControl("ebCvGroupCode");
        ebCode.Enabled = false;
        ebCode.ReadOnly = true;
      }

    }
    /// <summary>
    /// Determine what to load into the tree based on the state of the tree control itself.
    /// </summary>
    public void MakeTree() {
      // Expands the node named by the tree's action node id. LoadChildren handles only the root
      // and GROUP_ nodes, so expanding any other node adds nothing.
      try {
        TreeSelectionState tState = GetControlValue(m_treeId) as TreeSelectionState;
        if(tState != null) {
          String nodeId = tState.ActionNodeId;
          LoadChildren(nodeId);
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
    }
    /// <summary>
    /// Loads grid according to what the selected node is.
    /// </summary>
    public void LoadGrid() {
      // The node id prefix picks the collection and the grid control. CCAT_, ICAT_ and PCAT_ are
      // each five characters, so Substring(5) yields the group code; for example "ICAT_A1" gives
      // "A1". A GROUP_ node shows the blank view instead.
      try {
        ///Figure out which tree node is being selected.
        TreeSelectionState tState = GetControlValue(m_treeId) as TreeSelectionState;
        if(tState != null) {
          String nodeId = tState.ActionNodeId;
          String code;
          // depending on the key prefix of the node, open a different page.
          // For Code Violation Types
          if(nodeId.StartsWith("CCAT_")) {
            // The cached collection is reused for every selection. Clear drops the rows and filter
            // of the previously selected group before the new group code is set and loaded.
            ICodeViolationCollection collection = (ICodeViolationCollection)CompList.GetByID(m_cvTypeCollId);
            if(collection != null) {
              //Clear out object of previous manipulation.
              collection.Clear();
              code = nodeId.Substring(5);
              collection.CodeViolationGroup = code;
              collection.Load();
              // The stored group code is what the later add and update handlers read as the group,
              // so it must change together with the grid's contents.
              SaveStateValue(m_groupInGrid, code);
              CmdSwapView cmdSwapView;
              // Swaps the shared "uccCodeViolation" container to the code violation grid. The out
              // command is not used further.
              SwapView("uccCodeViolation", PagePath + "/TradeCodeViolationGrid.ascx", out cmdSwapView);
            } else {
              OpenMessageBox("Unable to load Code Violation Collection into the grid.");
            }
          }
          // Inspection Types
          if(nodeId.StartsWith("ICAT_")) {
            // Same sequence for inspection-type links, showing the inspection type grid control.
            IInspectionTypeCodeViolationGroupCollection collection = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID(m_inspCVGroupId);
            if(collection != null) {
              //Clear out object of previous manipulation.
              collection.Clear();
              code = nodeId.Substring(5);
              collection.CodeViolationGroup = code;
              collection.Load();
              SaveStateValue(m_groupInGrid, code);
              CmdSwapView cmdSwapView;
              SwapView("uccCodeViolation", PagePath + "/TradeInspectionTypeGrid.ascx", out cmdSwapView);
            } else {
              OpenMessageBox("Unable to load Inspection Type-Code Violation links into the grid.");
            }
          }
          // Review Types
          if(nodeId.StartsWith("PCAT_")) {
            // Same sequence for review-type links, showing the review type grid control.
            IReviewTypeCodeViolationGroupCollection collection = (IReviewTypeCodeViolationGroupCollection)CompList.GetByID(m_revCVGroupId);
            if(collection != null) {
              //Clear out object of previous manipulation.
              collection.Clear();
              code = nodeId.Substring(5);
              collection.CodeViolationGroup = code;
              collection.Load();
              SaveStateValue(m_groupInGrid, code);
              CmdSwapView cmdSwapView;
              SwapView("uccCodeViolation", PagePath + "/TradeReviewTypeGrid.ascx", out cmdSwapView);
            } else {
              OpenMessageBox("Unable to load Review Type-Code Violation links into the grid.");
            }
          }
          // if it is a category, clear out the grid shown on the page.
          if(nodeId.StartsWith("GROUP_")) {
            // A group node has no grid of its own, so the grid is replaced by the blank view and
            // the group-in-grid state is cleared.
            CloseGrid();
          }
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
    }
    #endregion
    public Result PopupClosed(params object[] info) {
      // Runs only when the first argument is a GridState and a popup source was saved. The source
      // is removed from the session before use, so a second close without a new popup call does
      // nothing.
      if(info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null) {
        string source = (string)VContext.Session[SessionPopupSource];
        VContext.Session.Remove(SessionPopupSource);
        GridState grid = info[0] as GridState;
        if(grid != null) {
          //Code created just for popup grids.
          // For the Grid in request there should be only one row that would have been selected
          if(source.EndsWith("gcInspectionType") || source.EndsWith("gcReviewType")) {
            // For inspection and review type sources, every selected row is scanned. A cell bound
            // to a property ending in "TypeKey" stores its value as an int in "TypeKey" state, and
            // the add and update handlers read it back with an (int) cast.
            if(grid.SelectedRows.Count > 0) {
              foreach(GridState.GridRow row in grid.SelectedRows) {
                foreach(GridState.GridCell cell in row.Cells) {
                  if(cell.Column.Bind.EndsWith("TypeKey")) {
                    SaveStateValue("TypeKey", (int.Parse(cell.Value.ToString())));
                  }
                  // Cells whose column has no id are never written back to the source control, but
                  // the TypeKey capture above still runs for them.
                  if(cell.Column.ID != null) { //if column id is null then dont set it
                    // Only the code column that matches the source kind is copied. For example, a
                    // review popup writes the ReviewType.Code value and ignores any
                    // InspectionType.Code cell.
                    if(cell.Column.Bind.CompareTo("ReviewType.Code") == 0 && source.EndsWith("gcReviewType")) {
                      SetControlValue(source, cell.Value.ToString());
                    } else if(cell.Column.Bind.CompareTo("InspectionType.Code") == 0 && source.EndsWith("gcInspectionType")) {
                      SetControlValue(source, cell.Value.ToString());
                    }
                  }
                }
              }
            }
          } else if(grid.SelectedKey != null) {
            // Any other popup source receives the popup grid's selected key as a string. This path
            // returns SetControlValue's result, and every other path returns Success.
            return SetControlValue(source, Converter.CastToString(grid.SelectedKey));
          }
        }
      }
      return Result.Success;
    }
    /// <summary>
    /// Only "Root" and GROUP_ ids have children. Category nodes are marked with CmdNoMoreTreeNodes
    /// when added, so they are not expanded again.
    /// </summary>
    private void LoadChildren(String nodeId) {
      // if nodeId equals "Root", we know we are supposed to add first level nodes
      if(nodeId.Equals(@"Root")) {
        LoadRootNode(nodeId);
        return;
      }
      // if nodeId starts withe "GROUP_", we know that we are clicking on a Code Violation Group.
      if(nodeId.StartsWith("GROUP_")) {
        LoadGroupNode(nodeId);
        return;
      }
    }
    /// <summary>
    /// Rebuilds the list of groups under the root node. The node is reset first, so a call after a
    /// save or delete does not duplicate nodes. Each node's text is "[Code] - [Description]"; for
    /// example, code "A1" with description "Wiring" gives "A1 - Wiring", and an empty description
    /// gives just "A1". The returned result is the last node-add result, or the load result when
    /// there are no groups.
    /// </summary>
    private Result LoadRootNode(String nodeId) {
      Result res = Result.Success;

      try {
        // The reset command clears the root's existing child nodes before the groups are added
        // again.
        Page.AddCommand(new CmdResetNode(m_treeId, nodeId));
        ICodeViolationGroupCollection groups = (ICodeViolationGroupCollection)NewComponent(@"Welririx.CDR.TradeLicense.CodeViolationGroupCollection", CurrentUser);

        if(groups != null) {
          res = groups.Load();
          // NoDataFound should be the only non-success case here.  - meaning that there 
          // are no code violation groups.
          if(res.IsSuccess && res != Result.NoDataFound) {
            // to generate the nodeId, node text, and the tool tip text for each tree node
            // pattern to apply for each node: [Code] - [Description].
            String text;
            String description;
            String code;
            // The result is overwritten on each pass, so only the last group's node-add result
            // reaches the caller.
            foreach(ICodeViolationGroup instance in groups) {
              text = "";
              description = instance.Description;
              code = instance.Code;
              if(description.Length > 0) {
                text = code + " - " + description;
              } else {
                text = code;
              }

              res = AddCodeViolationGroupToTree(text, code);
            }

          }
        } else {
          OpenMessageBox("Failed to create CodeViolationGroupCollection component.");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }

      return res;
    }
    /// <summary>
    /// Clears the group-in-grid state along with the view. OnDeleteCVGroup uses that state to tell
    /// whether the grid shows a given group.
    /// </summary>
    private void CloseGrid() {
      CmdSwapView cmdSwapView;
      ClearStateValue(m_groupInGrid);
      SwapView("uccCodeViolation", PagePath + "/TradeCodeViolationBlank.ascx", out cmdSwapView);
    }

    /// <summary>
    /// Adds one context menu entry. The rule string names a public handler of this applet, such as
    /// OnUpdateCVGroup, and the view access id is set from a feature id. Exceptions are reported
    /// and the entry is skipped.
    /// </summary>
    private void AddPopupMenuCommand(ref MenuCommandCollection commands, string sDisplayText, string sRule, int nViewAccessId) {
      try {
        MenuCommand command = new MenuCommand(sDisplayText, sRule);
        command.ViewAccessId = nViewAccessId;
        commands.Add(command);
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
    }
    /// <summary>
    /// Add nodes to the tree
    /// </summary>
    private Result AddCodeViolationGroupToTree(string strGroup, string sNodeId) {
      Result result = Result.Success;
      MenuCommandCollection commands = new MenuCommandCollection();
      AddPopupMenuCommand(ref commands, @"Open Code Violation Group", "OnUpdateCVGroup", (int)FEAT.OPEN_CVGROUP);
      AddPopupMenuCommand(ref commands, @"Delete Code Violation Group", "OnDeleteCVGroup", (int)FEAT.DELETE_CVGROUP);
      CmdAddTreeContextMenuCommands contextCommand = new CmdAddTreeContextMenuCommands(m_treeId, @"GROUP_" + sNodeId, true, commands);
      result = Page.AddCommand(new CmdAddTreeNode(m_treeId, @"Root", @"GROUP_" + sNodeId, strGroup, @"folder"));
      if(result.IsSuccess) {
        result = Page.AddCommand(contextCommand);
      }
      return result;
    }
    /// <summary>
    /// Strips the six-character "GROUP_" prefix and adds the Code Violations, Inspection Types and
    /// Review Types category nodes in that order. Each step runs only if the previous one
    /// succeeded, but each of these methods returns the Success it starts with.
    /// </summary>
    private Result LoadGroupNode(string nodeId) {
      Result res = Result.Success;
      try {
        string sCode = nodeId.Substring(6, nodeId.Length - 6);
        res = AddCodeViolationCategoryNode(sCode, nodeId);
        if(res.IsSuccess) {
          res = AddInspectionCategoryNode(sCode, nodeId);
        }
        if(res.IsSuccess) {
          res = AddTradeReviewCategoryNode(sCode, nodeId);
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }

      return res;
    }

    /// <summary>
    /// Adds the Review Types node with id "PCAT_" plus the group code, and only when the user has
    /// the LINK_REVIEW feature. CmdNoMoreTreeNodes marks it as a leaf, so selecting it loads a grid
    /// instead of expanding.
    /// </summary>
    private Result AddTradeReviewCategoryNode(string code, string nodeID) {
      Result res = Result.Success;
      try {
        if(CurrentUser.HasAccess((int)FEAT.LINK_REVIEW)) {
          TreeNodeWeb node = new TreeNodeWeb(@"PCAT_" + nodeID.Substring(6), @"Review Types");
          node.IconUrl = "none";
          Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeID, node, true));
          Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, @"PCAT_" + nodeID.Substring(6)));
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }

    /// <summary>
    /// Same pattern for the Code Violations node with prefix "CCAT_". It is added only when the
    /// user has the OPEN_CODEVIOLATION feature.
    /// </summary>
    private Result AddCodeViolationCategoryNode(string code, string nodeID) {
      Result res = Result.Success;
      try {
        if(CurrentUser.HasAccess((int)FEAT.OPEN_CODEVIOLATION)) {
          TreeNodeWeb node = new TreeNodeWeb(@"CCAT_" + nodeID.Substring(6), @"Code Violations");
          node.IconUrl = "none";
          Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeID, node, true));
          Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, @"CCAT_" + nodeID.Substring(6)));
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }

    /// <summary>
    /// Same pattern for the Inspection Types node with prefix "ICAT_". It is added only when the
    /// user has the LINK_INSPECTION feature.
    /// </summary>
    private Result AddInspectionCategoryNode(string code, string nodeID) {
      Result res = Result.Success;
      try {
        if(CurrentUser.HasAccess((int)FEAT.LINK_INSPECTION)) {
          TreeNodeWeb node = new TreeNodeWeb(@"ICAT_" + nodeID.Substring(6), @"Inspection Types");
          node.IconUrl = "none";
          Page.AddCommand(new CmdAddTreeNode(m_treeId, nodeID, node, true));
          Page.AddCommand(new CmdNoMoreTreeNodes(m_treeId, @"ICAT_" + nodeID.Substring(6)));
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }

    #region Operations on Code Violation Groups
    /// <summary>
    /// Opens the group modal for a new group. The cached group is cleared so the form starts empty.
    /// CurrentPage is set so the modal's InitialLoad runs the group setup, and the "Add" mode keeps
    /// the code box editable and makes SaveCVGroup call Add.
    /// </summary>
    public Result OnCreateCVGroup() {
      Result res = Welririx.Core.Result.Success;
      try {
        //clear the technical component if any data
        ICodeViolationGroup group = (ICodeViolationGroup)CompList.GetByID(m_cvGroupId);
        if(group != null) {
          group.Clear();
        }
        SaveStateValue("CurrentPage", @"TradeCodeViolationGroup.aspx");
        this.SaveStateValue("AddOrUpdate", "Add");
        res = OpenModalWindow(PagePath + @"/TradeCodeViolationGroup.aspx", 500, 310, @"Code Violation Group");
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }
    /// <summary>
    /// Opens the group modal for the group behind the GROUP_ node that was acted on. The cached
    /// group is cleared, given the code without its six-character prefix, and loaded, so the form
    /// shows the stored values. It opens only when a row was found, and "Update" mode locks the
    /// code box and makes SaveCVGroup call Update.
    /// </summary>
    public Result OnUpdateCVGroup() {
      Result res = Welririx.Core.Result.Success;
      try {
        //Clear group component so that it dosen't contain previously stored values.
        ICodeViolationGroup group = (ICodeViolationGroup)CompList.GetByID(m_cvGroupId);
        if(group != null) {
          group.Clear();
        }

        TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
        if(ts != null) {
          String code = ts.ActionNodeId;
          //make a substring to get rid of the prefix code added to distinguish tree nodes.
          code = code.Substring(6);
          group.Code = code;
          res = group.Load();
          // NoDataFound should be the only non-success case here.  - meaning that there 
          // is no code violation group of this code.
          if(res.IsSuccess && res != Result.NoDataFound) {
            SaveStateValue("CurrentPage", @"TradeCodeViolationGroup.aspx");
            SaveStateValue("AddOrUpdate", "Update");
            res = OpenModalWindow(PagePath + @"/TradeCodeViolationGroup.aspx", 500, 310, @"Code Violation Group");
          } else {
            OpenMessageBox(@"Could not load code violation group " + code + @" into the business object.");
          }
        } else {
          OpenMessageBox("Unable to get selection from the tree.");
        }

      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }
    /// <summary>
    /// Deletes a group only when nothing references it. Three fresh collections, not the cached
    /// ones, are loaded with the group code, so the grid's collection is left untouched. If all
    /// three are empty, the cached group is loaded and deleted in a transaction. On success the
    /// transaction is committed and the root list is rebuilt; on failure it is rolled back.
    /// </summary>
    public Result OnDeleteCVGroup() {
      Result res = Welririx.Core.Result.Success;
      try {
        ICodeViolationCollection codeViolCollection = (ICodeViolationCollection)NewComponent(@"Welririx.CDR.TradeLicense.CodeViolationCollection", CurrentUser);
        IInspectionTypeCodeViolationGroupCollection inspTypeCodeViolGrp = (IInspectionTypeCodeViolationGroupCollection)NewComponent(@"Welririx.CDR.TradeLicense.InspectionTypeCodeViolationGroupCollection", CurrentUser);
        IReviewTypeCodeViolationGroupCollection revTypeCodeViolGrp = (IReviewTypeCodeViolationGroupCollection)NewComponent(@"Welririx.CDR.TradeLicense.ReviewTypeCodeViolationGroupCollection", CurrentUser);
        if(codeViolCollection != null && inspTypeCodeViolGrp != null && revTypeCodeViolGrp != null) {
          TreeSelectionState ts = GetControlValue(m_treeId) as TreeSelectionState;
          if(ts != null) {
            String code = ts.ActionNodeId;
            //make a substring to get rid of the prefix code added to distinguish tree nodes.
            code = code.Substring(6);
            codeViolCollection.CodeViolationGroup = code; //this designates what collection of code violations we are searching for.
            inspTypeCodeViolGrp.CodeViolationGroup = code;
            revTypeCodeViolGrp.CodeViolationGroup = code;
            Result cvRes = codeViolCollection.Load();
            Result inspRes = inspTypeCodeViolGrp.Load();
            Result revRes = revTypeCodeViolGrp.Load();
            // Blocked when any one of the three loads returned rows. For example, a group with no
            // violations but one inspection link is still refused.
            if((cvRes.IsSuccess && !cvRes.IsNoDataFound) || (inspRes.IsSuccess && !inspRes.IsNoDataFound) || (revRes.IsSuccess && !revRes.IsNoDataFound)) {
              OpenMessageBox("You cannot delete a Code Violation Group that has associated Code Violations, Inspection Types, or Review Types.\n " +
                             " Delete all associated Code Violations, Inspection Types, and Review Types before deleting this Code Violation Group.");
            } else {
              ICodeViolationGroup group = (ICodeViolationGroup)CompList.GetByID(m_cvGroupId);
              if(group != null) {
                group.Clear();
                //passing code for which the object needs to be loaded.
                group.Code = code;
                res = group.Load();
                //Check if record exists and attempt to delete otherwise.
                if(res.IsSuccess && res != Result.NoDataFound) {
                  //start serialized transaction to prevent "modified since you loaded message"
                  group.BeginTransaction();
                  res = group.Delete();
                  // If the grid currently shows this group, it is replaced by the blank view,
                  // since its rows belong to the deleted group.
                  if(code == (string)GetStateValue(m_groupInGrid)) {
                    CloseGrid();
                  }
                  if(res.IsSuccess) {
                    group.CommitTransaction();
                    LoadRootNode(@"Root");
                    IsClean = true;
                  } else {
                    group.RollBackTransaction();
                    OpenMessageBox("Unable to delete code violation group.");
                  }
                }
              }
            }
          } else {
            OpenMessageBox("Unable to get selection from the tree.");
          }
        } else {
          OpenMessageBox("Failed to create collection component.");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }
    /// <summary>
    /// Runs when the group modal closes through CloseModalView("SaveCVGroup") in OnSaveCVGroup. The
    /// cached group, already holding the form values, is added in "Add" mode and updated in any
    /// other mode, including a missing mode. The save runs in a transaction: commit and root
    /// rebuild on success, rollback and a message on failure.
    /// </summary>
    public Result SaveCVGroup() {
      Result res = Welririx.Core.Result.Success;
      try {
        String sAddOrUpdate = (string)GetStateValue("AddOrUpdate");
        //Make a new component if we are adding the group.
        ICodeViolationGroup group = (ICodeViolationGroup)CompList.GetByID(m_cvGroupId);
        if(group != null) {
          group.BeginTransaction();
          if(sAddOrUpdate != null && sAddOrUpdate.Equals(@"Add")) {
            res = group.Add();
          } else {
            // The grid title depends on the selected group, so the grid is closed before the group
            // is updated.
            CloseGrid(); //This is because the title on the grid is based on selected group
            res = group.Update();
          }
          if(res.IsSuccess) {
            group.CommitTransaction();
            LoadRootNode(@"Root");
            IsClean = true;
          } else {
            group.RollBackTransaction();
            OpenMessageBox(@"Unable to add a new code violation group.");
          }
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }
    /// <summary>
    /// In Add mode it checks for a duplicate with a temporary group component, so the cached one
    /// holding the form values is not overwritten. A found code shows a message and leaves the
    /// modal open. Otherwise, and always in Update mode, the modal closes and triggers SaveCVGroup.
    /// </summary>
    public Result OnSaveCVGroup() {
      Result res = Result.Success;
      try {
        //If we are getting ready to save group that is a new addititon
        //i.e original state are "add" then check to make sure that the group code
        //that is being saved doesn't already exist.
        String sAddOrUpdate = (string)GetStateValue("AddOrUpdate");
        if(sAddOrUpdate != null && sAddOrUpdate.Equals(@"Add")) {
          //Instantiate a temp object to check if already exists.
          ICodeViolationGroup group = (ICodeViolationGroup)ServerApplication.NewComponent(@"Welririx.CDR.TradeLicense.CodeViolationGroup", null, CurrentUser);
          String ebCode = (String)GetControlValue(@"ebCvGroupCode");
          // The code is trimmed before the lookup, so " A1 " is checked as "A1".
          ebCode = ebCode.Trim();
          if(group != null) {
            group.Code = ebCode;
            res = group.Load();
            if(res.IsSuccess && res != Result.NoDataFound) {
              OpenMessageBox("Code Violation Group " + ebCode + " already exists.");
            } else {
              res = CloseModalView("SaveCVGroup");
            }
          }
        } else {
          res = CloseModalView("SaveCVGroup");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return res;
    }
    #endregion

    #region operations on Code Violations
    //This function checks values to be added to db for required input and valid lengths
    //using Property and not GetValue to minimize a database call
    public Result OnCreateCVType(GridState gridState) {
      // Checks field lengths first, and a failure skips every database call. All added rows are
      // saved in one transaction. Each trimmed code must not already exist, takes its group from
      // the collection's filter, and gets each bound cell through SetProperty. Any error or
      // flagged column rolls the whole batch back. Success commits, reloads the collection and
      // refreshes the grid.
      Result result = Result.Success;
      string col = "";
      string errorMessage = "";
      if(ValidateCodeViolationValues(gridState, ref col, ref errorMessage, false)) {
        try {
          ICodeViolation codeViol = (ICodeViolation)NewComponent(@"Welririx.CDR.TradeLicense.CodeViolation", CurrentUser);
          ICodeViolationCollection codeViolCollection = (ICodeViolationCollection)CompList.GetByID(m_cvTypeCollId);
          if(codeViol != null && codeViolCollection != null) {
            if(gridState != null || gridState.AddedRows.Count > 0) {
              result = codeViol.BeginTransaction();
              try {
                foreach(GridState.GridRow row in gridState.AddedRows) {
                  string code = row.Cells["gcCode"].Value.ToString();
                  code = code.Trim();
                  codeViol.Code = code;
                  result = codeViol.Load();
                  // A NoDataFound load means the code is free to add. An existing code flags the
                  // gcCode column instead.
                  if(result.IsSuccess && result == Result.NoDataFound) {
                    codeViol.Clear();
                    // The new violation's group code comes from the cached collection's filter,
                    // which is the group selected in the tree.
                    codeViol.CodeViolationGroup.Code = codeViolCollection.CodeViolationGroup;
                    codeViol.CodeViolationGroup = codeViol.CodeViolationGroup;
                    // Now Set and Validate the properties
                    foreach(GridState.GridCell cell in row.Cells) {
                      string prop = cell.Column.Bind;
                      result = codeViol.SetProperty(prop, cell.Value);
                      // SetProperty returning NoDataFound marks that column as invalid. Once col
                      // is set, later rows skip Add because of the col check below, and the batch
                      // ends in a rollback.
                      if(result == Result.NoDataFound) {
                        col = cell.Column.ID;
                        errorMessage = "Property on grid - " + prop + " is invalid ";
                        codeViol.RollBackTransaction();
                        break;
                      }
                    }
                    // now save everything
                    if(col.Length == 0) {
                      result = codeViol.Add();
                      codeViol.Clear();
                    }
                  } else {
                    col = "gcCode";
                    errorMessage = "Could not add code violation " + code + " because it already exists.";
                  }
                }
                if(!result.IsSuccess || col.Length != 0) {
                  result += codeViol.RollBackTransaction();
                } else {
                  result += codeViol.CommitTransaction();
                  // reload grid with newly added Code Violations.
                  string sCVGrp = codeViolCollection.CodeViolationGroup;
                  codeViolCollection.Clear();
                  codeViolCollection.CodeViolationGroup = sCVGrp;
                  codeViolCollection.Load();
                  gridState.Refresh(true);
                }
              }
              catch(Exception exc) {
                codeViol.RollBackTransaction();
                OpenErrorBox(exc);
              }
            } else {
              OpenMessageBox("Could not find grid or new rows to add to grid");
            }
          } else {
            OpenMessageBox("Unable to create ICodeViolation or ICodeViolationCollection component.");
          }
        }
        catch(Exception exc) {
          OpenErrorBox(exc);
        }
      }
      // The validation message key is the grid id, "!" and the column id; for a grid with id
      // grCVTypes and a long code it is "grCVTypes!gcCode".
      if(col.Length > 0) {
        SetValidationMessage(gridState.ID + "!" + col, errorMessage);
      }
      return result;
    }
    public Result OnDeleteCVType() {
      // Deletes one code violation. Only the first deleted key is processed. A code still
      // referenced by inspection violations or review problems is refused with a message. The
      // collection is reloaded and the grid refreshed after a delete attempt or refusal, so the
      // grid matches the stored rows.
      Result result = Result.Success;
      ICodeViolationCollection codeViolCollection = (ICodeViolationCollection)CompList.GetByID(m_cvTypeCollId);
      if(codeViolCollection != null) {
        try {
          GridState grid = (GridState)GetControlValueContaining("grCVTypes");
          if(grid != null && grid.DeletedKeys.Count > 0) {
            string codeVioToDelete = (string)grid.DeletedKeys[0];
            ICodeViolation codeViol = (ICodeViolation)NewComponent(@"Welririx.CDR.TradeLicense.CodeViolation", CurrentUser);
            codeViol.Code = codeVioToDelete;
            result = codeViol.Load();
            if(!result.IsNoDataFound) {
              if(!isCodeViolationInUse(codeVioToDelete)) {
                result = codeViol.BeginTransaction();
                if(result.IsSuccess) {
                  try {
                    result = codeViol.Delete();
                    if(result.IsSuccess) {
                      codeViol.CommitTransaction();
                    } else {
                      codeViol.RollBackTransaction();
                    }
                  }
                  catch(Exception exc) {
                    codeViol.RollBackTransaction();
                    OpenErrorBox(exc);
                  }
                }
              } else {
                OpenMessageBox("Could not delete Code Violation " + codeVioToDelete + ". Code Violation is in use by other records.");
              }
              // now reload the collection to refresh the grid and fix things like SelectedKeys
              string temp = codeViolCollection.CodeViolationGroup;
              codeViolCollection.Clear();
              codeViolCollection.CodeViolationGroup = temp;
              codeViolCollection.Load();
              grid.Refresh(true);
            } else {
              OpenMessageBox("Could not load CodeViolation that is being deleted.");
            }
          } else {
            OpenMessageBox("Could not find grid or delete item from grid.");
          }
        }
        catch(Exception exc) {
          OpenErrorBox(exc);
        }
      } else {
        OpenMessageBox("Unable to get CodeViolationCollection.");
      }
      return result;
    }
    public Result OnUpdateCVType(GridState gridState) {
      // Same flow as OnCreateCVType for edited rows, except each row's code must already exist and
      // is not trimmed. The reload runs after either commit or rollback, so the grid shows stored
      // values even when the update is rejected.
      Result result = Result.Success;
      string col = "";
      string errMsg = "";
      if(ValidateCodeViolationValues(gridState, ref col, ref errMsg, true)) {
        try {
          ICodeViolation codeViol = (ICodeViolation)NewComponent(@"Welririx.CDR.TradeLicense.CodeViolation", CurrentUser);
          ICodeViolationCollection codeViolCollection = (ICodeViolationCollection)CompList.GetByID(m_cvTypeCollId);
          if(codeViol != null && codeViolCollection != null) {
            if(gridState != null || gridState.UpdatedRows.Count > 0) {
              result = codeViol.BeginTransaction();
              try {
                if(result.IsSuccess) {
                  foreach(GridState.GridRow row in gridState.UpdatedRows) {
                    string code = row.Cells["gcCode"].Value.ToString();
                    codeViol.Code = code;
                    result = codeViol.Load();
                    // Here the row must be found; a missing code flags gcCode.
                    if(result.IsSuccess && result != Result.NoDataFound) {
                      foreach(GridState.GridCell cell in row.Cells) {
                        string prop = cell.Column.Bind;
                        result = codeViol.SetProperty(prop, cell.Value);
                        if(result == Result.NoDataFound) {
                          col = cell.Column.ID;
                          errMsg = "Property on grid - " + prop + " is invalid ";
                          codeViol.RollBackTransaction();
                          break;
                        }
                      }
                      // now save everything
                      if(col.Length == 0) {
                        result = codeViol.Update();
                        codeViol.Clear();
                      }
                    } else {
                      col = "gcCode";
                      errMsg = "Could not update code violation " + code + " because it doesn't exists.";
                    }
                  }

                  // The transaction commits only when the last result succeeded and no column was
                  // flagged; otherwise every row's update is rolled back.
                  if(result.IsSuccess && col.Length == 0) {
                    result = codeViol.CommitTransaction();
                  } else {
                    result = codeViol.RollBackTransaction();
                  }

                  // reload grid with newly added Code Violations.
                  string sCVGrp = codeViolCollection.CodeViolationGroup;
                  codeViolCollection.Clear();
                  codeViolCollection.CodeViolationGroup = sCVGrp;
                  codeViolCollection.Load();
                  gridState.Refresh(true);
                }
              }
              catch(Exception exc) {
                codeViol.RollBackTransaction();
                OpenErrorBox(exc);
              }
            } else {
              OpenMessageBox("Could not find grid or updated rows in grid.");
            }
          } else {
            OpenMessageBox("Unable to create CodeViolation Component");
          }
        }
        catch(Exception exc) {
          OpenErrorBox(exc);
        }
      }
      if(col.Length > 0) {
        SetValidationMessage(gridState.ID + "!" + col, errMsg);
      }
      return result;
    }

    /// <summary>
    /// Checks text lengths on added rows, or on updated rows when IsUpdate is true. The limits are
    /// 30 characters for gcCode, 300 for gcStandardsGroup, gcCodeSection and gcDescription, and 15
    /// for gcBookYear. A violation ends that row's cell loop, but later rows are still checked and
    /// can replace colID. A null grid returns false with an empty colID, so callers skip both the
    /// save and the validation message.
    /// </summary>
    private bool ValidateCodeViolationValues(GridState grid, ref string colID, ref string sErrorMsg, bool IsUpdate) {
      //All data base db call will return valid => true, or Error message => false
      bool result = false;
      string maxLenStr = "";
      colID = "";
      sErrorMsg = "";
      if(grid != null) {
        if(IsUpdate == false) {
          foreach(GridState.GridRow row in grid.AddedRows) {
            foreach(GridState.GridCell cell in row.Cells) {
              String sVal = "";
              if(cell.Column.ID == "gcCode") {
                sVal = cell.Value.ToString();
                if(sVal.Length > 30) {
                  colID = cell.Column.ID;
                  maxLenStr = "30";
                  break;
                }
              } else if(cell.Column.ID == "gcStandardsGroup" || cell.Column.ID == "gcCodeSection" || cell.Column.ID == "gcDescription") {
                sVal = cell.Value.ToString();
                if(sVal.Length > 300) {
                  colID = cell.Column.ID;
                  maxLenStr = "300";
                  break;
                }
              } else if(cell.Column.ID == "gcBookYear") {
                sVal = cell.Value.ToString();
                if(sVal.Length > 15) {
                  colID = cell.Column.ID;
                  maxLenStr = "15";
                  break;
                }
              }
            }
          }
        } else {
          foreach(GridState.GridRow row in grid.UpdatedRows) {
            foreach(GridState.GridCell cell in row.Cells) {
              String sVal = "";
              if(cell.Column.ID == "gcCode") {
                sVal = cell.Value.ToString();
                if(sVal.Length > 30) {
                  colID = cell.Column.ID;
                  maxLenStr = "30";
                  break;
                }
              } else if(cell.Column.ID == "gcStandardsGroup" || cell.Column.ID == "gcCodeSection" || cell.Column.ID == "gcDescription") {
                sVal = cell.Value.ToString();
                if(sVal.Length > 300) {
                  colID = cell.Column.ID;
                  maxLenStr = "300";
                  break;
                }
              } else if(cell.Column.ID == "gcBookYear") {
                sVal = cell.Value.ToString();
                if(sVal.Length > 15) {
                  colID = cell.Column.ID;
                  maxLenStr = "15";
                  break;
                }
              }
            }
          }
        }
        // For example, a 31-character code leaves colID "gcCode" and produces "Length is greater
        // than max 30 allowed."
        if(colID.Length == 0) {
          result = true;
        } else {
          sErrorMsg = "Length is greater than max " + maxLenStr + " allowed.";
          result = false;
        }
      }
      return result;
    }
    /// <summary>
    /// Returns true when an inspection code violation or a review problem references the code. Any
    /// load result other than NoDataFound counts as in use. Failing to create either component also
    /// returns true, so the delete is refused.
    /// </summary>
    public bool isCodeViolationInUse(string Code) {
      IInspectionCodeViolationCollection inspCodeViolCol = (IInspectionCodeViolationCollection)NewComponent(@"Welririx.CDR.TradeLicense.InspectionCodeViolationCollection");
      IReviewProblemCollection revProbCol = (IReviewProblemCollection)NewComponent(@"Welririx.CDR.TradeLicense.ReviewProblemCollection");
      if(inspCodeViolCol != null && revProbCol != null) {
        inspCodeViolCol.CodeViolation = Code;
        Result res = inspCodeViolCol.Load();
        if(!res.IsNoDataFound) {
          return true;
        }
        revProbCol.CodeViolation = Code;
        res = revProbCol.Load();
        if(!res.IsNoDataFound) {
          return true;
        }
        return false;
      } else {
        OpenMessageBox("Unable to get InspectionCodeViolation and ReviewProblem Components.");
        return true;
      }
    }
    #endregion
    #region operations on Inspection Types

    /// <summary>
    /// Opens the inspection type popup. The license type typed in the grid is resolved to its key,
    /// which becomes the second popup argument. The source control id is saved in the session, so
    /// PopupClosed can write the chosen code back and store the chosen key in "TypeKey".
    /// </summary>
    public Welririx.Core.Result TradeInspectionTypePopup() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;
      object[] newArgs = new object[] { true, null, false, true };

      ILicenseType licT = (ILicenseType)NewComponent(@"Welririx.CDR.TradeLicense.LicenseType", CurrentUser);
      if(licT != null) {
        licT.LicenseType = (String)GetControlValueContaining("grInspTypes!gcLicenseType");
        licT.Load();
        newArgs[1] = licT.LicenseTypeKey;
        VContext.Session[SessionPopupSource] = VContext.SourceID; //Save the sourceId to a session variable to remember which control the popup originated from.
        res = CallChildApplet(@"Welririx.CDR.TradeLicense.TradeInspectionTypePopupApplet", new Welririx.UI.Web.Events.EventDelegate(PopupClosed), newArgs);
      } else {
        OpenMessageBox("Unable to create LicenseType.");
      }
      return res;
    }
    /// <summary>
    /// The inspection type key picked in the popup is tried first. If that type's code or license
    /// type differs from what the row shows, for example after the code text was edited, it falls
    /// back to a lookup by license type and code. "TypeKey" is cleared at the end on every path, so
    /// the next edit cannot reuse it.
    /// </summary>
    public Welririx.Core.Result OnCreateInspectionType() {
      Welririx.Core.Result result = Welririx.Core.Result.Success;
      try {
        IInspectionTypeCodeViolationGroup inspTCVG = (IInspectionTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.InspectionTypeCodeViolationGroup", CurrentUser);
        // Runs one transaction for every added row: each row's inspection type is resolved to a
        // key, checked against existing links for the group in the grid, then linked with its
        // effective and expiration dates. A row whose type is not found stops the loop, so the
        // batch commits only when every row's type was found; otherwise every added link is
        // rolled back.
        IInspectionTypeCodeViolationGroupCollection inspTCVGCol = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID(m_inspCVGroupId);
        IInspectionType insType = (IInspectionType)NewComponent(@"Welririx.CDR.TradeLicense.InspectionType", CurrentUser);
        if(inspTCVG != null && inspTCVGCol != null && insType != null) {
          GridState grid = (GridState)GetControlValueContaining("grInspTypes");
          if(grid != null && grid.AddedRows.Count > 0) {
            result = inspTCVG.BeginTransaction();
            try {
              // NOTE: This code processes the grid based on insptypekeys rather than names, hence the casting.
              // foreach new row in the grid, validate the Code-Type combination and then add a link.
              foreach(GridState.GridRow row in grid.AddedRows) {
                insType.Clear();
                int insTypeKey = 0;
                // With no popup key, insTypeKey starts at 0, and the comparison below decides
                // whether to look the type up by code.
                if(this.GetStateValue("TypeKey") != null) {
                  insTypeKey = (int)GetStateValue("TypeKey");
                }
                insType.InspectionTypeKey = insTypeKey;
                insType.Load();
                //if they dont match prepare to load InspType via codevioltype, licensetype to ensure that validation occurs and 
                //that we cannot add anything to the database directly.
                if(insType.Code != (string)row.Cells["gcInspectionType"].Value || insType.LicenseType.LicenseType != (string)row.Cells["gcLicenseType"].Value) {
                  insTypeKey = 0; //clear out value in insptypekey as we will attempt to load using license type and inspection type code here.
                  insType.Clear();
                  insType.LicenseType.LicenseType = (string)row.Cells["gcLicenseType"].Value;
                  result = insType.LicenseType.Load();
                  if(result.IsSuccess && !result.IsNoDataFound) {
                    insType.LicenseType = insType.LicenseType;
                    insType.Code = (string)row.Cells["gcInspectionType"].Value;

                    result = insType.Load();
                    // now do additional validation to ensure that validated type appears in codevioltype setup.
                    insType.ValidateInspectionType();
                    if(result.IsSuccess && !result.IsNoDataFound) {
                      insTypeKey = insType.InspectionTypeKey;
                    }
                  }
                }
                if(insTypeKey != 0) {
                  // check if the link exists already 
                  int doesExist = doesInspLinkExist(insTypeKey, (string)GetStateValue(m_groupInGrid));
                  // A duplicate only shows a message and does not set a failing result, so the
                  // other rows can still be committed.
                  if(doesExist == 0) {
                    inspTCVG.Clear();
                    inspTCVG.InspectionType.InspectionTypeKey = insTypeKey;
                    inspTCVG.CodeViolationGroup.Code = (string)GetStateValue(m_groupInGrid);
                    string prop;
                    prop = row.Cells["gcEffDate"].Column.Bind;
                    result = inspTCVG.SetProperty(prop, (DateTime)row.Cells["gcEffDate"].Value);

                    prop = row.Cells["gcExpDate"].Column.Bind;
                    result = inspTCVG.SetProperty(prop, (DateTime)row.Cells["gcExpDate"].Value);

                    result = inspTCVG.Add();
                  } else {
                    OpenMessageBox(@"Unable to add Inspection Type. The Inspection Type " + row.Cells["gcInspectionType"].Value + @" already exists in this Code Violation Group.");
                  }
                } else {
                  // NoDataFound forces the rollback branch below and stops processing further
                  // rows.
                  result = Result.NoDataFound;
                  OpenMessageBox(@"Unable to load Inspection type " + row.Cells["gcInspectionType"].Value + @" with application type " + row.Cells["gcLicenseType"].Value + @".");
                  break;
                }
              }
              // A NoDataFound result counts as failure here, so the batch commits only on a result
              // that is both successful and not NoDataFound.
              if(result.IsSuccess && !result.IsNoDataFound) {
                result = inspTCVG.CommitTransaction();
              } else {
                result = inspTCVG.RollBackTransaction();
              }

              // reload grid.
              inspTCVGCol.Clear();
              inspTCVGCol.CodeViolationGroup = (string)GetStateValue(m_groupInGrid);
              inspTCVGCol.Load();
              grid.Refresh(true);
            }
            catch(Exception exc) {
              inspTCVG.RollBackTransaction();
              OpenErrorBox(exc);
            }
          } else {
            OpenMessageBox("Could not find grid or new rows added to grid.");
          }
        } else {
          OpenMessageBox("Unable to create components.");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      this.ClearStateValue("TypeKey");
      return result;
    }
    public Welririx.Core.Result OnUpdateINSPType() {
      // Updates edited inspection links in one transaction. Each row's link is loaded by its
      // gcKey. If the row's license type and code are unchanged, the link keeps its current type
      // key. Otherwise the type is resolved as in OnCreateInspectionType: the popup key first,
      // then a lookup by license type and code. The collection is reloaded and "TypeKey" cleared
      // afterwards.
      Welririx.Core.Result result = Welririx.Core.Result.Success;
      try {
        IInspectionTypeCodeViolationGroup inspTCVG = (IInspectionTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.InspectionTypeCodeViolationGroup", CurrentUser);
        IInspectionTypeCodeViolationGroupCollection inspTCVGCol = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID(m_inspCVGroupId);
        IInspectionType insType = (IInspectionType)NewComponent(@"Welririx.CDR.TradeLicense.InspectionType", CurrentUser);
        if(inspTCVG != null && inspTCVGCol != null && insType != null) {
          GridState grid = (GridState)GetControlValueContaining("grInspTypes");
          if(grid != null && grid.UpdatedRows.Count > 0) {
            result = inspTCVG.BeginTransaction();
            try {
              foreach(GridState.GridRow row in grid.UpdatedRows) {
                int insTypeKey = 0;
                inspTCVG.Clear();
                inspTCVG.InspectionTypeCodeViolationGroupKey = (int)row.Cells["gcKey"].Value;
                inspTCVG.Load();
                if(inspTCVG.InspectionType.LicenseType.LicenseType != (string)row.Cells["gcLicenseType"].Value ||
                   inspTCVG.InspectionType.Code != (string)row.Cells["gcInspectionType"].Value) {
                  insType.Clear();
                  if(this.GetStateValue("TypeKey") != null) {
                    insTypeKey = (int)GetStateValue("TypeKey");
                  }
                  insType.InspectionTypeKey = insTypeKey;
                  insType.Load();
                  //if they dont match prepare to load InspType via codevioltype, licensetype to ensure that validation occurs and 
                  //that we cannot add anything to the database directly.
                  if(insType.Code != (string)row.Cells["gcInspectionType"].Value || insType.LicenseType.LicenseType != (string)row.Cells["gcLicenseType"].Value) {
                    insTypeKey = 0; //clear out value in insptypekey as we will attempt to load using license type and inspection type code here.
                    insType.Clear();
                    insType.LicenseType.LicenseType = (string)row.Cells["gcLicenseType"].Value;
                    result = insType.LicenseType.Load();
                    if(result.IsSuccess && !result.IsNoDataFound) {
                      insType.LicenseType = insType.LicenseType;
                      insType.Code = (string)row.Cells["gcInspectionType"].Value;

                      result = insType.Load();
                      // now do additional validation to ensure that validated type appears in codevioltype setup.
                      insType.ValidateInspectionType();
                      if(result.IsSuccess && !result.IsNoDataFound) {
                        insTypeKey = insType.InspectionTypeKey;
                      }
                    }
                  }
                } else {
                  insTypeKey = inspTCVG.InspectionType.InspectionTypeKey;
                }
                if(insTypeKey != 0) {
                  int doesExist = doesInspLinkExist(insTypeKey, (string)GetStateValue(m_groupInGrid));
                  // A link found for the type and group is acceptable only if it is this row's own
                  // link. For example, with row key 42, a lookup returning 42 is allowed and one
                  // returning 57 is a conflict.
                  if(doesExist == 0 || doesExist == (int)row.Cells["gcKey"].Value) {
                    // Now do update code. Load the object, set and validate prop vals and update
                    inspTCVG.InspectionType.Clear();
                    inspTCVG.InspectionType.InspectionTypeKey = insTypeKey;
                    inspTCVG.InspectionType.Load();
                    string prop;
                    prop = row.Cells["gcEffDate"].Column.Bind;
                    result = inspTCVG.SetProperty(prop, (DateTime)row.Cells["gcEffDate"].Value);

                    prop = row.Cells["gcExpDate"].Column.Bind;
                    result = inspTCVG.SetProperty(prop, (DateTime)row.Cells["gcExpDate"].Value);

                    result = inspTCVG.Update();
                  } else {
                    OpenMessageBox(@"Unable to change Inspection Type. The Inspection Type " + row.Cells["gcInspectionType"].Value + @" already exists in this Code Violation Group.");
                  }
                } else {
                  result = Result.NoDataFound;
                  OpenMessageBox("Unable to find inspection type " + row.Cells["gcInspectionType"].Value + @" with application type " + row.Cells["gcLicenseType"].Value + @".");
                  break;
                }
              }
              if(result.IsSuccess && !result.IsNoDataFound) {
                result = inspTCVG.CommitTransaction();
              } else {
                result = inspTCVG.RollBackTransaction();
              }
              inspTCVGCol.Clear();
              inspTCVGCol.CodeViolationGroup = (string)GetStateValue(m_groupInGrid);
              inspTCVGCol.Load();
              grid.Refresh(true);
            }
            catch(Exception exc) {
              inspTCVG.RollBackTransaction();
              OpenErrorBox(exc);
            }
          } else {
            OpenMessageBox("Could not find grid or rows that have been updated.");
          }
        } else {
          OpenMessageBox("Unable to create components.");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      this.ClearStateValue("TypeKey");
      return result;
    }
    public Welririx.Core.Result OnDeleteINSPType() {
      // Deletes one inspection link. Only the first deleted grid key is used, cast to int, and the
      // delete runs in its own transaction that is committed or rolled back according to the
      // delete result.
      Welririx.Core.Result result = Welririx.Core.Result.Success;
      try {
        IInspectionTypeCodeViolationGroup inspTCVG = (IInspectionTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.InspectionTypeCodeViolationGroup", CurrentUser);
        if(inspTCVG != null) {
          GridState grid = (GridState)GetControlValueContaining("grInspTypes");
          if(grid != null && grid.DeletedKeys.Count > 0) {
            inspTCVG.InspectionTypeCodeViolationGroupKey = (int)grid.DeletedKeys[0];
            result = inspTCVG.Load();
            if(!result.IsNoDataFound) {
              result = inspTCVG.BeginTransaction();
              try {
                result = inspTCVG.Delete();
                if(result.IsSuccess) {
                  inspTCVG.CommitTransaction();
                } else {
                  inspTCVG.RollBackTransaction();
                }
              }
              catch(Exception exc) {
                inspTCVG.RollBackTransaction();
                OpenErrorBox(exc);
              }
            } else {
              OpenMessageBox("Could not load component to delete.");
            }
          } else {
            OpenMessageBox("Could not find grid or row to delete.");
          }
        } else {
          OpenMessageBox("Unable to create InspectionTypeCodeViolationGroup Component");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return result;
    }

    /// <summary>
    /// Looks up the link between an inspection type key and a group code with a fresh component. It
    /// returns that link's key, and callers treat 0 as no link.
    /// </summary>
    public int doesInspLinkExist(int typeKey, string cvGroup) {
      IInspectionTypeCodeViolationGroup inspTCVG = (IInspectionTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.InspectionTypeCodeViolationGroup", CurrentUser);
      inspTCVG.CodeViolationGroup.Code = cvGroup;
      inspTCVG.CodeViolationGroup = inspTCVG.CodeViolationGroup;
      inspTCVG.InspectionType.InspectionTypeKey = typeKey;
      inspTCVG.InspectionType = inspTCVG.InspectionType;
      inspTCVG.LoadByID();
      return inspTCVG.InspectionTypeCodeViolationGroupKey;
    }
    #endregion

    #region Operations for Trade Review Type
    /// <summary>
    /// Review counterpart of TradeInspectionTypePopup. It passes three arguments instead of four,
    /// with the license type key second.
    /// </summary>
    public Welririx.Core.Result TradeReviewTypePopup() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;
      object[] newArgs = new object[] { true, null, false };

      ILicenseType licT = (ILicenseType)NewComponent(@"Welririx.CDR.TradeLicense.LicenseType", CurrentUser);
      if(licT != null) {
        licT.LicenseType = (String)GetControlValueContaining("grReviewTypes!gcLicenseType");
        licT.Load();
        newArgs[1] = licT.LicenseTypeKey;
        VContext.Session[SessionPopupSource] = VContext.SourceID; //Save the sourceId to a session variable to remember which control the popup originated from.
        res = CallChildApplet(@"Welririx.CDR.TradeLicense.TradeReviewTypePopupApplet", new Welririx.UI.Web.Events.EventDelegate(PopupClosed), newArgs);
      } else {
        OpenMessageBox("Unable to create LicenseType component.");
      }
      return res;
    }
    /// <summary>
    /// Mirrors OnCreateInspectionType for review types. The popup "TypeKey" is tried first, with a
    /// fallback lookup by license type and code. Duplicates only show a message, an unresolved type
    /// rolls back the batch, and the collection is reloaded and "TypeKey" cleared at the end.
    /// </summary>
    public Welririx.Core.Result OnCreateReviewType() {
      //Code takes in grid and adds linkages into the database using the BO just as in the case of the inspection grid.
      Welririx.Core.Result result = Welririx.Core.Result.Success;
      try {
        IReviewTypeCodeViolationGroup revTCVG = (IReviewTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.ReviewTypeCodeViolationGroup", CurrentUser);
        IReviewTypeCodeViolationGroupCollection reviewTCVGCol = (IReviewTypeCodeViolationGroupCollection)CompList.GetByID(m_revCVGroupId);
        IReviewType revType = (IReviewType)NewComponent(@"Welririx.CDR.TradeLicense.ReviewType", CurrentUser);
        if(revTCVG != null && reviewTCVGCol != null && revType != null) {
          GridState grid = (GridState)GetControlValueContaining("grReviewTypes");
          if(grid != null && grid.AddedRows.Count > 0) {
            result = revTCVG.BeginTransaction();
            try {
              // NOTE: This code processes the grid based on revtypekeys rather than names, hence the casting.
              // foreach new row in the grid, validate the Code-Type combination and then add a link.
              foreach(GridState.GridRow row in grid.AddedRows) {
                revType.Clear();
                int revTypeKey = 0;
                if(this.GetStateValue("TypeKey") != null) {
                  revTypeKey = (int)GetStateValue("TypeKey");
                }
                revType.ReviewTypeKey = revTypeKey;
                revType.Load();
                //if they dont match prepare to load revType via codevioltype, licensetype to ensure that validation occurs and 
                //that we cannot add anything to the database directly.
                if(revType.Code != (string)row.Cells["gcReviewType"].Value || revType.LicenseType.LicenseType != (string)row.Cells["gcLicenseType"].Value) {
                  revTypeKey = 0; //clear out value in revtypekey as we will attempt to load using license type and rev type code here.
                  revType.Clear();
                  revType.LicenseType.LicenseType = (string)row.Cells["gcLicenseType"].Value;
                  result = revType.LicenseType.Load();
                  if(result.IsSuccess && !result.IsNoDataFound) {
                    revType.LicenseType = revType.LicenseType;
                    revType.Code = (string)row.Cells["gcReviewType"].Value;

                    result = revType.Load();
                    // now do additional validation to ensure that validated type appears in codevioltype setup.
                    revType.ValidateReviewType();
                    if(result.IsSuccess && !result.IsNoDataFound) {
                      revTypeKey = revType.ReviewTypeKey;
                    }
                  }
                }
                // A key of 0 means neither the popup key nor the lookup matched the row, so the
                // batch is stopped and rolled back.
                if(revTypeKey != 0) {
                  // check if the link exists already 
                  int doesExist = doesReviewLinkExist(revTypeKey, (string)GetStateValue(m_groupInGrid));
                  if(doesExist == 0) {
                    revTCVG.Clear();
                    revTCVG.ReviewType.ReviewTypeKey = revTypeKey;
                    revTCVG.CodeViolationGroup.Code = (string)GetStateValue(m_groupInGrid);
                    string prop;
                    prop = row.Cells["gcEffDate"].Column.Bind;
                    result = revTCVG.SetProperty(prop, (DateTime)row.Cells["gcEffDate"].Value);

                    prop = row.Cells["gcExpDate"].Column.Bind;
                    result = revTCVG.SetProperty(prop, (DateTime)row.Cells["gcExpDate"].Value);

                    result = revTCVG.Add();
                  } else {
                    OpenMessageBox(@"Unable to add Review Type. The Review Type " + row.Cells["gcReviewType"].Value + @" already exists in this Code Violation Group.");
                  }
                } else {
                  result = Result.NoDataFound;
                  OpenMessageBox(@"Unable to load Review type " + row.Cells["gcReviewType"].Value + @" with application type " + row.Cells["gcLicenseType"].Value + @".");
                  break;
                }
              }
              // As in the inspection path, NoDataFound counts as failure, so one unresolved row
              // rolls back every link added before it.
              if(result.IsSuccess && !result.IsNoDataFound) {
                result = revTCVG.CommitTransaction();
              } else {
                result = revTCVG.RollBackTransaction();
              }

              // reload grid.
              reviewTCVGCol.Clear();
              reviewTCVGCol.CodeViolationGroup = (string)GetStateValue(m_groupInGrid);
              reviewTCVGCol.Load();
              grid.Refresh(true);
            }
            catch(Exception exc) {
              revTCVG.RollBackTransaction();
              OpenErrorBox(exc);
            }
          } else {
            OpenMessageBox("Could not find grid or new rows added to grid.");
          }
        } else {
          OpenMessageBox("Unable to create components.");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      this.ClearStateValue("TypeKey");
      return result;
    }
    /// <summary>
    /// Updates the cached review link whose key matches the first updated row's gcKey. The type key
    /// comes from the popup "TypeKey" when present, and that state is cleared once used; otherwise
    /// the link keeps its current type. The update runs in its own transaction. On success, the
    /// base grid update applies the row's edited values.
    /// </summary>
    private Result UpdateReviewGrid(GridState grid) {
      Result result = Result.Success;
      if(grid.UpdatedRows.Count > 0) {
        IReviewTypeCodeViolationGroup revTCVG = null;
        IReviewTypeCodeViolationGroupCollection revTCVGCol = (IReviewTypeCodeViolationGroupCollection)CompList.GetByID(m_revCVGroupId);
        if(revTCVGCol != null) {
          foreach(IReviewTypeCodeViolationGroup rtcvg in revTCVGCol) {
            if(rtcvg.ReviewTypeCodeViolationGroupKey == (int)grid.UpdatedRows[0].Cells["gcKey"].Value) {
              revTCVG = rtcvg;
              break;
            }
          }
        }
        if(revTCVG != null) {
          // The initial 1 is always replaced by one of the two branches below.
          int revTypeKey = 1;
          if(this.GetStateValue("TypeKey") != null) {
            revTypeKey = (int)GetStateValue("TypeKey");
            this.ClearStateValue("TypeKey");
          } else {
            revTypeKey = revTCVG.ReviewType.ReviewTypeKey;
          }
          int doesExist = doesReviewLinkExist(revTypeKey, (string)GetStateValue(m_groupInGrid));
          // No conflict when no link exists (0), or when the existing link is the row being edited.
          if(doesExist == 0 || doesExist == revTCVG.ReviewTypeCodeViolationGroupKey) {
            if(revTypeKey != revTCVG.ReviewType.ReviewTypeKey) {
              revTCVG.ReviewType.ReviewTypeKey = revTypeKey;
            }
            if(result.IsSuccess) {
              result = revTCVG.BeginTransaction();
              if(result.IsSuccess) {
                result = revTCVG.Update();
              }
              if(result.IsSuccess) {
                result = revTCVG.CommitTransaction();
              } else {
                result += revTCVG.RollBackTransaction();
              }
            }
            if(result.IsSuccess) {
              result = base.UpdateGridRows(grid);
            }
          } else {
            // A conflicting link stops the update and attaches the message to the review type
            // column.
            SetValidationMessage(grid.ID + "!gcReviewType", "Invalid Review Type");
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Inspection counterpart of UpdateReviewGrid: the cached link is matched on the first updated
    /// row's gcKey, the popup key or current key is checked for conflicts, and the link is updated
    /// in a transaction before the base grid update.
    /// </summary>
    private Result UpdateInspectionGrid(GridState grid) {
      Result result = Result.Success;
      if(grid.UpdatedRows.Count > 0) {
        IInspectionTypeCodeViolationGroup inspTCVG = null;
        IInspectionTypeCodeViolationGroupCollection inspTCVGCol = (IInspectionTypeCodeViolationGroupCollection)CompList.GetByID(m_inspCVGroupId);
        if(inspTCVGCol != null) {
          foreach(IInspectionTypeCodeViolationGroup itcvg in inspTCVGCol) {
            if(itcvg.InspectionTypeCodeViolationGroupKey == (int)grid.UpdatedRows[0].Cells["gcKey"].Value) {
              inspTCVG = itcvg;
              break;
            }
          }
        }
        if(inspTCVG != null) {
          int inspTypeKey = 1;
          if(this.GetStateValue("TypeKey") != null) {
            inspTypeKey = (int)GetStateValue("TypeKey");
            this.ClearStateValue("TypeKey");
          } else {
            inspTypeKey = inspTCVG.InspectionType.InspectionTypeKey;
          }
          int doesExist = doesInspLinkExist(inspTypeKey, (string)GetStateValue(m_groupInGrid));
          if(doesExist == 0 || doesExist == inspTCVG.InspectionTypeCodeViolationGroupKey) {
            if(inspTypeKey != inspTCVG.InspectionType.InspectionTypeKey) {
              inspTCVG.InspectionType.InspectionTypeKey = inspTypeKey;
            }
            if(result.IsSuccess) {
              result = inspTCVG.BeginTransaction();
              if(result.IsSuccess) {
                result = inspTCVG.Update();
              }
              if(result.IsSuccess) {
                result = inspTCVG.CommitTransaction();
              } else {
                result += inspTCVG.RollBackTransaction();
              }
            }
            if(result.IsSuccess) {
              result = base.UpdateGridRows(grid);
            }
          } else {
            // A conflicting link stops the update and attaches the message to the inspection type
            // column.
            SetValidationMessage(grid.ID + "!gcInspectionType", "Invalid Inspection Type");
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Picks the update path by the collection name the grid is bound to. The two constant ids
    /// serve as case labels, and any other name uses the base update.
    /// </summary>
    protected override Result UpdateGridRows(GridState grid, string name) {
      Result res = Result.Success;
      switch(name) {
        case m_inspCVGroupId: {
            res = UpdateInspectionGrid(grid);
            break;
          }
        case m_revCVGroupId: {
            res = UpdateReviewGrid(grid);
            break;
          }
        default: {
            res = base.UpdateGridRows(grid, name);
            break;
          }
      }
      return res;
    }
    public Welririx.Core.Result OnDeleteReviewType() {
      // Review counterpart of OnDeleteINSPType. It loads the link for the first deleted key and
      // deletes it in its own transaction.
      Welririx.Core.Result result = Welririx.Core.Result.Success;
      try {
        IReviewTypeCodeViolationGroup revTCVG = (IReviewTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.ReviewTypeCodeViolationGroup", CurrentUser);
        if(revTCVG != null) {
          GridState grid = (GridState)GetControlValueContaining("grReviewTypes");
          if(grid != null && grid.DeletedKeys.Count > 0) {
            revTCVG.ReviewTypeCodeViolationGroupKey = (int)grid.DeletedKeys[0];
            result = revTCVG.Load();
            if(!result.IsNoDataFound) {
              result = revTCVG.BeginTransaction();
              try {
                result = revTCVG.Delete();
                if(result.IsSuccess) {
                  revTCVG.CommitTransaction();
                } else {
                  revTCVG.RollBackTransaction();
                }
              }
              catch(Exception exc) {
                revTCVG.RollBackTransaction();
                OpenErrorBox(exc);
              }
            } else {
              OpenMessageBox("Could not load component to delete.");
            }
          } else {
            OpenMessageBox("Could not find grid or row to delete.");
          }
        } else {
          OpenMessageBox("Unable to create ReviewTypeCodeViolationGroup Component");
        }
      }
      catch(Exception exc) {
        OpenErrorBox(exc);
      }
      return result;
    }
    /// <summary>
    /// Review counterpart of doesInspLinkExist. It returns the key of the link for the type and
    /// group, and callers treat 0 as no link.
    /// </summary>
    public int doesReviewLinkExist(int typeKey, string cvGroup) {
      IReviewTypeCodeViolationGroup revTCVG = (IReviewTypeCodeViolationGroup)NewComponent(@"Welririx.CDR.TradeLicense.ReviewTypeCodeViolationGroup", CurrentUser);
      revTCVG.CodeViolationGroup.Code = cvGroup;
      revTCVG.CodeViolationGroup = revTCVG.CodeViolationGroup;
      revTCVG.ReviewType.ReviewTypeKey = typeKey;
      revTCVG.ReviewType = revTCVG.ReviewType;
      revTCVG.LoadByID();
      return revTCVG.ReviewTypeCodeViolationGroupKey;
    }
    #endregion
    #region Operations for Linked CV Types
    /// <summary>
    /// Opens the code violation type popup with a single argument. Unless the source control id
    /// ends with gcInspectionType or gcReviewType, PopupClosed writes the popup grid's selected key
    /// into that control.
    /// </summary>
    public Welririx.Core.Result TradeCVTypePopup() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;
      VContext.Session[SessionPopupSource] = VContext.SourceID; //Save the sourceId to a session variable to remember which control the popup originated from.
      String popupName = @"Welririx.CDR.TradeLicense.TradeCodeViolationTypePopupApplet";
      Welririx.UI.Web.Events.EventDelegate eventProcessor = new Welririx.UI.Web.Events.EventDelegate(PopupClosed);
      object[] newArgs = { true };
      res = CallChildApplet(popupName, eventProcessor, newArgs);
      return res;
    }
    #endregion
  }
}
