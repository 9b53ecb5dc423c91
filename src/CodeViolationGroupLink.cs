/*
 * Links a code violation group to an inspection or review type through one generic base, whose
 * table and column names come from the type's class name. Each link row holds the type's key, the
 * group's code and two dates. Load reads a row by its key and then loads the type with its license
 * type, while LoadByID finds that key from the group's code and the type's key and hands over to
 * Load. The two concrete links show the shared Key and type under their own names, and the generic
 * collection selects one group's link keys and loads each link.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.TradeLicense {
  /// <summary>
  /// A link of a code violation group to an inspection or review type.
  /// </summary>
  public interface ICodeViolationGroupLink : IBusinessComponent {
    ICodeViolationGroup CodeViolationGroup { get; set; }
    DateTime EffectiveDate { get; set; }
    DateTime ExpirationDate { get; set; }
    void Clear();
    Result Load();
    Result LoadByID();
    Result Add();
    Result Update();
    Result Delete();
  }

  public interface IInspectionTypeCodeViolationGroup : ICodeViolationGroupLink {
    int InspectionTypeCodeViolationGroupKey { get; set; }
    IInspectionType InspectionType { get; set; }
  }

  public interface IReviewTypeCodeViolationGroup : ICodeViolationGroupLink {
    int ReviewTypeCodeViolationGroupKey { get; set; }
    IReviewType ReviewType { get; set; }
  }

  public interface IInspectionTypeCodeViolationGroupCollection : ICodeViolationGroupItems {
  }

  public interface IReviewTypeCodeViolationGroupCollection : ICodeViolationGroupItems {
  }

  /// <summary>
  /// Base of the links of a group to a type, kept in table [type]CodeViolationGroup by the key
  /// [type]CodeViolationGroupKey, with the type's key, the group's code and the link's dates.
  /// </summary>
  public abstract class CodeViolationGroupLink<TType> : BusinessComponent where TType : LicensedType, new() {
    /// <summary>
    /// Static per closed generic type: for InspectionType, TypeName gives table
    /// InspectionTypeCodeViolationGroup, key column InspectionTypeCodeViolationGroupKey and type
    /// column InspectionTypeKey.
    /// </summary>
    internal static readonly string TypeName = typeof(TType).Name;
    internal static readonly string Table = TypeName + "CodeViolationGroup";
    protected TType m_type;

    /// <summary>
    /// Clear runs first, so the type and the group are never null before any Load or property
    /// access.
    /// </summary>
    protected CodeViolationGroupLink() {
      Clear();
    }

    internal int Key { get; set; }
    public ICodeViolationGroup CodeViolationGroup { get; set; }
    public DateTime EffectiveDate { get; set; }
    public DateTime ExpirationDate { get; set; }

    public void Clear() {
      Key = 0;
      m_type = new TType();
      CodeViolationGroup = new CodeViolationGroup();
      EffectiveDate = DateTime.MinValue;
      ExpirationDate = DateTime.MinValue;
    }

    /// <summary>
    /// Loads the link of this key with its type and the type's license type; NoDataFound when
    /// there is none.
    /// </summary>
    public Result Load() {
      Result res = Result.Success;
      try {
        List<object[]> rows = Query("SELECT " + TypeName + "Key, CodeViolationGroupCode, EffectiveDate, ExpirationDate FROM " + Table + " WHERE " + Table + "Key = @p0", Key);
        if(rows.Count == 0) {
          res = Result.NoDataFound;
        } else {
          m_type = new TType();
          m_type.Key = Convert.ToInt32(rows[0][0]);
          // The link's result becomes the type's result: when the type row is missing, NoDataFound
          // comes back, yet the group code and dates below are still filled.
          res = m_type.Load();
          CodeViolationGroup = new CodeViolationGroup();
          CodeViolationGroup.Code = Convert.ToString(rows[0][1]);
          // Dates are converted with the invariant culture, so the stored text reads the same on
          // any machine.
          EffectiveDate = Convert.ToDateTime(rows[0][2], CultureInfo.InvariantCulture);
          ExpirationDate = Convert.ToDateTime(rows[0][3], CultureInfo.InvariantCulture);
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    /// <summary>
    /// Loads the link of the group's code and the type's key; the key stays 0 when there is none.
    /// </summary>
    public Result LoadByID() {
      // Stays NoDataFound unless a key is found; then Load's result replaces it.
      Result res = Result.NoDataFound;
      try {
        // Both the type's key and the group's code must be set before the call, since they are the
        // lookup.
        List<object[]> rows = Query("SELECT " + Table + "Key FROM " + Table + " WHERE CodeViolationGroupCode = @p0 AND " + TypeName + "Key = @p1", CodeViolationGroup.Code, m_type.Key);
        // A missing row sets Key to 0, which callers can test instead of the result.
        Key = rows.Count == 0 ? 0 : Convert.ToInt32(rows[0][0]);
        if(Key != 0) {
          res = Load();
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    /// <summary>
    /// Adds the link and takes its new key.
    /// </summary>
    public Result Add() {
      Result res = Result.Success;
      try {
        // RETURNING hands back the generated key in the first row, which becomes this link's Key
        // for later Update or Delete.
        List<object[]> rows = Query("INSERT INTO " + Table + " (" + TypeName + "Key, CodeViolationGroupCode, EffectiveDate, ExpirationDate) VALUES (@p0, @p1, @p2, @p3) RETURNING " + Table + "Key",
                                    m_type.Key, CodeViolationGroup.Code, EffectiveDate, ExpirationDate);
        Key = Convert.ToInt32(rows[0][0]);
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    public Result Update() {
      // Only the type key and dates change; the group's code is kept, so moving a link to another
      // group needs Delete and Add.
      return Sql.Execute("UPDATE " + Table + " SET " + TypeName + "Key = @p0, EffectiveDate = @p1, ExpirationDate = @p2 WHERE " + Table + "Key = @p3", m_type.Key, EffectiveDate, ExpirationDate, Key);
    }

    public Result Delete() {
      return Sql.Execute("DELETE FROM " + Table + " WHERE " + Table + "Key = @p0", Key);
    }
  }

  public class InspectionTypeCodeViolationGroup : CodeViolationGroupLink<InspectionType>, IInspectionTypeCodeViolationGroup {
    public int InspectionTypeCodeViolationGroupKey {
      get { return Key; }
      set { Key = value; }
    }

    public IInspectionType InspectionType {
      get { return m_type; }
      // The value is cast to the concrete class, so any other IInspectionType implementation
      // throws InvalidCastException.
      set { m_type = (InspectionType)value; }
    }
  }

  public class ReviewTypeCodeViolationGroup : CodeViolationGroupLink<ReviewType>, IReviewTypeCodeViolationGroup {
    public int ReviewTypeCodeViolationGroupKey {
      get { return Key; }
      set { Key = value; }
    }

    public IReviewType ReviewType {
      get { return m_type; }
      set { m_type = (ReviewType)value; }
    }
  }

  /// <summary>
  /// The links of one code violation group to types of one kind, each loaded as by its Load.
  /// </summary>
  public class CodeViolationGroupLinkCollection<TLink, TType> : ComponentCollection<TLink> where TLink : CodeViolationGroupLink<TType>, new() where TType : LicensedType, new() {
    public string CodeViolationGroup { get; set; }

    public Result Load() {
      string table = CodeViolationGroupLink<TType>.Table;
      // Each link loads itself by key; the collection's result comes only from the key query,
      // NoDataFound when the group has no links.
      return LoadKeys(key => {
        TLink link = new TLink();
        link.Key = Convert.ToInt32(key);
        link.Load();
        return link;
      }, "SELECT " + table + "Key FROM " + table + " WHERE CodeViolationGroupCode = @p0 ORDER BY 1", CodeViolationGroup);
    }
  }

  public class InspectionTypeCodeViolationGroupCollection : CodeViolationGroupLinkCollection<InspectionTypeCodeViolationGroup, InspectionType>, IInspectionTypeCodeViolationGroupCollection {
  }

  public class ReviewTypeCodeViolationGroupCollection : CodeViolationGroupLinkCollection<ReviewTypeCodeViolationGroup, ReviewType>, IReviewTypeCodeViolationGroupCollection {
  }
}
