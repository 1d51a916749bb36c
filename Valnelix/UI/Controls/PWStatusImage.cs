using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Picture box that shows one of three 10-pixel images for the Default, Custom or Error status.
    /// </summary>
    public class PWStatusImage : PictureBox
    {
        #region Designer Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The three images must be loaded before Status is assigned, because the Status setter
        /// copies one of them into Image.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.BackColor = System.Drawing.Color.Transparent;
            this.Margin = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(14, 14);
            this.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.TabIndex = 66;
            this.TabStop = false;
            // 
            // StatusImage
            //
            ImageList imglist = Valnelix.Images.Util.GetImageList(10);
            this.StatusDefaultImage = imglist.Images["circle_green_10"];
            this.StatusCustomImage = imglist.Images["circle_blue_10"];
            this.StatusErrorImage = imglist.Images["circle_red_10"];
            this.Status = StatusValues.Default;
        }
        #endregion

        #endregion

        private Image StatusDefaultImage;
        private Image StatusCustomImage;
        private Image StatusErrorImage;

        public enum StatusValues
        {
            Default,
            Custom,
            Error
        }

        private StatusValues _currentStatus;
        [System.ComponentModel.Category("Text")]
        [System.ComponentModel.DefaultValue(typeof(int), "")]
        [System.ComponentModel.Description("How the text is displayed in relation to the image")]
        public StatusValues Status
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                _currentStatus = value;
                switch (_currentStatus)
                {
                    case StatusValues.Custom:
                        this.Image = StatusCustomImage;
                        break;
                    case StatusValues.Default:
                        this.Image = StatusDefaultImage;
                        break;
                    // Any value other than Custom and Default, including undefined values cast to
                    // StatusValues, shows the error image.
                    default:
                        this.Image = StatusErrorImage;
                        break;
                }
                this.Refresh();
            }
        }

        public PWStatusImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// false means Custom; this never sets Error.
        /// </summary>
        public void SetToDefault(bool isdflt)
        {
            Status = isdflt ? StatusValues.Default : StatusValues.Custom;
        }

        /// <summary>
        /// Returns True when Custom otherwise False.
        /// </summary>
        public bool IsCustom
        {
            // Default and Error both read as false.
            get
            {
                return _currentStatus == StatusValues.Custom;
            }
        }
    }
}
