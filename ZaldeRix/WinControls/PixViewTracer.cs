/*
 * Supplies one shared tracer, created on first access and named after the assembly that calls the
 * getter.
 */
using System.Reflection;
using ZaldeRix.PixCore;

namespace ZaldeRix.WinControls
{
	internal sealed class PixViewTracer
	{
		static private ZaldeRixTracer m_tracer;

		static public ZaldeRixTracer Trace
		{
			get
			{
				if(m_tracer == null)
					m_tracer = new ZaldeRixTracer(Assembly.GetCallingAssembly().GetName().Name);
				return m_tracer;
			}
		}
	}
}
