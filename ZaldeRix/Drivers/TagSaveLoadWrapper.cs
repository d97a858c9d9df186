using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Provides callbacks for the Tag Save/Load driver interface.
    /// </summary>
    internal partial class TagSaveLoadWrapper : IDisposable
    {
        /// <summary>
        /// Object defining the save operations
        /// </summary>
        private ZaldeRix.PixCore.SaveTagParameters m_saveParams;

        /// <summary>
        /// Object defining the load operations
        /// </summary>
        private ZaldeRix.PixCore.LoadTagParameters m_loadParams;

        /// <summary>
        /// Pointer to the saved native delegate
        /// </summary>
        private IntPtr m_delegate;

        /// <summary>
        /// Saved handle to this managed class
        /// </summary>
        private GCHandle m_paramObject;

        /// <summary>
        /// Fixed storage to avoid marshalling issues
        /// </summary>
        private NativeSaveTag m_SaveDelegate;

        /// <summary>
        /// Fixed storage to avoid marshalling issues
        /// </summary>
        private NativeLoadTag m_LoadDelegate;

        /// <summary>
        /// Delegate with the Unmanaged Calling Convention that the driver calls.
        /// </summary>
        private delegate int NativeLoadTag(string section, string tag, string defaultValue, IntPtr tagValue, int valueSize, IntPtr loadParams);

        /// <summary>
        /// Delegate with the Unmanaged Calling Convention that the driver calls.
        /// </summary>
        private delegate int NativeSaveTag(string section, string tag, string tagValue, IntPtr saveParams);

        /// <summary>
        /// Save implementation
        /// </summary>
        private int SaveTag(string section, string tag, string tagValue, IntPtr saveParams)
        {
            // saveParams is the GCHandle pointer from CallbackParams. Its Target is the caller's
            // object, passed back to SaveFunc.
            try
            {
                // save tag to the ini/etc.
                GCHandle GchSaveObj = (GCHandle)saveParams;
                this.m_saveParams.SaveFunc(section, tag, tagValue, GchSaveObj.Target);
            }
            catch (ZaldeRix.PixCore.PixException bm_x)
            {
                // A PixException becomes its error code for the driver. Other exceptions are not
                // caught here and unwind into the native caller.
                return (int)bm_x.ErrCode;
            }

            // 0 tells the driver the save succeeded.
            return 0;
        }

        /// <summary>
        /// Load implementation
        /// </summary>
        private int LoadTag(string section, string tag, string defaultValue, IntPtr tagValue, int valueSize, IntPtr saveParams)
        {
            // The return value is the character count written, or an error code.
            string valueLoaded = null;
            int value = 0;

            try
            {
                // load tag to the ini/etc. note the inputs made by the DLL.

                // While we know that we'll only write 1 byte of data, the MS .net framework
                // can't figure that out.
                valueLoaded = Marshal.PtrToStringAnsi(tagValue);

                GCHandle GchSaveObj = (GCHandle)saveParams;

                // LoadFunc may replace valueLoaded. It starts as the driver buffer's current
                // content.
                this.m_loadParams.LoadFunc(section, tag, defaultValue, ref valueLoaded, GchSaveObj.Target);

                byte[] bVal = Encoding.Default.GetBytes(valueLoaded);
                value = valueLoaded.Length;

                // Reserves one byte for the terminator. For example, valueSize 16 allows at most
                // 15 characters.
                int lMaxVal = (valueSize - 1);
                if (value > lMaxVal)
                {
                    // When the loaded string is too long, it is truncated to valueSize - 1
                    // characters and that count is returned.
                    value = lMaxVal;
                }
                Marshal.Copy(bVal, 0, tagValue, value);
                // The PTR is created from the DLL, so Marshal.PtrToStringAnsi( ) walks off
                // the buffer and never knows that it has
                Marshal.WriteByte(tagValue, value, 0);
            }
            catch (ZaldeRix.PixCore.PixException bm_x)
            {
                return (int)bm_x.ErrCode;
            }

            return value;
        }

        private void DisposeManaged()
        {
            ReleaseParamObject();
        }

        private void ReleaseParamObject()
        {
            // The IsAllocated check makes repeated Dispose calls harmless.
            if (m_paramObject.IsAllocated)
            {
                m_paramObject.Free();
            }
        }

        /// <summary>
        /// Gets the native-callable delegate
        /// </summary>
        public IntPtr Callback()
        {
            // Must not be used after the wrapper is disposed or collected.
            return this.m_delegate;
        }

        /// <summary>
        /// Gets the native-callable delegate's parameters
        /// </summary>
        public IntPtr CallbackParams()
        {
            // Converts the handle so the driver can pass it back opaquely. The callbacks cast it
            // back to a GCHandle.
            return GCHandle.ToIntPtr(m_paramObject);
        }

        #region IDisposable members

        /// <summary>
        /// Disposes the wrapper instance.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                DisposeManaged();
            }
            else
            {
                // Dispose unmanaged resources.
                ReleaseParamObject();
            }
        }

        /// <summary>
        /// Releases the wrapper instance.
        /// </summary>
        public void Dispose()
        {
            // Both Dispose paths free the same handle.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
