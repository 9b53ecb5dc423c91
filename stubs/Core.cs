// Stand-in for the Welririx framework (Welririx.Core): results, conversion, the signed-in user and
// the creation of business components by name.
using System;
using System.Linq;

namespace Welririx.Core {
  /// <summary>
  /// Outcome of a call. Success and NoDataFound are single instances; a failure carries a message.
  /// </summary>
  public class Result {
    public static readonly Result Success = new Result(null);
    public static readonly Result NoDataFound = new Result(null);

    public Result(string message) {
      Message = message;
    }

    public string Message { get; private set; }

    public bool IsSuccess {
      get { return this == Success || this == NoDataFound; }
    }

    public bool IsNoDataFound {
      get { return this == NoDataFound; }
    }

    /// <summary>
    /// Keeps the first failure: a when it failed, else b.
    /// </summary>
    public static Result operator +(Result a, Result b) {
      return a.IsSuccess ? b : a;
    }
  }

  public static class Converter {
    public static string CastToString(object value) {
      return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  /// <summary>
  /// Stand-in for the product's sign-in and rights: a user holding the feature ids it was granted.
  /// </summary>
  public class User {
    private int[] m_granted;

    public User(params int[] granted) {
      m_granted = granted;
    }

    public bool HasAccess(int feature) {
      return m_granted.Contains(feature);
    }
  }

  public static class ServerApplication {
    /// <summary>
    /// Creates the class of that full name from the loaded assemblies; null when there is none.
    /// </summary>
    public static object NewComponent(string typeName, object owner, User user) {
      Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
      return type == null ? null : Activator.CreateInstance(type);
    }
  }
}
