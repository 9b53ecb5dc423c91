// Stand-in for the Welririx framework (Welririx.UI.Web): the applet base and its pages, read from
// plain XML files, with the host's part that the framework's server plays: starting the applet,
// posting one user action, and writing what the page now shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web {
  public class Context {
    public Context() {
      Session = new Hashtable();
    }

    public string InstanceId { get; set; }
    /// <summary>Null for a missing key.</summary>
    public Hashtable Session { get; private set; }
    /// <summary>The control that raised the event.</summary>
    public string SourceID { get; set; }
  }

  public class ComponentList {
    private Dictionary<string, object> m_items = new Dictionary<string, object>();

    public void Add(object obj, string id) {
      m_items[id] = obj;
    }

    /// <summary>Null when absent.</summary>
    public object GetByID(string id) {
      object obj;
      m_items.TryGetValue(id, out obj);
      return obj;
    }
  }

  /// <summary>
  /// A page, dialog or control page read from its file, with its controls in order (a container
  /// holds the control page swapped into it), and the commands sent to it.
  /// </summary>
  public class Page {
    internal string Title;
    internal Dictionary<string, object> Controls = new Dictionary<string, object>();
    internal List<object> Commands = new List<object>();

    internal Page(string url) {
      foreach(XElement el in XDocument.Load(url).Root.Elements()) {
        string id = (string)el.Attribute("id");
        switch(el.Name.LocalName) {
          case "editbox": Controls[id] = new EditBox(id, (string)el.Attribute("bind")); break;
          case "tree": Controls[id] = new TreeSelectionState(); break;
          case "container": Controls[id] = null; break;
          case "grid":
            Controls[id] = new GridState(id, (string)el.Attribute("source"), (string)el.Attribute("key"), el.Elements("column")
              .Select(c => new GridState.GridColumn { ID = (string)c.Attribute("id"), Bind = (string)c.Attribute("bind"), Type = (string)c.Attribute("type") }).ToList());
            break;
        }
      }
    }

    public Result AddCommand(object cmd) {
      Commands.Add(cmd);
      return Result.Success;
    }
  }

  public abstract class VisualApplet {
    private Hashtable m_state = new Hashtable();
    private Page m_dialog;
    private List<string> m_shown = new List<string>();
    private EventDelegate m_childCallback;

    protected VisualApplet() {
      CompList = new ComponentList();
    }

    protected ComponentList CompList { get; private set; }
    protected User CurrentUser { get; private set; }
    protected Context VContext { get; private set; }
    protected Page Page { get; private set; }
    protected bool IsClean { get; set; }

    /// <summary>The Pages folder beside the program.</summary>
    protected string PagePath {
      get { return Path.Combine(AppContext.BaseDirectory, "Pages"); }
    }

    protected abstract string PageUrl { get; }

    #region state
    protected void SaveStateValue(string key, object value) {
      m_state[key] = value;
    }

    /// <summary>Null when unset.</summary>
    protected object GetStateValue(string key) {
      return m_state[key];
    }

    protected void ClearStateValue(string key) {
      m_state.Remove(key);
    }

    protected virtual void CleanUpStateSettings() {
    }
    #endregion

    protected virtual Result SetDefaultValues() {
      return Result.Success;
    }

    public virtual Result InitView() {
      return Result.Success;
    }

    protected virtual Result InitialLoad() {
      return Result.Success;
    }

    protected object NewComponent(string typeName) {
      return NewComponent(typeName, CurrentUser);
    }

    protected object NewComponent(string typeName, User user) {
      return ServerApplication.NewComponent(typeName, this, user);
    }

    #region views
    protected Result SetViewPage(string url) {
      Page = new Page(url);
      m_shown.Add("page " + Path.GetFileName(url));
      return InitialLoad();
    }

    /// <summary>
    /// Loads a control page into a container of the page, replacing what was there.
    /// </summary>
    protected Result SwapView(string containerId, string url, out CmdSwapView cmd) {
      Page.Controls[containerId] = new Page(url);
      cmd = new CmdSwapView(containerId, url);
      return Page.AddCommand(cmd);
    }

    /// <summary>
    /// Opens the page as a dialog over the page, with its bound controls filled from their components.
    /// </summary>
    protected Result OpenModalWindow(string url, int width, int height, string title) {
      m_dialog = new Page(url);
      m_dialog.Title = title;
      foreach(EditBox box in m_dialog.Controls.Values.OfType<EditBox>().Where(b => b.Bind != null)) {
        string prop;
        box.Text = Converter.CastToString(BusinessComponent.GetBind(BoundComponent(box, out prop), prop));
      }
      return InitialLoad();
    }

    /// <summary>
    /// Closes the dialog, then runs the rule and returns its result.
    /// </summary>
    protected Result CloseModalView(string rule) {
      m_dialog = null;
      return RunRule(rule);
    }
    #endregion

    #region controls
    /// <summary>
    /// Every control by id: the dialog's, the page's, then those in its containers; a grid is
    /// followed by the cells of its edited row ("grid!column").
    /// </summary>
    private IEnumerable<KeyValuePair<string, object>> AllControls() {
      List<Page> pages = new List<Page> { m_dialog, Page };
      if(Page != null) {
        pages.AddRange(Page.Controls.Values.OfType<Page>());
      }
      foreach(Page page in pages.Where(p => p != null)) {
        foreach(KeyValuePair<string, object> control in page.Controls) {
          yield return control;
          GridState grid = control.Value as GridState;
          if(grid != null) {
            foreach(KeyValuePair<string, object> cell in grid.EditedCells) {
              yield return new KeyValuePair<string, object>(grid.ID + "!" + cell.Key, cell.Value);
            }
          }
        }
      }
    }

    private IEnumerable<T> Controls<T>() {
      return AllControls().Select(c => c.Value).OfType<T>();
    }

    /// <summary>
    /// The component in CompList that a box's bind "CompListId.Property" names, and the property.
    /// </summary>
    private object BoundComponent(EditBox box, out string property) {
      string[] bind = box.Bind.Split('.', 2);
      property = bind[1];
      return CompList.GetByID(bind[0]);
    }

    protected object FindControl(string id) {
      return AllControls().FirstOrDefault(c => c.Key == id).Value;
    }

    private static object ValueOf(object control) {
      EditBox box = control as EditBox;
      return box != null ? box.Text : control;
    }

    protected object GetControlValue(string id) {
      return ValueOf(FindControl(id));
    }

    /// <summary>The value of the first control whose id contains part.</summary>
    protected object GetControlValueContaining(string part) {
      return ValueOf(AllControls().FirstOrDefault(c => c.Key.Contains(part)).Value);
    }

    protected Result SetControlValue(string id, string value) {
      Result res = SetValue(id, value);
      if(res.IsSuccess) {
        m_shown.Add("value " + id + " = " + value);
      }
      return res;
    }

    private Result SetValue(string id, string value) {
      object control = FindControl(id);
      string[] cell = id.Split('!');
      GridState grid = cell.Length == 2 ? FindControl(cell[0]) as GridState : null;
      if(grid != null) {
        grid.EditedCells[cell[1]] = value;
      } else if(control is EditBox) {
        if(!((EditBox)control).ReadOnly) {
          ((EditBox)control).Text = value;
        }
      } else if(control is TreeSelectionState) {
        ((TreeSelectionState)control).ActionNodeId = value;
      } else {
        return new Result("There is no control " + id + ".");
      }
      return Result.Success;
    }
    #endregion

    #region shown to the user
    protected void OpenMessageBox(string text) {
      m_shown.Add("message: " + text);
    }

    protected void OpenErrorBox(Exception exc) {
      m_shown.Add("error: " + exc.Message);
    }

    protected void SetValidationMessage(string controlId, string text) {
      m_shown.Add("invalid " + controlId + ": " + text);
    }

    /// <summary>
    /// Shows the call of another applet and keeps the callback for the user's answer.
    /// </summary>
    protected Result CallChildApplet(string name, EventDelegate callback, object[] args) {
      m_childCallback = callback;
      m_shown.Add("child applet " + name + " opened with (" + string.Join(", ", args) + ")");
      return Result.Success;
    }
    #endregion

    #region grid save
    protected virtual Result AddGridRows(GridState grid) {
      grid.Refresh(true);
      return Result.Success;
    }

    protected virtual Result UpdateGridRows(GridState grid) {
      grid.Refresh(true);
      return Result.Success;
    }

    protected virtual Result UpdateGridRows(GridState grid, string name) {
      return UpdateGridRows(grid);
    }
    #endregion

    #region host
    /// <summary>
    /// Host: starts the applet for a user in a context and shows its view.
    /// </summary>
    public Result Start(User user, Context context) {
      CurrentUser = user;
      VContext = context;
      CleanUpStateSettings();
      Result res = SetDefaultValues();
      if(res.IsSuccess) {
        res = InitView();
      }
      return res;
    }

    /// <summary>
    /// Host: posts one user action "Rule | field | ...". The posted control values, source and grid
    /// rows are set, bound values and updated rows are written into their components, then the rule
    /// runs, or the grid save ("Save"), or the open child applet is answered ("Pick").
    /// </summary>
    public Result Post(string line) {
      Result res = Result.Success;
      try {
        string[] fields = line.Split('|').Select(f => f.Trim()).ToArray();
        if(fields[0] == "Pick") {
          return Pick(fields.Skip(1).ToList());
        }
        List<GridState> grids = Controls<GridState>().ToList();
        grids.ForEach(g => g.Refresh(true));
        VContext.SourceID = null;
        foreach(string field in fields.Skip(1)) {
          Result posted = PostField(field, grids);
          if(!posted.IsSuccess) {
            OpenMessageBox(posted.Message);
          }
        }
        foreach(EditBox box in Controls<EditBox>().Where(b => b.Bind != null)) {
          string prop;
          BusinessComponent.SetBind(BoundComponent(box, out prop), prop, box.Text);
        }
        if(fields[0] == "Save") {
          foreach(GridState grid in grids) {
            if(grid.AddedRows.Count > 0) {
              res += AddGridRows(grid);
            }
            if(grid.UpdatedRows.Count > 0) {
              res += UpdateGridRows(grid, grid.Source);
            }
          }
        } else {
          res += RunRule(fields[0]);
        }
      } catch(Exception exc) {
        OpenErrorBox(exc.InnerException ?? exc);
        res = new Result(exc.Message);
      }
      return res;
    }

    /// <summary>
    /// "@id" the source; "grid+=cells" an added row, "grid~key=cells" an updated row, "grid-=key"
    /// a deleted row, "grid*=key" the selected row; "id=value" a control's value.
    /// </summary>
    private Result PostField(string field, List<GridState> grids) {
      if(field.StartsWith("@")) {
        VContext.SourceID = field.Substring(1);
        return Result.Success;
      }
      string[] pair = field.Split('=', 2);
      string name = pair[0], value = pair.Length > 1 ? pair[1] : "";
      string[] update = name.Split('~', 2);
      char op = update.Length == 2 ? '~' : name[name.Length - 1];
      if("+-*~".IndexOf(op) < 0) {
        return SetValue(name, value);
      }
      string gridId = op == '~' ? update[0] : name.Substring(0, name.Length - 1);
      GridState grid = grids.Find(g => g.ID == gridId);
      if(grid == null) {
        return new Result("There is no grid " + gridId + ".");
      }
      if(op == '+') {
        grid.AddedRows.Add(grid.NewRow(value, null));
        return Result.Success;
      }
      object key = grid.KeyColumn.Parse(op == '~' ? update[1] : value);
      object item = (CompList.GetByID(grid.Source) as IEnumerable)?.Cast<object>().FirstOrDefault(i => Equals(BusinessComponent.GetBind(i, grid.KeyColumn.Bind), key));
      switch(op) {
        case '-':
          grid.DeletedKeys.Add(key);
          break;
        case '*':
          grid.SelectedKey = key;
          grid.SelectedRows.Add(grid.NewRow("", item));
          break;
        default:
          GridState.GridRow row = grid.NewRow(value, item);
          row.Cells[grid.KeyColumn.ID].Value = key;
          grid.UpdatedRows.Add(row);
          if(item != null) {
            foreach(GridState.GridCell cell in row.Cells) {
              BusinessComponent.SetBind(item, cell.Column.Bind, cell.Value);
            }
          }
          break;
      }
      return Result.Success;
    }

    /// <summary>
    /// Answers the open child applet with the row picked, "bind=value" a cell, the first the key.
    /// </summary>
    private Result Pick(List<string> cells) {
      EventDelegate callback = m_childCallback;
      m_childCallback = null;
      if(callback == null || cells.Count == 0) {
        OpenMessageBox("No child applet is open, or no row was picked.");
        return Result.NoDataFound;
      }
      GridState grid = new GridState("pick", null, null, cells.Select(c => new GridState.GridColumn { ID = c.Split('=')[0], Bind = c.Split('=')[0] }).ToList());
      grid.SelectedRows.Add(grid.NewRow(string.Join(";", cells), null));
      grid.SelectedKey = grid.SelectedRows[0].Cells[0].Value;
      return callback(grid);
    }

    private Result RunRule(string rule) {
      MethodInfo method = GetType().GetMethod(rule, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
      if(method == null) {
        OpenMessageBox("Unknown rule " + rule + ".");
        return new Result("Unknown rule " + rule + ".");
      }
      return method.Invoke(this, null) as Result ?? Result.Success;
    }

    /// <summary>
    /// Host: what the page now shows: the new commands and messages, the open dialog's fields and
    /// the rows of each grid shown.
    /// </summary>
    public string Render() {
      List<string> lines = Page.Commands.Select(c => c is CmdAddTreeContextMenuCommands ? ((CmdAddTreeContextMenuCommands)c).ToString(CurrentUser) : c.ToString()).ToList();
      Page.Commands.Clear();
      lines.AddRange(m_shown);
      m_shown.Clear();
      if(m_dialog != null) {
        lines.Add("dialog " + m_dialog.Title + ": " + string.Join(" | ", m_dialog.Controls.Values.OfType<EditBox>().Select(b => b.ID + "=" + b.Text + (b.ReadOnly ? " (read-only)" : ""))));
      }
      foreach(GridState grid in Controls<GridState>()) {
        lines.Add("grid " + grid.ID + ":");
        foreach(object item in (CompList.GetByID(grid.Source) as IEnumerable) ?? new object[0]) {
          lines.Add("  " + string.Join(" | ", grid.Columns.Select(c => c.ID + "=" + Show(BusinessComponent.GetBind(item, c.Bind)))));
        }
      }
      return string.Join(Environment.NewLine, lines);
    }

    private static string Show(object value) {
      return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Converter.CastToString(value);
    }
    #endregion
  }
}
