/*
 * Shows one PWNetwork in a settings popup. Only the name can be edited; port, MC, NC and the
 * module and SED counts are shown read-only beside a list of the network's modules. The
 * constructor builds the list columns and hooks its filter, menu and key handlers. FillForm copies
 * the network into the controls, and the MC and NC buttons call it again after their dialogs
 * return. Save writes the name back only after validation and the base save succeed.
 */
using System;
using System.Windows.Forms;
using Valnelix.Ape;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.UI.Layout;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
public partial class NetworkSettingsPopup : SettingsPopup
{

    private PWNetwork _network;
    private bool _resetable;

    public NetworkSettingsPopup(PWNetwork netw)
    {
        _network = netw;
        // Read once here: the modifiers must be exactly Ctrl+Shift when the popup is created to
        // turn on reset mode, which makes the popup read-only and retitles the defaults button.
        // Ctrl+Shift+Alt does not match.
        _resetable = (Control.ModifierKeys == (Keys.Control | Keys.Shift));

        InitializeComponent();

        lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
        lbImage.ImageKey = Util.GetNetworkImage(_network, lbImage.ImageList);

        lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
        lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        lvModules.View = View.Details;
        lvModules.Columns.Add("address", _T("{Module}"), 70, HorizontalAlignment.Left, null);
        lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
        lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
        lvModules.Columns.Add("appliance", _T("{Appliance}"), 120, HorizontalAlignment.Left, null);
        lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
        lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
        lvModules.OnFilterObject += this.lvModules_OnFilterObject;
        lvModules.SetContextMenu(PWMenu.ContextMenuItem.Delete | PWMenu.ContextMenuItem.Properties);
        lvModules.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(lvModules_OnMenuOpen);
        lvModules.KeyUp += new KeyEventHandler(this.lvModules_KeyUp);

        GetTabOrder().AddToTabOrder(new Control[] { tbName, tbPort, tbMC, tbNC, tbModuleCount, tbSedCount, lvModules, btDefaults, btSave, btCancel });

        if (_resetable)
        {
            this.ReadOnly = true;
            this.btDefaults.Title = _T("{Reset}");
        }
    }

    /// <summary>
    /// Delete removes the selected modules unless the popup is read-only. Alt+Enter opens settings
    /// for the first selected module only, because the loop breaks after one. Other keys return
    /// before e.Handled is set, and exceptions are swallowed but still mark the key handled.
    /// </summary>
    void lvModules_KeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            var ss = lvModules.GetSelectedModules();
            switch (e.KeyData)
            {
                case Keys.Delete:
                    if (!ReadOnly) Util.DeleteModules(ss);
                    break;
                case Keys.Enter | Keys.Alt:
                    foreach (var mod in ss)
                    {
                        SettingsPopup.ShowSettings(this, mod);
                        break;
                    }
                    break;
                default:
                    return;
            }
        }
        catch { }
        e.Handled = true;
    }

    void lvModules_OnMenuOpen(ListViewItem targetitem, System.ComponentModel.CancelEventArgs e)
    {
        PWMenu.SetTitle(lvModules, "{Module}");

        // With nothing selected, no item is enabled here; read-only mode allows Properties but not
        // Delete.
        if (lvModules.SelectedItems.Count > 0)
        {
            if (!ReadOnly)
                PWMenu.EnableItems(lvModules, PWMenu.ContextMenuItem.Delete | PWMenu.ContextMenuItem.Properties);
            else
                PWMenu.EnableItems(lvModules, PWMenu.ContextMenuItem.Properties);
        }
    }

    public override void Exit()
    {
        // Detaches the filter handler attached in the constructor.
        lvModules.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(this.lvModules_OnFilterObject);
        base.Exit();
    }

    bool lvModules_OnFilterObject(PWObjectListView lv, PWClassObject obj)
    {
        PWModule module = obj as PWModule;
        // Keeps only PWModule objects on this popup's network and filters out anything else.
        return module != null && module.Network == _network;
    }

    public override void EnableEventScript()
    {
        this.SetEventScript(_network);
    }

    protected override void FillForm()
    {
        tbName.Text = _network.Name;
        tbMC.Text = _network.MC.Name;
        // NC may be null, and then the box shows empty text.
        tbNC.Text = _network.NC != null ? _network.NC.Name : "";
        tbPort.Text = _network.PortName;
        // A port name containing tty, in any letter case, swaps the MC button image;
        // btMCModule_Click uses the same test.
        if (_network.PortName.ToLower().Contains("tty")) btMCModule.Image = Images.stretch_20;

        tbModuleCount.Value = _network.Modules.Count;
        tbSedCount.Value = _network.SEDs.Count;

        lvModules.LoadModules(_network.Modules);

        if (_resetable)
        {
            btDefaults.Visible = true;
        }
    }

    protected override bool Save()
    {
        // The name check runs before the base save; if either fails, false is returned and the
        // network is left unchanged.
        if (!Util.CheckNetworkName(_network.Id, tbName.Text)) return false;
        if (!base.Save())
            return false;

        _network.Name = tbName.Text;
        _network.Store();
        _network.Refresh();

        return true;
    }

    private void btMCModule_Click(object sender, EventArgs e)
    {
        try 
        {
            // For a tty port the gateway is looked up by MAC, and only one with a positive Id gets
            // the gateway dialog; otherwise the MC settings open. Exceptions are ignored and the
            // form is refilled either way.
            var st = _network.PortName.ToLower().Contains("tty") ? PWGateway.GetByMCMac(_network.MACAddress) : null;
            if (st != null && st.Id > 0)
            {
                Core.Gateways.StretchLite.Get(st);
                StretchLiteSettingsPopup.Show(this, st, ReadOnly);
            }
            else
            {
                SettingsPopup.ShowSettings(this, _network.MC, true);
            }
        }
        catch
        { }
        FillForm();
    }

    private void btNCModule_Click(object sender, EventArgs e)
    {
        SettingsPopup.ShowSettings(this, _network.NC, true);
        FillForm();
    }

    protected override void SetToDefaults()
    {
        if (!_resetable)
        {
            base.SetToDefaults();
            return;
        }
        // In reset mode the base defaults are never applied; only the message box is shown.
        PWMessageBox.Show(this, "{Reset?}");
    }
}
}
