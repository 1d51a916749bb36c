using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;

namespace ZenmeVio
{
	/// <summary>
	/// What the screens of the main window share while it runs: the reports' selected tree path
	/// and date range (kept when the user leaves the reports and comes back), the wait cursor and
	/// switching what a tree node stands for.
	/// </summary>
	public static class Util
	{
		public static string MainTreePath = "";
		public static DateTime MainFromDate = DateTime.Today;
		public static DateTime MainUntilDate = DateTime.Today;

		public static void SetWaitCursor(bool wait)
		{
			Valnelix.UI.Util.SetWaitCursor(wait);
		}

		/// <summary>
		/// Selects the node whose full path is path, if the tree still has it.
		/// </summary>
		public static void RestorePath(TreeView tree, string path)
		{
			TreeNode node = FindNode(tree.Nodes, path);
			if (node != null)
			{
				tree.SelectedNode = node;
			}
		}

		private static TreeNode FindNode(TreeNodeCollection nodes, string path)
		{
			foreach (TreeNode node in nodes)
			{
				if (node.FullPath == path)
				{
					return node;
				}
				if (path.StartsWith(node.FullPath + node.TreeView.PathSeparator))
				{
					return FindNode(node.Nodes, path);
				}
			}
			return null;
		}

		/// <summary>
		/// Switches what the selected node stands for (an appliance, a group or the appliances of
		/// a room) on or off.
		/// </summary>
		public static void Trigger(TreeView tree, bool on)
		{
			TreeNode node = tree.SelectedNode;
			if (node == null)
			{
				return;
			}
			SetWaitCursor(true);
			try
			{
				if (node.Tag is PWAppliance)
				{
					PWCore.SwitchAppliance((PWAppliance)node.Tag, on);
				}
				else if (node.Tag is PWGroup)
				{
					PWCore.SwitchGroup((PWGroup)node.Tag, on);
				}
				else if (node.Tag is PWRoom)
				{
					foreach (PWAppliance appl in ((PWRoom)node.Tag).Appliances)
					{
						PWCore.SwitchAppliance(appl, on);
					}
				}
			}
			finally
			{
				SetWaitCursor(false);
			}
		}
	}
}
