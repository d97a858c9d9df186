using System.Reflection;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Tracers of the native wrappers: <see cref="Tracer"/> for the drivers layer and
    /// <see cref="PixScanTracer"/> for the file format events that belong to scanning.
    /// </summary>
    internal sealed class NativeTracer
    {
        private static ZaldeRixTracer m_Tracer;
        private static ZaldeRixTracer m_PixScanTracer;

        public static ZaldeRixTracer Tracer
        {
            get
            {
                if (m_Tracer == null)
                    m_Tracer = new ZaldeRixTracer(Assembly.GetCallingAssembly().GetName().Name);
                return m_Tracer;
            }
        }

        public static ZaldeRixTracer PixScanTracer
        {
            get
            {
                if (m_PixScanTracer == null)
                    m_PixScanTracer = new ZaldeRixTracer("PixScan");
                return m_PixScanTracer;
            }
        }
    }
}
