using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Valnelix.Images;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// This object is derived from <see cref="Control"/> and is used to display a skinned button on the form.
    /// </summary>
    [System.ComponentModel.DefaultEvent("Click")]
    public class PWImageControl : PWUserControl
    {
        #region Designer Code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the designer container; the derived bitmaps are not released here.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PWImageControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PWImageControl";
            this.Size = new System.Drawing.Size(100, 25);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.PWImageControl_Scroll);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PWImageControl_KeyPress);
            this.Resize += new System.EventHandler(this.PWImageControl_Resize);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        #region Text & Image Property implementation
        private string buttonText;
        private int textTop;
        private int textLeft;
        private TextImageRelation textimagerelation;
        private ImageLayout imageLayout;

        protected Image buttonImage;
        protected Image lowImage;
        protected Image statusImage;

        private int statusSize;
        private Point statusLocation;
        private int imageInflation;
        private int imageOffset;
        #endregion

        #region Private fields

        /// <summary>
        /// These rectangles are rebuilt only by PWImageControl_Resize. OnPaint and the mouse
        /// handlers read them as last computed.
        /// </summary>
        private Rectangle _imageRect, _inflatedImageRect, _shadowRect, _drawingRect, _titleRect, _statusRect;
        /// <summary>
        /// Bitmaps owned by this control, built from buttonImage (or lowImage) by Init and OnPaint.
        /// </summary>
        private Bitmap _lowImage;
        private Bitmap _disabledImage;
        private Bitmap _pressedImage;
        private bool _mouseOver, _mouseDown;

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the title that is being displayed on the button.
        /// </summary>
        [System.ComponentModel.Category("Text")]
        [System.ComponentModel.DefaultValue("title")]
        [System.ComponentModel.Description("The title displayed on the button")]
        public string Title
        {
            get { return buttonText; }
            set
            {
                buttonText = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This is the top offset in pixels from the buttons image from which the title is displayed. This could be a positive or negative value.
        /// </summary>
        [System.ComponentModel.DefaultValue(typeof(int), "-32")]
        [System.ComponentModel.Description("The y offset of the title")]
        [System.ComponentModel.Category("Text")]
        public int TextTop
        {
            get { return textTop; }
            set
            {
                textTop = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This is the left offset in pixels from the buttons image from which the title is displayed. This could be a positive or negative value.
        /// </summary>
        [System.ComponentModel.Category("Text")]
        [System.ComponentModel.DefaultValue(typeof(int), "0")]
        [System.ComponentModel.Description("The x offset of the title")]
        public int TextLeft
        {
            get { return textLeft; }
            set
            {
                textLeft = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This will set the pre-fixed position of the title in relation to the button image. The default is <see cref="TextImageRelation.Overlay"/>.
        /// </summary>
        [System.ComponentModel.Description("How the text is displayed in relation to the image")]
        [System.ComponentModel.Category("Text")]
        [System.ComponentModel.DefaultValue(typeof(int), "")]
        public TextImageRelation TextOnImage
        {
            get { return textimagerelation; }
            set
            {
                textimagerelation = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This will set the layout of the button image. The allowed values are <see cref="ImageLayout.Center"/>, <see cref="ImageLayout.Stretch"/> and <see cref="ImageLayout.Zoom"/>.
        /// </summary>
        [System.ComponentModel.Description("How the text is displayed in relation to the image")]
        [System.ComponentModel.DefaultValue(typeof(int), "")]
        [System.ComponentModel.Category("Image")]
        public ImageLayout ImageOnControl
        {
            get { return imageLayout; }
            set
            {
                imageLayout = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// The image to be displayed on the button when it is high lighted. This will override all other image properties.
        /// </summary>
        [System.ComponentModel.Category("Image")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.Description("The image displayed on the button when high lighted")]
        public Image Image
        {
            get { return buttonImage; }
            set
            {
                // Assigning the same instance keeps the derived bitmaps. A new image drops
                // _lowImage, so the next paint runs Init and rebuilds the low and pressed
                // versions.
                if (buttonImage == value) return;
                buttonImage = value;
                if (_lowImage != null)
                {
                    _lowImage.Dispose();
                    _lowImage = null;
                }
                if (_disabledImage != null)
                {
                    _disabledImage.Dispose();
                    _disabledImage = null;
                }
                this.Recalculate();
            }
        }

        /// <summary>
        /// The image to be displayed on the button when it is not high lighted.
        /// </summary>
        [System.ComponentModel.Category("Image")]
        [System.ComponentModel.Description("The image displayed on the button when not high lighted")]
        [System.ComponentModel.DefaultValue(null)]
        public Image LowImage
        {
            get { return lowImage; }
            set
            {
                if (lowImage == value) return;
                lowImage = value;
                if (_lowImage != null)
                {
                    _lowImage.Dispose();
                    _lowImage = null;
                }
                this.Recalculate();
            }
        }

        /// <summary>
        /// The image to be displayed as the status on the button.
        /// </summary>
        [System.ComponentModel.Category("Image")]
        [System.ComponentModel.DefaultValue(null)]
        [System.ComponentModel.Description("The status image displayed on the button")]
        public Image StatusImage
        {
            get { return statusImage; }
            set
            {
                statusImage = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This is the maximum width or height of the image to be displayed as the status of the button.
        /// </summary>
        [System.ComponentModel.Category("Image")]
        [System.ComponentModel.Description("The maximum for the display width or height of the status image")]
        [System.ComponentModel.DefaultValue(typeof(int), "30")]
        public int StatusSize
        {
            get { return statusSize; }
            set
            {
                statusSize = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// The default position for the status image is centered at the left of the control. This allows for other positions.
        /// A negative value for the Y coordinate will be calculated from the bottom of the control.
        /// To have the image stick out from the button beyond the maximum height or with, make sure that the button has a transparent back color.
        /// </summary>
        [System.ComponentModel.Description("the location of the status icon. Default is bottom left")]
        [System.ComponentModel.DefaultValue(typeof(Point), "0;0")]
        [System.ComponentModel.Category("Image")]
        public Point StatusLocation
        {
            get { return statusLocation; }
            set
            {
                statusLocation = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This is the relative amount of pixels that the rectangle inflate by when the mouse passes over it.
        /// Default this value is 2, which will result in both width and height inflated by 2. This value can be negative.
        /// </summary>
        [System.ComponentModel.Category("Image")]
        [System.ComponentModel.Description("The relative inflation of the image when a mouseover ocures")]
        [System.ComponentModel.DefaultValue(typeof(int), "2")]
        public int ImageInflation
        {
            get { return imageInflation; }
            set
            {
                imageInflation = value;
                this.Recalculate();
            }
        }

        /// <summary>
        /// This is the top offset in pixels from where the button image will be displayed. This could be a positive or negative value.
        /// </summary>
        [System.ComponentModel.Description("The top offset of the image")]
        [System.ComponentModel.Category("Image")]
        [System.ComponentModel.DefaultValue(typeof(int), "0")]
        public int ImageOffset
        {
            get { return imageOffset; }
            set
            {
                imageOffset = value;
                this.Recalculate();
            }
        }
        #endregion

        #region Public Constructor

        /// <summary>
        /// The default constructor for the <see cref="PWImageControl"/> control.
        /// </summary>
        public PWImageControl()
        {
            InitializeComponent();
            this.ForeColor = Color.Black;
            this.BackColor = Color.Transparent;
            this.MouseEnter += new EventHandler(this.OnMouseEnter);
            this.MouseLeave += new EventHandler(this.OnMouseLeave);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);

            // Focus decides whether OnPaint shows the pressed image and the focus frame, so
            // repaint at once on both changes.
            this.GotFocus += new EventHandler(this.PWImageControl_GotFocus);
            this.Leave += new EventHandler(PWImageControl_Leave);

            // Matches the designer default of 2 declared on ImageInflation.
            this.imageInflation = 2;
            this._mouseOver = false;
            this.AutoScroll = false;
        }
        private void PWImageControl_GotFocus(object sender, EventArgs e)
        {
            this.Refresh();
        }
        private void PWImageControl_Leave(object sender, EventArgs e)
        {
            this.Refresh();
        }
        /// <summary>
        /// Builds the low and pressed bitmaps once from buttonImage. Only 24-bit RGB and 32-bit
        /// ARGB images are processed. For any other format nothing is built, _lowImage stays null
        /// and every paint calls Init again.
        /// </summary>
        protected void Init()
        {
            if (buttonImage == null || _lowImage != null) return;
            if (buttonImage.PixelFormat != PixelFormat.Format24bppRgb && buttonImage.PixelFormat != PixelFormat.Format32bppArgb) return;
            // An explicit LowImage is copied as is. Otherwise the low image is derived from
            // buttonImage through SemiGrey_Filter.
            if (lowImage != null)
            {
                _lowImage = new Bitmap(lowImage);
            }
            else
            {
                _lowImage = new Bitmap(buttonImage);
                Valnelix.Images.Util.ProcessBitmap(ref _lowImage, new Valnelix.Images.Util.ByteFilter(Valnelix.Images.Util.SemiGrey_Filter));
            }

            // The pressed image is always derived from buttonImage, even when LowImage is set.
            _pressedImage = new Bitmap(buttonImage);
            Valnelix.Images.Util.ProcessBitmap(ref _pressedImage, new Valnelix.Images.Util.ByteFilter(Valnelix.Images.Util.HighLight_Filter));
            // Recalculate also invalidates, so the control paints once more after the images are
            // built.
            this.Recalculate();
        }
        /// <summary>
        /// Hover and press only matter when there is an image. Only _drawingRect (the hover
        /// rectangle plus one inflation margin) is repainted, so the title is not redrawn.
        /// </summary>
        protected void OnMouseEnter(object sender, EventArgs e)
        {
            if (buttonImage == null) return;
            _mouseOver = true;
            this.Invalidate(_drawingRect);
        }
        protected void OnMouseLeave(object sender, EventArgs e)
        {
            if (buttonImage == null) return;
            _mouseOver = false;
            // Leaving also ends a press, so dragging off the control does not leave it drawn
            // pressed.
            _mouseDown = false;
            this.Invalidate(_drawingRect);
        }
        protected void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (buttonImage == null) return;
            _mouseDown = true;
            this.Invalidate(_drawingRect);
        }
        protected void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (buttonImage == null) return;
            _mouseDown = false;
            this.Invalidate(_drawingRect);
        }
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            // Derived images are built lazily here rather than in the property setters.
            if (_lowImage == null) this.Init();
            // Any exception while drawing is swallowed, so a failing step silently leaves the rest
            // of this paint undrawn.
            try
            {
                Graphics graph = pe.Graphics;
                graph.SmoothingMode = SmoothingMode.AntiAlias;
                graph.InterpolationMode = InterpolationMode.HighQualityBicubic;

                #region Draw image
                if (buttonImage != null)
                {
                    // Pressed wins over hover. Focus shows the pressed image only when
                    // BubbleEvent.ShowFocus is set. Pressed and hover draw into the inflated
                    // rectangle, the resting states into the plain one.
                    if (_mouseDown || (this.Focused && BubbleEvent.ShowFocus))
                    {
                        graph.DrawImage(_pressedImage ?? buttonImage, _inflatedImageRect);
                    }
                    else if (_mouseOver)
                    {
                        graph.DrawImage(buttonImage, _inflatedImageRect);
                    }
                    else
                    {
                        Image image;
                        if (!this.Enabled)
                        {
                            // Made on the first disabled paint and reused afterwards.
                            if (_disabledImage == null)
                            {
                                _disabledImage = new Bitmap(buttonImage);
                                Valnelix.Images.Util.ProcessBitmap(ref _disabledImage, Valnelix.Images.Util.LightGrey_Filter);
                            }
                            image = _disabledImage;
                        }
                        else
                        {
                            image = _lowImage ?? buttonImage;
                        }
                        graph.DrawImage(image, _imageRect);
                    }
                }
                #endregion

                #region Draw Status
                if (statusImage != null)
                {
                    graph.DrawImage(statusImage, _statusRect);
                }
                #endregion

                #region Draw text
                if (buttonText != null && buttonText.Length > 0)
                {
                    Color textColor = this.Enabled ? ForeColor : Color.Gray;
                    SolidBrush brush = new SolidBrush(textColor);
                    // Without an image the title is centred. With one it starts at the left of
                    // _titleRect.
                    StringFormat format = new StringFormat()
                        {
                            LineAlignment = StringAlignment.Center,
                            Alignment = this.buttonImage == null ? StringAlignment.Center : StringAlignment.Near
                        };
                    // If the title is wider than _titleRect at the control font, fall back to
                    // SmallFont, then to RealySmallFont. Only the width is tested.
                    if (graph.MeasureString(buttonText, this.Font).Width > _titleRect.Width)
                    {
                        if (graph.MeasureString(buttonText, SmallFont).Width > _titleRect.Width)
                            graph.DrawString(buttonText, RealySmallFont, brush, _titleRect, format);
                        else
                            graph.DrawString(buttonText, SmallFont, brush, _titleRect, format);
                    }
                    else
                    {
                        graph.DrawString(buttonText, this.Font, brush, _titleRect, format);
                    }
                    // The focus frame sits 2 pixels inside _titleRect and is drawn only when there
                    // is a title.
                    if (Focused && BubbleEvent.ShowFocus)
                    {
                        Pen p = new Pen(brush);
                        Rectangle rect = new Rectangle(_titleRect.Location, _titleRect.Size);
                        rect.Inflate(-2, -2);
                        graph.DrawRectangle(p, rect);
                        p.Dispose();
                    }
                    brush.Dispose();
                }
                #endregion
            }
                #region Silently ignore exceptions
            catch (Exception)
            {
            }
            #endregion
        }
        /// <summary>
        /// Rebuilds the layout and repaints the whole control; every property setter calls this.
        /// The resize handler ignores its arguments, so null is passed.
        /// </summary>
        public void Recalculate()
        {
            this.PWImageControl_Resize(null, null);
            this.Invalidate();
        }
        private void PWImageControl_Resize(object sender, EventArgs e)
        {
            int w, h;
            Rectangle rect = this.ClientRectangle;
            w = rect.Width;
            h = this.ClientRectangle.Height;
            // The title runs from textLeft to the right edge: w = 100 and textLeft = 10 give a
            // title 90 wide starting at 10.
            int x = w - textLeft;
            // A negative textTop counts up from the bottom: h = 40 and textTop = -15 give y = 25
            // and a title 15 high.
            int y = textTop < 0 ? h + textTop : textTop;

            // Status width and height
            int sW = 0, sH = 0;

            int inflation = imageInflation;
            if (statusImage != null)
            {
                sW = statusImage.Width;
                sH = statusImage.Height;
                // With StatusSize > 0 the longer side is capped at StatusSize, keeping the aspect
                // ratio: 40x20 with StatusSize 30 becomes 30x15. Smaller images are not enlarged.
                // A StatusSize of 0 or less keeps the natural size.
                if (statusSize > 0)
                {
                    float ratio = (float)sW / (float)sH;
                    if (sW > sH)
                    {
                        sW = Math.Min(sW, statusSize);
                        sH = (int)(sW / ratio);
                    }
                    else
                    {
                        sH = Math.Min(sH, statusSize);
                        sW = (int)(sH * ratio);
                    }
                }

            }

            if (buttonImage == null) // No image, just text
            {
                // Status
                if (statusImage != null)
                {
                    // A StatusLocation of (0, 0) means the default position, so a status image
                    // cannot be placed explicitly at the origin. An explicit location is used as
                    // given.
                    if (statusLocation.X != 0 || statusLocation.Y != 0)
                    {
                        _statusRect = new Rectangle(statusLocation, new Size(sW, sH));
                    }
                    else
                    {
                        // Default placement without an image is the left edge, centred vertically.
                        _statusRect = new Rectangle(0,
                                                    (h - sH) / 2,
                                                    sW, sH);
                    }
                }
                //Title
                _titleRect = new Rectangle(textLeft, y,
                                           x,
                                           h - y);
                // Without an image the image rectangles keep their previous values.
                return;
            }
            int iW = buttonImage.Width;
            int iH = buttonImage.Height;

            // Rectangle for the image
            Rectangle r;
            // Inflation is added to the available size so the image centres on the area the hover
            // rectangle covers. For Center, w = 100, inflation 2 and an image 20 wide give x =
            // (102 - 20) / 2 = 41.
            switch (imageLayout)
            {
                case ImageLayout.Center:
                    r = new Rectangle((w + inflation - iW) / 2,
                                                imageOffset + (h + inflation - iH) / 2,
                                                iW,
                                                iH);
                    break;
                // Stretch fills the client area plus inflation. The height is reduced by the top
                // offset.
                case ImageLayout.Stretch:
                    r = new Rectangle(0,
                                      imageOffset,
                                      w + inflation,
                                      h + inflation - imageOffset);
                    break;
                // Every other layout, Zoom and None included, keeps the natural size. It is
                // centred horizontally, with the top at ImageOffset plus half the inflation.
                default:
                    r = new Rectangle((w + inflation - iW) / 2,
                                                imageOffset + inflation / 2,
                                                iW,
                                                iH);
                    break;
            }

            // From here iW and iH hold the laid-out size, which differs from the bitmap only for
            // Stretch.
            iH = r.Height;
            iW = r.Width;

            // Status
            if (statusImage != null)
            {
                if (statusLocation.X != 0 || statusLocation.Y != 0)
                {
                    _statusRect = new Rectangle(statusLocation, new Size(sW, sH));
                }
                else
                {
                    // Default placement with an image puts the status image's bottom-left corner
                    // on the image rectangle's bottom-left corner.
                    _statusRect = new Rectangle(r.Left,
                                                r.Top + iH - sH,
                                                sW, sH);
                }
            }


            switch (textimagerelation)
            {
                // Here a non-negative textTop is measured from the image bottom, while a negative
                // one keeps its bottom-of-control meaning. Other relations leave y as computed
                // from the control.
                case TextImageRelation.ImageAboveText:
                    y = (textTop < 0 ? y : r.Top + r.Height + textTop);
                    break;
                default:
                    break;
            }
            _titleRect = new Rectangle(textLeft, y, x, h - y);

            // The hover rectangle is never smaller than the resting one. With positive inflation,
            // a 20x20 image with inflation 2 is drawn 24x24 on hover. Negative inflation shrinks
            // the resting image instead and keeps r for hover.
            if (inflation >= 0)
            {
                _imageRect = r;
                _inflatedImageRect = _shadowRect = Rectangle.Inflate(_imageRect, inflation, inflation);
            }
            else
            {
                _imageRect = Rectangle.Inflate(r, inflation, inflation);
                _inflatedImageRect = _shadowRect = r;
                // From here inflation is the margin size, never negative.
                inflation = -inflation;
            }
            // The repaint area adds one more margin around the hover rectangle: 24x24 becomes
            // 28x28.
            _drawingRect = Rectangle.Inflate(_inflatedImageRect, inflation, inflation);
            // The shadow is the hover rectangle moved right and down by the margin, which keeps it
            // inside _drawingRect.
            _shadowRect.Offset(inflation, inflation);

        }
        #endregion

        #region Event Handlers

        private void PWImageControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Space and Enter act as a click. Marking the key handled stops further processing of
            // it.
            if (e.KeyChar == ' ' || e.KeyChar == '\r')
            {
                e.Handled = true;
                OnClick(e);
            }
        }

        private void PWImageControl_Scroll(object sender, ScrollEventArgs e)
        {
            Invalidate();
        }
        #endregion
    }
}
