using System;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class ScanDriverInstaller
    {
        /// <summary>
        /// Longest prompt text read from the installer.
        /// </summary>
        private const int MaxStringLength = 1024;

        /// <summary>
        /// Starts installing the scanner driver that the setup information (.inf) file describes.
        /// </summary>
        public unsafe ScanDriverInstaller(string path)
        {
            long install;
            new RetVal(NativeMethods.PixInstallDriverInit(&install, path));
            m_hInstall = install;
        }

        /// <summary>
        /// Runs the next install step. The step returns 0 when the installation is complete, 1
        /// when it went on without anything to report, or the reason it stopped (a question, a
        /// message, a reboot or a failure), which <see cref="BreakReason"/> then gives. Returns
        /// false once the installation is complete.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool DoInstallStep()
        {
            int step = NativeMethods.PixInstallDriverStep(m_hInstall);
            m_BreakReason = (step == 0 || step == 1) ? ScannerInstallBreakReason.None : (ScannerInstallBreakReason)step;
            return step != 0;
        }

        /// <summary>
        /// The text to show the user for the current break reason.
        /// </summary>
        public string GetMessage()
        {
            switch (m_BreakReason)
            {
                case ScannerInstallBreakReason.YesNoQuestion:
                    return GetInstallString((int)ScannerInstallTags.YesNoMessage);
                case ScannerInstallBreakReason.StringRequest:
                    return GetInstallString((int)ScannerInstallTags.AskStringMessage);
                default:
                    return GetInstallString((int)ScannerInstallTags.ShowMessage);
            }
        }

        private string GetInstallString(int tag)
        {
            IntPtr buffer = Marshal.AllocHGlobal(MaxStringLength);
            try
            {
                Marshal.WriteByte(buffer, 0, 0);
                new RetVal(NativeMethods.PixInstallDriverGetAscii(m_hInstall, tag, buffer, MaxStringLength));
                return Marshal.PtrToStringAnsi(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
