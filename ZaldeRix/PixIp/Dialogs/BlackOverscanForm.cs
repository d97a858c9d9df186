/*
 * Edits a private clone of a black overscan removal filter through four margin fields, an
 * inverted-image check box and two mode radio buttons, and shows the result in a preview control.
 * When the form is shown, it copies the filter into the controls with GetStateFromFilter and then
 * subscribes to coordinate changes. Each control edit goes through FilterSettingsChanged, which
 * writes every control back into the filter and refreshes the preview. Filter changes raised by
 * the preview replace the clone and reload the controls. OK and Cancel unsubscribe from the
 * preview, and Cancel also undoes preview changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs.Properties;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixIp.Dialogs
{
	/// <summary>
	/// Settings dialog for the black overscan removal filter.
	/// </summary>
	[PixIpPropertyFrameAttribute( "BlackOverscanRemoval" )]
	public partial class BlackOverscanForm : Form, IPixIpFilterForm
	{
		#region Private fields
		//
		// Image filter object
		//
		private BlackOverscanRemoval m_Filter = null;

		/// <summary>
		/// True while the controls are being filled from the filter, so their change events do not
		/// write half-loaded values back. It starts true, so change events raised before the form
		/// is shown are ignored.
		/// </summary>
		private bool m_RestoreState = true;

		private bool m_Expanded = true;

		#endregion

		#region Constructor

		public BlackOverscanForm()
		{
			InitializeComponent();
			// The name order fixes the margin mapping used throughout: Distance1 is left,
			// Distance2 top, Distance3 right and Distance4 bottom.
			m_CustomCoordinate.SetCoordinateNames( new Collection<string>( new string[]
				{
					Resources.CoordinateLeft,
					Resources.CoordinateTop,
					Resources.CoordinateRight,
					Resources.CoordinateBottom
				} ) );
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the filter edited by this dialog; the value is cloned.
		/// </summary>
		public PixIpFilter FilterObject
		{
			get
			{
				return m_Filter;
			}
			set
			{
				// The dialog keeps its own copy, so edits never alter the caller's object. A clone
				// that is not a BlackOverscanRemoval becomes null through the cast and is rejected
				// below.
				m_Filter = value.Clone() as BlackOverscanRemoval;
				if ( m_Filter == null )
				{
					throw new PixException( Resources.IncorrectFilterTypeException );
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the preview panel is shown.
		/// </summary>
		public bool Expanded
		{
			get
			{
				return m_Expanded;
			}
			set
			{
				if ( m_Expanded != value )
				{
					m_Expanded = value;
					previewPanel.Visible = value;
					// Adds or removes the preview panel's minimum width; for example, a minimum
					// width of 300 and a panel width of 271 collapse to 29 and expand back to 300.
					// The outer inequality check keeps repeated sets from shifting the width
					// twice.
					MinimumSize = new Size( MinimumSize.Width + ( value ? 1 : -1 ) * previewPanel.MinimumSize.Width,
						MinimumSize.Height );
					Size = new Size( MinimumSize.Width, Size.Height );
					if ( value )
					{
						// A zero maximum size lets the expanded form grow freely, while the
						// collapsed form is pinned to its minimum width.
						MaximumSize = new Size( 0, 0 );
					}
					else
					{
						MaximumSize = new Size( MinimumSize.Width, Size.Height );
					}
					ApplySettings();
				}
			}
		}

		/// <summary>
		/// Gets or sets the preview image; the value is cloned.
		/// </summary>
		public PixImage Image
		{
			get
			{
				return m_PreviewBlackOverscan.Image;
			}
			set
			{
				if ( value != null )
				{
					m_PreviewBlackOverscan.Image = value.Clone();
				}
			}
		}

		/// <summary>
		/// Sets the path of the preview image.
		/// </summary>
		public string ImagePath
		{
			set
			{
				m_PreviewBlackOverscan.ImagePath = value;
			}
		}
		#endregion

		#region Private properties

		private BlackOverscanRemoval Filter
		{
			get
			{
				// Creates a default filter on first use so handlers never see null, whereas the
				// FilterObject getter returns the field as it is.
				if ( m_Filter == null ) { m_Filter = new BlackOverscanRemoval(); }
				return m_Filter;
			}
		}
		#endregion

		#region Private methods

		private void GetStateFromFilter()
		{
			m_RestoreState = true;
			m_CustomCoordinate.SetCoordinates( Filter.MaxProcessingLeft,
				Filter.MaxProcessingTop,
				Filter.MaxProcessingRight,
				Filter.MaxProcessingBottom );

			//
			// Inverted images
			//
			checkProcessInvertedImages.Checked = Filter.DoInvertCheck;

			//
			// Overscan mode
			//
			radioModeClear.Checked = BlackOverscanRemoval.FilterMode.SetToWhite == Filter.Mode;
			// If the filter holds neither mode, both buttons end up unchecked.
			radioModeRemove.Checked = BlackOverscanRemoval.FilterMode.Remove == Filter.Mode;

			m_RestoreState = false;
		}

		private bool SetStateToFilter()
		{
			//
			// Overscan mode
			//
			if ( radioModeClear.Checked )
			{
				// If neither button is checked, the filter keeps its previous mode.
				Filter.Mode = BlackOverscanRemoval.FilterMode.SetToWhite;
			}
			else if ( radioModeRemove.Checked )
			{
				Filter.Mode = BlackOverscanRemoval.FilterMode.Remove;
			}

			//
			// Margins
			//
			Filter.MaxProcessingLeft = m_CustomCoordinate.Distance1;
			Filter.MaxProcessingRight = m_CustomCoordinate.Distance3;
			Filter.MaxProcessingTop = m_CustomCoordinate.Distance2;
			Filter.MaxProcessingBottom = m_CustomCoordinate.Distance4;

			//
			// Inverted images
			//
			Filter.DoInvertCheck = checkProcessInvertedImages.Checked;

			// Always succeeds; OK relies on this return value before closing.
			return true;
		}

		private void FilterStateChanged( object sender, FilterChangedEventArgs e )
		{
			// Goes through the cloning setter, so the dialog keeps its own copy of the preview's
			// filter.
			FilterObject = e.Filter;
			GetStateFromFilter();
		}

		/// <summary>
		/// This method applies filter values to the preview controls.
		/// </summary>
		private void ApplySettings()
		{
			if ( null != FilterObject )
			{
				m_PreviewBlackOverscan.SetFilter( FilterObject );
			}
		}

		private void CoordinatesChanged( object sender, EventArgs e )
		{
			try
			{
				Filter.MaxProcessingLeft = m_CustomCoordinate.Distance1;
				Filter.MaxProcessingRight = m_CustomCoordinate.Distance3;
				Filter.MaxProcessingTop = m_CustomCoordinate.Distance2;
				Filter.MaxProcessingBottom = m_CustomCoordinate.Distance4;
				// If a setter throws, the margins assigned before it keep their new values and the
				// preview is not refreshed.
				FilterSettingsChanged();
			}
			catch ( ArgumentOutOfRangeException exception )
			{
				MessageBox.Show( exception.Message,
					Text,
					MessageBoxButtons.OK );
			}
		}

		private void RefImageChanged( object sender, ImageChangedEventArgs e )
		{
			m_CustomCoordinate.XResolution = (double)e.XResolution;
		}

		private void FilterSettingsChanged()
		{
			if ( !m_RestoreState )
			{
				SetStateToFilter();
				ApplySettings();
			}
		}

		#region Event handlers
		/// <summary>
		/// Stores the dialog state in the filter and closes the dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonOK_Click( object sender, EventArgs e )
		{
			if ( SetStateToFilter() )
			{
				m_PreviewBlackOverscan.FilterChanged -= new EventHandler<FilterChangedEventArgs>( FilterStateChanged );
				// An expanded dialog whose preview filter never changed returns Abort rather than
				// OK; a collapsed dialog always returns OK.
				DialogResult = m_PreviewBlackOverscan.FilterStateChanged || !Expanded
					? DialogResult.OK
					: DialogResult.Abort;
			}
		}

		private void BlackOverscanForm_KeyDown( object sender, KeyEventArgs e )
		{
			if ( e.KeyCode == Keys.Escape )
			{
				// Escape goes through the Cancel handler so that its unsubscribing and undo also
				// run.
				buttonCancel_Click( this, new EventArgs() );
			}
		}

		private void BlackOverscanForm_Shown( object sender, EventArgs e )
		{
			m_PreviewBlackOverscan.Text = Text;
			m_CustomCoordinate.Text = Text;
			m_PreviewBlackOverscan.FilterChanged += new EventHandler<FilterChangedEventArgs>( FilterStateChanged );
			GetStateFromFilter();
			ApplySettings();

			// Subscribed only after the controls hold the filter's values.
			m_CustomCoordinate.CoordinatesChanged += new EventHandler( CoordinatesChanged );
		}

		private void buttonCancel_Click( object sender, EventArgs e )
		{
			m_PreviewBlackOverscan.FilterChanged -= new EventHandler<FilterChangedEventArgs>( FilterStateChanged );
			if ( m_PreviewBlackOverscan.FilterStateChanged )
			{
				PixIpFilterManager.FilterChanged( null, FilterState.UndoChanges );
			}

			m_PreviewBlackOverscan.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>( RefImageChanged );
			m_CustomCoordinate.CoordinatesChanged -= new EventHandler( CoordinatesChanged );
			DialogResult = DialogResult.Cancel;
		}

		private void checkProcessInvertedImages_CheckedChanged( object sender, EventArgs e )
		{
			FilterSettingsChanged();
		}

		private void RadioModeStateChanged( object sender, EventArgs e )
		{
			var radioControl = sender as RadioButton;
			System.Diagnostics.Debug.Assert( null != radioControl );
			// CheckedChanged fires on both the button being cleared and the one being set, so
			// reacting only to the checked one writes the filter once per switch.
			if ( radioControl.Checked )
			{
				FilterSettingsChanged();
			}
		}
		#endregion
		#endregion
	}
}
