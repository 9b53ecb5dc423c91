using System;
using System.IO;
using System.Linq;
using Welririx.CDR.TradeLicense;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;

namespace Welririx.CDR.TradeLicense.Example {
  /// <summary>
  /// The start: plays the framework server's part for the code violation manager applet. It starts
  /// the applet for a user granted every feature, then posts one user action a line from standard
  /// input ("Rule | field | ...") and writes what the page shows after each.
  /// </summary>
  public static class Program {
    public static void Main(string[] args) {
      string dbFile = args.Length > 0 ? args[0] : "tradelicense.db";
      bool isNew = !File.Exists(dbFile);
      BusinessComponent.ConnectionString = "Data Source=" + dbFile;
      if(isNew) {
        BusinessComponent.Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        BusinessComponent.Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql")));
      }
      TradeCodeViolationManagerApplet applet = new TradeCodeViolationManagerApplet();
      applet.Start(new User(Enum.GetValues<FEAT>().Select(f => (int)f).ToArray()), new Context { InstanceId = "1" });
      Console.WriteLine(applet.Render());
      string line;
      while((line = Console.ReadLine()) != null) {
        if(line.Trim().Length > 0) {
          Console.WriteLine("> " + line);
          applet.Post(line);
          Console.WriteLine(applet.Render());
        }
      }
    }
  }
}
