using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Valnelix.Images
{
    public class ResourceFrm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The single shared form. It is never cleared, so it must stay undisposed for as long as
        /// any caller uses its image lists.
        /// </summary>
        private static ResourceFrm instance;

        /// <summary>
        /// This container owns the four image lists, because each is constructed with it. Disposing
        /// the form disposes them too.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Key lookups are case-insensitive and return the first matching index when a key repeats.
        /// For example, "schedules.png" resolves to 10, never 103. Keys must match exactly, with or
        /// without ".png": "type_1" and "type_1.png" are different keys.
        /// </summary>
        public System.Windows.Forms.ImageList icons_48;
        /// <summary>
        /// The same image can carry a different key here than in icons_48. For example, this list
        /// has "type_1001.png" where icons_48 has "type_1001". This list also repeats "type_1009",
        /// "logo.png" and "group.png", and lookups by those keys reach only the first entry.
        /// </summary>
        public System.Windows.Forms.ImageList icons_t_48;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// This list holds six entries, keyed by file name with the "_10" suffix, such as
        /// "circle_green_10.png".
        /// </summary>
        public System.Windows.Forms.ImageList icons_10;
        /// <summary>
        /// This list holds only "schedule.png" (index 0) and "schedules.png" (index 1).
        /// </summary>
        public System.Windows.Forms.ImageList icons_state_16;

        /// <summary>
        /// Call this on the UI thread before first use of Resources. If Resources runs first, the
        /// instance already exists and this method does nothing, so the show-then-hide step is
        /// skipped.
        /// </summary>
        public static void Init()
        {
            // There is no locking here, so creation relies on a single calling thread, as Windows
            // Forms requires of forms anyway.
            if (instance == null)
            {
                instance = new ResourceFrm();
                // The state is set before Show so that the brief Show does not put a full-size
                // window on screen.
                instance.WindowState = FormWindowState.Minimized;
                // Show creates the window handle and raises Load.
                instance.Show();
                // Hide keeps the instance and its handle alive but invisible. Closing the form
                // instead would dispose it and leave a dead instance in the field.
                instance.Hide();
            }
        }

        public static ResourceFrm Resources
        {
            get
            {
                if (instance == null)
                {
                    // Created without Show, so no window handle exists until something requires
                    // one.
                    instance = new ResourceFrm();
                }
                return instance;
            }
        }

        public ResourceFrm()
        {
            // InitializeComponent reads every ImageStream and the form icon from this form's
            // resources. A missing entry throws here.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is null only if InitializeComponent never ran or failed
            // before creating it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceFrm));
            this.icons_48 = new System.Windows.Forms.ImageList(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.icons_t_48 = new System.Windows.Forms.ImageList(this.components);
            this.icons_10 = new System.Windows.Forms.ImageList(this.components);
            this.icons_state_16 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // icons_48
            // 
            this.icons_48.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_48.ImageStream")));
            this.icons_48.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_48.Images.SetKeyName(0, "type_0");
            this.icons_48.Images.SetKeyName(1, "type_1");
            this.icons_48.Images.SetKeyName(2, "type_2");
            this.icons_48.Images.SetKeyName(3, "type_3.png");
            this.icons_48.Images.SetKeyName(4, "module");
            this.icons_48.Images.SetKeyName(5, "switch.png");
            this.icons_48.Images.SetKeyName(6, "appliance");
            this.icons_48.Images.SetKeyName(7, "group");
            this.icons_48.Images.SetKeyName(8, "rooms");
            this.icons_48.Images.SetKeyName(9, "schedule");
            this.icons_48.Images.SetKeyName(10, "schedules.png");
            this.icons_48.Images.SetKeyName(11, "airconditioner.png");
            this.icons_48.Images.SetKeyName(12, "amplifier.png");
            this.icons_48.Images.SetKeyName(13, "projector.png");
            this.icons_48.Images.SetKeyName(14, "breadmaker.png");
            this.icons_48.Images.SetKeyName(15, "charger.png");
            this.icons_48.Images.SetKeyName(16, "coffee_maker.png");
            this.icons_48.Images.SetKeyName(17, "computer_desktop.png");
            this.icons_48.Images.SetKeyName(18, "cooler_water.png");
            this.icons_48.Images.SetKeyName(19, "deepfryer.png");
            this.icons_48.Images.SetKeyName(20, "dishwasher.png");
            this.icons_48.Images.SetKeyName(21, "dryer.png");
            this.icons_48.Images.SetKeyName(22, "dvd_player.png");
            this.icons_48.Images.SetKeyName(23, "electric_heater.png");
            this.icons_48.Images.SetKeyName(24, "electricfan.png");
            this.icons_48.Images.SetKeyName(25, "fax.png");
            this.icons_48.Images.SetKeyName(26, "foodprocessor.png");
            this.icons_48.Images.SetKeyName(27, "freezer.png");
            this.icons_48.Images.SetKeyName(28, "game_console.png");
            this.icons_48.Images.SetKeyName(29, "heater_central.png");
            this.icons_48.Images.SetKeyName(30, "heater_electric.png");
            this.icons_48.Images.SetKeyName(31, "hometheater.png");
            this.icons_48.Images.SetKeyName(32, "lamp.png");
            this.icons_48.Images.SetKeyName(33, "lighting.png");
            this.icons_48.Images.SetKeyName(34, "machine_vending.png");
            this.icons_48.Images.SetKeyName(35, "microwave.png");
            this.icons_48.Images.SetKeyName(36, "monitor.png");
            this.icons_48.Images.SetKeyName(37, "multifunctional.png");
            this.icons_48.Images.SetKeyName(38, "computer_notebook.png");
            this.icons_48.Images.SetKeyName(39, "oven.png");
            this.icons_48.Images.SetKeyName(40, "oven_microwave.png");
            this.icons_48.Images.SetKeyName(41, "player_disc.png");
            this.icons_48.Images.SetKeyName(42, "printer.png");
            this.icons_48.Images.SetKeyName(43, "pump_heater.png");
            this.icons_48.Images.SetKeyName(44, "radio.png");
            this.icons_48.Images.SetKeyName(45, "refrigerator.png");
            this.icons_48.Images.SetKeyName(46, "router.png");
            this.icons_48.Images.SetKeyName(47, "satelitedish.png");
            this.icons_48.Images.SetKeyName(48, "scanner.png");
            this.icons_48.Images.SetKeyName(49, "settop.png");
            this.icons_48.Images.SetKeyName(50, "solarpanel.png");
            this.icons_48.Images.SetKeyName(51, "speakers.png");
            this.icons_48.Images.SetKeyName(52, "tanningbed.png");
            this.icons_48.Images.SetKeyName(53, "telephone.png");
            this.icons_48.Images.SetKeyName(54, "toaster.png");
            this.icons_48.Images.SetKeyName(55, "turbine_wind.png");
            this.icons_48.Images.SetKeyName(56, "tv.png");
            this.icons_48.Images.SetKeyName(57, "vcr.png");
            this.icons_48.Images.SetKeyName(58, "washingmachine.png");
            this.icons_48.Images.SetKeyName(59, "water_bed.png");
            this.icons_48.Images.SetKeyName(60, "water_heater_vessel.png");
            this.icons_48.Images.SetKeyName(61, "watercooker.png");
            this.icons_48.Images.SetKeyName(62, "zz_misc.png");
            this.icons_48.Images.SetKeyName(63, "pwcentralwater.png");
            this.icons_48.Images.SetKeyName(64, "pwcentralgas.png");
            this.icons_48.Images.SetKeyName(65, "pwcentral.png");
            this.icons_48.Images.SetKeyName(66, "type_1002");
            this.icons_48.Images.SetKeyName(67, "type_1003");
            this.icons_48.Images.SetKeyName(68, "type_1001");
            this.icons_48.Images.SetKeyName(69, "report");
            this.icons_48.Images.SetKeyName(70, "floor.png");
            this.icons_48.Images.SetKeyName(71, "room.png");
            this.icons_48.Images.SetKeyName(72, "application.png");
            this.icons_48.Images.SetKeyName(73, "network.png");
            this.icons_48.Images.SetKeyName(74, "switching");
            this.icons_48.Images.SetKeyName(75, "type_5.png");
            this.icons_48.Images.SetKeyName(76, "type_6.png");
            this.icons_48.Images.SetKeyName(77, "submeter.png");
            this.icons_48.Images.SetKeyName(78, "type_1004");
            this.icons_48.Images.SetKeyName(79, "type_1005");
            this.icons_48.Images.SetKeyName(80, "meter_cupboard.png");
            this.icons_48.Images.SetKeyName(81, "type_100.png");
            this.icons_48.Images.SetKeyName(82, "stretch");
            this.icons_48.Images.SetKeyName(83, "logo_calberix.png");
            this.icons_48.Images.SetKeyName(84, "logo.png");
            this.icons_48.Images.SetKeyName(85, "type_-1.png");
            this.icons_48.Images.SetKeyName(86, "appliances.png");
            this.icons_48.Images.SetKeyName(87, "group.png");
            this.icons_48.Images.SetKeyName(88, "type_0900-11.png");
            this.icons_48.Images.SetKeyName(89, "type_0901-88.png");
            this.icons_48.Images.SetKeyName(90, "type_0900-93.png");
            this.icons_48.Images.SetKeyName(91, "type_0900-48.png");
            this.icons_48.Images.SetKeyName(92, "type_0900-79.png");
            this.icons_48.Images.SetKeyName(93, "type_0900-00.png");
            this.icons_48.Images.SetKeyName(94, "ethernet.png");
            this.icons_48.Images.SetKeyName(95, "trigger_type_100.png");
            this.icons_48.Images.SetKeyName(96, "trigger_type_5.png");
            this.icons_48.Images.SetKeyName(97, "trigger_type_6.png");
            this.icons_48.Images.SetKeyName(98, "trigger_type_3.png");
            this.icons_48.Images.SetKeyName(99, "jnz-umg103.png");
            this.icons_48.Images.SetKeyName(100, "jnz-rmu301.png");
            this.icons_48.Images.SetKeyName(101, "jnz-umg96rm.png");
            this.icons_48.Images.SetKeyName(102, "jnz-umg604.png");
            this.icons_48.Images.SetKeyName(103, "schedules.png");
            this.icons_48.Images.SetKeyName(104, "schedule_disabled.png");
            this.icons_48.Images.SetKeyName(105, "schedule.png");
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Valnelix.Images.Images.logotop50;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(255, 50);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // icons_t_48
            // 
            this.icons_t_48.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_t_48.ImageStream")));
            this.icons_t_48.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_t_48.Images.SetKeyName(0, "appliance");
            this.icons_t_48.Images.SetKeyName(1, "group.png");
            this.icons_t_48.Images.SetKeyName(2, "rooms.png");
            this.icons_t_48.Images.SetKeyName(3, "type_1");
            this.icons_t_48.Images.SetKeyName(4, "type_2");
            this.icons_t_48.Images.SetKeyName(5, "stick.png");
            this.icons_t_48.Images.SetKeyName(6, "type_0");
            this.icons_t_48.Images.SetKeyName(7, "circle+");
            this.icons_t_48.Images.SetKeyName(8, "circle");
            this.icons_t_48.Images.SetKeyName(9, "amplifier.png");
            this.icons_t_48.Images.SetKeyName(10, "airconditioner.png");
            this.icons_t_48.Images.SetKeyName(11, "charger.png");
            this.icons_t_48.Images.SetKeyName(12, "coffee_maker.png");
            this.icons_t_48.Images.SetKeyName(13, "computer_desktop.png");
            this.icons_t_48.Images.SetKeyName(14, "computer_notebook.png");
            this.icons_t_48.Images.SetKeyName(15, "cooler_water.png");
            this.icons_t_48.Images.SetKeyName(16, "deepfryer.png");
            this.icons_t_48.Images.SetKeyName(17, "dishwasher.png");
            this.icons_t_48.Images.SetKeyName(18, "dryer.png");
            this.icons_t_48.Images.SetKeyName(19, "electricfan.png");
            this.icons_t_48.Images.SetKeyName(20, "fax.png");
            this.icons_t_48.Images.SetKeyName(21, "foodprocessor.png");
            this.icons_t_48.Images.SetKeyName(22, "freezer.png");
            this.icons_t_48.Images.SetKeyName(23, "game_console.png");
            this.icons_t_48.Images.SetKeyName(24, "heater_central.png");
            this.icons_t_48.Images.SetKeyName(25, "heater_electric.png");
            this.icons_t_48.Images.SetKeyName(26, "hometheater.png");
            this.icons_t_48.Images.SetKeyName(27, "house.png");
            this.icons_t_48.Images.SetKeyName(28, "icon_floor.png");
            this.icons_t_48.Images.SetKeyName(29, "icon_group.png");
            this.icons_t_48.Images.SetKeyName(30, "icon_plug_minus.png");
            this.icons_t_48.Images.SetKeyName(31, "icon_plug_plus.png");
            this.icons_t_48.Images.SetKeyName(32, "lamp.png");
            this.icons_t_48.Images.SetKeyName(33, "lighting.png");
            this.icons_t_48.Images.SetKeyName(34, "machine_vending.png");
            this.icons_t_48.Images.SetKeyName(35, "monitor.png");
            this.icons_t_48.Images.SetKeyName(36, "multifunctional.png");
            this.icons_t_48.Images.SetKeyName(37, "oven.png");
            this.icons_t_48.Images.SetKeyName(38, "oven_microwave.png");
            this.icons_t_48.Images.SetKeyName(39, "player_disc.png");
            this.icons_t_48.Images.SetKeyName(40, "printer.png");
            this.icons_t_48.Images.SetKeyName(41, "projector.png");
            this.icons_t_48.Images.SetKeyName(42, "pump_heater.png");
            this.icons_t_48.Images.SetKeyName(43, "radio.png");
            this.icons_t_48.Images.SetKeyName(44, "refrigerator.png");
            this.icons_t_48.Images.SetKeyName(45, "router.png");
            this.icons_t_48.Images.SetKeyName(46, "satelitedish.png");
            this.icons_t_48.Images.SetKeyName(47, "scanner.png");
            this.icons_t_48.Images.SetKeyName(48, "settop.png");
            this.icons_t_48.Images.SetKeyName(49, "solarpanel.png");
            this.icons_t_48.Images.SetKeyName(50, "speakers.png");
            this.icons_t_48.Images.SetKeyName(51, "tanningbed.png");
            this.icons_t_48.Images.SetKeyName(52, "telephone.png");
            this.icons_t_48.Images.SetKeyName(53, "toaster.png");
            this.icons_t_48.Images.SetKeyName(54, "turbine_wind.png");
            this.icons_t_48.Images.SetKeyName(55, "tv.png");
            this.icons_t_48.Images.SetKeyName(56, "vcr.png");
            this.icons_t_48.Images.SetKeyName(57, "ventilation.png");
            this.icons_t_48.Images.SetKeyName(58, "washingmachine.png");
            this.icons_t_48.Images.SetKeyName(59, "water_bed.png");
            this.icons_t_48.Images.SetKeyName(60, "water_heater_vessel.png");
            this.icons_t_48.Images.SetKeyName(61, "water_heating_vessel.png");
            this.icons_t_48.Images.SetKeyName(62, "watercooker.png");
            this.icons_t_48.Images.SetKeyName(63, "zz_misc.png");
            this.icons_t_48.Images.SetKeyName(64, "logo.png");
            this.icons_t_48.Images.SetKeyName(65, "switch.png");
            this.icons_t_48.Images.SetKeyName(66, "type_3.png");
            this.icons_t_48.Images.SetKeyName(67, "pwcentralwater.png");
            this.icons_t_48.Images.SetKeyName(68, "pwcentralgas.png");
            this.icons_t_48.Images.SetKeyName(69, "pwcentral.png");
            this.icons_t_48.Images.SetKeyName(70, "type_1001.png");
            this.icons_t_48.Images.SetKeyName(71, "type_1003.png");
            this.icons_t_48.Images.SetKeyName(72, "type_1002.png");
            this.icons_t_48.Images.SetKeyName(73, "report");
            this.icons_t_48.Images.SetKeyName(74, "floor.png");
            this.icons_t_48.Images.SetKeyName(75, "room.png");
            this.icons_t_48.Images.SetKeyName(76, "application.png");
            this.icons_t_48.Images.SetKeyName(77, "network.png");
            this.icons_t_48.Images.SetKeyName(78, "switching");
            this.icons_t_48.Images.SetKeyName(79, "sense");
            this.icons_t_48.Images.SetKeyName(80, "scan");
            this.icons_t_48.Images.SetKeyName(81, "type_5.png");
            this.icons_t_48.Images.SetKeyName(82, "type_6.png");
            this.icons_t_48.Images.SetKeyName(83, "submeter.png");
            this.icons_t_48.Images.SetKeyName(84, "type_1004");
            this.icons_t_48.Images.SetKeyName(85, "type_1005");
            this.icons_t_48.Images.SetKeyName(86, "meter_cupboard.png");
            this.icons_t_48.Images.SetKeyName(87, "calberixzed.png");
            this.icons_t_48.Images.SetKeyName(88, "type_100.png");
            this.icons_t_48.Images.SetKeyName(89, "stretch");
            this.icons_t_48.Images.SetKeyName(90, "logo_calberix.png");
            this.icons_t_48.Images.SetKeyName(91, "logo.png");
            this.icons_t_48.Images.SetKeyName(92, "type_-1.png");
            this.icons_t_48.Images.SetKeyName(93, "group.png");
            this.icons_t_48.Images.SetKeyName(94, "appliances.png");
            this.icons_t_48.Images.SetKeyName(95, "type_0900-79.png");
            this.icons_t_48.Images.SetKeyName(96, "type_0900-00.png");
            this.icons_t_48.Images.SetKeyName(97, "type_0900-48.png");
            this.icons_t_48.Images.SetKeyName(98, "type_0900-93.png");
            this.icons_t_48.Images.SetKeyName(99, "type_0900-11.png");
            this.icons_t_48.Images.SetKeyName(100, "type_0901-88.png");
            this.icons_t_48.Images.SetKeyName(101, "ethernet.png");
            this.icons_t_48.Images.SetKeyName(102, "type_1009");
            this.icons_t_48.Images.SetKeyName(103, "schedules.png");
            this.icons_t_48.Images.SetKeyName(104, "schedule_disabled.png");
            this.icons_t_48.Images.SetKeyName(105, "type_1009");
            this.icons_t_48.Images.SetKeyName(106, "schedule.png");
            this.icons_t_48.Images.SetKeyName(107, "trigger_type_100.png");
            this.icons_t_48.Images.SetKeyName(108, "trigger_type_3.png");
            this.icons_t_48.Images.SetKeyName(109, "trigger_type_6.png");
            this.icons_t_48.Images.SetKeyName(110, "trigger_type_5.png");
            this.icons_t_48.Images.SetKeyName(111, "jnz-umg96rm.png");
            this.icons_t_48.Images.SetKeyName(112, "jnz-umg604.png");
            this.icons_t_48.Images.SetKeyName(113, "jnz-umg103.png");
            this.icons_t_48.Images.SetKeyName(114, "jnz-rmu301.png");
            // 
            // icons_10
            // 
            this.icons_10.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_10.ImageStream")));
            this.icons_10.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_10.Images.SetKeyName(0, "circle_blue_10.png");
            this.icons_10.Images.SetKeyName(1, "circle_green_10.png");
            this.icons_10.Images.SetKeyName(2, "circle_red_10.png");
            this.icons_10.Images.SetKeyName(3, "check_ok_10.png");
            this.icons_10.Images.SetKeyName(4, "check_error_10.png");
            this.icons_10.Images.SetKeyName(5, "slotje_10.png");
            // 
            // icons_state_16
            // 
            this.icons_state_16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons_state_16.ImageStream")));
            this.icons_state_16.TransparentColor = System.Drawing.Color.Transparent;
            this.icons_state_16.Images.SetKeyName(0, "schedule.png");
            this.icons_state_16.Images.SetKeyName(1, "schedules.png");
            // 
            // ResourceFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 53);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ResourceFrm";
            this.Text = "Resource";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }



    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Images
    {

        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// While this stays null, lookups use the current thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Images()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Without locking, two threads may each build a manager and the last assignment
                // wins. Both are equivalent, so lookups still succeed.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource name. Renaming the namespace
                    // or class without regenerating makes every property below throw
                    // MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valnelix.Images.Images", typeof(Images).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // The value is static, so setting it changes lookups for every thread, not just the
            // caller's.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap check_error_10
        {
            get
            {
                // GetObject returns null for an unknown name, and the cast below passes that null
                // to the caller.
                object obj = ResourceManager.GetObject("check_error_10", resourceCulture);
                // A resource stored under this name with a non-Bitmap type makes this cast throw
                // InvalidCastException.
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap check_error_16
        {
            get
            {
                object obj = ResourceManager.GetObject("check_error_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap check_ok_10
        {
            get
            {
                object obj = ResourceManager.GetObject("check_ok_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap check_ok_16
        {
            get
            {
                object obj = ResourceManager.GetObject("check_ok_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap disabled_10
        {
            get
            {
                object obj = ResourceManager.GetObject("disabled_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap disabled_16
        {
            get
            {
                object obj = ResourceManager.GetObject("disabled_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap lamp_off_10
        {
            get
            {
                object obj = ResourceManager.GetObject("lamp_off_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap lamp_off_16
        {
            get
            {
                object obj = ResourceManager.GetObject("lamp_off_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap lamp_on_10
        {
            get
            {
                object obj = ResourceManager.GetObject("lamp_on_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap lamp_on_16
        {
            get
            {
                object obj = ResourceManager.GetObject("lamp_on_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap logotop50
        {
            get
            {
                // The hidden form's picture box uses this image during InitializeComponent, so
                // this resource must exist before ResourceFrm can be constructed.
                object obj = ResourceManager.GetObject("logotop50", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap msg_icon_error
        {
            get
            {
                object obj = ResourceManager.GetObject("msg_icon_error", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap not_connected_10
        {
            get
            {
                object obj = ResourceManager.GetObject("not_connected_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap pendingsettings_16
        {
            get
            {
                object obj = ResourceManager.GetObject("pendingsettings_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap progress_filled
        {
            get
            {
                object obj = ResourceManager.GetObject("progress_filled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap removed_16
        {
            get
            {
                object obj = ResourceManager.GetObject("removed_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap removed_8
        {
            get
            {
                object obj = ResourceManager.GetObject("removed_8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap slotje_10
        {
            get
            {
                object obj = ResourceManager.GetObject("slotje_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap slotje_6
        {
            get
            {
                object obj = ResourceManager.GetObject("slotje_6", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap slotje_8
        {
            get
            {
                object obj = ResourceManager.GetObject("slotje_8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__10_off
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__10_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__10_on
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__10_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__16_off
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__16_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__16_on
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__16_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__20_off
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__20_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__20_on
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__20_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__32_off
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__32_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__32_on
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__32_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__8_off
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__8_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap spark__8_on
        {
            get
            {
                object obj = ResourceManager.GetObject("spark__8_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap status_offline_16
        {
            get
            {
                object obj = ResourceManager.GetObject("status_offline_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap status_unknown_10
        {
            get
            {
                object obj = ResourceManager.GetObject("status_unknown_10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap status_unknown_16
        {
            get
            {
                object obj = ResourceManager.GetObject("status_unknown_16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
