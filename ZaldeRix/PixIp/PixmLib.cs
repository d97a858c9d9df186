using System.Drawing;
using ZaldeRix.PixImaging;
using ZaldeRix.PixCore;


namespace ZaldeRix.PixIp
{
	internal class PixmLib
	{
		#region Construction

		private PixmLib()
		{
		} 

		#endregion

		#region Scale
		/// <summary>
		/// Scales the image with the given horizontal and vertical factors.
		/// </summary>
		/// <param name="pixmImage">Image to be scaled.</param>
		/// <param name="scaleX">Horizontal scale factor.</param>
		/// <param name="scaleY">Vertical scale factor.</param>
		/// <returns>A new scaled PixmImage.</returns>
		public static PixmImage ScaleImage( PixmImage pixmImage, double scaleX, double scaleY )
		{
			// The scaling factors are converted to Rational before they are applied.
			PixImageTransformer transformer = new PixImageTransformer();
			transformer.Scale = new Scaling( new Rational( scaleX ), new Rational( scaleY ) );

			// Returns a new image built from a transformed clone. The source image is not
			// modified.
			return new PixmImage( pixmImage.InternalImage.Clone( transformer ), true );

		}
		#endregion

	}
}
