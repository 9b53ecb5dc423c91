using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.TradeLicense {
  /// <summary>
  /// A collection of the items of one code violation group.
  /// </summary>
  public interface ICodeViolationGroupItems : IEnumerable {
    string CodeViolationGroup { get; set; }
    void Clear();
    Result Load();
  }

  /// <summary>
  /// Base of the collections: Load fills it with one item for each key that its query selects.
  /// </summary>
  public abstract class ComponentCollection<T> : List<T> {
    protected Result LoadKeys(Func<object, T> newItem, string sql, params object[] values) {
      Result res = Result.Success;
      try {
        Clear();
        foreach(object[] row in BusinessComponent.Query(sql, values)) {
          Add(newItem(row[0]));
        }
        if(Count == 0) {
          res = Result.NoDataFound;
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }
  }

  internal static class Sql {
    /// <summary>
    /// Runs a statement with its values as parameters; a failure carries the database's message.
    /// </summary>
    internal static Result Execute(string sql, params object[] values) {
      Result res = Result.Success;
      try {
        BusinessComponent.Query(sql, values);
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }
  }
}
