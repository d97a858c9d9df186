/*
 * Lazily creates one shared tracer, named from Assembly.GetCallingAssembly on first access. Later
 * reads return that same instance.
 */
using System.Reflection;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
  /// <summary>
  /// Represents scan's tracer.
  /// </summary>
  internal sealed class PixScanTracer
  {
    private static ZaldeRixTracer m_Tracer;

    /// <summary>
    /// Gets tracer.
    /// </summary>
    public static ZaldeRixTracer Trace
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
