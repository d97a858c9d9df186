/*
 * Receives pipe output into a PixImage. Setting PixImage initializes the driver with the image's
 * page handle, or with 0 for null, and creates an empty page wrapper first when the image has
 * none. It then stores the image and sets the recorded output format tags again. SetTag records
 * four format tags so they can be replayed this way. m_InternalImage tells images assigned through
 * InternalPixImage apart from those set publicly.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZaldeRix.PixCore;

#pragma warning disable 1591

namespace ZaldeRix.PixScan
{
	#region ToPixImageDriver

	public class ToPixImageDriver : PixImageDriver
	{
		#region Constructors

		public ToPixImageDriver() : this( PixImageDriver.PixImageDriverType.Native )
		{
		}

		[SuppressMessage( "Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "We're leaving the scope, but do not dispose the new object, since it's calling the base constructor, and it may be needed after this method exits. Therefore, someone up the stack must be responsible to dispose it." )]
		public ToPixImageDriver( PixImageDriver.PixImageDriverType type )
			: base( type == PixImageDriver.PixImageDriverType.Native ? "PIXMISIS" : "PIXMISIS" )
		{
			// Managed is rejected only after the base constructor has already run, with the same
			// driver name that Native uses.
			if( type == PixImageDriver.PixImageDriverType.Managed )
			{
				throw new ZaldeRix.PixCore.PixNotImplementedException();
			}
		}
		internal bool m_InternalImage = true;

		#endregion

		#region Properties

		public PixImage PixImage
		{
			get // Stored on this side
			{
				return m_StoredImage;
			}

			set // Loaded on driver side
			{
				CheckDisposed();
				if( value != null )
				{
					if( value.PixmPage == null )
					{
						value.PixmPage = new PixmPageWrapper();
					}

					IsisDriver.Initialize( value.PixmPage.PixmPageHandle );
				}
				else
				{
					IsisDriver.Initialize( 0 );
				}
				m_StoredImage = value;
				// Each recorded format tag is set again after Initialize, so output format
				// settings made before the image was assigned carry over to it.
				foreach( ITag tag in m_OutputTags )
				{
					SetTag( tag, true );
				}
				m_InternalImage = false;
			}
		}

		internal PixImage InternalPixImage
		{
			set
			{
				PixImage = value;
				m_InternalImage = true;
			}
		}

		#endregion

		#region Methods

		internal bool IsImageInternal()
		{
			CheckDisposed();
			return m_InternalImage;
		}
		#endregion

		#region Tags

		public override void SetTag( ITag tag )
		{
			CheckDisposed();
			LockDriver();
			try
			{
				base.SetTag( tag );
				switch( (int) tag.TagId )
				{
					case (int) TagId.BitsPerSample:
					case (int) TagId.Compression:
					case (int) TagId.PhotometricInterpretation:
					case (int) TagId.SamplesPerPixel:
						AddOutputTag( tag ); // Assumption is that output tags are overwritten
						break;
				}
			}
			finally
			{
				UnlockDriver();
			}
		}

		/// <summary>
		/// Any earlier tag with the same TagId is replaced, so the list holds at most one tag per
		/// id. For example, setting Compression twice leaves only the second value.
		/// </summary>
		private void AddOutputTag( ITag tag )
		{
			foreach( ITag t in m_OutputTags )
			{
				if( t.TagId == tag.TagId )
				{
					m_OutputTags.Remove( t );
					break;
				}
			}
			m_OutputTags.Add( tag );
		}

		public override List<ITag> OutputTags
		{
			get
			{
				CheckDisposed();
				return m_OutputTags;
			}
		}

		private readonly List<ITag> m_OutputTags = new List<ITag>();

		#endregion
	}
	#endregion
}
