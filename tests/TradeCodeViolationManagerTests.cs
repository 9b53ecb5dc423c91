/*
 * Exercises the trade code violation manager applet end to end by posting text commands to it and
 * checking both the rendered text and the database rows. Open builds a fresh in-memory database
 * from the two SQL files and starts the applet for a user with the given feature rights, or with
 * every FEAT value when none are given. Run opens lazily and adds group FIRE on first use, then
 * posts its lines in order and returns only the last render. Later Run calls in the same test
 * therefore continue on the same applet and database. Count wraps a COUNT(*) query for row
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Xunit;

namespace Welririx.CDR.TradeLicense.Tests {
  /// <summary>
  /// Drives the applet as the start does, on a new in-memory database made from schema.sql and the
  /// start's sample.sql.
  /// </summary>
  public class TradeCodeViolationManagerTests {
    /// <summary>
    /// Each post line is a command name followed by " | "-separated control=value parts. Run posts
    /// this right after OnCreateCVGroup on first use, so tests that start with Run already have
    /// FIRE stored with description "Fire code".
    /// </summary>
    private const string AddFire = "OnSaveCVGroup | ebCvGroupCode=FIRE | ebCvGroupDescription=Fire code";
    /// <summary>
    /// Begins with ';' so the dates join the same grid row as the license and type fields that come
    /// before them.
    /// </summary>
    private const string Dates = ";gcEffDate=2026-01-01;gcExpDate=2027-01-01";
    /// <summary>
    /// Stays null until Open runs. Because xUnit creates a new class instance for each test, every
    /// test starts without an applet and its first Run opens one.
    /// </summary>
    private TradeCodeViolationManagerApplet m_applet;
    /// <summary>
    /// The render taken right after Start; only OpenManagerShowsTreePage reads it.
    /// </summary>
    private string m_opened;

    private void Open(params FEAT[] rights) {
      // A new Guid as the data source name gives each Open its own in-memory database, so rows
      // never carry over between tests.
      BusinessComponent.ConnectionString = "Data Source=" + Guid.NewGuid() + ";Mode=Memory;Cache=Shared";
      BusinessComponent.Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
      // Loaded after schema.sql because it fills the tables that schema.sql creates; later tests
      // rely on its keys, such as inspection types 2 and 4 and review types 2 and 3.
      BusinessComponent.Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql")));
      m_applet = new TradeCodeViolationManagerApplet();
      // An empty rights array means every FEAT value is granted. The values are passed to User as
      // ints.
      m_applet.Start(new User((rights.Length > 0 ? rights : Enum.GetValues<FEAT>()).Select(f => (int)f).ToArray()), new Context { InstanceId = "1" });
      m_opened = m_applet.Render();
    }

    /// <summary>Opens the manager with group FIRE added, posts the lines and returns what the last one shows.</summary>
    private string Run(params string[] lines) {
      // Run() with no lines only opens the applet and adds FIRE; AddGroupStoresIt relies on this.
      if(m_applet == null) {
        Open();
        // m_applet is already set at this point, so this nested Run posts the two lines and does
        // not recurse again.
        Run("OnCreateCVGroup", AddFire);
      }
      // Returned as-is when no lines are given.
      string shown = "";
      foreach(string line in lines) {
        m_applet.Post(line);
        shown = m_applet.Render();
      }
      return shown;
    }

    /// <summary>
    /// sql is everything after FROM, including any WHERE clause, and values are passed on to Query.
    /// Cell [0][0] is cast to long, so the count must come back as a 64-bit integer.
    /// </summary>
    private static long Count(string sql, params object[] values) {
      return (long)BusinessComponent.Query("SELECT COUNT(*) FROM " + sql, values)[0][0];
    }

    #region user actions
    [Fact]
    public void OpenManagerShowsTreePage() {
      Open();
      Assert.Equal("page TradeCodeViolationManagerTree.aspx", m_opened);
    }

    [Fact]
    public void ExpandTreeListsGroupsAndCategories() {
      // Saved with a blank description; the assertions below expect the node to read just "BLDG",
      // while FIRE reads "FIRE - Fire code".
      Run("OnCreateCVGroup", "OnSaveCVGroup | ebCvGroupCode=BLDG | ebCvGroupDescription=");
      string root = Run("MakeTree | trCodeViolationTree=Root");
      Assert.Contains("add node GROUP_BLDG \"BLDG\" under Root", root);
      Assert.Contains("add node GROUP_FIRE \"FIRE - Fire code\" under Root", root);
      Assert.Contains("menu of GROUP_FIRE: Open Code Violation Group (OnUpdateCVGroup), Delete Code Violation Group (OnDeleteCVGroup)", root);
      // Expanding a group node should add three category nodes, with ids made of CCAT, ICAT or
      // PCAT plus the group code.
      string group = Run("MakeTree | trCodeViolationTree=GROUP_FIRE");
      Assert.Contains("add node CCAT_FIRE \"Code Violations\" under GROUP_FIRE", group);
      Assert.Contains("add node ICAT_FIRE \"Inspection Types\" under GROUP_FIRE", group);
      Assert.Contains("add node PCAT_FIRE \"Review Types\" under GROUP_FIRE", group);
    }

    [Fact]
    public void SelectCategoryFillsGridAndGroupClosesIt() {
      // In grid parts, "+=" adds a row, "~key=" changes the row with that key and "-=key" removes
      // it. Code violation rows are keyed by their code, and link rows by a number.
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-101");
      Assert.Contains("gcCode=FC-101 |", Run("LoadGrid | trCodeViolationTree=CCAT_FIRE"));
      Run("LoadGrid | trCodeViolationTree=ICAT_FIRE", "OnCreateInspectionType | grInspTypes+=gcLicenseType=BUSINESS;gcInspectionType=FINAL" + Dates);
      Assert.Contains("gcKey=1 | gcLicenseType=BUSINESS | gcInspectionType=FINAL", Run("LoadGrid | trCodeViolationTree=ICAT_FIRE"));
      Assert.Contains("show TradeReviewTypeGrid.ascx in uccCodeViolation", Run("LoadGrid | trCodeViolationTree=PCAT_FIRE"));
      // Choosing the group node itself swaps in the blank control, and the render must show no
      // grid.
      string closed = Run("LoadGrid | trCodeViolationTree=GROUP_FIRE");
      Assert.Contains("show TradeCodeViolationBlank.ascx in uccCodeViolation", closed);
      Assert.DoesNotContain("grid ", closed);
    }

    [Fact]
    public void AddGroupStoresIt() {
      Run();
      Assert.Equal("Fire code", BusinessComponent.Query("SELECT Description FROM CodeViolationGroup WHERE Code = 'FIRE'")[0][0]);
    }

    [Fact]
    public void ChangeGroupShowsStoredValuesWithCodeReadOnly() {
      Assert.Contains("dialog Code Violation Group: ebCvGroupCode=FIRE (read-only) | ebCvGroupDescription=Fire code", Run("OnUpdateCVGroup | trCodeViolationTree=GROUP_FIRE"));
      // The code is read-only, so posting OTHER must still update FIRE's description and must not
      // add a second group.
      Run("OnSaveCVGroup | ebCvGroupCode=OTHER | ebCvGroupDescription=Fire prevention");
      Assert.Equal(1, Count("CodeViolationGroup WHERE Code = 'FIRE' AND Description = 'Fire prevention'"));
      Assert.Equal(1, Count("CodeViolationGroup"));
    }

    [Fact]
    public void DeleteGroupRemovesIt() {
      Run("OnDeleteCVGroup | trCodeViolationTree=GROUP_FIRE");
      Assert.Equal(0, Count("CodeViolationGroup"));
    }

    [Fact]
    public void AddCodeViolationsToGroup() {
      // Both rows go in one Save; FC-102 has no book year.
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-101;gcBookYear=2021 | grCVTypes+=gcCode=FC-102");
      Assert.Equal(2, Count("CodeViolation WHERE CodeViolationGroupCode = 'FIRE'"));
    }

    [Fact]
    public void ChangeCodeViolation() {
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-101", "Save | grCVTypes~FC-101=gcBookYear=2024");
      // BookYear is compared as the string "2024".
      Assert.Equal("2024", BusinessComponent.Query("SELECT BookYear FROM CodeViolation")[0][0]);
    }

    [Fact]
    public void DeleteCodeViolation() {
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-105", "OnDeleteCVType | grCVTypes-=FC-105");
      Assert.Equal(0, Count("CodeViolation"));
    }

    [Fact]
    public void LinkInspectionTypesByPopupAndByTypedCodes() {
      Run("LoadGrid | trCodeViolationTree=ICAT_FIRE");
      // "!" sets a control in the grid's current row, and "@" names the control that will receive
      // the picked value.
      Assert.Contains("TradeInspectionTypePopupApplet opened with (True, 1, False, True)", Run("TradeInspectionTypePopup | grInspTypes!gcLicenseType=BUSINESS | @grInspTypes!gcInspectionType"));
      Assert.Contains("value grInspTypes!gcInspectionType = FINAL", Run("Pick | InspectionType.InspectionTypeKey=2 | InspectionType.Code=FINAL"));
      // The second row is typed in without the popup; the assertions expect CONTRACTOR/REINSPECT
      // to resolve to inspection type key 4 and the picked FINAL to key 2.
      Run("OnCreateInspectionType | grInspTypes+=gcLicenseType=BUSINESS;gcInspectionType=FINAL" + Dates,
          "OnCreateInspectionType | grInspTypes+=gcLicenseType=CONTRACTOR;gcInspectionType=REINSPECT" + Dates);
      Assert.Equal(1, Count("InspectionTypeCodeViolationGroup WHERE InspectionTypeKey = 2 AND CodeViolationGroupCode = 'FIRE'"));
      Assert.Equal(1, Count("InspectionTypeCodeViolationGroup WHERE InspectionTypeKey = 4 AND CodeViolationGroupCode = 'FIRE'"));
    }

    [Fact]
    public void ChangeInspectionLinksByRuleAndByGridSave() {
      Run("LoadGrid | trCodeViolationTree=ICAT_FIRE", "OnCreateInspectionType | grInspTypes+=gcLicenseType=BUSINESS;gcInspectionType=FINAL" + Dates);
      // Changing row 1 to other typed codes should move the link to inspection type 4.
      Run("OnUpdateINSPType | grInspTypes~1=gcLicenseType=CONTRACTOR;gcInspectionType=REINSPECT");
      Assert.Equal(1, Count("InspectionTypeCodeViolationGroup WHERE InspectionTypeKey = 4"));
      // LIKE with a trailing % lets the stored date carry a time part.
      Assert.Contains("gcEffDate=2026-02-01", Run("Save | grInspTypes~1=gcEffDate=2026-02-01"));
      Assert.Equal(1, Count("InspectionTypeCodeViolationGroup WHERE EffectiveDate LIKE '2026-02-01%'"));
    }

    [Fact]
    public void UnlinkInspectionType() {
      Run("LoadGrid | trCodeViolationTree=ICAT_FIRE", "OnCreateInspectionType | grInspTypes+=gcLicenseType=BUSINESS;gcInspectionType=FINAL" + Dates, "OnDeleteINSPType | grInspTypes-=1");
      Assert.Equal(0, Count("InspectionTypeCodeViolationGroup"));
    }

    [Fact]
    public void LinkReviewTypeByPopup() {
      Run("LoadGrid | trCodeViolationTree=PCAT_FIRE", "TradeReviewTypePopup | grReviewTypes!gcLicenseType=CONTRACTOR | @grReviewTypes!gcReviewType",
          "Pick | ReviewType.ReviewTypeKey=3 | ReviewType.Code=PLAN", "OnCreateReviewType | grReviewTypes+=gcLicenseType=CONTRACTOR;gcReviewType=PLAN" + Dates);
      Assert.Equal(1, Count("ReviewTypeCodeViolationGroup WHERE ReviewTypeKey = 3 AND CodeViolationGroupCode = 'FIRE'"));
    }

    [Fact]
    public void ChangeReviewLinkByGridSave() {
      // The row is created with PLAN, then FIRE is picked through the popup as review type key 2
      // and saved together with a new expiry date.
      Run("LoadGrid | trCodeViolationTree=PCAT_FIRE", "OnCreateReviewType | grReviewTypes+=gcLicenseType=BUSINESS;gcReviewType=PLAN" + Dates,
          "TradeReviewTypePopup | grReviewTypes!gcLicenseType=BUSINESS | @grReviewTypes!gcReviewType", "Pick | ReviewType.ReviewTypeKey=2 | ReviewType.Code=FIRE",
          "Save | grReviewTypes~1=gcReviewType=FIRE;gcExpDate=2029-01-01");
      Assert.Equal(1, Count("ReviewTypeCodeViolationGroup WHERE ReviewTypeKey = 2 AND ExpirationDate LIKE '2029-01-01%'"));
    }

    [Fact]
    public void UnlinkReviewType() {
      Run("LoadGrid | trCodeViolationTree=PCAT_FIRE", "OnCreateReviewType | grReviewTypes+=gcLicenseType=BUSINESS;gcReviewType=PLAN" + Dates, "OnDeleteReviewType | grReviewTypes-=1");
      Assert.Equal(0, Count("ReviewTypeCodeViolationGroup"));
    }

    [Fact]
    public void PickedCodeViolationTypeLandsInAskingControl() {
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "TradeCVTypePopup | @grCVTypes!gcCode");
      // This Pick has no type prefix; its Code field is expected to land in the control named by
      // '@'.
      Assert.Contains("value grCVTypes!gcCode = FC-777", Run("Pick | Code=FC-777 | Description=Exit"));
    }
    #endregion

    #region business rules
    [Fact]
    public void ExistingGroupCodeIsRefused() {
      // Spaces around FIRE must not get past the duplicate check. The dialog stays open, and the
      // stored description is unchanged.
      string shown = Run("OnCreateCVGroup", "OnSaveCVGroup | ebCvGroupCode= FIRE  | ebCvGroupDescription=Again");
      Assert.Contains("message: Code Violation Group FIRE already exists.", shown);
      Assert.Contains("dialog Code Violation Group", shown);
      Assert.Equal(1, Count("CodeViolationGroup WHERE Description = 'Fire code'"));
    }

    [Theory]
    [InlineData("CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-101")]
    [InlineData("ICAT_FIRE", "OnCreateInspectionType | grInspTypes+=gcLicenseType=BUSINESS;gcInspectionType=FINAL" + Dates)]
    [InlineData("PCAT_FIRE", "OnCreateReviewType | grReviewTypes+=gcLicenseType=BUSINESS;gcReviewType=PLAN" + Dates)]
    public void GroupWithItemsIsNotDeleted(string category, string addItem) {
      // Any one item in any of the three categories is enough to block deleting the group.
      Run("LoadGrid | trCodeViolationTree=" + category, addItem);
      Assert.Contains("You cannot delete a Code Violation Group", Run("OnDeleteCVGroup | trCodeViolationTree=GROUP_FIRE"));
      Assert.Equal(1, Count("CodeViolationGroup"));
    }

    [Fact]
    public void OverlongCodeFlagsColumnAndAddsNothing() {
      // One valid row and one 31-character code. The test expects the 30-character limit to flag
      // the column and nothing to be saved, not even FC-1.
      string shown = Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-1 | grCVTypes+=gcCode=" + new string('C', 31));
      Assert.Contains("invalid grCVTypes!gcCode: Length is greater than max 30 allowed.", shown);
      Assert.Equal(0, Count("CodeViolation"));
    }

    [Fact]
    public void ExistingCodeRollsBackWholeBatch() {
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-101");
      // FC-103 is new but FC-101 already exists, so the whole batch should roll back, FC-103
      // included.
      string shown = Run("Save | grCVTypes+=gcCode=FC-103 | grCVTypes+=gcCode=FC-101");
      Assert.Contains("invalid grCVTypes!gcCode: Could not add code violation FC-101 because it already exists.", shown);
      Assert.Equal(0, Count("CodeViolation WHERE Code = 'FC-103'"));
    }

    [Fact]
    public void CodeViolationInUseByItsOwnCodeIsNotDeleted() {
      // The test expects FC-101 and FC-102 to be refused as in use while FC-105 is deleted,
      // leaving exactly those two codes.
      Run("LoadGrid | trCodeViolationTree=CCAT_FIRE", "Save | grCVTypes+=gcCode=FC-101 | grCVTypes+=gcCode=FC-102 | grCVTypes+=gcCode=FC-105");
      Assert.Contains("Could not delete Code Violation FC-101. Code Violation is in use", Run("OnDeleteCVType | grCVTypes-=FC-101"));
      Assert.Contains("Could not delete Code Violation FC-102. Code Violation is in use", Run("OnDeleteCVType | grCVTypes-=FC-102"));
      Run("OnDeleteCVType | grCVTypes-=FC-105");
      Assert.Equal(new[] { "FC-101", "FC-102" }, BusinessComponent.Query("SELECT Code FROM CodeViolation ORDER BY Code").Select(r => (string)r[0]));
    }

    [Theory]
    [InlineData("ICAT_FIRE", "grInspTypes", "InspectionType", "INITIAL", "FINAL")]
    [InlineData("PCAT_FIRE", "grReviewTypes", "ReviewType", "PLAN", "FIRE")]
    public void DuplicateLinkIsRefusedOnAddAndOnChange(string category, string grid, string type, string first, string second) {
      // "gc" + type gives the field name, gcInspectionType or gcReviewType.
      string add = (type == "ReviewType" ? "OnCreateReviewType | " : "OnCreateInspectionType | ") + grid + "+=gcLicenseType=BUSINESS;gc" + type + "=";
      // Creates link rows 1 and 2, for first and second.
      Run("LoadGrid | trCodeViolationTree=" + category, add + first + Dates, add + second + Dates);
      Assert.Contains("already exists in this Code Violation Group", Run(add + first + Dates));
      string popup = type == "ReviewType" ? "TradeReviewTypePopup" : "TradeInspectionTypePopup";
      // Picks type key 1 with the first code, then tries to change row 2 into a duplicate of row
      // 1.
      string shown = Run(popup + " | " + grid + "!gcLicenseType=BUSINESS | @" + grid + "!gc" + type, "Pick | " + type + "." + type + "Key=1 | " + type + ".Code=" + first,
                         "Save | " + grid + "~2=gc" + type + "=" + first);
      Assert.Contains("invalid " + grid + "!gc" + type + ": Invalid", shown);
      // The refused change must leave row 2 on type key 2.
      Assert.Equal(1, Count(type + "CodeViolationGroup WHERE " + type + "CodeViolationGroupKey = 2 AND " + type + "Key = 2"));
    }

    [Fact]
    public void CategoryNodesFollowFeatureRights() {
      // Open is called first, so m_applet is set and Run will not add FIRE itself; the test posts
      // AddFire explicitly.
      Open(FEAT.OPEN_CVGROUP, FEAT.DELETE_CVGROUP, FEAT.LINK_REVIEW);
      string shown = Run("OnCreateCVGroup", AddFire, "MakeTree | trCodeViolationTree=GROUP_FIRE");
      // Without rights for code violations or inspection links, those category nodes must be
      // missing, while LINK_REVIEW keeps the review category.
      Assert.DoesNotContain("CCAT_FIRE", shown);
      Assert.DoesNotContain("ICAT_FIRE", shown);
      Assert.Contains("add node PCAT_FIRE", shown);
    }
    #endregion
  }
}
