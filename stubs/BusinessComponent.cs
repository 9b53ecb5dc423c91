// Stand-in for the Welririx framework (Welririx.Core.Business): the base of business components,
// on one shared SQLite connection that stands in for the product's database server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace Welririx.Core.Business {
  /// <summary>
  /// What the applet calls on every business component that it saves.
  /// </summary>
  public interface IBusinessComponent {
    Result BeginTransaction();
    Result CommitTransaction();
    Result RollBackTransaction();
    Result SetProperty(string bind, object value);
  }

  public abstract class BusinessComponent : IBusinessComponent {
    /// <summary>
    /// Setting: the SQLite connection string of the database; the start sets it.
    /// </summary>
    public static string ConnectionString = "Data Source=tradelicense.db";
    private static SqliteConnection s_connection;
    private static SqliteTransaction s_transaction;

    private static SqliteConnection Connection {
      get {
        if(s_connection == null || s_connection.ConnectionString != ConnectionString) {
          s_transaction = null;
          s_connection?.Dispose();
          s_connection = new SqliteConnection(ConnectionString);
          s_connection.Open();
        }
        return s_connection;
      }
    }

    /// <summary>
    /// Runs SQL with its values as parameters @p0, @p1, ... inside the open transaction, and
    /// returns the rows it selects.
    /// </summary>
    public static List<object[]> Query(string sql, params object[] values) {
      List<object[]> rows = new List<object[]>();
      using(SqliteCommand cmd = Connection.CreateCommand()) {
        cmd.CommandText = sql;
        cmd.Transaction = s_transaction;
        for(int i = 0; i < values.Length; i++) {
          cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        }
        using(SqliteDataReader reader = cmd.ExecuteReader()) {
          while(reader.Read()) {
            object[] row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
          }
        }
      }
      return rows;
    }

    public Result BeginTransaction() {
      Result res = Result.Success;
      try {
        if(s_transaction == null) {
          s_transaction = Connection.BeginTransaction();
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      }
      return res;
    }

    public Result CommitTransaction() {
      return EndTransaction(true);
    }

    public Result RollBackTransaction() {
      return EndTransaction(false);
    }

    private static Result EndTransaction(bool commit) {
      Result res = Result.Success;
      try {
        if(s_transaction != null) {
          if(commit) {
            s_transaction.Commit();
          } else {
            s_transaction.Rollback();
          }
        }
      } catch(Exception exc) {
        res = new Result(exc.Message);
      } finally {
        s_transaction?.Dispose();
        s_transaction = null;
      }
      return res;
    }

    /// <summary>
    /// Sets the property that a dotted bind names, converting the value to its type. NoDataFound
    /// when the bind names no settable property or the value doesn't convert.
    /// </summary>
    public Result SetProperty(string bind, object value) {
      return SetBind(this, bind, value);
    }

    internal static Result SetBind(object target, string bind, object value) {
      Result res = Result.Success;
      try {
        PropertyInfo prop = FindBind(ref target, bind);
        if(prop == null || !prop.CanWrite) {
          res = Result.NoDataFound;
        } else {
          prop.SetValue(target, value == null ? null : Convert.ChangeType(value, prop.PropertyType, CultureInfo.InvariantCulture));
        }
      } catch(Exception) {
        res = Result.NoDataFound;
      }
      return res;
    }

    internal static object GetBind(object target, string bind) {
      PropertyInfo prop = FindBind(ref target, bind);
      return prop == null ? null : prop.GetValue(target);
    }

    /// <summary>
    /// Follows a dotted bind through the properties' declared types (and their interfaces, where
    /// a class implements a member explicitly) to the last property; target becomes its owner.
    /// </summary>
    private static PropertyInfo FindBind(ref object target, string bind) {
      Type type = target.GetType();
      string[] names = bind.Split('.');
      for(int i = 0; ; i++) {
        string name = names[i];
        PropertyInfo prop = type.GetProperty(name) ?? type.GetInterfaces().Select(t => t.GetProperty(name)).FirstOrDefault(p => p != null);
        if(prop == null || i == names.Length - 1) {
          return prop;
        }
        target = prop.GetValue(target);
        if(target == null) {
          return null;
        }
        type = prop.PropertyType;
      }
    }
  }
}
