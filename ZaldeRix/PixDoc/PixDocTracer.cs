/*
 * Lazily builds one shared tracer for this library on the first read of Trace, named after the
 * assembly that calls the getter, and hands out that same instance on each later read.
 */
using System.Reflection;

using ZaldeRix.PixCore;

#region Internal types

namespace ZaldeRix.PixDoc
{
   #region PixDocTracer class

   /// <summary>
   /// Tracer class for ZaldeRix.PixDoc library
   /// </summary>
   internal sealed class PixDocTracer
   {
      #region Private data members

      /// <summary>
      /// Stays null until Trace is first read; after that it holds the instance every read returns.
      /// </summary>
      private static ZaldeRixTracer m_Tracer = null;

      #endregion

      #region Public properties

      public static ZaldeRixTracer Trace
      {
         get
         {
            if (m_Tracer == null)
            {
               m_Tracer = new ZaldeRixTracer(Assembly.GetCallingAssembly().GetName().Name);
            }
            return m_Tracer;
         }
      }

      #endregion
   }

   #endregion // PixDocTracer class
}

#endregion // Internal types
