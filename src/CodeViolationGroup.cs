/*
 * Reads and writes code violation groups, one row of table CodeViolationGroup per code. A
 * CodeViolationGroup is keyed by Code: set it, then Load fills Description, while Add, Update and
 * Delete write through Sql.Execute and return its Result. CodeViolationGroupCollection selects all
 * codes in ascending order and, through LoadKeys, adds one loaded group for each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.TradeLicense {
  public interface ICodeViolationGroup : IBusinessComponent {
    string Code { get; set; }
    string Description { get; set; }
    void Clear();
    Result Load();
    Result Add();
    Result Update();
    Result Delete();
  }

  public interface ICodeViolationGroupCollection : IEnumerable {
    Result Load();
  }

  /// <summary>
  /// A code violation group, kept in table CodeViolationGroup by its code.
  /// </summary>
  public class CodeViolationGroup : BusinessComponent, ICodeViolationGroup {
    public CodeViolationGroup() {
      Clear();
    }

    public string Code { get; set; }
    public string Description { get; set; }

    public void Clear() {
      Code = "";
      Description = "";
    }

    /// <summary>
    /// Loads the group of this Code; NoDataFound when there is none.
    /// </summary>
    public Result Load() {
      Result res = Result.Success;
      try {
        List<object[]> rows = Query("SELECT Description FROM CodeViolationGroup WHERE Code = @p0", Code);
        // When no row matches, Description keeps its earlier value, so call Clear first when
        // reusing an instance.
        if(rows.Count == 0) {
          res = Result.NoDataFound;
        } else {
          Description = Convert.ToString(rows[0][0]);
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    public Result Add() {
      return Sql.Execute("INSERT INTO CodeViolationGroup (Code, Description) VALUES (@p0, @p1)", Code, Description);
    }

    public Result Update() {
      // Only Description changes, because Code is the row's key; renaming a group takes Delete and
      // then Add.
      return Sql.Execute("UPDATE CodeViolationGroup SET Description = @p1 WHERE Code = @p0", Code, Description);
    }

    public Result Delete() {
      return Sql.Execute("DELETE FROM CodeViolationGroup WHERE Code = @p0", Code);
    }
  }

  /// <summary>
  /// Every code violation group, by code.
  /// </summary>
  public class CodeViolationGroupCollection : ComponentCollection<ICodeViolationGroup>, ICodeViolationGroupCollection {
    public Result Load() {
      return LoadKeys(key => {
        CodeViolationGroup group = new CodeViolationGroup();
        group.Code = (string)key;
        // This load's Result is dropped, so the collection's Result comes from the key query alone
        // and is NoDataFound only when there are no groups.
        group.Load();
        return group;
      }, "SELECT Code FROM CodeViolationGroup ORDER BY Code");
    }
  }
}
