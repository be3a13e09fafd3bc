// Stand-in for the vision library's tool group editor (CogToolGroupEditV2 and its tree nodes) and
// the viewer SDK's statistics dialog (StatisticsLoggingSelector). The editor shows the tools and
// their menus but edits nothing: its buttons, menu items and toolbox carry no action.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Cognex.OmniView;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.Implementation.Internal;
using Cognex.VisionPro.ToolGroup;

namespace Cognex.VisionPro.Implementation.Internal
{
	public class CogTreeNode : TreeNode
	{
		public CogTreeNode(string text) : base(text)
		{
		}

		public class ShowContextMenuEventArgs : EventArgs
		{
		}

		public class ContextMenuEventArgs : ShowContextMenuEventArgs
		{
			public ContextMenuEventArgs(ContextMenu contextMenu)
			{
				ContextMenu = contextMenu;
			}

			public ContextMenu ContextMenu { get; private set; }
		}
	}

	public class CogToolNode : CogTreeNode
	{
		public CogToolNode(CogToolBase tool) : base(tool.Name)
		{
			Tool = tool;
		}

		public CogToolBase Tool { get; private set; }
	}

	/// <summary>A tool's node, with one child node per output terminal.</summary>
	public class CogToolTerminalManagerNode : CogToolNode
	{
		public CogToolTerminalManagerNode(CogToolBase tool) : base(tool)
		{
			foreach (string terminal in CogToolTerminals.GetToolOutputTerminals(tool))
				Nodes.Add(new CogTerminalNode(CogToolTerminals.GetTerminalPath(terminal)));
		}

		public class CogTerminalNode : CogTreeNode
		{
			public CogTerminalNode(string text) : base(text)
			{
			}
		}
	}

	public interface ICogContextMenuCustomizer
	{
		void node_ShowContextMenu(object sender, CogTreeNode.ShowContextMenuEventArgs e);
		ICogContextMenuCustomizer GetCustomizerForNestedTGEC(CogToolNode toolNode);
		CogToolNode NodeInParentTGEC { get; set; }
	}
}

namespace Cognex.VisionPro
{
	public class CogUserToolEditV2 : UserControl
	{
		public ICogContextMenuCustomizer ContextMenuCustomizer { get; set; }
	}
}

namespace Cognex.VisionPro.ToolGroup
{
	public class CogToolGroupEditV2 : CogUserToolEditV2
	{
		private static readonly string[] toolItems = { "Delete", "Cut", "Copy", "Rename", "Save Tool Template...", "Add Terminals..." };
		private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill };
		private readonly ListBox toolbox = new ListBox { Dock = DockStyle.Right, Width = 160 };
		private bool toolboxVisible = true;
		private CogToolGroup subject;

		public CogToolGroupEditV2()
		{
			ToolBar toolBar = new ToolBar { Dock = DockStyle.Top, Appearance = ToolBarAppearance.Flat, TextAlign = ToolBarTextAlign.Right };
			// The library's editor runs, resets, opens, saves and loops the group from these
			// buttons; here no click handler is attached, so the tags only name them.
			foreach (string tag in new[] { "Run", "Reset", "Open", "Save", "SaveAs", "Loop" })
				toolBar.Buttons.Add(new ToolBarButton(tag) { Tag = tag });
			// The toolbox holds a single entry, where the library's toolbox lists the tools that
			// can be added to the group.
			toolbox.Items.AddRange(new object[] { "Tools" });
			Controls.Add(tree);
			Controls.Add(toolbox);
			Controls.Add(toolBar);
			tree.NodeMouseClick += (sender, e) =>
			{
				if (e.Button == MouseButtons.Right)
					BuildContextMenu(e.Node).Show(tree, e.Location);
			};
			VisibleChanged += (sender, e) => Subject = subject;
		}

		public bool ToolboxVisible
		{
			get { return toolboxVisible; }
			set { toolboxVisible = toolbox.Visible = value; }
		}

		/// <summary>Lists the group's tools, a nested group's tools under its node.</summary>
		public CogToolGroup Subject
		{
			get { return subject; }
			set
			{
				subject = value;
				tree.Nodes.Clear();
				if (value != null)
					AddTools(tree.Nodes, value);
				tree.ExpandAll();
			}
		}

		private static void AddTools(TreeNodeCollection nodes, CogToolGroup group)
		{
			foreach (CogToolBase tool in group.Tools)
			{
				CogToolTerminalManagerNode node = new CogToolTerminalManagerNode(tool);
				nodes.Add(node);
				if (tool is CogToolGroup)
					AddTools(node.Nodes, (CogToolGroup) tool);
			}
		}

