using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.TradeLicense {
  public interface ILicenseType {
    string LicenseType { get; set; }
    int LicenseTypeKey { get; set; }
    Result Load();
  }

  public interface IInspectionType {
    int InspectionTypeKey { get; set; }
    string Code { get; set; }
    ILicenseType LicenseType { get; set; }
    void Clear();
    Result Load();
    Result ValidateInspectionType();
  }

  public interface IReviewType {
    int ReviewTypeKey { get; set; }
    string Code { get; set; }
    ILicenseType LicenseType { get; set; }
    void Clear();
    Result Load();
    Result ValidateReviewType();
  }

  /// <summary>
  /// A license type, read by its name from table LicenseType; other parts of the product keep it.
  /// </summary>
  public class LicenseType : BusinessComponent, ILicenseType {
    private string m_name = "";

    string ILicenseType.LicenseType {
      get { return m_name; }
      set { m_name = value; }
    }

    public int LicenseTypeKey { get; set; }

    /// <summary>
    /// Loads the key of the license type of this name; NoDataFound, with key 0, when there is none.
    /// </summary>
    public Result Load() {
      Result res = Result.Success;
      try {
        List<object[]> rows = Query("SELECT LicenseTypeKey FROM LicenseType WHERE LicenseType = @p0", m_name);
        LicenseTypeKey = rows.Count == 0 ? 0 : Convert.ToInt32(rows[0][0]);
        if(rows.Count == 0) {
          res = Result.NoDataFound;
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }
  }

  /// <summary>
  /// Base of the inspection and review types: a type of one license type, read from the table of
  /// the class's name, whose key column is that name and "Key". Other parts of the product keep them.
  /// </summary>
  public abstract class LicensedType : BusinessComponent {
    protected LicensedType() {
      Clear();
    }

    internal int Key { get; set; }
    public string Code { get; set; }
    public ILicenseType LicenseType { get; set; }

    public void Clear() {
      Key = 0;
      Code = "";
      LicenseType = new LicenseType();
    }

    /// <summary>
    /// Loads the type of this key or, with key 0, of the license type's key and the code, with its
    /// license type; NoDataFound when there is none.
    /// </summary>
    public Result Load() {
      Result res = Result.Success;
      string table = GetType().Name;
      try {
        List<object[]> rows = Query("SELECT t." + table + "Key, t.Code, l.LicenseTypeKey, l.LicenseType FROM " + table + " t JOIN LicenseType l ON l.LicenseTypeKey = t.LicenseTypeKey" +
                                    " WHERE t." + table + "Key = @p0 OR (@p0 = 0 AND t.LicenseTypeKey = @p1 AND t.Code = @p2)", Key, LicenseType.LicenseTypeKey, Code);
        if(rows.Count == 0) {
          res = Result.NoDataFound;
        } else {
          Key = Convert.ToInt32(rows[0][0]);
          Code = Convert.ToString(rows[0][1]);
          LicenseType = new LicenseType();
          LicenseType.LicenseTypeKey = Convert.ToInt32(rows[0][2]);
          LicenseType.LicenseType = Convert.ToString(rows[0][3]);
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    /// <summary>
    /// A type can be linked to a code violation group once it is found.
    /// </summary>
    protected Result Validate() {
      return Key != 0 ? Result.Success : Result.NoDataFound;
    }
  }

  public class InspectionType : LicensedType, IInspectionType {
    public int InspectionTypeKey {
      get { return Key; }
      set { Key = value; }
    }

    public Result ValidateInspectionType() {
      return Validate();
    }
  }

  public class ReviewType : LicensedType, IReviewType {
    public int ReviewTypeKey {
      get { return Key; }
      set { Key = value; }
    }

    public Result ValidateReviewType() {
      return Validate();
    }
  }
}
