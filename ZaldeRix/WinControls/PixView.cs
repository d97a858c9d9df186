using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Security.Permissions;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

using AnnotationTransform = ZaldeRix.Annotation.AnnotationTransform;
using PixImage = ZaldeRix.PixImage;
using AnnotationHost = ZaldeRix.Annotation.AnnotationHost;
using AnnotationDocument = ZaldeRix.Annotation.AnnotationDocument;
using System.Diagnostics;


namespace ZaldeRix.WinControls
{
	/// <summary>
	/// The PixView control is used to view an image. It displays all the image formats supported by the ZaldeRix package.
	/// </summary>
	/// <seealso cref="PixImage"/>
	/// <example>
	/// The following code example opens BMP image using ZaldeRix and displays it using PixView control.
	/// <code>
	/// protected override void OnLoad(EventArgs e) 
	/// {
	///	    base.OnLoad(e);
	///	    
	///	    //	Load image and show it in the PixView control
	///		pixView.Image = ZaldeRix.PixImage.LoadBmp("c:\\work\\tech_op.bmp");
	/// }
	/// </code >
	/// </example>
	[ToolboxBitmap(typeof (PixView))]
	public class PixView : UserControl
	{
		private PixImage m_Image;
		private PixScaleMode m_ScaleMode;
        private PixPrintScaleMode m_PrintScaleMode;
        private bool m_CenterImage = false;
        private IDisposable m_AnnotationHost;
        private AnnotationMode m_AnnotationMode;
        private bool m_DisconnectAnnotations;
        private System.ComponentModel.IContainer components;
        internal static void InvokeInGuiThread(Control Window, Delegate routine, params object[] args)
        {
            // From another thread the call is marshalled with Invoke and blocks until the GUI
            // thread runs it.
            if (Window.InvokeRequired)
            {
                // NO STACK OVERFLOW BY INVOKE
                AsyncFlowControl ctx = ExecutionContext.SuppressFlow();
                try
                {
                    Window.Invoke(routine, args);
                }
                finally
                {
                    // Undo must run on the same thread that suppressed the flow, so it is kept in
                    // finally.
                    ctx.Undo();
                }
            }
            else
            {
                // This is already on the GUI thread, so the delegate is called directly with the
                // same arguments.
                routine.DynamicInvoke(args);
            }
        }

		private PixImageTransformer	m_ImageTransformer = new PixImageTransformer();

		// Printing support
		PrintDocument m_PrintDocument = new PrintDocument();
		PrintPreviewDialog m_PreviewDialog = new PrintPreviewDialog();
        private bool m_SkipAnnotationsChangedEvent;
        private bool m_SkipDocumentChangedEvent;
        private Scaling m_lastScale = new Scaling(1, 1, true);

