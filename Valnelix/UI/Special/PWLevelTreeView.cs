using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Special
{
    /// <summary>
    /// Tree of the objects by level (main meters, rooms, groups, appliances, networks). A popup
    /// set to read-only makes the settings popups that its trees open read-only too.
    /// Each Load* call fills one branch, a root node whose key is the branch name in lower case
    /// and whose text is the translated branch name ("Main_meter" shows "{Main meter}"). Objects
    /// hang under their branch with the object as Tag; the appliances of a room, group or network
    /// hang under its node unless the tree is Flat.
    /// </summary>
    public class PWLevelTreeView : PWTreeView
    {
        /// <summary>True leaves the object out of the tree.</summary>
        public delegate bool ObjectFilterHandler(PWLevelTreeView tv, PWClassObject obj);
        /// <summary>True puts the group in the tree.</summary>
        public delegate bool GroupFilterHandler(PWLevelTreeView tv, PWGroup group);
        /// <summary>Called for each changed object of the core; true makes the tree reload the object's nodes.</summary>
        public delegate bool ObjectRefreshHandler(PWLevelTreeView tv, PWClassObject obj);
        public delegate void MenuOpeningHandler(TreeNode targetnode, CancelEventArgs e);

        public event ObjectFilterHandler OnFilterObject;
        public event GroupFilterHandler OnFilterGroup;
        public event ObjectRefreshHandler OnRefreshObject;
        public event MenuOpeningHandler OnMenuOpen;

        private ContextMenuStrip _menu;
        private List<PWClassObject> _postponed = new List<PWClassObject>();

        public PWLevelTreeView()
        {
            if (!IsDesignerHosted)
            {
                PWCore.onObjectUpdate += new PWClassObject.ObjectUpdateHandler(PWCore_onObjectUpdate);
            }
        }

        /// <summary>
        /// Settings popups opened from this tree are read-only.
        /// </summary>
        public bool ReadOnlyPopups { get; set; }

        /// <summary>Rooms, groups and networks are shown without their appliances.</summary>
        public bool Flat { get; set; }

        /// <summary>The appliances of a branch are put under a node per appliance type.</summary>
        public bool GroupAppliancesPerType { get; set; }

        /// <summary>Objects hang under a branch node; without a trunk they are root nodes.</summary>
        public bool HasTrunk { get; set; }

        public bool ShowScheduleStatus { get; set; }

        /// <summary>Changed objects are kept until FlushUpdate instead of being shown at once.</summary>
        public bool UpdatePostponed { get; set; }

        #region Context menu

        /// <summary>
        /// Gives the tree a menu with the items in itms (ALL_APPLIANCE: Properties and Comparison).
        /// A click on an item is passed on as a KeyUp carrying the item's shortcut.
        /// </summary>
        public void SetContextMenu(PWMenu.ContextMenuItem itms)
        {
            _menu = new ContextMenuStrip();
            foreach (PWMenu.ContextMenuItem itm in Enum.GetValues(typeof(PWMenu.ContextMenuItem)))
            {
                int bits = (int)itm;
                if (bits != 0 && (bits & (bits - 1)) == 0 && (itms & itm) == itm)
                {
                    ToolStripMenuItem mi = new ToolStripMenuItem("{" + itm.ToString() + "}");
                    mi.Name = "mi" + itm.ToString();
                    if (itm == PWMenu.ContextMenuItem.Properties)
                    {
                        mi.ShortcutKeys = Keys.Alt | Keys.Enter;
                    }
                    _menu.Items.Add(mi);
                }
            }
            PWMenu.SetContextMenu(_menu, this, new CancelEventHandler(Menu_Opening), new ToolStripItemClickedEventHandler(Menu_ItemClicked), itms);
        }

        public void SetContextMenuItem(PWMenu.ContextMenuItem itm, string title, Keys shortcut)
        {
            PWMenu.SetCustomItem(_menu, itm, title, shortcut);
        }

        private void Menu_Opening(object sender, CancelEventArgs e)
        {
            if (OnMenuOpen == null || IsEditingLabel)
            {
                e.Cancel = true;
                return;
            }
            OnMenuOpen(SelectedNode, e);
        }

        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripMenuItem mi = e.ClickedItem as ToolStripMenuItem;
            if (mi != null && mi.Enabled)
            {
                OnKeyUp(new KeyEventArgs(mi.ShortcutKeys));
            }
        }

        /// <summary>A right click selects the node under the mouse before the menu opens.</summary>
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                SelectedNode = e.Node;
            }
            base.OnNodeMouseClick(e);
        }

        #endregion

        #region Loading

        public void Clear()
        {
            Nodes.Clear();
        }

        public void LoadMainmeters(IList<PWAppliance> appliances, string branch)
        {
            LoadAppliances(appliances, branch, "pwcentral");
        }

        public void LoadSubmeters(IList<PWAppliance> appliances, string branch)
        {
            LoadAppliances(appliances, branch, "submeter");
        }

        /// <summary>The appliances that are not meters.</summary>
        public void LoadAppliances(IList<PWAppliance> appliances, string branch)
        {
            LoadAppliances(appliances, branch, null);
        }

        private void LoadAppliances(IList<PWAppliance> appliances, string branch, string type)
        {
            TreeNodeCollection nodes = GetBranchNodes(branch);
            foreach (PWAppliance appl in appliances)
            {
                bool meter = appl.Type == "pwcentral" || appl.Type == "submeter";
                if ((type == null ? !meter : appl.Type == type) && !IsFiltered(appl))
                {
                    AddAppliance(nodes, appl, type == null && GroupAppliancesPerType);
                }
            }
        }

        /// <summary>
        /// Adds the rooms, or replaces their nodes when they are there already; withappliances
        /// puts their appliances and sensors under them (not in a Flat tree).
        /// </summary>
        public void LoadRooms(IList<PWRoom> rooms, string branch, bool withappliances)
        {
            TreeNodeCollection nodes = GetBranchNodes(branch);
            foreach (PWRoom room in rooms)
            {
                if (IsFiltered(room))
                {
                    continue;
                }
                TreeNode nd = ReplaceNode(nodes, room, room.Name, ImageList == null ? room.ImageName : Valnelix.Images.Util.MakeIcon(ImageList, room.ImageName));
                if (withappliances && !Flat)
                {
                    foreach (PWAppliance appl in room.Appliances)
                    {
                        if (!IsFiltered(appl))
                        {
                            AddAppliance(nd.Nodes, appl, GroupAppliancesPerType);
                        }
                    }
                    foreach (PWModule mod in room.Modules)
                    {
                        if ((mod.Type == PWModule.TYPE_SENSE || mod.Type == PWModule.TYPE_SCAN) && !IsFiltered(mod))
                        {
                            AddNode(nd.Nodes, mod, mod.Name, Util.GetModuleImage(mod, ImageList));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the groups that OnFilterGroup lets in (all without a handler), or replaces their
        /// nodes; a group left out is removed.
        /// </summary>
        public void LoadGroups(IList<PWGroup> groups, string branch, bool withappliances)
        {
            TreeNodeCollection nodes = GetBranchNodes(branch);
            foreach (PWGroup group in groups)
            {
                if ((OnFilterGroup != null && !OnFilterGroup(this, group)) || IsFiltered(group))
                {
                    TreeNode old = FindChild(nodes, group);
                    if (old != null)
                    {
                        old.Remove();
                    }
                    continue;
                }
                TreeNode nd = ReplaceNode(nodes, group, group.Name, Util.GetGroupImage(group, ImageList));
                if (withappliances && !Flat)
                {
                    foreach (PWAppliance appl in group.Appliances)
                    {
                        if (!IsFiltered(appl))
                        {
                            AddAppliance(nd.Nodes, appl, false);
                        }
                    }
                }
            }
        }

        public void LoadNetworks(IList<PWNetwork> networks, string branch, bool withappliances)
        {
            TreeNodeCollection nodes = GetBranchNodes(branch);
            foreach (PWNetwork netw in networks)
            {
                if (IsFiltered(netw))
                {
                    continue;
                }
                TreeNode nd = ReplaceNode(nodes, netw, netw.Name, Util.GetNetworkImage(netw, ImageList));
                if (withappliances && !Flat)
                {
                    foreach (PWModule mod in netw.Modules)
                    {
                        if (mod.Appliance != null && !IsFiltered(mod.Appliance))
                        {
                            AddAppliance(nd.Nodes, mod.Appliance, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the appliance under parent in branch (parent null: right under the branch), once;
        /// pertype puts it under its type's node.
        /// </summary>
        public void AddApplianceToParent(PWClassObject parent, string branch, PWAppliance appliance, bool pertype)
        {
            TreeNode nd = GetParentNode(parent, branch);
            if (nd == null || (parent != null && Flat) || IsFiltered(appliance))
            {
                return;
            }
            AddAppliance(nd.Nodes, appliance, pertype);
        }

        public void RemoveApplianceFromParent(PWClassObject parent, string branch, PWAppliance appliance)
        {
            TreeNode nd = GetParentNode(parent, branch);
            if (nd != null)
            {
                RemoveNodes(nd.Nodes, appliance);
            }
        }

        /// <summary>Removes every node of obj in the branch.</summary>
        public void RemoveItem(string branch, PWClassObject obj)
        {
            TreeNode nd = FindBranch(branch);
            if (nd != null)
            {
                RemoveNodes(nd.Nodes, obj);
            }
        }

        private TreeNodeCollection GetBranchNodes(string branch)
        {
            if (!HasTrunk)
            {
                return Nodes;
            }
            TreeNode nd = FindBranch(branch);
            if (nd == null)
            {
                nd = Nodes.Add(branch.ToLower(), PWTranslator._T(this, "{" + branch.Replace('_', ' ') + "}"));
                nd.Tag = branch.ToLower();
            }
            return nd.Nodes;
        }

        private TreeNode FindBranch(string branch)
        {
            TreeNode[] found = Nodes.Find(branch.ToLower(), false);
            return found.Length > 0 ? found[0] : null;
        }

        private TreeNode GetParentNode(PWClassObject parent, string branch)
        {
            TreeNode nd = FindBranch(branch);
            if (nd == null || parent == null)
            {
                return nd;
            }
            return FindChild(nd.Nodes, parent);
        }

        private bool IsFiltered(PWClassObject obj)
        {
            return OnFilterObject != null && OnFilterObject(this, obj);
        }

        private void AddAppliance(TreeNodeCollection nodes, PWAppliance appl, bool pertype)
        {
            if (pertype)
            {
                string type = String.IsNullOrEmpty(appl.Type) ? "" : appl.Type;
                TreeNode[] found = nodes.Find("type:" + type, false);
                TreeNode tpnode;
                if (found.Length > 0)
                {
                    tpnode = found[0];
                }
                else
                {
                    string image = Util.GetApplianceImage(appl, ImageList);
                    tpnode = nodes.Add("type:" + type, appl.TypeName, image, image);
                    tpnode.Tag = type;
                }
                nodes = tpnode.Nodes;
            }
            AddNode(nodes, appl, appl.Name, Util.GetApplianceImage(appl, ImageList));
        }

        private static TreeNode AddNode(TreeNodeCollection nodes, PWClassObject obj, string text, string image)
        {
            TreeNode nd = FindChild(nodes, obj);
            if (nd == null)
            {
                nd = nodes.Add(text);
                nd.Tag = obj;
            }
            nd.Text = text;
            nd.ImageKey = nd.SelectedImageKey = image;
            return nd;
        }

        private static TreeNode ReplaceNode(TreeNodeCollection nodes, PWClassObject obj, string text, string image)
        {
            TreeNode nd = AddNode(nodes, obj, text, image);
            nd.Nodes.Clear();
            return nd;
        }

        /// <summary>The node of obj among nodes, or among their type nodes.</summary>
        private static TreeNode FindChild(TreeNodeCollection nodes, PWClassObject obj)
        {
            foreach (TreeNode nd in nodes)
            {
                if (nd.Tag == obj)
                {
                    return nd;
                }
                if (nd.Tag is string)
                {
                    TreeNode sub = FindChild(nd.Nodes, obj);
                    if (sub != null)
                    {
                        return sub;
                    }
                }
            }
            return null;
        }

        /// <summary>Removes the nodes of obj; a type node left empty goes too.</summary>
        private static void RemoveNodes(TreeNodeCollection nodes, PWClassObject obj)
        {
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                TreeNode nd = nodes[i];
                if (nd.Tag == obj)
                {
                    nd.Remove();
                    continue;
                }
                RemoveNodes(nd.Nodes, obj);
                if (nd.Tag is string && nd.Nodes.Count == 0)
                {
                    nd.Remove();
                }
            }
        }

        #endregion

        #region Parents

        /// <summary>The room under which obj hangs in the "rooms" branch.</summary>
        public PWRoom GetParentRoom(PWClassObject obj)
        {
            foreach (PWClassObject parent in GetParents("rooms", obj))
            {
                return parent as PWRoom;
            }
            return null;
        }

        public List<PWGroup> GetParentGroups(PWClassObject obj)
        {
            List<PWGroup> groups = new List<PWGroup>();
            foreach (PWClassObject parent in GetParents("groups", obj))
            {
                groups.Add(parent as PWGroup);
            }
            return groups;
        }

        public PWNetwork GetParentNetwork(PWAppliance appliance)
        {
            foreach (PWClassObject parent in GetParents("networks", appliance))
            {
                return parent as PWNetwork;
            }
            return null;
        }

        private List<PWClassObject> GetParents(string branch, PWClassObject obj)
        {
            List<PWClassObject> parents = new List<PWClassObject>();
            TreeNode nd = FindBranch(branch);
            if (nd != null)
            {
                foreach (TreeNode child in nd.Nodes)
                {
                    if (child.Tag is PWClassObject && FindChild(child.Nodes, obj) != null)
                    {
                        parents.Add((PWClassObject)child.Tag);
                    }
                }
            }
            return parents;
        }

        #endregion

        #region Contents of a node

        /// <summary>
        /// The appliances that node stands for: its appliance, the appliances of its room, group
        /// or network (also in a Flat tree) and those of the nodes under it; node null: the whole
        /// tree.
        /// </summary>
        public IList<PWAppliance> GetAppliances(TreeNode node)
        {
            List<PWAppliance> appls = new List<PWAppliance>();
            foreach (TreeNode nd in GetNodes(node))
            {
                IEnumerable<PWAppliance> add = null;
                if (nd.Tag is PWAppliance)
                {
                    add = new PWAppliance[] { (PWAppliance)nd.Tag };
                }
                else if (nd.Tag is PWRoom)
                {
                    add = ((PWRoom)nd.Tag).Appliances;
                }
                else if (nd.Tag is PWGroup)
                {
                    add = ((PWGroup)nd.Tag).Appliances;
                }
                else if (nd.Tag is PWNetwork)
                {
                    List<PWAppliance> netw = new List<PWAppliance>();
                    foreach (PWModule mod in ((PWNetwork)nd.Tag).Modules)
                    {
                        if (mod.Appliance != null)
                        {
                            netw.Add(mod.Appliance);
                        }
                    }
                    add = netw;
                }
                if (add != null)
                {
                    foreach (PWAppliance appl in add)
                    {
                        if (!appls.Contains(appl))
                        {
                            appls.Add(appl);
                        }
                    }
                }
            }
            return appls;
        }

        /// <summary>The rooms of node and the nodes under it.</summary>
        public List<PWRoom> GetRooms(TreeNode node)
        {
            List<PWRoom> rooms = new List<PWRoom>();
            foreach (TreeNode nd in GetNodes(node))
            {
                if (nd.Tag is PWRoom && !rooms.Contains((PWRoom)nd.Tag))
                {
                    rooms.Add((PWRoom)nd.Tag);
                }
            }
            return rooms;
        }

        /// <summary>
        /// The modules of type (-1: all) that node stands for: those of its appliances, the
        /// sensors of its rooms and the modules under it.
        /// </summary>
        public List<PWModule> GetModules(TreeNode node, int type)
        {
            List<PWModule> mods = new List<PWModule>();
            foreach (PWAppliance appl in GetAppliances(node))
            {
                AddModule(mods, appl.Module, type);
            }
            foreach (TreeNode nd in GetNodes(node))
            {
                if (nd.Tag is PWModule)
                {
                    AddModule(mods, (PWModule)nd.Tag, type);
                }
                else if (nd.Tag is PWRoom)
                {
                    foreach (PWModule mod in ((PWRoom)nd.Tag).Modules)
                    {
                        AddModule(mods, mod, type);
                    }
                }
            }
            return mods;
        }

        /// <summary>The modules of type whose triggers switch the groups of node.</summary>
        public IEnumerable<PWModule> GetTriggerModules(TreeNode node, int type)
        {
            List<PWModule> mods = new List<PWModule>();
            foreach (TreeNode nd in GetNodes(node))
            {
                if (nd.Tag is PWGroup)
                {
                    foreach (PWTrigger trigger in ((PWGroup)nd.Tag).Triggers)
                    {
                        AddModule(mods, trigger.SwitchModule, type);
                    }
                }
            }
            return mods;
        }

        private static void AddModule(List<PWModule> mods, PWModule mod, int type)
        {
            if (mod != null && (type == -1 || mod.Type == type) && !mods.Contains(mod))
            {
                mods.Add(mod);
            }
        }

        /// <summary>node and all nodes under it; null: all nodes of the tree.</summary>
        private List<TreeNode> GetNodes(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            if (node != null)
            {
                nodes.Add(node);
                AddNodes(nodes, node.Nodes);
            }
            else
            {
                AddNodes(nodes, Nodes);
            }
            return nodes;
        }

        private static void AddNodes(List<TreeNode> list, TreeNodeCollection nodes)
        {
            foreach (TreeNode nd in nodes)
            {
                list.Add(nd);
                AddNodes(list, nd.Nodes);
            }
        }

        #endregion

        #region Paths

        /// <summary>The texts of the node and its parents from the root.</summary>
        public static List<string> GetPath(TreeNode node)
        {
            List<string> path = new List<string>();
            for (TreeNode nd = node; nd != null; nd = nd.Parent)
            {
                path.Insert(0, nd.Text);
            }
            return path;
        }

        /// <summary>The node with the path of texts, or null.</summary>
        public static TreeNode FindNode(TreeView tv, List<string> path)
        {
            TreeNodeCollection nodes = tv.Nodes;
            TreeNode found = null;
            foreach (string text in path)
            {
                found = null;
                foreach (TreeNode nd in nodes)
                {
                    if (nd.Text == text)
                    {
                        found = nd;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                nodes = found.Nodes;
            }
            return found;
        }

        /// <summary>The first node of obj, or null.</summary>
        public static TreeNode FindNode(TreeView tv, PWClassObject obj)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            AddNodes(nodes, tv.Nodes);
            foreach (TreeNode nd in nodes)
            {
                if (nd.Tag == obj)
                {
                    return nd;
                }
            }
            return null;
        }

        #endregion

        #region Updates

        /// <summary>
        /// A changed object of the core goes to OnRefreshObject on the tree's thread, or waits
        /// for FlushUpdate while UpdatePostponed.
        /// </summary>
        private void PWCore_onObjectUpdate(PWClassObject obj)
        {
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            BeginInvoke(new PWClassObject.ObjectUpdateHandler(RefreshObject), obj);
        }

        private void RefreshObject(PWClassObject obj)
        {
            if (UpdatePostponed || !Visible)
            {
                if (!_postponed.Contains(obj))
                {
                    _postponed.Add(obj);
                }
                return;
            }
            if (OnRefreshObject != null && OnRefreshObject(this, obj))
            {
                TreeNode nd = FindNode(this, obj);
                if (nd != null && obj is PWAppliance)
                {
                    nd.Text = obj.Name;
                }
            }
        }

        /// <summary>Passes on the changes kept while postponed or hidden.</summary>
        public void FlushUpdate()
        {
            List<PWClassObject> objs = _postponed;
            _postponed = new List<PWClassObject>();
            bool postponed = UpdatePostponed;
            UpdatePostponed = false;
            foreach (PWClassObject obj in objs)
            {
                RefreshObject(obj);
            }
            UpdatePostponed = postponed;
        }

        protected override void Dispose(bool disposing)
        {
            PWCore.onObjectUpdate -= new PWClassObject.ObjectUpdateHandler(PWCore_onObjectUpdate);
            base.Dispose(disposing);
        }

        #endregion
    }
}
