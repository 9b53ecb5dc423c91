using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.TradeLicense {
  public interface ICodeViolation : IBusinessComponent {
    string Code { get; set; }
    ICodeViolationGroup CodeViolationGroup { get; set; }
    string StandardsGroup { get; set; }
    string CodeSection { get; set; }
    string Description { get; set; }
    string BookYear { get; set; }
    void Clear();
    Result Load();
    Result Add();
    Result Update();
    Result Delete();
  }

  public interface ICodeViolationCollection : ICodeViolationGroupItems {
  }

  public interface IInspectionCodeViolationCollection {
    string CodeViolation { get; set; }
    Result Load();
  }

  public interface IReviewProblemCollection {
    string CodeViolation { get; set; }
    Result Load();
  }

  /// <summary>
  /// A code violation of a group, kept in table CodeViolation by its code.
  /// </summary>
  public class CodeViolation : BusinessComponent, ICodeViolation {
    public CodeViolation() {
      Clear();
    }

    public string Code { get; set; }
    public ICodeViolationGroup CodeViolationGroup { get; set; }
    public string StandardsGroup { get; set; }
    public string CodeSection { get; set; }
    public string Description { get; set; }
    public string BookYear { get; set; }

    public void Clear() {
      Code = "";
      CodeViolationGroup = new CodeViolationGroup();
      StandardsGroup = "";
      CodeSection = "";
      Description = "";
      BookYear = "";
    }

    /// <summary>
    /// Loads the code violation of this Code; NoDataFound when there is none.
    /// </summary>
    public Result Load() {
      Result res = Result.Success;
      try {
        List<object[]> rows = Query("SELECT CodeViolationGroupCode, StandardsGroup, CodeSection, Description, BookYear FROM CodeViolation WHERE Code = @p0", Code);
        if(rows.Count == 0) {
          res = Result.NoDataFound;
        } else {
          CodeViolationGroup.Code = Convert.ToString(rows[0][0]);
          StandardsGroup = Convert.ToString(rows[0][1]);
          CodeSection = Convert.ToString(rows[0][2]);
          Description = Convert.ToString(rows[0][3]);
          BookYear = Convert.ToString(rows[0][4]);
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    public Result Add() {
      return Sql.Execute("INSERT INTO CodeViolation (Code, CodeViolationGroupCode, StandardsGroup, CodeSection, Description, BookYear) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                         Code, CodeViolationGroup.Code, StandardsGroup, CodeSection, Description, BookYear);
    }

    public Result Update() {
      return Sql.Execute("UPDATE CodeViolation SET StandardsGroup = @p1, CodeSection = @p2, Description = @p3, BookYear = @p4 WHERE Code = @p0",
                         Code, StandardsGroup, CodeSection, Description, BookYear);
    }

    public Result Delete() {
      return Sql.Execute("DELETE FROM CodeViolation WHERE Code = @p0", Code);
    }
  }

  /// <summary>
  /// The code violations of one group, by code.
  /// </summary>
  public class CodeViolationCollection : ComponentCollection<ICodeViolation>, ICodeViolationCollection {
    public string CodeViolationGroup { get; set; }

    public Result Load() {
      return LoadKeys(key => {
        CodeViolation codeViol = new CodeViolation();
        codeViol.Code = (string)key;
        codeViol.Load();
        return codeViol;
      }, "SELECT Code FROM CodeViolation WHERE CodeViolationGroupCode = @p0 ORDER BY Code", CodeViolationGroup);
    }
  }

  /// <summary>
  /// The keys of the violations that inspections recorded for one code violation code; other
  /// parts of the product keep them.
  /// </summary>
  public class InspectionCodeViolationCollection : ComponentCollection<int>, IInspectionCodeViolationCollection {
    public string CodeViolation { get; set; }

    public Result Load() {
      return LoadKeys(Convert.ToInt32, "SELECT InspectionCodeViolationKey FROM InspectionCodeViolation WHERE CodeViolationCode = @p0", CodeViolation);
    }
  }

  /// <summary>
  /// The keys of the problems that plan reviews recorded for one code violation code; other parts
  /// of the product keep them.
  /// </summary>
  public class ReviewProblemCollection : ComponentCollection<int>, IReviewProblemCollection {
    public string CodeViolation { get; set; }

    public Result Load() {
      return LoadKeys(Convert.ToInt32, "SELECT ReviewProblemKey FROM ReviewProblem WHERE CodeViolationCode = @p0", CodeViolation);
    }
  }
}
