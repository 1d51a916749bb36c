/*
 * A top bar control for the main window. The constructor builds the designer controls, replaces
 * the designer images with branded ones, and uses settings to show a custom logo or a custom
 * title. Button presses are routed by each button's Tag either to window-state changes or to a
 * "Stop" value written through PWProcess. Double-clicking the bar switches the window between
 * maximized and normal. On load, the bar adds its two buttons to the tab order and shows the
 * application version.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Util;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Settings;
using ZenmeVio.Screens;
using Valnelix.Core;

namespace ZenmeVio.Controls
{
    public partial class TopToolBar : PWButtonBar
    {
        private System.Windows.Forms.PictureBox piLogo;
        private System.Windows.Forms.PictureBox pbCustomLogo;
        private PWImageControl btReports;
        private PWImageControl btSchedules;
        private PWCloseBar pwCloseBar1;

        public System.Windows.Forms.Label lbVersion;
        private System.Windows.Forms.Label lbReleaseStatus;
        private System.Windows.Forms.Label lbCustomTitle;

        public TopToolBar()
        {
            // InitializeComponent must run first. It creates the controls that the rest of the
            // constructor changes, and it sets the designer images that the next two lines
            // replace.
            InitializeComponent();

            BackgroundImage = Calberix.calberix_top_bar_80;

            this.piLogo.Image = Calberix.calberix_logo_energy;

            // Custom Logo!
            string logoFile = PWSettings.CustomLogo != null ? PWSettings.CustomLogo : "custom_logo.png";
            // A bare file name is first looked for relative to the current working directory. Only
            // if it is not found there is ApplicationPath prefixed by plain string joining, which
            // adds no separator, so "custom_logo.png" becomes ApplicationPath + "custom_logo.png".
            if ( !System.IO.File.Exists( logoFile ) )
            {
                logoFile = PWSettings.ApplicationPath + logoFile;
            }
            if ( System.IO.File.Exists( logoFile ) )
            {
                // Show and set custom logo
                this.pbCustomLogo.Image = Image.FromFile( logoFile );
                this.pbCustomLogo.Visible = true;
            }
            else
            {
                // Hide custom logo
                this.pbCustomLogo.Visible = false;
            }

            // Custom Application title
            if ( PWSettings.CustomTitle != null )
            {
                this.lbCustomTitle.Text = PWSettings.CustomTitle;
                this.lbCustomTitle.Visible = true;
                // A custom title takes the place of the custom logo, even when a logo file was
                // found and shown above.
                this.pbCustomLogo.Visible = false;
            }
            else
                this.lbCustomTitle.Visible = false;
        }

        private void TopToolBar_ButtonPressed( object sender, EventArgs e )
        {
            Control button = (Control)sender;
            // Buttons without a Tag are ignored. Tags not handled below, such as "reports" and
            // "schedules", fall through to default and do nothing in this handler.
            if ( button.Tag == null )
            {
                return;
            }

            Form form = base.FindForm();                

            switch ( button.Tag.ToString() )
            {
                case "close":
                    // Close does not close the form here. It writes a "Stop" value under this
                    // application's id through PWProcess.
                    PWProcess.SetRegisterValue( PWApplication.ApplicationId, "Stop", PWStop.ThisInstance );
                    break;
                case "minimize":
                    form.WindowState = FormWindowState.Minimized;
                    break;
                case "maximize":
                    Rectangle formRectangle = Screen.FromControl( form ).WorkingArea;
                    if ( !Screen.FromControl( form ).Primary )
                        formRectangle.X = 0;
                    form.WindowState = FormWindowState.Maximized;
                    break;
                case "normalize":
                    form.WindowState = FormWindowState.Normal;
                    break;
                default:
                    break;
            }
        }

        private void TopToolBar_DoubleClick( object sender, EventArgs e )
        {
            Form form = FindForm();
            // Switches between Maximized and Normal. A minimized window is left unchanged.
            switch ( form.WindowState )
            {
                case FormWindowState.Maximized:
                    form.WindowState = FormWindowState.Normal;
                    break;
                case FormWindowState.Normal:
                    form.WindowState = FormWindowState.Maximized;
                    break;
                case FormWindowState.Minimized:
                    break;
                default:
                    break;
            }
        }

        private void TopToolBar_Load( object sender, EventArgs e )
        {
            // Returns early in the designer, so settings and the tab order are not touched at
            // design time.
            if ( DesignMode )
            {
                return;
            }
            // Adds the two top buttons to the bar's tab order once the controls exist.
            base.GetTabOrder().AddToTabOrder( new Control[] { this.btReports, this.btSchedules } );
            this.lbVersion.Text = PWSettings.ApplicationVersion;       
        }
    }
}
