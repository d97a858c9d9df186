using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// A native driver, or a stack, page or zone level of one, opened in the driver framework. The
    /// native handle points to a <see cref="PixDrvHandle"/>.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class PixDriverHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private string m_Name;

        /// <summary>
        /// The document a file driver reads or writes; a reference is held on it until
        /// <see cref="ResetDocHandle"/>, so it is not closed under the driver.
        /// </summary>
        private PixIFDocHandle m_DocHandle;

        [DllImport("pixdfltz.dll")]
        private static extern int PixDrvOpen([MarshalAs(UnmanagedType.LPStr)] string name, out IntPtr drv);

        [DllImport("pixdfltz.dll")]
        private static extern int PixDrvOpenEntry(IntPtr entry, out IntPtr drv);

        [DllImport("pixdfltz.dll")]
        private static extern int PixDrvStart(PixDriverHandle drv, PixDriverHandle parent, int command, out IntPtr subdriver);

        [DllImport("pixdfltz.dll")]
        private static extern int PixDrvClose(IntPtr drv);

        private PixDriverHandle(IntPtr drv, string name)
            : base(true)
        {
            SetHandle(drv);
            m_Name = name;
        }

        /// <summary>
        /// The driver's name, or null for a driver given by its entry function.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// The module the driver's code is in.
        /// </summary>
        public unsafe IntPtr ModuleHandle
        {
            get { return ((PixDrvHandle*)handle)->hModule; }
        }

        /// <summary>
        /// Loads the driver of the given name.
        /// </summary>
        public static PixDriverHandle Create(string name)
        {
            IntPtr drv;
            new RetVal(PixDrvOpen(name, out drv));
            return new PixDriverHandle(drv, name);
        }

        /// <summary>
        /// Opens a driver given by its entry function.
        /// </summary>
        public static PixDriverHandle Create(IntPtr entry)
        {
            IntPtr drv;
            new RetVal(PixDrvOpenEntry(entry, out drv));
            return new PixDriverHandle(drv, null);
        }

        /// <summary>
        /// Sends the start command (stack, page or zone) to the parent level and returns the level
        /// it opens; closing that handle leaves the level.
        /// </summary>
        public static PixDriverHandle CreateSubdriver(PixDriverHandle drv, PixDriverHandle parent, CommandId commandID)
        {
            IntPtr subdriver;
            new RetVal(drv, PixDrvStart(drv, parent, (int)commandID, out subdriver));
            return new PixDriverHandle(subdriver, drv.Name);
        }

        /// <summary>
        /// Hands the document to a file reading driver.
        /// </summary>
        public void AssignReadHandle(PixIFDocHandle doc)
        {
            AssignDocHandle(doc);
        }

        /// <summary>
        /// Hands the document to a file writing driver.
        /// </summary>
        public void AssignWriteHandle(PixIFDocHandle doc)
        {
            AssignDocHandle(doc);
        }

        /// <summary>
        /// Drops the reference on the document assigned last.
        /// </summary>
        public void ResetDocHandle()
        {
            PixIFDocHandle doc = m_DocHandle;
            if (doc != null)
            {
                m_DocHandle = null;
                doc.DangerousRelease();
            }
        }

        private void AssignDocHandle(PixIFDocHandle doc)
        {
            ResetDocHandle();
            bool added = false;
            doc.DangerousAddRef(ref added);
            m_DocHandle = doc;
            new RetVal(this, PixDflt.PixTagSetLongPtr(this, (int)TagId.IDRIVER_DRIVERPTR, 0, doc.DangerousGetHandle().ToInt64()));
        }

        protected override bool ReleaseHandle()
        {
            return PixDrvClose(handle) >= 0;
        }
    }
}
