// Stand-in for the Welririx framework (Welririx.UI.Web): the commands an applet sends to its page,
// each shown to the user as one line.
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web {
  public class CmdResetNode {
    private string m_tree, m_node;

    public CmdResetNode(string treeId, string nodeId) {
      m_tree = treeId;
      m_node = nodeId;
    }

    public override string ToString() {
      return "reset node " + m_node + " of " + m_tree;
    }
  }

  public class CmdAddTreeNode {
    private string m_tree, m_parent, m_node, m_text, m_icon;

    public CmdAddTreeNode(string treeId, string parentId, TreeNodeWeb node, bool leaf) : this(treeId, parentId, node.ID, node.Text, node.IconUrl) {
    }

    public CmdAddTreeNode(string treeId, string parentId, string nodeId, string text, string icon) {
      m_tree = treeId;
      m_parent = parentId;
      m_node = nodeId;
      m_text = text;
      m_icon = icon;
    }

    public override string ToString() {
      return "add node " + m_node + " \"" + m_text + "\" under " + m_parent + " of " + m_tree + " (icon " + m_icon + ")";
    }
  }

  public class CmdNoMoreTreeNodes {
    private string m_tree, m_node;

    public CmdNoMoreTreeNodes(string treeId, string nodeId) {
      m_tree = treeId;
      m_node = nodeId;
    }

    public override string ToString() {
      return "no more nodes under " + m_node + " of " + m_tree;
    }
  }

  public class CmdAddTreeContextMenuCommands {
    private string m_node;
    private MenuCommandCollection m_commands;

    public CmdAddTreeContextMenuCommands(string treeId, string nodeId, bool replace, MenuCommandCollection commands) {
      m_node = nodeId;
      m_commands = commands;
    }

    /// <summary>
    /// The menu as the user sees it: only the commands whose feature the user holds.
    /// </summary>
    public string ToString(User user) {
      return "menu of " + m_node + ": " + string.Join(", ", m_commands.Where(c => user.HasAccess(c.ViewAccessId)).Select(c => c.Text + " (" + c.Rule + ")"));
    }
  }

  public class CmdSwapView {
    private string m_container, m_url;

    public CmdSwapView(string containerId, string url) {
      m_container = containerId;
      m_url = url;
    }

    public override string ToString() {
      return "show " + System.IO.Path.GetFileName(m_url) + " in " + m_container;
    }
  }
}
