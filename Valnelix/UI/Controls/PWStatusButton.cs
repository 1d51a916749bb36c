using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.UI;

namespace Valnelix.UI.Controls {
   public partial class PWStatusButton : PWImageControl {
      public enum ButtonStatus {
         None,
         Ok,
         Attention,
         Unknown,
         // The names the update wizard uses: nothing shown, in progress, failed.
         Idle = None,
         Blinking = Unknown,
         Error = Attention
      }
      private ButtonStatus status = ButtonStatus.None;
      /// <summary>
      /// Keyed by ButtonStatus names. It is filled by the first blink tick, or by the first Status
      /// set before it.
      /// </summary>
      private Hashtable imageList = new Hashtable();

      public PWStatusButton() {
         // This call is required by the Windows Form Designer.
         InitializeComponent();
      } // end constructor

      #region properties

      [Category("Image")]
      [Description("The initial status to display")]
      [DefaultValue(typeof(PWStatusButton.ButtonStatus), "None")]
      public ButtonStatus Status {
         get {
            return status;
         }
         set {
            // Blinking stops only on a real status change. Setting the same value keeps it
            // running.
            if(this.status != value) {
               tmBlink.Enabled = false;
            }
            this.status = value;
            if(imageList.Count == 0) {
               tmBlink_Tick(this, EventArgs.Empty);
            }
            if(imageList.ContainsKey(status.ToString())) {
               this.StatusImage = (Image)imageList[status.ToString()];
            } else {
               this.StatusImage = null;
            }
         }
      }

      [Category("Image")]
      [Description("Interval of status blinking in milisecondes or 0 if no blinking")]
      [DefaultValue(typeof(int), "0")]
      public int BlinkInterval {
         get {
            return tmBlink.Enabled ? this.tmBlink.Interval : 0;
         }
         set {
            // Zero disables the timer but leaves Interval unchanged; the getter gives 0 while the
            // timer is off.
            if(value == 0) {
               tmBlink.Enabled = false;
            } else {
               this.tmBlink.Interval = value;
               tmBlink.Enabled = true;
            }
         }
      }

      #endregion properties

      #region event handlers

      /// <summary>
      /// The icon set depends on height at the first tick: below 32 px, below 48 px, or larger.
      /// With the default height of 32, the 16 px set is used. Each tick then toggles the image off
      /// and on. None has no entry, so it shows nothing.
      /// </summary>
      private void tmBlink_Tick(object sender, EventArgs e) {
         if(imageList.Count == 0) {
            Size s = Size;
            if(s.Height < 32) {
               imageList.Add("Ok", Images.check_ok_10);
               imageList.Add("Attention", Images.check_error_10);
               imageList.Add("Unknown", Images.disabled_10);
            } else if(this.Size.Height < 48) {
               imageList.Add("Ok", Images.check_ok_16);
               imageList.Add("Attention", Images.check_error_16);
               imageList.Add("Unknown", Images.disabled_10);
            } else {
               imageList.Add("Ok", Images.check_ok_30);
               imageList.Add("Attention", Images.check_error_30);
               imageList.Add("Unknown", Images.check_unknown_30);
            }
            Status = status;
         }
         if(statusImage != null) {
            StatusImage = null;
         } else {
            Status = status;
         }
      }

      #endregion event handlers
   } // end class
} // end namespace
