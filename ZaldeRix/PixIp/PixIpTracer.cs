using System.Reflection;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents the tracer of the image-processing filters.
	/// </summary>
	internal sealed class PixIpTracer
	{
		private static ZaldeRixTracer m_Tracer;

		/// <summary>
		/// Gets the tracer, created on first use.
		/// </summary>
		public static ZaldeRixTracer Tracer
		{
			get
			{
				if (m_Tracer == null)
					m_Tracer = new ZaldeRixTracer(Assembly.GetCallingAssembly().GetName().Name);

				return m_Tracer;
			}
		}
	}
}
