using Cognex.OmniView;
using Cognex.VisionPro;
using Cognex.VisionPro.ResultsAnalysis;
using Cognex.VisionPro.ToolGroup;
using Cognex.VisionPro.Implementation.Internal;
using System.Windows.Forms;

namespace Cognex.OmniBuild
{
	/// <summary>
	/// Locks down context-menu items that would delete, rename or copy the image input tool or its
	/// terminals, so the input source of the tool group stays intact.
	/// </summary>
	sealed internal class ContextMenuCustomizer : ICogContextMenuCustomizer
	{
		private CogToolGroupEditV2 cogToolGroupEdit;
		private CogToolNode mParentNode;

		public ContextMenuCustomizer(CogToolGroupEditV2 control)
		{
			cogToolGroupEdit = control;
		}

		/// <summary>
		/// Use this override to customize the context menu behaviour of any
		/// nested CogToolGroupEditV2 controls in your application.
		/// </summary>
		public ICogContextMenuCustomizer GetCustomizerForNestedTGEC(CogToolNode toolNode)
		{
			// Nested tool groups reuse the customizer of the outer edit control rather than
			// getting their own.
			return cogToolGroupEdit.ContextMenuCustomizer;
		}

		/// <summary>
		/// this property is set when our customizer is created and passed
		/// to a nested tool group edit control and is the "parent" node
		/// containing this toolgroup.
		/// </summary>
		public CogToolNode NodeInParentTGEC
		{
			get { return (mParentNode); }
			set { mParentNode = value; }
		}

		#region Implementation of ICogContextMenuCustomizer

		/// <summary>
		/// Customize the context menu to be displayed for a node as it is being
		/// selected in the tool node tree view.  For example, you could dynamically
		/// add a custom menu item for instructions to the user on how to coach the
		/// tool.
		/// </summary>
		public void node_ShowContextMenu(object sender, CogTreeNode.ShowContextMenuEventArgs e)
		{
			CogToolTerminalManagerNode.CogTerminalNode terminal = sender as CogToolTerminalManagerNode.CogTerminalNode;
			CogToolTerminalManagerNode managerNode = sender as CogToolTerminalManagerNode;

			// Only terminal nodes and terminal manager nodes are handled; every other node keeps
			// its default menu.
			if (managerNode == null && terminal == null)
			{
				return;
			}

			CogMultiImageInput tool;

			if (terminal != null)
			{
				CogToolTerminalManagerNode nodeParent = terminal.Parent as CogToolTerminalManagerNode;
				// A terminal's parent is expected to be a terminal manager node; if it is not, the
				// cast yields null and the next line throws.
				tool = nodeParent.Tool as CogMultiImageInput;
			}
			else
			{
				tool = managerNode.Tool as CogMultiImageInput;
			}

			// Nodes that belong to tools other than the multi-image input tool are left unchanged.
			if (tool == null)
			{
				return;
			}

			// Items are matched by their displayed text, so a renamed or localized menu item would
			// stop being disabled.
			if (terminal != null)
			{
				// can't delete the terminals
				foreach (MenuItem item in ((CogTreeNode.ContextMenuEventArgs) e).ContextMenu.MenuItems)
				{
					if (item.Text == "Remove")
					{
						item.Enabled = false;
					}
				}
			}
			else
			{
				foreach (MenuItem item in ((CogTreeNode.ContextMenuEventArgs) e).ContextMenu.MenuItems)
				{
					// Disable the menu items that can't be applied to the data input source tool.

					if (item.Text == "Delete")
					{
						item.Enabled = false;
					}
					else if (item.Text == "Cut")
					{
						item.Enabled = false;
					}
					else if (item.Text == "Copy")
					{
						item.Enabled = false;
					}
					else if (item.Text == "Rename")
					{
						item.Enabled = false;
					}
					else if (item.Text == "Save Tool Template...")
					{
						item.Enabled = false;
					}
					else if (item.Text == "Add Terminals...")
					{
						item.Enabled = false;
					}
					else if (item.Text == "Remove")
					{
						item.Enabled = false;
					}
				}
			}
		}

		#endregion
	}
}