		/// <summary>A node's menu, as the customizer of the group that holds the node leaves it.</summary>
		internal ContextMenu BuildContextMenu(TreeNode node)
		{
			ContextMenu menu = new ContextMenu();
			foreach (string item in node is CogToolNode ? toolItems : new[] { "Remove" })
				menu.MenuItems.Add(item);
			ICogContextMenuCustomizer customizer = CustomizerFor(node is CogToolNode ? node.Parent : node.Parent.Parent);
			if (customizer != null)
				customizer.node_ShowContextMenu(node, new CogTreeNode.ContextMenuEventArgs(menu));
			return menu;
		}

		/// <summary>The customizer for the nodes under a group's node (null: the top level).</summary>
		private ICogContextMenuCustomizer CustomizerFor(TreeNode groupNode)
		{
			if (groupNode == null || ContextMenuCustomizer == null)
				return ContextMenuCustomizer;
			ICogContextMenuCustomizer parent = CustomizerFor(groupNode.Parent);
			ICogContextMenuCustomizer nested = parent == null ? null : parent.GetCustomizerForNestedTGEC((CogToolNode) groupNode);
			if (nested != null)
				nested.NodeInParentTGEC = (CogToolNode) groupNode;
			return nested;
		}
	}
}

namespace Cognex.OmniView
{
	/// <summary>A tool's statistics settings; a null groupName marks a top-level tool.</summary>
	[Serializable]
	public class ToolPropertySettings
	{
		public string groupName;
		public string toolName;
		public bool gatherStatistics;
		public bool flagCriticalFailure;
	}
}

namespace Cognex.OmniView.LogSelector
{
	/// <summary>Chooses the tools whose statistics are gathered and those whose failure is critical.</summary>
	public class StatisticsLoggingSelector : Form
	{
		private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, ColumnCount = 3 };
		private readonly List<ToolPropertySettings> rows = new List<ToolPropertySettings>();
		private readonly List<CheckBox[]> boxes = new List<CheckBox[]>();

		public List<ToolPropertySettings> toolPropertySettings = new List<ToolPropertySettings>();
		public List<ToolPropertySettings> toolsWhoseStatsHaveToBeGathered = new List<ToolPropertySettings>();
		public List<ToolPropertySettings> toolsThatFlagCriticalFailureWhenFailing = new List<ToolPropertySettings>();

		public StatisticsLoggingSelector()
		{
			Text = "Statistics and Critical Failures";
			ClientSize = new Size(420, 300);
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			ok.Click += (sender, e) => Choose(rows.ConvertAll(row => Checked(rows.IndexOf(row))));
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			Controls.Add(table);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>One row per tool, in the statistics' order: each top-level tool, then a group's tools.</summary>
		public void setToolGroup(CogToolGroup toolGroup, List<ToolPropertySettings> settings)
		{
			rows.Clear();
			boxes.Clear();
			table.Controls.Clear();
			foreach (CogToolBase tool in toolGroup.Tools)
			{
				AddRow(null, tool.Name, settings);
				CogToolGroup group = tool as CogToolGroup;
				if (group != null)
				{
					foreach (CogToolBase child in group.Tools)
						AddRow(group.Name, child.Name, settings);
				}
			}
			Choose(settings);
		}

		private void AddRow(string groupName, string toolName, List<ToolPropertySettings> settings)
		{
			ToolPropertySettings given = settings.Find(s => s.groupName == groupName && s.toolName == toolName) ?? new ToolPropertySettings();
			rows.Add(new ToolPropertySettings { groupName = groupName, toolName = toolName });
			CheckBox[] row = { new CheckBox { Text = "Statistics", Checked = given.gatherStatistics }, new CheckBox { Text = "Critical failure", Checked = given.flagCriticalFailure } };
			boxes.Add(row);
			table.Controls.Add(new Label { Text = (groupName == null ? "" : "      ") + toolName, AutoSize = true });
			table.Controls.Add(row[0]);
			table.Controls.Add(row[1]);
		}

		private ToolPropertySettings Checked(int index)
		{
			return new ToolPropertySettings { groupName = rows[index].groupName, toolName = rows[index].toolName, gatherStatistics = boxes[index][0].Checked, flagCriticalFailure = boxes[index][1].Checked };
		}

		private void Choose(List<ToolPropertySettings> settings)
		{
			toolPropertySettings = new List<ToolPropertySettings>(settings);
			toolsWhoseStatsHaveToBeGathered = settings.FindAll(s => s.gatherStatistics);
			toolsThatFlagCriticalFailureWhenFailing = settings.FindAll(s => s.flagCriticalFailure);
		}
	}
}
