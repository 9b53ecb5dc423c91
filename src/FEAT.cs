namespace Welririx.CDR.TradeLicense {
  /// <summary>
  /// The features of the applet that a user is granted.
  /// </summary>
  public enum FEAT {
    OPEN_CVGROUP = 1,
    DELETE_CVGROUP,
    OPEN_CODEVIOLATION,
    LINK_INSPECTION,
    LINK_REVIEW
  }
}
