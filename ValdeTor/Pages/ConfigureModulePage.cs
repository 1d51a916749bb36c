using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Controls;

namespace ValdeTor.Pages
{
    /// <summary>
    /// Assigns a meter (an appliance) to each module that has none: the modules of the wizard's
    /// network, or with a TypeFilter all modules of that type. The user names the appliance of
    /// each (the name of the module to start with); Next stores the appliances on their modules.
    /// </summary>
    public class ConfigureModulePage : ConfigWizardPage
    {
        internal ListView lvModules;

        public ConfigureModulePage()
        {
            lvModules = new ListView();
            lvModules.Columns.Add("{Appliance}", 220);
            lvModules.Columns.Add("{Module}", 120);
            lvModules.Dock = DockStyle.Fill;
            lvModules.FullRowSelect = true;
            lvModules.LabelEdit = true;
            lvModules.Name = "lvModules";
            lvModules.View = View.Details;
            Controls.Add(lvModules);
            OnShow += new PWWizardPage.PageHandledEventHandler(ConfigureModulePage_OnShow);
            BeforeNextPage += new PWWizardPage.PageCancelEventHandler(ConfigureModulePage_BeforeNextPage);
        }

        /// <summary>
        /// The modules without an appliance this page is about.
        /// </summary>
        public List<PWModule> Modules
        {
            get
            {
                List<PWModule> list = new List<PWModule>();
                if (Data.TypeFilter >= 0)
                {
                    foreach (PWModule mod in PWModule.ListByType(Data.TypeFilter))
                        if (mod.Appliance == null)
                            list.Add(mod);
                }
                else if (Network != null)
                    list.AddRange(PWModule.AppliancelessListFromNetwork(Network));
                return list;
            }
        }

        private void ConfigureModulePage_OnShow(object sender, PageHandledEventArgs e)
        {
            if (!Visible)
                return;
            lvModules.Items.Clear();
            foreach (PWModule mod in Modules)
            {
                ListViewItem item = new ListViewItem(new string[] { mod.Name, mod.Name });
                item.Tag = mod;
                lvModules.Items.Add(item);
            }
        }

        private void ConfigureModulePage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            foreach (ListViewItem item in lvModules.Items)
            {
                PWModule mod = (PWModule)item.Tag;
                if (mod.Appliance != null)
                    continue;
                PWAppliance appl = PWAppliance.Get(0);
                appl.Name = item.Text;
                appl.Store();
                mod.AddAppliance(appl);
            }
        }
    }
}
