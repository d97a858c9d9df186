using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZaldeRix
{
    /// <summary>
    /// Bits of the permissions that <see cref="PixRegister.CheckRegister"/> returns.
    /// </summary>
    public static class KeyRegisterValues
    {
        /// <summary>
        /// The section is licensed.
        /// </summary>
        public const int KeyValidated = 1;
    }

    /// <summary>
    /// Registration of the SDK: the licensed permissions of its sections and the directories it
    /// loads drivers and core modules from.
    /// </summary>
    public static class PixRegister
    {
        private static string m_CustomerId;
        private static string m_BelsaniaDir;
        private static string m_CoreModulesDir;

        /// <summary>
        /// Reads the permissions of the specified section.
        /// </summary>
        [DllImport("pixpermz.dll", EntryPoint = "GetSectionPerm")]
        private static extern int GetSectionPerm(string section, ref int perms);

        /// <summary>
        /// Keeps the customer id the application registers with.
        /// </summary>
        public static void Register(string customerId)
        {
            m_CustomerId = customerId;
        }

        /// <summary>
        /// Returns the permission bits of the section (e.g. "PIXANNOT"); a section is licensed
        /// when <see cref="KeyRegisterValues.KeyValidated"/> is set. If the native call writes no
        /// value, the result is 0 and nothing is allowed.
        /// </summary>
        public static int CheckRegister(string section)
        {
            int permissions = 0;
            GetSectionPerm(section, ref permissions);
            return permissions;
        }

        /// <summary>
        /// Directory of the scanner drivers. Setting null goes back to the default, the BELSANIA
        /// folder beside the system directory.
        /// </summary>
        public static string BelsaniaDir
        {
            get
            {
                return m_BelsaniaDir ?? Path.Combine(Path.Combine(Environment.SystemDirectory, ".."), "BELSANIA\\");
            }
            set
            {
                m_BelsaniaDir = value;
            }
        }

        /// <summary>
        /// Directory searched for core modules that are not found by assembly name; null or empty
        /// means none.
        /// </summary>
        public static string CoreModulesDir
        {
            get { return m_CoreModulesDir; }
            set { m_CoreModulesDir = value; }
        }
    }
}
