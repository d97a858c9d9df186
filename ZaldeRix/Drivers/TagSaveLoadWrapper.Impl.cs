using System;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
    internal partial class TagSaveLoadWrapper
    {
        /// <summary>
        /// Wraps the save parameters; the driver gets SaveTag as its callback and the caller's
        /// SaveParams object back as the callback parameter.
        /// </summary>
        public TagSaveLoadWrapper(ZaldeRix.PixCore.SaveTagParameters saveParams)
        {
            m_saveParams = saveParams;
            m_SaveDelegate = new NativeSaveTag(this.SaveTag);
            m_delegate = Marshal.GetFunctionPointerForDelegate(m_SaveDelegate);
            m_paramObject = GCHandle.Alloc(saveParams.SaveParams);
        }

        /// <summary>
        /// Wraps the load parameters; the driver gets LoadTag as its callback and the caller's
        /// LoadParams object back as the callback parameter.
        /// </summary>
        public TagSaveLoadWrapper(ZaldeRix.PixCore.LoadTagParameters loadParams)
        {
            m_loadParams = loadParams;
            m_LoadDelegate = new NativeLoadTag(this.LoadTag);
            m_delegate = Marshal.GetFunctionPointerForDelegate(m_LoadDelegate);
            m_paramObject = GCHandle.Alloc(loadParams.LoadParams);
        }

        ~TagSaveLoadWrapper()
        {
            Dispose(false);
        }
    }
}