        /// <summary>
        /// Initializes a new instance of the <b>PixView</b> class.
        /// </summary>
		public PixView()
		{
			this.InitializeComponent();

			// Any change to the transformer refreshes the view through UpdateView.
			m_ImageTransformer.Changed += new EventHandler(TransformerChanged);
			// Overscan follows BackColor, so areas outside the image match the control background.
			m_ImageTransformer.Overscan = this.BackColor;
			Smoothing = true;

			m_PreviewDialog.Document = m_PrintDocument;
   			m_PreviewDialog.UseAntiAlias = true;
            m_PreviewDialog.ShowIcon = false;
			m_PrintDocument.PrintPage += new PrintPageEventHandler(PrintDocumentPrintPage);
            SetStyle(ControlStyles.UserPaint     | 
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.DoubleBuffer |
                     ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Returns or sets a value that describes the two-dimensional shift of brightness level of the displayed image.
		/// </summary>
		/// <value>
		/// <i>BrightnessContrast</i> structure that represent shifts of Red, Green, and Blue components of the picture. Each component can be in the range from -255 to 255.
		/// </value>
		[Browsable(false)]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public BrightnessContrast Brightness
		{	
			get
			{
				return m_ImageTransformer.Brightness;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
                    PixViewTracer.Trace.Info("Set brightness to(R,G,B): {0},{1},{2}", value.Red, value.Green, value.Blue);
				m_ImageTransformer.Brightness = value;
				OnViewSettingsChanged();
			}
		}
		/// <summary>
		/// Returns or sets a value that describes the two-dimensional scaling of contrast level of the displayed image.
		/// </summary>
		/// <value>
		/// <i>BrightnessContrast</i> structure that represents scaling parameters of Red, Green, and Blue components of the picture. Each component can be in range from -1 to 1.
		/// </value>
		[Browsable(false)]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public BrightnessContrast Contrast
		{	
			get
			{
				return m_ImageTransformer.Contrast;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
                    PixViewTracer.Trace.Info("Set contrast to(R,G,B): {0},{1},{2}", value.Red, value.Green, value.Blue);
				m_ImageTransformer.Contrast = value ;
				OnViewSettingsChanged();
			}

		}

		/// <summary>
		/// Returns or sets a value indicating whether the image is displayed normally or with its colors inverted (as a negative image).
		/// </summary>
		/// <value>
		/// <b>True</b> - To display image in a negative, <b>false</b> - normally.
		/// </value>
		[Category("View"),
		Description("Returns or sets a value indicating whether the image is displayed normally or with its colors inverted (as a negative image).")]
		public bool Invert
		{	
			get
			{
				return m_ImageTransformer.Invert;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Set invert value to {0}", value);
				m_ImageTransformer.Invert = value;
				OnViewSettingsChanged();
			}

		}

		/// <summary>
		/// Specifies whether to display color images using dithered or solid colors.
		/// </summary>
		/// <value>
		///	<b>True</b> - to display color images using dithered, <b>false</b> - solid.
		/// </value>
		/// <remarks>
		/// This property is valid for 24-bit color and 2-, 3-, 4-, and 8-bit images ready for display at 8,4,3, and 2-bits per pixel, respectively.
		/// Dithered images are of lower quality then a solid images, but in some cases, they are brighter, which can be necessary.
		/// </remarks>
		[Category("View"),
		Description("Specifies whether to display color images using dithered or solid colors.")]
		public bool Dither
		{	
			get
			{
				return m_ImageTransformer.Dither;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Dither sets to {0}", value);
				m_ImageTransformer.Dither = value;
				OnViewSettingsChanged();
			}

		}
        
		/// <summary>
		/// Returns or sets a value describing thresholding algorithms that can be applied to bitonal color images.
		/// </summary>
		/// <value>
		/// PixThreshold structure that represent shifts of Red, Green, and Blue color components of the color image and the algorithm that converts color image to bitonal.
		/// </value>
		[Browsable(false)]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public PixThreshold Threshold
		{	
			get
			{
				return m_ImageTransformer.Threshold;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Threshold sets to {0}, {1}", value.Mode, value.Algorithm);
				m_ImageTransformer.Threshold = value;
				OnViewSettingsChanged();
			}

		}

		/// <summary>
		/// Returns or sets a value indicating the orientation of an image.
		/// </summary>
		/// <value>
		/// One of the <see cref="PixOrientation"/> values. 
		/// </value>
		/// <remarks>
		/// Most of the image formats, such as TIFF, contain information about the image orientation. This information is used by the ZaldeRix library to orientate the image properly while it is loaded. However, sometimes this information can be absent, which results in the incorrect orientation of an image. This property supplies this information for images that do not have it.
		/// </remarks>
		[Category("View"),
		Description("Returns or sets a value indicating the orientation of an image.")]
		public PixOrientation Orientation
		{	
			get
			{
				return m_ImageTransformer.Orientation;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Orientation sets to {0}", value);
				m_ImageTransformer.Orientation = value;
				OnViewSettingsChanged();
			}
		}

		/// <summary>
		/// Returns or sets a value indicating the whether the zoom level is smoothed.
		/// </summary>
		/// <value>
		/// True if the zoom level is smoothed, false if not.
		/// </value>
		/// <remarks>
		/// When this property is True, binary images are smoothed to gray. The smoothed zoomed-out view of a 24-bit color image and 2-, 3-, 4-, and 8-bit gray images is improved. When <b>Smoothing</b> is True, the average of several pixels is used to smooth and improve the average density of the area of the discarded pixels.
		/// </remarks>
		[Category("View"),
		Description("When SmoothZooming is set to True, binary images are scaled to gray and the zoomed out view of 24-bit color and 2-, 3-, 4-, and 8-bit gray images is improved. For 24-bit color and 2-, 3-, 4-, and 8-bit gray images, the average of several pixels is used to smooth and improve the average density of the area of the discarded pixels.")]
		public bool Smoothing
		{	
			get
			{
				return m_ImageTransformer.Scale.Smoothing;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Smoothing sets to {0}", value);
				// Scaling is a struct returned by value, so it is changed and written back.
				// Nothing is raised when the value does not change.
				Scaling scaling = m_ImageTransformer.Scale;
				if ( scaling.Smoothing != value )
				{
					scaling.Smoothing = value;
					m_ImageTransformer.Scale = scaling;
					OnViewSettingsChanged();
				}
			}
		}


		/// <summary>
		/// Returns or sets a value representing an image to be displayed by the control.
		/// </summary>
		/// <value>
		/// A <see cref="PixImage"/> that represents a displayed image. If the control doesn't display the image, then this value is null.
		/// </value>
		[Browsable(false)]
		public PixImage Image
		{
			get
			{
				return m_Image;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
                    PixViewTracer.Trace.Info("Set new PixImage object");
                if (value != null)
                {
                    //  if image size equal zero
                    if (value.Width == 0 || value.Height == 0)
                        throw new ZaldeRix.PixCore.PixException(Properties.Resources.InvalidImageSize);
                }
                else if (value != m_Image && m_AnnotationHost != null)
                {
                    AnnotationHost ah = (AnnotationHost) m_AnnotationHost;
                    ah.HostMode = AnnotationHost.HostModeType.Selection;
                    ah.ItemToCreate = null;
                }
				// Subscribe for the new image events, and unsubscribe for old ones
				if ( m_Image != null )
				{
					m_Image.Changed -= new EventHandler<PixImageChangeEventArgs>(ImageChanged);
					m_Image.AnnotationsChanged -= new EventHandler<PixImageChangeEventArgs>(PixImage_AnnotationsChanged);
				}
				m_Image = value;
				if ( m_Image != null )
				{
					m_Image.Changed += new EventHandler<PixImageChangeEventArgs>(ImageChanged);
					m_Image.AnnotationsChanged += new EventHandler<PixImageChangeEventArgs>(PixImage_AnnotationsChanged);
				}
                // With no image, the host document is detached unless it was swapped in from
                // outside.
                if (m_Image == null && !m_DisconnectAnnotations && m_AnnotationHost != null &&
                    ((AnnotationHost) m_AnnotationHost).Document != null)
                {
                    ((AnnotationHost)m_AnnotationHost).Document = null;
                }
                // The host is set up before UpdateView, because UpdateView sizes the host for the
                // new image.
                AnnotationHostChanged(true);
				// Update view
				UpdateView();
			}
		}
		
		void ImageChanged(object sender, PixImageChangeEventArgs e)
		{
            // To invode: for multithreaded applications: 
            // viewer updates ONLY in a GUI thread.
            if (base.InvokeRequired)
            {
                EventHandler<PixImageChangeEventArgs> handler = new EventHandler<PixImageChangeEventArgs>(ImageChanged);
                InvokeInGuiThread(this,handler, new object[] { sender, e });
                return;
            }
			// Update view
			UpdateView();
		}
		/// <summary>
		/// Returns or sets a value describing the scaling of an image along the <i>X</i> and <i>Y</i> axes. 
		/// </summary>
		/// <value>
		/// <i>Scaling</i> structure represents a ratio of the screen resolution to the image resolution by the <i>X</i> and <i>Y</i> axes.
		/// </value>
		/// <example>
		/// The following code example shows a button event handler that zooms the displayed image by the <i>X</i> axis two times. 
		///	<code>
		///	private void ZoomButton_Click(object sender, System.EventArgs e)
		///	{
		///		// display image, zoomed by the Y axis four times. 
		///		Scaling Scale = new Scaling();
		///		Scale.YScale = 4;
		///		PixView.Scale = Scale;
		///	}
		///	</code>
		/// </example>
		[Browsable(false)]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public Scaling Scale
		{
			get
			{
				return m_ImageTransformer.Scale;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
                {
                    PixViewTracer.Trace.Info("XScale sets to {0}", value.XScale.ToString());
                    PixViewTracer.Trace.Info("YScale sets to {0}", value.YScale.ToString());
                }
				// A zero axis is rejected, because the image size and the client-to-page mapping
				// divide by the scale.
				if ( value.XScale == 0 || value.YScale == 0 )
				{
					throw new ZaldeRix.PixCore.PixException(Properties.Resources.InvalidScale);
				}
				// Any explicit scale takes the view out of the fit modes, so later resizes do not
				// change the zoom.
				m_ScaleMode = PixScaleMode.ByScale;
				m_ImageTransformer.Scale = value;
				OnViewSettingsChanged();
			}
		}

		/// <summary>
		/// Returns or sets zoom value from the predefined in @ref PixScaleMode set.
		/// </summary>
		/// <value>
		/// <see cref="PixScaleMode"/> enum contains possible PixView zoom modes.
		/// </value>
		[Category("View"),
		Description("Returns or sets the zoom value from the predefined in @ref PixScaleMode set.")]
		public PixScaleMode ScaleMode
		{
			get
			{
				return m_ScaleMode;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Set scale mode to {0}", value);
				this.ZoomTo(value);
				// This is assigned after ZoomTo, because ZoomTo goes through the Scale setter,
				// which sets m_ScaleMode to ByScale.
				m_ScaleMode = value;
				OnViewSettingsChanged();
			}
		}

		/// <summary>
		/// Gets the rectangle in client coords where the image is.
		/// </summary>
		/// <value>
		/// Rectangle structure that defines the <i>X</i> and <i>Y</i> coordinates of control corner of the displayed image and its width and height.
		/// </value>
		[Browsable(false)]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public Rectangle ImageZone
		{
			get
			{
				// if image is null, return empty rectangle
				if ( m_Image == null )
				{
					return Rectangle.Empty;
				}
				// get image location
				Point locImage = PixImage.TransformImage2Client(m_Image, new Point(0,0), m_ImageTransformer);
				Point szImage = PixImage.TransformImage2Client(m_Image, new Point(m_Image.Width, m_Image.Height), m_ImageTransformer);
				return CreateRectFromPoints(ref locImage, ref szImage);
			}
		}

		/// <summary>
		/// Set scale mode for printing.
		/// </summary>
		/// <value>
		/// One of the <see cref="PixPrintScaleMode"/> values. 
		/// </value>
		[Category("Print"),
		Description("Set scale mode for printing.")]
		public PixPrintScaleMode PrintScaleMode
		{
			get
			{
				return m_PrintScaleMode;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Print scale mode sets to {0}", value);
				m_PrintScaleMode = value;
			}
		}


		/// <summary>
		/// Returns or sets whether the printer should center image vertically and horizontally on page.
		/// </summary>
		/// <value>
		/// True if the printer should center image on page, otherwise False.
		/// </value>
		[Category("Print"),
		Description("If this property set to true image will be placed in the center of page on printing.")]
		public bool PrintCenterImage
		{
			get
			{
				return m_CenterImage;
			}
			set
			{
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Print center image value sets to {0}", value);
				m_CenterImage = value;
			}
		}

		/// <summary>
		/// Returns or sets which printer is used as a default printer by PixView.
		/// </summary>
		/// <value>
		/// <see cref="PrinterSettings"/> class instance containing execution information about the printer.
		/// </value>
		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public PrinterSettings PrinterSettings
		{
			get
			{
				return m_PrintDocument.PrinterSettings;
			}
			set
			{
				m_PrintDocument.PrinterSettings = value;
			}
		}

		/// <summary>
		/// Returns or sets the global PageSettings object for this PixView.
		/// </summary>
		/// <value>
		/// <see cref="PageSettings"/> class instance containing execution information about the print page.
		/// </value>
		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public PageSettings PrintPageSettings
		{
			get
			{
				return m_PrintDocument.DefaultPageSettings;
			}
			set
			{
				m_PrintDocument.DefaultPageSettings = value;
			}
		}
		
        /// <summary>
        /// Returns the instance of the AnnotationHost object that is in use in the PixView.
        /// </summary>
        /// <value>
        /// AnnotationHost object instance. If annotation mode is <i>ZaldeRix.WinControls.AnnotationMode.None</i> then
        /// method returns the null value.
        /// </value>
        public AnnotationHost AnnotationHost
        {
            get { return m_AnnotationHost == null? null : (AnnotationHost)m_AnnotationHost; }
        }

        /// <summary>
        /// Returns or sets the AnnotationMode value that defines current PixView annotation mode.
        /// </summary>
        /// <value>
        /// One of the <see cref="ZaldeRix.WinControls.AnnotationMode"/> enum fields specifying the
        /// annotation mode on the PixView control.
        /// </value>
        public AnnotationMode AnnotationMode
        {
            get
            {
                return m_AnnotationMode;
            }
            set
            {
                if (m_AnnotationMode == value)
                    return;
                m_AnnotationMode = value;
                AnnotationHostChanged(false);
                AdjustAnnotationHost();
                OnAnnotationModeChanged();
            }
        }

        #region Control overrides
		/// <summary>
		/// Raises the <see cref="Control.Paint"/> event.
		/// </summary>
		/// <param name="e"><see cref="PaintEventArgs"/> that contains event data. </param>
		protected override void OnPaint(PaintEventArgs e)
		{
			if ( m_Image != null )
			{
				Rectangle impageRectInPage = new Rectangle(0,0, m_Image.Width, m_Image.Height);
				Rectangle imageRectInClient = PageToClient(impageRectInPage);
				// resolve Pan problem
				imageRectInClient.Location = new Point(-HorizontalScroll.Value, -VerticalScroll.Value);
				m_Image.Draw(e.Graphics, imageRectInClient, e.ClipRectangle, m_ImageTransformer);
			}
            if (m_AnnotationHost != null && m_AnnotationMode == AnnotationMode.PaintOnly)
            {
                AnnotationHost ah   = (AnnotationHost)m_AnnotationHost;
                // Painting is clipped to the host's size, so annotations are drawn only within the
                // area the host covers.
                e.Graphics.Clip     = new Region(new Rectangle() { Size = ah.Size });
                ah.PaintOnGraphics(e.Graphics, e.ClipRectangle);                  
            }
			base.OnPaint (e);
		}

		/// <summary>
		/// Raises the <see cref="Control.Scroll"/> event.
		/// </summary>
		/// <param name="se"><see cref="ScrollEventArgs"/> that contains event data. </param>
		protected override void OnScroll(ScrollEventArgs se)
		{
			this.AdjustPanWindowRect();
			base.OnScroll (se);
		}

		/// <summary>
		/// Raises the <see cref="Control.Resize"/> event.
		/// </summary>
		/// <param name="e"><see cref="EventArgs"/> that contains event data. </param>
		protected override void OnResize(EventArgs e)
		{
			// A zero-size client area happens when the control is minimised. Updating then would
			// compute fit zooms of zero.
			if ( ClientRectangle.Width != 0 && ClientRectangle.Height != 0 )
			{
				// Update image
				UpdateView();
			}
			base.OnResize (e);
		}
		/// <summary>
		/// Raises the BackColorChanged event.
		/// </summary>
		/// <param name="e"> An EventArgs that contains the event data.</param>
		protected override void OnBackColorChanged(EventArgs e)
		{
            if (PixViewTracer.Trace.Enabled())
			    PixViewTracer.Trace.Info("Back color property changes to {0}", BackColor);
			m_ImageTransformer.Overscan = this.BackColor;
			base.OnBackColorChanged (e);
		}

		/// <summary>
		/// Returns the currently scrolled control position.
		/// </summary>
		/// <param name="activeControl"> child control that currently has the input focus</param>
		/// <remarks>
		/// Overriden to prevent auto scroll to the focus-receiving control.
		/// </remarks>
		/// <returns>
		/// A <see cref="Point"/> that represents the current auto scroll position.
		/// </returns>
		protected override Point ScrollToControl ( Control activeControl)
		{
			// Returning the current position stops the control from scrolling to a focused child
			// such as the annotation host.
			return AutoScrollPosition;
		}
		#endregion

		#region Methods

        /// <summary>
        /// Creates a PixImageTransformer object based on the current values of the image transform parameters.
        /// </summary>
        /// <returns>
        /// A PixImageTransformer object that represents a current image transformer.
        /// </returns>
		public PixImageTransformer ExportTransformer()
		{
			// The caller gets a copy, so editing it does not change this view until it is passed
			// to ImportTransformer.
			return m_ImageTransformer.Clone();
		}

        /// <summary>
        /// Assigns specified transformer to the image.
        /// </summary>
        /// <param name="transformer"> <see cref="T:ZaldeRix.PixImaging.PixImageTransformer"/> to be assigned to the current image.</param>
        /// <exception cref=" T:System.ArgumentNullException">
        /// The exception that is thrown when a parameter is a null reference (Nothing in Visual Basic) and the method does not accept it.
        /// </exception>
		public void ImportTransformer(PixImageTransformer transformer)
		{
			if ( transformer == null )
				throw new ArgumentNullException("transformer");
			// import settings
			m_ImageTransformer.Changed -= new EventHandler(TransformerChanged);
			m_ImageTransformer = transformer.Clone();
			m_ImageTransformer.Changed += new EventHandler(TransformerChanged);
			UpdateView();
			OnViewSettingsChanged();
		}
        /// <summary>
        /// This event fires after any changes of the controls display settings.
        /// </summary>
        public event EventHandler ViewSettingsChanged;
        /// <summary>
        /// Raises the <see cref="ViewSettingsChanged"/> event.
        /// </summary>
        protected void OnViewSettingsChanged()
        {
            if ( ViewSettingsChanged != null )
            {
                ViewSettingsChanged(this, EventArgs.Empty);
            }
        }

        private void RemoveAnnotationHost()
        {
            if (m_AnnotationHost != null)
            {
                AnnotationHost ah = (AnnotationHost)m_AnnotationHost;
                Controls.Remove(ah);
                ah.HostModeChanged -= new EventHandler<EventArgs>(AnnotationHost_HostModeChanged);
                ah.DocumentChanged -= new EventHandler<EventArgs>(AnnotationHost_DocumentChanged);
                ah.LocationChanged -= new EventHandler(AnnotationHost_LocationChanged);
                m_AnnotationHost.Dispose();
                m_AnnotationHost = null;
                UpdateView();
            }
        }

        private void AnnotationHostChanged(bool isImageChanged)
        {
            bool canShowHostedOnly = false;
            // Remove annotation host if mode is None
            if (AnnotationMode == AnnotationMode.None)
            {
                RemoveAnnotationHost();
            }
            // Create annotation host, if it is neded.
            else if (m_AnnotationHost == null)
            {
                // This is true only in the call that creates the host. In a non-edit mode the new
                // host is shown once, and later calls hide it.
                canShowHostedOnly       = true; // In this mode only host must be shown
                m_AnnotationHost        = new AnnotationHost();
                AnnotationHost ah       = (AnnotationHost)m_AnnotationHost;
                ah.HostModeChanged      += AnnotationHost_HostModeChanged;
                ah.DocumentChanged      += AnnotationHost_DocumentChanged;
                ah.LocationChanged      += AnnotationHost_LocationChanged;
                Controls.Add(ah);
                ah.Location             = new Point(0,0);
                ah.Size                 = this.Size;
            }

            // Once disconnected, the host keeps a document assigned from outside, and the image's
            // annotations are no longer pushed into it.
            if (!m_DisconnectAnnotations && AnnotationMode != AnnotationMode.None && m_Image != null)
            {
                // Create new annotation document, if it is needed.
                if (m_Image.Annotations == null && AnnotationMode.Edit == AnnotationMode)
                {
                    // The flag keeps PixImage_AnnotationsChanged from re-entering this method
                    // while the document is attached here.
                    m_SkipAnnotationsChangedEvent = true;
                    m_Image.Annotations = new AnnotationDocument();
                    m_SkipAnnotationsChangedEvent = false;
                }
                // Assign annotation document to annotation host
                if (m_Image.Annotations != null)
                {
                    // The document is only re-attached when the image changed or the host has
                    // none, so a mode switch keeps the current document.
                    if (isImageChanged || ((AnnotationHost)m_AnnotationHost).Document == null)
                    {
                        // The flag keeps AnnotationHost_DocumentChanged from treating this
                        // assignment as a user swap, which would set m_DisconnectAnnotations.
                        m_SkipDocumentChangedEvent = true;
                        AnnotationHost ah = (AnnotationHost)m_AnnotationHost;
                        // Setup host
                        ah.Document = m_Image.Annotations;
                        m_SkipDocumentChangedEvent = false;
                        // The referenced size and DPI are set before AdjustForImage, so the
                        // document is scaled from the image's own pixel size and resolution.
                        ah.Document. ReferencedImageSize = new Size(m_Image.Width, m_Image.Height);
                        ah.Document.ReferencedDpi = new PointF((float) m_Image.XResolution, (float) m_Image.YResolution);
                        // Scale document
                        try
                        {
                            ah.Document.AdjustForImage(new PointF((float) m_Image.XResolution, (float) m_Image.YResolution),
                                                       new Size(m_Image.Width, m_Image.Height));
                        }
                        catch (PixNotSupportedTagException)
                        {
                            // Unsupported tags are ignored.
                        }
                    }
                }
            }

            // Setup host mode
            if (m_AnnotationHost != null)
            {
                AnnotationHost ah = (AnnotationHost)m_AnnotationHost;
                if (AnnotationMode.Edit == AnnotationMode)
                {
                    // A host already in Create mode keeps it when edit is re-applied. Any other
                    // mode returns to Selection.
                    if (ah.HostMode != AnnotationHost.HostModeType.Create)
                    {
                        ah.HostMode = AnnotationHost.HostModeType.Selection;
                    }
                    ah.Visible = true;
                    ah.Enabled = true;
                }
                else
                {
                    // Outside Edit mode, the host never takes input and its selection is dropped.
                    // PaintOnly drawing is done by OnPaint through PaintOnGraphics.
                    ah.Visible = canShowHostedOnly;
                    ah.Enabled = false;
                    ah.DropSelection(); 
                    ah.HostMode = AnnotationHost.HostModeType.Selection;
                }
            }
        }

        private void AdjustAnnotationHost()
        {
            Size szAutoScroll = AutoScrollMinSize;
            AdjustAnnotationHost(szAutoScroll);
        }

        private void AdjustAnnotationHost(Size autoScrollMinSize)
        {
            if (m_AnnotationHost != null)
            {
                AnnotationHost ah = (AnnotationHost) m_AnnotationHost;
                Point autoScrollPosition = AutoScrollPosition;
                if (m_Image != null)
                {
                    ah.DrawingTransform = new AnnotationTransform(Orientation, new PointF((float) Scale.XScale, (float) Scale.YScale), new PointF(autoScrollPosition.X, autoScrollPosition.Y),
                                                                  new SizeF(m_Image.Width, m_Image.Height));
                }
                // AutoScrollPosition is zero or negative, so adding it gives the visible remainder
                // of the scrolled image. For example, 1000 wide scrolled by -300 leaves 700.
                Size szHostSize = autoScrollMinSize;
                szHostSize.Width += autoScrollPosition.X;
                szHostSize.Height += autoScrollPosition.Y;
                Point hostLocation = new Point(0, 0);
                // If the scroll offset exceeds the content size, the host is moved to the offset
                // and keeps the full content size.
                if (szHostSize.Width < 0 || szHostSize.Height < 0)
                {
                    hostLocation = autoScrollPosition;
                    szHostSize = autoScrollMinSize;
                }
                // The host is never larger than the control. Annotations outside the view are
                // drawn through DrawingTransform, which carries the scroll offset.
                if (szHostSize.Width > Width)
                {
                    szHostSize.Width = Width;
                }
                if (szHostSize.Height > Height)
                {
                    szHostSize.Height = Height;
                }
                ah.Size = szHostSize;
                ah.Location = hostLocation;
            }
        }

        private void AnnotationHost_HostModeChanged(object sender, EventArgs e)
        {
            if (m_AnnotationHost != null && m_AnnotationMode != AnnotationMode.Edit)
            {
                AnnotationHost.HostModeType mode = ( (AnnotationHost) m_AnnotationHost).HostMode;
                switch (mode)
                {
                    case AnnotationHost.HostModeType.Selection:
                    case AnnotationHost.HostModeType.Create:
                        // A host entering Selection or Create while not in Edit switches the
                        // control to Edit. The field is set directly, not through the property, so
                        // the AdjustAnnotationHost call in that setter is skipped.
                        m_AnnotationMode    = AnnotationMode.Edit;
                        AnnotationHostChanged(false);
                        OnAnnotationModeChanged();
                        break;
                    default:
                        break; 
                }
            }
        }

        private void AnnotationHost_DocumentChanged(object sender, EventArgs e)
        {
            if (m_SkipDocumentChangedEvent)
                return;
            if (m_AnnotationHost != null && m_Image != null)
            {
                // A document different from the image's annotations means one was assigned from
                // outside. From then on the image's annotation events are ignored.
                if (((AnnotationHost) m_AnnotationHost).Document != m_Image.Annotations)
                {
                    m_DisconnectAnnotations = true;
                }
                AnnotationHostChanged(false);
            }
        }

        private void AnnotationHost_LocationChanged(object sender, EventArgs e)
        {
            if (m_AnnotationHost != null)
            {
                AnnotationHost ah = (AnnotationHost)m_AnnotationHost;
                // This is only re-adjusted when the host has moved off the origin. That guard
                // keeps the Location set inside AdjustAnnotationHost from recursing when it is
                // already (0,0).
                if (ah.Location.X != 0 || ah.Location.Y != 0)
                {
                    AdjustAnnotationHost();
                }
            }
        }

        private void PixImage_AnnotationsChanged(object sender, PixImageChangeEventArgs e)
        {
            // Annotation changes are ignored once the host document is disconnected, or while this
            // control is assigning the image's annotations itself.
            if (m_DisconnectAnnotations || m_SkipAnnotationsChangedEvent)
                return;
            AnnotationHostChanged(true);
            AdjustAnnotationHost();
            if (m_AnnotationMode == AnnotationMode.PaintOnly)
            {
                Invalidate();
            }
        }

        public event EventHandler AnnotationModeChanged;

        protected void OnAnnotationModeChanged()
        {
            if (AnnotationModeChanged != null)
                AnnotationModeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies current displayed image to clipboard starting from specified corner with specified dimensions.
        /// </summary>
        /// <param name="rc">
        /// Rectangle structure that defines the <i>X</i> and <i>Y</i> coordinates of control corner of an image to be copied and its width and height.
        /// </param>
        public void CopyToClipboard(Rectangle rc)
        {
            if ( m_Image == null )
                return;
            Bitmap bmp = m_Image.GetBitmap(m_ImageTransformer);
            // An empty rectangle copies the whole transformed image.
            if (rc.IsEmpty)
            {
                Clipboard.SetImage(bmp);
                return;
            }
            // The rectangle is in the bitmap's pixels. The new bitmap has rc's size and receives
            // the area starting at rc's location.
            Bitmap newBmp = new Bitmap(rc.Width, rc.Height);
            Graphics gr = Graphics.FromImage(newBmp);
            gr.DrawImage(bmp, 0, 0, rc, GraphicsUnit.Pixel);
            Clipboard.SetImage(newBmp);
            gr.Dispose();
        }

        /// <summary>
        /// Copies current displayed image to clipboard inside specified region.
        /// </summary>
        /// <param name="region"><see cref="PixRegion"/> that defines rectangle inside image that will be copied. </param>
        /// <exception cref="ArgumentNullException"> If specified regions is null. </exception>
        public void CopyToClipboard(PixRegion region)
        {
            if (region == null)
                throw new ArgumentNullException("region");
            CopyToClipboard(region.GetClientRectangle(this));
        }
            
        /// <summary>
        /// Zooms image inside client area of the view according to the <i>region</i> parameter.
        /// </summary>
        /// <param name="region"><see cref="PixRegion"/> that defines rectangle inside image that will be shown
        /// inside client area of the PixView control </param>
        public void ZoomTo(PixRegion region)
        {
            if (region == null)
            {
                // If there is no region then zoom to actual size.
                Scale = new Scaling(1, 1);
                return;
            }
            // A region with no area in page coordinates cannot give a scale.
            if (region.PageRectangle.Width == 0 || region.PageRectangle.Height == 0)
            {
                throw new ZaldeRix.PixCore.PixException(Properties.Resources.InvalidScale);
            }
            Rectangle rcClient = this.ClientRectangle;
            Rectangle rcRegion = region.GetClientRectangle(this);
            // If the shown region size is zero, then zoom to last known scale.
            if (rcRegion.Width == 0 || rcRegion.Height == 0)
            {
                Scale = m_lastScale;
            }
            else
            {
                // Adjust if region size is too large.
                Rational scaleX = new Rational(rcClient.Width, rcRegion.Width);
                Rational scaleY = new Rational(rcClient.Height, rcRegion.Height);
                // The smaller ratio is used, so the whole region fits. For example, an 800x600
                // client and a 400x100 region give 2 and 6, so the zoom is 2.
                Rational zoom   = scaleX < scaleY? scaleX: scaleY;
                // The factor multiplies the current scale, because the region's client size was
                // measured at that scale.
                double xScale = (double) zoom * (double) Scale.XScale; // new X Scale
                double yScale = (double) zoom * (double) Scale.YScale; // new Y Scale
                Scale = new Scaling(xScale, yScale, Scale.Smoothing);
                m_lastScale = Scale;
                // Adjust position to center region.
                rcRegion = PageToClient(region.PageRectangle);
                // The region is located again at the new zoom, and the view scrolls so its
                // top-left corner sits at the client origin.
                int x = -(HorizontalScroll.Value - rcRegion.X); 
                int y = -(VerticalScroll.Value - rcRegion.Y); 
                AutoScrollPosition = new Point(x - AutoScrollPosition.X, y - AutoScrollPosition.Y);
            }
            // update rectangle
            AdjustPanWindowRect();
        }

		/// <summary>
		/// Zoom image with specified mode.
		/// </summary>
		/// <param name="zoom">
		/// @ref PixScaleMode value that defines how image to be zomed.
		/// </param>
		private void ZoomTo(PixScaleMode zoom)
		{
            if (m_Image == null)
                return;
			// save smoothing
			bool smoothing = Scale.Smoothing;
			// client size
			Size szImage        = GetOrientedImageSize(m_Image, Orientation);
			// Visible scroll bars are added back, so fit modes measure the full control area, as
			// if the bars could disappear once the image fits.
			int controlWidth    = ClientRectangle.Width + (VerticalScroll.Visible? SystemInformation.VerticalScrollBarWidth: 0);
			int controlHeight   = ClientRectangle.Height + (HorizontalScroll.Visible? SystemInformation.HorizontalScrollBarHeight: 0);
			Rational newZoom    = 1;
			switch( zoom )
			{
				case PixScaleMode.ActualSize:
					newZoom = 1;
					break;
				case PixScaleMode.FitHeight:
					// FitHeight calls the helper named Horizontal and FitWidth calls the one named
					// Vertical. The names are swapped, but the calls match what each mode
					// computes.
					newZoom = CalculateHorizontalScale(controlHeight, controlWidth, szImage);
					break;
				case PixScaleMode.FitWidth:
					newZoom = CalculateVerticalScale(controlHeight, controlWidth, szImage);
					break;
				case PixScaleMode.FitPage:
					Rational x = new Rational(controlWidth, szImage.Width);
					Rational y = new Rational(controlHeight, szImage.Height);
					newZoom = (x < y)? x : y;
					break;
			}
			// A zero zoom is never assigned, because the Scale setter throws on a zero axis. This
			// can happen with an empty client area.
			if ( 0 != newZoom )
			{
				Scale = new Scaling(newZoom, newZoom, smoothing);
			}
		}


		private static Rational CalculateVerticalScale(int controlHeight, int controlWidth, Size imageSize)
		{
			// If the height at fit-width would exceed the control, a horizontal scroll bar height
			// is subtracted from the width before the ratio is taken. The constant is the
			// horizontal bar height, not the vertical bar width.
			int addwidth = ((int) ((double)new Rational( controlWidth, imageSize.Width) * imageSize.Height) > controlHeight ) ? SystemInformation.HorizontalScrollBarHeight : 0;
			return new Rational(controlWidth-addwidth, imageSize.Width);
		}
		private static Rational CalculateHorizontalScale(int controlHeight, int controlWidth,Size szIm)
		{
			// This mirrors the other helper. If the width at fit-height would overflow, a vertical
			// scroll bar width is taken off the height.
			int align = ( ( int ) ((double) new Rational(controlHeight,szIm.Height) * szIm.Width) > controlWidth ) ? SystemInformation.VerticalScrollBarWidth : 0;
			return new Rational(controlHeight-align, szIm.Height);
		}

        /// <summary>
        /// Converts a client-window coordinate to the displayed image coordinate.
        /// </summary>
        /// <param name="pt">Pointer to image client coordinates.</param>
        /// <returns>
        /// A Point structure that represents the <b>x</b> and <b>z</b> coordinates of the image coordinate in pixels.
        /// </returns>
        public Point ClientToPage(Point pt)
        {
            if ( m_Image == null )
                return Point.Empty;
            if (PixViewTracer.Trace.Enabled())
			    PixViewTracer.Trace.Info("Convert client point {0} to page coords", pt);
            // transform coords
            Point res = PixImage.TransformClient2Image(m_Image, pt, m_ImageTransformer);
            // if point is bigger than image size then resolve result to image size
            if ( res.X > m_Image.Width )
                res.X   = m_Image.Width;
            if ( res.Y > m_Image.Height )
                res.Y   = m_Image.Height;
            if (PixViewTracer.Trace.Enabled())
			    PixViewTracer.Trace.Info("Result point: {0}", res);
            // return result
            return res;
        }
        /// <summary>
        /// Converts a client-window coordinate to the displayed image coordinate.
        /// </summary>
        /// <param name="rc">Image window client coordinates.</param>
        /// <returns>
        /// A Rectangle structure that represents the client coordinates of the image in pixels.
        /// </returns>
        public Rectangle ClientToPage(Rectangle rc)
        {
            Point lowerRightPoint = new Point(rc.X + rc.Width, rc.Y + rc.Height);
            Point lowerRightPointTransformed = ClientToPage(lowerRightPoint);
            Point rectLocation = ClientToPage(rc.Location);
            return CreateRectFromPoints(ref rectLocation, ref lowerRightPointTransformed);
        }

        /// <summary>
        /// Converts a displayed image coordinate to the client-window coordinate.
        /// </summary>
        /// <param name="pt"> INPUT point : Point structure that contains x- and y coordinates in pixels of Image.</param>
        /// <returns>
        /// Client coordinates of given point.
        /// </returns>
        public Point PageToClient(Point pt)
        {
            if ( m_Image == null )
                return Point.Empty;
            if (PixViewTracer.Trace.Enabled())
			    PixViewTracer.Trace.Info("Convert page point {0} to client coords", pt);
            Point res = PixImage.TransformImage2Client(m_Image, pt, m_ImageTransformer);
            if (PixViewTracer.Trace.Enabled())
			    PixViewTracer.Trace.Info("Result point: {0}", res);
            return res;
        }
        /// <summary>
        /// Converts a displayed image coordinate to the client-window coordinate.
        /// </summary>
        /// <param name="firstPoint">Point structure that contains one x- and y coordinates of the rectangle in pixels of <i>Image</i>.</param>
        /// <param name="secondPoint">Point structure that contains another x- and y coordinates of rectangle in pixels of <i>Image</i>.</param>
        /// <returns>
        /// Client coordinates of the specified frame according to the two given Point structure.
        /// </returns>
        public Rectangle PageToClient(Point firstPoint, Point secondPoint)
        {
            // transform points
            Point firstPointTransformed = PageToClient(firstPoint);
            Point secondPointTransformed = PageToClient(secondPoint);
            return CreateRectFromPoints(ref firstPointTransformed, ref secondPointTransformed);
        }
        /// <summary>
        /// Converts a displayed image coordinate to the client-window coordinate.
        /// </summary>
        /// <param name="rc">Rectangle structure that defines the <i>X</i> and <i>Y</i> coordinates of control corner of an image to be copied and its width and height.</param>
        /// <returns>
        /// Client coordinates of the specified frame according to the given Rectangle structure.
        /// </returns>
        public Rectangle PageToClient(Rectangle rc)
        {
            Point lowerRightCornerPoint = new Point(rc.X + rc.Width, rc.Y + rc.Height);
            return PageToClient(rc.Location, lowerRightCornerPoint);
        }

        private static Rectangle CreateRectFromPoints(ref Point pt1, ref Point pt2)
        {
            // The points are put in order, so rotated or flipped transforms still give a positive
            // width and height.
            return new Rectangle(Math.Min(pt2.X, pt1.X), Math.Min(pt2.Y, pt1.Y), Math.Abs(pt1.X - pt2.X), Math.Abs(pt1.Y - pt2.Y));
        }

        private Point GetClientPoint(MouseEventArgs e)
        {
            if ( e == null )
                throw new ArgumentNullException("e");
            // calculate rectangle in the image depending on mouse pointer position and pan window position
            Point clientPoint = new Point(e.X + HorizontalScroll.Value, e.Y + VerticalScroll.Value);
            return clientPoint;
        }

        /// <summary>
        ///  Calculate position of mouse in Control and Image coordinates.
        /// </summary>
        /// <param name="e"><see cref="EventArgs"/> that contains event data. </param>
        /// <returns> MousePositions structure.</returns>
        public MousePosition GetMousePosition(MouseEventArgs e)
        {
            // calculate rectangle in the image depending on mouse pointer position and pan window position
			MousePosition mp = new MousePosition();
            mp.ClientCoordinates = GetClientPoint(e);
            mp.PageCoordinates = ClientToPage(mp.ClientCoordinates);
            return mp;
        }

        internal MousePosition GetMousePosition()
        {
			MousePosition mp = new MousePosition();
            // Control.MousePosition is in screen coordinates; it is brought into the same
            // scrolled client coordinates as GetMousePosition(e) gives.
            Point pt = PointToClient(Control.MousePosition);
            mp.ClientCoordinates = new Point(pt.X + HorizontalScroll.Value, pt.Y + VerticalScroll.Value);
            mp.PageCoordinates = ClientToPage(mp.ClientCoordinates);
            return mp;
        }

        /// <summary>
        /// Updates view after changes in image or transforms settings.
        /// </summary>
		public void UpdateView()
		{
            // ImageTransforme changed
            OnPanWindowTransformerChanged(m_Image, m_ImageTransformer);
			// -- Calculate min size of image -- //
			if ( m_Image != null )
			{
				// Fit modes depend on the client size, so each update re-runs the zoom. Assigning
				// ScaleMode calls ZoomTo, which sets Scale, which resets m_ScaleMode to ByScale.
				// The ScaleMode setter then restores the mode.
				if ( m_ScaleMode != PixScaleMode.ByScale && m_ScaleMode != PixScaleMode.ActualSize )
				{
					// if zoom is not "By scale" or "Actual size"
					ScaleMode = m_ScaleMode;
				}
				// get image width and height. If image is rotated 90 or 270 deg. then exchange them
				Size size = GetOrientedImageSize(m_Image, Orientation);
				// calculate size of image
				Size autoScrollSize = new Size((int)(size.Width * (double )Scale.XScale),
					                          (int)(size.Height * (double )Scale.YScale));

                // Update annotation host
                AdjustAnnotationHost(autoScrollSize);

				// set auto scroll properties
				AutoScrollMinSize = autoScrollSize;
                // This runs again after AutoScrollMinSize may have clamped AutoScrollPosition, so
                // the host transform matches the final scroll offset.
                AdjustAnnotationHost();
				// update pan window rectangle
				AdjustPanWindowRect();
			}
			else
			{			// there is no image
				AutoScrollMinSize = new Size(0,0);
			}
			// invalidate view
			Invalidate();
		}

        /// <summary>
        /// Scrolls the control if the mouse is out of control.
        /// </summary>
        /// <param name="mouseLocation">The mouse position.</param>
        /// <returns>True if the control was scrolled, otherwise false.</returns>
		public bool ScrollIfNeeded(Point mouseLocation)
		{
			int deltaX = 0;
			int deltaY = 0;
			if (!ClientRectangle.Contains(mouseLocation))
			{
				// The delta is how far the mouse lies beyond the edge. It is positive past the
				// right or bottom and zero or negative past the left or top.
				if (mouseLocation.X > ClientRectangle.Width)
				{
					deltaX = mouseLocation.X - ClientRectangle.Width;
				}
				else if (mouseLocation.X <= 0)
				{
					deltaX = mouseLocation.X;
				}
				if (mouseLocation.Y > ClientRectangle.Height)
				{
					deltaY = mouseLocation.Y - ClientRectangle.Height;
				}
				else if (mouseLocation.Y <= 0)
				{
					deltaY = mouseLocation.Y;
				}
                if (PixViewTracer.Trace.Enabled())
				    PixViewTracer.Trace.Info("Scroll PixView control to dx={0}, dy={1}", deltaX, deltaY);
                // Setting AutoScrollPosition takes positive offsets, and reading it returns
                // negatives. Subtracting the read value therefore adds the delta to the current
                // offset.
                AutoScrollPosition = new Point(deltaX - AutoScrollPosition.X , deltaY - AutoScrollPosition.Y );
				AdjustPanWindowRect();
                AdjustAnnotationHost();
                Invalidate();
				return true;
			}
			return false;
		}

        #endregion

        #region PanWindow Specifics

        internal event EventHandler<PanWindowTransformerChangedEventArgs> PanWindowTransformerChanged;
        internal event EventHandler PanWindowRectangleChanged;
        protected void OnPanWindowTransformerChanged(PixImage image, PixImageTransformer transformer)
        {
            if (PanWindowTransformerChanged != null)
                PanWindowTransformerChanged(this, new PanWindowTransformerChangedEventArgs(image, transformer));
        }

        protected void OnPanWindowRectangleChanged()
        {
            if (PanWindowRectangleChanged != null)
            {
                PanWindowRectangleChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Printing support
        /// <summary>
        /// Occurs when the <i>Print</i> method is called and shortly before printing begins.
        /// </summary>
        public event PrintPageEventHandler PrintPage;

        /// <summary>
        /// Raises the PrintPage event.
        /// </summary>
        /// <param name="e"> A PrintPageEventArgs that contains the event data.</param>
        protected void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
        {
            if ( PrintPage != null )
                PrintPage(this, e);
        }

        /// <summary>
        /// Opens Print Preview dialog.
        /// </summary>
        public void PrintPreview()
        {
            m_PreviewDialog.ShowDialog();
        }

        /// <summary>
        /// Print current image.
        /// </summary>
        public void Print()
        {
            if (PixViewTracer.Trace.Enabled())
			    PixViewTracer.Trace.Info("PixView.Print() method was called");
            m_PrintDocument.Print();
        }

        private void PrintDocumentPrintPage(object sender, PrintPageEventArgs e)
        {
            if ( m_Image == null )
            {
                // With no image, the print job is cancelled rather than printing a blank page.
                e.Cancel = true;
                e.HasMorePages = false;
                return;
            }
            
			// MarginBounds is in hundredths of an inch; multiplying by the device DPI and dividing
			// by 100 gives device pixels. For example, a left margin of 100 at 600 DPI becomes 600
			// pixels.
			Rectangle rc = new Rectangle(e.MarginBounds.Location, e.MarginBounds.Size);
			rc.X = (int)(rc.X*e.Graphics.DpiX/100f);
			rc.Y = (int)(rc.Y*e.Graphics.DpiY/100f);
			rc.Width = (int)(rc.Width*e.Graphics.DpiX/100f);
			rc.Height = (int)(rc.Height*e.Graphics.DpiY/100f);
			// The centre of the margin area is saved before the switch changes the rectangle's
			// size, so centring uses the page centre and not the centre of the scaled image.
			int x0 = rc.Left + rc.Width / 2;
			int y0 = rc.Top + rc.Height / 2;
			int xres = (int)m_Image.XResolution;
			int yres = (int)m_Image.YResolution;

			// decide scaling factor
			PixImageTransformer transformer = null;
			Scaling scaling = new Scaling();
			switch ( m_PrintScaleMode )
			{
				case PixPrintScaleMode.BestFit:
					Rational scaleX = new Rational(rc.Width, m_Image.Width);
					Rational scaleY = new Rational(rc.Height, m_Image.Height);
					// BestFit takes the smaller of the two axis ratios, so the whole image fits
					// inside the margins with its aspect ratio kept. For a 2400x1200 image in a
					// 4800x4800 area, the ratios are 2 and 4, and the zoom is 2.
					Rational zoom = (scaleX > scaleY) ? scaleY : scaleX;
					// scale image
					transformer = new PixImageTransformer();
					scaling = transformer.Scale;
					scaling.XScale = zoom;
					scaling.YScale = zoom;
					transformer.Scale = scaling;
					rc.Width = (int) (m_Image.Width * (double) zoom);
					rc.Height = (int) (m_Image.Height * (double) zoom);
					break;
				case PixPrintScaleMode.OriginalSize:
					// This sizes the image by the ratio of printer DPI to image DPI, so it prints
					// at its physical size. The calculation divides by the image resolution, so a
					// resolution below 1 truncates to 0 here.
					rc.Width = (int)(m_Image.Width * ((double)e.Graphics.DpiX/xres));
					rc.Height = (int)(m_Image.Height * ((double)e.Graphics.DpiY/yres));
					break;
				case PixPrintScaleMode.StretchToPage:
					break;
			}
			// if here stretch to page option or set only original size option
			if ( m_PrintScaleMode == PixPrintScaleMode.OriginalSize || m_PrintScaleMode == PixPrintScaleMode.StretchToPage )
			{
				// For OriginalSize the scale is the printed size over the image size, so a 300 DPI
				// image on a 600 DPI printer gets a scale of 2. For StretchToPage the margin
				// rectangle is used as it is, so each axis scales on its own and the aspect ratio
				// is not kept.
				transformer = new PixImageTransformer();
				scaling = transformer.Scale;
				scaling.XScale = new Rational(rc.Width, m_Image.Width);
				scaling.YScale = new Rational(rc.Height, m_Image.Height);
				transformer.Scale = scaling;
			}
			// if center image
			if ( m_CenterImage )
			{
				rc.X = x0 - rc.Width/2;
				rc.Y = y0 - rc.Height/2;
			}
			// draw image using graphics of print page.
			m_Image.Draw(e.Graphics, rc, transformer);
			// call the event from printer
			OnPrintPage(e);
			// The control always prints exactly one page, and this is set after the PrintPage
			// handlers run, so a value a handler sets here is overwritten.
			e.HasMorePages = false;
        }

        #endregion

        #region Private methods
        private void TransformerChanged(object sender, EventArgs e)
		{
			UpdateView();
		}

		private void AdjustPanWindowRect()
		{
            // raise PanWindowRectangleChanged event
            OnPanWindowRectangleChanged();
		}

		/// <summary>
		/// Method calculates size of the image is being oriented according to specified parameters.
		/// </summary>
		/// <param name="image">PixImage of which it is necessary to calculate size</param>
		/// <param name="orientation">PixOrietation parameters for the input image.</param>
		/// <returns>The size of the image in the given orientation.</returns>
		internal static Size GetOrientedImageSize(PixImage image, PixOrientation orientation)
		{
			if ( image == null )
				return Size.Empty;
			// calculate image size according to the orientation
			Size szImage;
			switch(orientation)
			{
				case PixOrientation.RotatedLeft:
				case PixOrientation.RotatedRight:
				case PixOrientation.RotatedLeftFlipped:
				case PixOrientation.RotatedRightFlipped:
					// For a quarter turn, either way and flipped or not, the width and height are
					// swapped. Other orientations keep them.
					szImage = new Size(image.Height, image.Width);
					break;
				default:
					szImage = new Size(image.Width, image.Height);
					break;
			}
			return szImage;
		}
		#endregion

		#region Code generated by the Designer
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The transformer is owned by this control. An imported transformer is a clone, so
				// disposing it leaves the caller's own transformer untouched.
				m_ImageTransformer.Dispose();
				if (m_AnnotationHost != null)
				{
					// The host is disposed here as well because it is created and owned by this
					// control.
					m_AnnotationHost.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// PixView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.DoubleBuffered = true;
			this.Name = "PixView";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
