/*
 * Feeds an existing PixImage into the driver chain. Setting it makes sure the image has a page,
 * then initializes the driver with that page's handle and keeps the image. Reading it builds a new
 * PixImage from a handle read back through a driver tag.
 */
using ZaldeRix.PixCore;

#pragma warning disable 1591

namespace ZaldeRix.PixScan
{
	public class FromPixImageDriver : PixImageDriver
	{
		#region Constructors

		public FromPixImageDriver() : base( "FROMPIXM", true )
		{
		}
		private const int PixmPageTag = 1406;
		#endregion

		#region Properties

		public PixImage PixImage
		{
			internal get
			{
				CheckDisposed();
				long handle = (int) GetTag( (TagId) PixmPageTag ).Value;
				return new PixImage( handle );
			}

			set
			{
				CheckDisposed();

				if( value != null )
				{
					if( value.PixmPage == null )
					{
						// A missing page is loaded on demand. If loading still yields no page, the
						// image is rejected, just as null is.
						value.ForceLoad();
						if( value.PixmPage == null )
							throw new PixImageNotInitializedException();
					}
					IsisDriver.Initialize( value.PixmPage.PixmPageHandle );
				}
				else
				{
					throw new PixImageNotInitializedException();
				}

				m_StoredImage = value;
			}
		}
		#endregion
	}
}
