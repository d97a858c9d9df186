/*
 * Carries an image and its transformer to handlers of a pan window's transformer change; both
 * values are stored as given and are only read back.
 */
using System;
using ZaldeRix.PixImaging;

namespace ZaldeRix.WinControls
{
	internal class PanWindowTransformerChangedEventArgs : System.EventArgs
	{
		private PixImage m_Image;
		private PixImageTransformer m_Transformer;

		public PanWindowTransformerChangedEventArgs(PixImage image, PixImageTransformer transformer)
		{
			m_Image = image;
			m_Transformer = transformer;
		}

		public PixImageTransformer Transformer
		{
			get {return m_Transformer;}
		}

		public PixImage Image
		{
			get {return m_Image;}
		}

	}
}
