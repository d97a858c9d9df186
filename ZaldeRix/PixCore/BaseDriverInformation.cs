/*
 * Carries a driver's identity and capabilities: name, path, models, connected scanners, type,
 * level, version, native flag and platform. Values come in only through the constructors, and the
 * class offers getters but no setters. Clone rebuilds an instance through the full constructor.
 * That constructor copies both arrays again, so an original and its copy never share arrays. The
 * getters are virtual, and Clone reads through them.
 */
using System;


namespace ZaldeRix.PixCore
{
    public class BaseDriverInformation : ZaldeRix.PixCore.IIsisDriverInformation,
                                    ICloneable

        {
            private string m_DriverName;
            private string m_FullPath;
            private string[] m_SupportedModels;
            private string[] m_ConnectedScanners;
            private DriverType m_DrvType;
            private int m_DrvLevel;
            private Version m_AssemblyVersion;
            private bool m_NativeDriver;
            private DriverPlatform m_DriverPlatform;
            

            /// <summary>
            /// Only the name is set. The other fields keep their defaults: null for references, 0
            /// for the level, false for the native flag and the enum defaults.
            /// </summary>
            public BaseDriverInformation(string driverName)
            {
                m_DriverName = driverName;
            }

            public BaseDriverInformation(
                string driverName,
                string fullPath,
                string[] supportedModels,
                Version driverVersion,
                DriverType driverType,
                int driverLevel,
                bool nativeDriver,
                string[] connectedScanners,
                DriverPlatform driverPlatform
                )
            {
                m_DriverName = driverName;
                m_FullPath = fullPath;
                // Supported models are copied so later changes to the caller's array do not affect
                // this object; a null array stays null.
                m_SupportedModels = supportedModels != null ?
                    (string[])supportedModels.Clone() :
                    null;
                // Connected scanners get the same copy-or-null handling as the supported models.
                m_ConnectedScanners = connectedScanners != null ?
                    (string[])connectedScanners.Clone() :
                    null;
                m_DrvType = driverType;
                m_DrvLevel = driverLevel;
                m_AssemblyVersion = driverVersion;
                m_NativeDriver = nativeDriver;
                m_DriverPlatform = driverPlatform;
            }

            public virtual string Name
            {
                get { return m_DriverName; }
            }

            public virtual string FullPath
            {
                get { return m_FullPath; }
            }

            /// <summary>
            /// Returns the stored array itself, not a copy. A caller that changes its elements
            /// changes this object too.
            /// </summary>
            public virtual string[] SupportedModels
            {
                get { return m_SupportedModels; }
            }

            public virtual string[] ConnectedScanners
            {
                get { return m_ConnectedScanners; }
            }

            public virtual DriverType DriverType
            {
                get { return m_DrvType; }
            }

            public virtual int DriverLevel
            {
                get { return m_DrvLevel; }
            }

            public virtual Version DriverVersion
            {
                get { return m_AssemblyVersion; }
            }

            public virtual DriverPlatform DriverPlatform
            {
                get { return m_DriverPlatform; }
            }

            public virtual bool IsNativeDriver
            {
                get { return m_NativeDriver; }
            }

            // ISIS required functions
            public IIsisDriverInformation Clone()
            {
                // Values are read through the virtual properties, so a subclass override supplies
                // what gets copied. Even so, the result is always a plain BaseDriverInformation.
                return new BaseDriverInformation(
                    Name,
                    FullPath,
                    SupportedModels,
                    DriverVersion,
                    DriverType,
                    DriverLevel,
                    IsNativeDriver,
                    ConnectedScanners,
                    DriverPlatform);
            }

            /// <summary>
            /// Returs a copy of the driver information
            /// </summary>
            /// <returns>Copy of the driver information.</returns>
            object ICloneable.Clone()
            {
                // The non-generic ICloneable form hands off to the typed Clone, so both return the
                // same kind of copy.
                return Clone();
            }
        }

}
