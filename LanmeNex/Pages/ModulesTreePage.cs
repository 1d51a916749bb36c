/*
 * Shows Ethernet modules with their Modbus meters in a tree, and all meters in a list, and edits
 * that assignment inside MetersXmlDoc through WizardUtils. Meters without a module are kept in a
 * pseudo module named "_unassigned_meters", held in ModulelessMeters, which never appears in the
 * tree. Each drag, drop or button handler first changes the device objects, then writes every
 * changed module element back to the document, and then calls BuildList to rebuild both views from
 * the document. Double-clicks and the New buttons set CurrentDevice or CurrentMeter before
 * switching wizard pages, and moving forward saves the wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.Images;
using Valnelix.UI.Wizard.Controls;

namespace LanmeNex.Pages
{
    public partial class ModulesTreePage : MeterWizardPage
    {
        public ModulesTreePage()
        {
            InitializeComponent();
            tvEthernetModules.ImageList = Util.GetImageList(20);
            lvMeterModules.LargeImageList = Util.GetImageList(32);
            lvMeterModules.SmallImageList = Util.GetImageList(20);
            // The column Name keys "model" and "address" are what SetItem switches on, so renaming
            // a column leaves its cells empty.
            lvMeterModules.Columns.Add("name", _T("{Name}"), 120, HorizontalAlignment.Right, null);
            lvMeterModules.Columns.Add("model", _T("{Model}"), 82, HorizontalAlignment.Left, null);
            lvMeterModules.Columns.Add("address", _T("{Address}"), 42, HorizontalAlignment.Right, null);
            lvMeterModules.SmallImageList = Util.GetImageList(20);
            // The first column, the meter name, is given a string type for sorting.
            lvMeterModules.SetColumnType(0, typeof(string));
        }

        private void ModulesTreePage_OnShow(object sender, PageHandledEventArgs e)
        {
            // The rebuild runs only while the page is visible, and it also resets Saved to false.
            if (Visible)
            {
                BuildList();
                Saved = false;
            }
        }

        private void btDelete_Click(object sender, EventArgs e)
        {

        }

        private void btTest_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fills the subitems of a freshly created item in column order, skipping column 0 because
        /// that is the item's own text. Any column whose name is not matched gets an empty cell.
        /// Each subitem is named after its column so it can be found by key.
        /// </summary>
        private void SetItem(ListViewItem lvi, ModBusDevice dev)
        {
            foreach (ColumnHeader ch in lvi.ListView.Columns)
            {
                if (ch.Index == 0) continue;
                string s = "";
                switch (ch.Name)
                {
                    case "model":
                        s = dev.Model;
                        break;
                    case "address":
                        // Gives at least two lowercase hex digits, e.g. address 10 shows as "0a"
                        // and 255 as "ff".
                        s = dev.ModBusAddress.ToString("x2");
                        break;
                }
                ListViewItem.ListViewSubItem lvi2 = lvi.SubItems.Add(s);
                lvi2.Name = ch.Name;
            }
        }

        /// <summary>
        /// Rebuilds both views from scratch out of the document in three passes: the module list,
        /// then standalone meter elements. addedMeters makes sure each meter is shown only once
        /// across all passes.
        /// </summary>
        private void BuildList()
        {
            WizardUtils.ClearCache();
            tvEthernetModules.Nodes.Clear();
            lvMeterModules.Items.Clear();
            List<ModBusDevice> addedMeters = new List<ModBusDevice>();
            List<EthernetDevice> ethernetDevices = WizardUtils.GetWizardEthernetDevices(MetersXmlDoc);
            foreach (EthernetDevice dev in ethernetDevices)
            {
                // Meters of the pseudo module go only into the list, in the default colour, which
                // marks them as unassigned.
                if (dev.Name == "_unassigned_meters")
                {
                    ModulelessMeters = dev;
                    foreach (ModBusDevice md in dev.ModBusDevices)
                    {
                        if (!addedMeters.Contains(md))
                        {
                            addedMeters.Add(md);
                            PWCustomMeter meter = PWCore.AddMeter("ModulesTreePage.BuildList", md);
                            Util.MakeIcon(lvMeterModules.SmallImageList, meter.Module.ImageName);
                            ListViewItem lvi = new ListViewItem(md.Name, meter.Module.ImageName);
                            lvi.Tag = md;
                            lvMeterModules.Items.Add(lvi);
                            SetItem(lvi, md);
                        }
                    }
                }
                else
                {
                    // A real module becomes a root tree node with one child node per meter. Each
                    // of those meters is also listed, in gray, so the list shows every meter while
                    // assigned ones stand out from unassigned ones.
                    TreeNode tn = new TreeNode(dev.Name);
                    tn.Tag = dev;
                    Util.MakeIcon(tvEthernetModules.ImageList, "ethernet");
                    tn.ImageKey = tn.SelectedImageKey = "ethernet";
                    if (dev.ModBusDevices.Count > 0)
                        foreach (ModBusDevice md in dev.ModBusDevices)
                        {
                            // A meter that was already added turns up again under this module. If
                            // it is also still in the unassigned group, it is taken out of that
                            // group and written back. The whole build then restarts, and the
                            // return stops this half-built pass.
                            if (addedMeters.Contains(md))
                            {
                                if (ModulelessMeters.ModBusDevices.Contains(md))
                                {
                                    ModulelessMeters.ModBusDevices.Remove(md);
                                    WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
                                    BuildList();
                                    return;
                                }
                            }
                            else
                            {
                                addedMeters.Add(md);
                                PWCustomMeter meter = PWCore.AddMeter("ModulesTreePage.BuildList", md);
                                // The ImageKey set two lines below takes precedence over these
                                // indexes.
                                TreeNode tn2 = new TreeNode(md.Name, 4, 4);
                                tn2.Tag = md;
                                Util.MakeIcon(tvEthernetModules.ImageList, meter.Module.ImageName);
                                tn2.ImageKey = tn2.SelectedImageKey = meter.Module.ImageName;
                                tn.Nodes.Add(tn2);
                                Util.MakeIcon(lvMeterModules.SmallImageList, meter.Module.ImageName);
                                ListViewItem lvi = new ListViewItem(md.Name, meter.Module.ImageName);
                                lvi.Tag = md;
                                lvMeterModules.Items.Add(lvi);
                                SetItem(lvi, md);
                                lvi.ForeColor = Color.Gray;
                            }
                        }
                    tvEthernetModules.Nodes.Add(tn);
                }
            }
            // Creates the pseudo module when the document has none, and writes it, so the later
            // passes and the handlers always have a group to add meters to.
            if (ModulelessMeters == null)
            {
                ModulelessMeters = new EthernetDevice("_unassigned_meters");
                WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            }
            // Meter elements found outside any module are listed and adopted into the unassigned
            // group. Each such standalone element is removed, and the meter is written again
            // inside the group's element.
            List<ModBusDevice> metersWithoutEthernetParent = WizardUtils.GetWizardModBusDevices(MetersXmlDoc);
            foreach (ModBusDevice md in metersWithoutEthernetParent)
            {
                if (!addedMeters.Contains(md))
                {
                    addedMeters.Add(md);
                    PWCustomMeter meter = PWCore.AddMeter("ModulesTreePage.BuildList", md);
                    Util.MakeIcon(lvMeterModules.SmallImageList, meter.Module.ImageName);
                    ListViewItem lvi = new ListViewItem(md.Name, meter.Module.ImageName);
                    lvi.Tag = md;
                    lvMeterModules.Items.Add(lvi);
                    SetItem(lvi, md);

                    // Parent is set even when the meter is already in the group, because
                    // lvMeterModules_ItemDrag lets an item be dragged only when its Parent is
                    // ModulelessMeters.
                    md.Parent = ModulelessMeters;
                    if (!ModulelessMeters.ModBusDevices.Contains(md))
                    {
                        WizardUtils.RemoveModBusDeviceElement(md, MetersXmlDoc);
                        ModulelessMeters.ModBusDevices.Add(md);
                        WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
                    }
                }
            }
            tvEthernetModules.ExpandAll();
        }

        private void tvEthernetModules_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode tn = (TreeNode)e.Item;
            // Only meter nodes can be dragged, and only with the left button; module nodes stay
            // fixed.
            if (e.Button == MouseButtons.Left && tn != null && tn.Tag is ModBusDevice) Valnelix.UI.Dragging.Start(tn);
        }

        private void tvEthernetModules_DragOver(object sender, DragEventArgs e)
        {
            TreeNode tn = Valnelix.UI.Dragging.GetTargetNode(tvEthernetModules, e);
            // A drop is refused unless it lands on a module node and carries either a tree node or
            // a list item.
            e.Effect = DragDropEffects.None;
            if (tn == null) return;
            if (!(tn.Tag is EthernetDevice)) return;
            TreeNode tn2 = Valnelix.UI.Dragging.GetDraggedNode(e);
            if (tn2 != null) e.Effect = DragDropEffects.Move;
            ListViewItem lvi = Valnelix.UI.Dragging.GetDraggedItem(e);
            if (lvi != null) e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Assigns a dragged meter to the module it was dropped on. A tree node means the meter
        /// moves from another module, so it is detached from its old parent and that parent is
        /// written back; dropping it on its own parent does nothing. A list item means the meter
        /// comes from the unassigned list. In both cases the meter is removed from the unassigned
        /// group and both elements are written.
        /// </summary>
        private void tvEthernetModules_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode tn = Valnelix.UI.Dragging.GetTargetNode(tvEthernetModules, e);
            if (tn == null) return;
            if (!(tn.Tag is EthernetDevice)) return;
            EthernetDevice dev2 = tn.Tag as EthernetDevice;
            TreeNode tn2 = Valnelix.UI.Dragging.GetDraggedNode(e);
            ModBusDevice dev = null;
            if (tn2 != null)
            {
                dev = tn2.Tag as ModBusDevice;
                if (dev.Parent == dev2) return;
                EthernetDevice er = dev.Parent;
                er.ModBusDevices.Remove(dev);
                WizardUtils.SetEthernetDeviceElement(er, MetersXmlDoc);
            }
            ListViewItem lvi = Valnelix.UI.Dragging.GetDraggedItem(e);
            if (lvi != null) dev = lvi.Tag as ModBusDevice;

            ModulelessMeters.ModBusDevices.Remove(dev);
            WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            dev2.ModBusDevices.Add(dev);
            dev.Parent = dev2;
            WizardUtils.SetEthernetDeviceElement(dev2, MetersXmlDoc);
            BuildList();
        }

        private void lvMeterModules_ItemDrag(object sender, ItemDragEventArgs e)
        {
            ListViewItem lvi = (ListViewItem)e.Item;
            if (e.Button != MouseButtons.Left || lvi == null) return;
            ModBusDevice dev = lvi.Tag as ModBusDevice;
            // Gray (assigned) items cannot be dragged, so meters leave a module only by being
            // dragged from the tree.
            if (dev == null || dev.Parent != ModulelessMeters) return;
            Valnelix.UI.Dragging.Start(lvi);
        }

        private void lvMeterModules_DragOver(object sender, DragEventArgs e)
        {
            // Every drag is accepted here; the drop handler ignores anything that is not a meter
            // node from the tree.
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Unassigns a meter dropped from the tree. The meter is detached from its module and the
        /// module is written back, then the meter is added to the unassigned group and the group is
        /// written. A list item dropped on the list has no dragged node and is ignored.
        /// </summary>
        private void lvMeterModules_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode tn = Valnelix.UI.Dragging.GetDraggedNode(e);
            if (tn == null) return;
            ModBusDevice dev = tn.Tag as ModBusDevice;
            if (dev == null || dev.Parent == null) return;
            EthernetDevice er = dev.Parent;
            er.ModBusDevices.Remove(dev);
            dev.Parent = null;
            WizardUtils.SetEthernetDeviceElement(er, MetersXmlDoc);

            ModulelessMeters.ModBusDevices.Add(dev);
            dev.Parent = ModulelessMeters;
            WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);

            BuildList();
        }

        private void btNewModule_Click(object sender, EventArgs e)
        {
            // Cleared here, whereas a double-click sets it to the chosen module before opening the
            // same page.
            CurrentDevice = null;
            Wizard.GotoPage("EthernetModulePage");
        }

        /// <summary>
        /// Deleting a module first moves all of its meters into the unassigned group and only then
        /// removes the module's element, so no meter is lost. With a meter selected, this only
        /// unassigns that meter and does not delete it.
        /// </summary>
        private void btDeleteModule_Click(object sender, EventArgs e)
        {
            if (tvEthernetModules.SelectedNode == null) return;
            if (tvEthernetModules.SelectedNode.Tag is EthernetDevice)
            {
                EthernetDevice dev = tvEthernetModules.SelectedNode.Tag as EthernetDevice;
                foreach (ModBusDevice md in dev.ModBusDevices)
                {
                    ModulelessMeters.ModBusDevices.Add(md);
                    md.Parent = ModulelessMeters;
                }
                dev.ModBusDevices.Clear();
                WizardUtils.RemoveEthernetDeviceElement(dev, MetersXmlDoc);
                WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            }
            else if (tvEthernetModules.SelectedNode.Tag is ModBusDevice)
            {
                ModBusDevice md = tvEthernetModules.SelectedNode.Tag as ModBusDevice;
                md.Parent.ModBusDevices.Remove(md);
                // md.Parent still refers to the old module here, so this writes the module the
                // meter just left.
                WizardUtils.SetEthernetDeviceElement(md.Parent, MetersXmlDoc);
                ModulelessMeters.ModBusDevices.Add(md);
                md.Parent = ModulelessMeters;
                WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            }
            BuildList();
        }

        private void btNewMeter_Click(object sender, EventArgs e)
        {
            CurrentMeter = null;
            Wizard.GotoPage("ModbusMeterPage");
        }

        /// <summary>
        /// Deletes the selected meter: it is removed from its parent's list, the parent element is
        /// written back, and then the meter's own element is removed from the document.
        /// </summary>
        private void btDeleteMeter_Click(object sender, EventArgs e)
        {
            if (lvMeterModules.SelectedItems.Count == 0) return;
            ModBusDevice md = lvMeterModules.SelectedItems[0].Tag as ModBusDevice;
            md.Parent.ModBusDevices.Remove(md);
            WizardUtils.SetEthernetDeviceElement(md.Parent, MetersXmlDoc);
            WizardUtils.RemoveModBusDeviceElement(md, MetersXmlDoc);
            BuildList();
        }

        /// <summary>
        /// Opens the edit page that matches the selected node, after storing the node's device as
        /// the current module or meter.
        /// </summary>
        private void tvEthernetModules_DoubleClick(object sender, EventArgs e)
        {
            if (tvEthernetModules.SelectedNode == null) return;
            if (tvEthernetModules.SelectedNode.Tag is EthernetDevice)
            {
                CurrentDevice = tvEthernetModules.SelectedNode.Tag as EthernetDevice;
                Wizard.GotoPage("EthernetModulePage");
            }
            else if (tvEthernetModules.SelectedNode.Tag is ModBusDevice)
            {
                CurrentMeter = tvEthernetModules.SelectedNode.Tag as ModBusDevice;
                Wizard.GotoPage("ModbusMeterPage");
            }
        }

        private void lvMeterModules_DoubleClick(object sender, EventArgs e)
        {
            if (lvMeterModules.SelectedItems.Count == 0) return;
            CurrentMeter = lvMeterModules.SelectedItems[0].Tag as ModBusDevice;
            Wizard.GotoPage("ModbusMeterPage");
        }

        private void ModulesTreePage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // Saves the whole wizard state before the wizard advances to the next page.
            Wizard.Save();
        }
    }
}
