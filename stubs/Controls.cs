// Stand-in for the Welririx framework (Welririx.UI.Web.Controls and Welririx.UI.Web.Events): the
// controls of a page, the state of a posted grid, and the callback of a child applet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welririx.Core;

namespace Welririx.UI.Web.Events {
  public delegate Result EventDelegate(params object[] info);
}

namespace Welririx.UI.Web.Controls {
  public class EditBox {
    public EditBox(string id, string bind) {
      ID = id;
      Bind = bind;
      Enabled = true;
    }

    public string ID { get; private set; }
    /// <summary>"CompListId.Property": the component and property the box shows and writes.</summary>
    public string Bind { get; private set; }
    public string Text { get; set; }
    public bool Enabled { get; set; }
    /// <summary>A posted value for a read-only box is ignored.</summary>
    public bool ReadOnly { get; set; }
  }

  public class TreeSelectionState {
    public string ActionNodeId { get; set; }
  }

  public class TreeNodeWeb {
    public TreeNodeWeb(string id, string text) {
      ID = id;
      Text = text;
    }

    public string ID { get; private set; }
    public string Text { get; private set; }
    public string IconUrl { get; set; }
  }

  public class MenuCommand {
    public MenuCommand(string text, string rule) {
      Text = text;
      Rule = rule;
    }

    public string Text { get; private set; }
    public string Rule { get; private set; }
    /// <summary>The feature a user needs to be shown the command.</summary>
    public int ViewAccessId { get; set; }
  }

  public class MenuCommandCollection : List<MenuCommand> {
  }

  /// <summary>
  /// A grid as posted: its added, updated, selected and deleted rows, and the cells of the row
  /// being edited ("grid!column").
  /// </summary>
  public class GridState {
    public class GridColumn {
      public string ID { get; internal set; }
      public string Bind { get; internal set; }
      internal string Type;

      internal object Parse(string text) {
        switch(Type) {
          case "int": return int.Parse(text, CultureInfo.InvariantCulture);
          case "date": return DateTime.Parse(text, CultureInfo.InvariantCulture);
          default: return text;
        }
      }
    }

    public class GridCell {
      public GridColumn Column { get; internal set; }
      public object Value { get; internal set; }
    }

    public class GridCellCollection : List<GridCell> {
      public GridCell this[string columnId] {
        get { return Find(c => c.Column.ID == columnId); }
      }
    }

    public class GridRow {
      public GridRow() {
        Cells = new GridCellCollection();
      }

      public GridCellCollection Cells { get; private set; }
    }

    public GridState(string id, string source, string key, List<GridColumn> columns) {
      ID = id;
      Source = source;
      Columns = columns;
      KeyColumn = columns.Find(c => c.ID == key);
      EditedCells = new Dictionary<string, object>();
      Refresh(true);
    }

    public string ID { get; private set; }
    public List<GridRow> AddedRows { get; private set; }
    public List<GridRow> UpdatedRows { get; private set; }
    public List<GridRow> SelectedRows { get; private set; }
    public List<object> DeletedKeys { get; private set; }
    public object SelectedKey { get; set; }
    internal string Source;
    internal GridColumn KeyColumn;
    internal List<GridColumn> Columns;
    internal Dictionary<string, object> EditedCells;

    /// <summary>
    /// The grid shows its source collection anew: the posted changes are taken in.
    /// </summary>
    public void Refresh(bool reload) {
      AddedRows = new List<GridRow>();
      UpdatedRows = new List<GridRow>();
      SelectedRows = new List<GridRow>();
      DeletedKeys = new List<object>();
      SelectedKey = null;
    }

    /// <summary>
    /// A row holding every column: the typed "col=value;col=value" cells, else the item's values,
    /// else empty text (null for a column of another type).
    /// </summary>
    internal GridRow NewRow(string typedCells, object item) {
      Dictionary<string, string> typed = typedCells.Split(';', StringSplitOptions.RemoveEmptyEntries)
        .Select(c => c.Split('=', 2)).ToDictionary(c => c[0].Trim(), c => c.Length > 1 ? c[1].Trim() : "");
      GridRow row = new GridRow();
      foreach(GridColumn col in Columns) {
        object value = typed.ContainsKey(col.ID) ? col.Parse(typed[col.ID]) : item != null ? Welririx.Core.Business.BusinessComponent.GetBind(item, col.Bind) : col.Type == null ? "" : null;
        row.Cells.Add(new GridCell { Column = col, Value = value });
      }
      return row;
    }
  }
}
