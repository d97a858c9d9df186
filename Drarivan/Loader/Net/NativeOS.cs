using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Drarivan.Loader.Net
{
/// <summary>
/// declarations of unmanaged functions used by .NET wrappers
/// </summary>
internal class NativeOS
{
	internal enum Platform { X86 = 0, X64 = 1, Unknown}
	internal enum DlFlags
	{
		RTLD_LAZY = 1,
		RTLD_NOW = 2,
		RLTD_BINDING_MASK = 3,
		RTLD_NOLOAD = 4,
		RTLD_DEEPBIND = 8,
		RTLD_GLOBAL = 256,
		RTLD_NODELETE = 4096
	}

	// This constant is returned by NativeOs.GetSystemInfo and indicates
	// that the operating system is Windows x86 (32-bit)
	internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;

	// This constant is returned by NativeOs.GetSystemInfo and indicates
	// that the operating system is Windows x64 (64-bit)
	internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;

	// This constant is returned by NativeOs.GetSystemInfo and indicates
	// that the operating system is Windows x86 (64-bit)
	internal const ushort PROCESSOR_ARCHITECTURE_X86_WIN64 = 10;

	// This constant is returned by NativeOs.GetSystemInfo and indicates
	// that the operating system is Unknown (32-bit or 64-bit)
	internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = ushort.MaxValue;

	/// <summary>
	/// 516 bytes covers MAX_PATH of 260 plus 3 in bytes, with a margin.
	/// </summary>
	internal const uint MAX_PATH_AND_FILENAME = 516; // a conservative determination of MAX_PATH+3 in bytes
	
	#region kernel32 functions
	[StructLayout(LayoutKind.Sequential)]
	internal struct SYSTEM_INFO
	{
		public ushort processorArchitecture;
		ushort reserved;
		public uint pageSize;
		public IntPtr minimumApplicationAddress;
		public IntPtr maximumApplicationAddress;
		public IntPtr activeProcessorMask;
		public uint numberOfProcessors;
		public uint processorType;
		public uint allocationGranularity;
		public ushort processorLevel;
		public ushort processorRevision;
	}

	/// <summary>
	/// Returns the current platform architecture along with additional OS info.
	/// </summary>
	/// <param name="lpSystemInfo"></param>
	[DllImport("kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
	internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

	[DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
	internal static extern IntPtr _LoadLibrary(string strDllName);

	[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError=true)]
	internal static extern int _FreeLibrary(IntPtr hModule);

	[DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
	internal static extern IntPtr _GetProcAddress(IntPtr hModule, string strFuncName);

	[DllImport("kernel32.dll", EntryPoint = "GetLongPathName")]
	internal static extern uint GetLongPathName(string strShortPath,
												[MarshalAs(UnmanagedType.LPStr), Out] StringBuilder sbLongPath,
												uint nBufferLength);

	[DllImport("kernel32.dll", EntryPoint = "GetSystemDirectory")]
	internal static extern uint _GetSystemDirectory(
												[MarshalAs(UnmanagedType.LPTStr), Out] StringBuilder sbSystemDir,
												uint nBufferLength);

	[DllImport("kernel32.dll", EntryPoint = "GetWindowsDirectory")]
	internal static extern uint GetWindowsDirectory(
												[MarshalAs(UnmanagedType.LPTStr), Out] StringBuilder sbWindowsDir,
												uint nBufferLength);

	[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
	internal static extern uint GetPrivateProfileString(
		string strSectionName,			// section name
		string strKeyName,				// key name
		string strDefaulValue,			// default string 
		[MarshalAs(UnmanagedType.LPTStr), Out] StringBuilder sbValue,		// destination buffer
		uint dwValueSize,				// size of destination buffer
		string strIniName				// initialization file name
		);

	[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName")]
	internal static extern uint GetModuleFileName(
		IntPtr hModule,		// handle to module
		[MarshalAs(UnmanagedType.LPStr), Out] StringBuilder sbModuleFilename,		// file name of module
		uint dwFilenameSize 	// size of buffer for retrieving filename
		);

  #endregion

#region ELF functions

  [DllImport ("libdl.so.2", EntryPoint = "dlopen")]
  internal static extern IntPtr _LoadLibraryLinux (string strFileName, DlFlags flags);

  [DllImport ("libdl.so.2", EntryPoint = "dlclose")]
  internal static extern int _FreeLibraryLinux (IntPtr hModule);

  [DllImport ("libdl.so.2", EntryPoint = "dlsym")]
  internal static extern IntPtr _GetProcAddressLinux (IntPtr hModule, string strProcName);

  // This function is in libc for Linux
  [DllImport ("libc", EntryPoint = "chmod", SetLastError = true)]
  private static extern int chmod (string pathname, int mode);
  #endregion  


	internal static bool IsWindows
	{
		get
		{
			// Fixed to true, so the libdl branches below are never taken in this build.
			return true;
		}
	}


	internal static bool IsLinux
	{
		get
		{
			return false;
		}
	}

	internal static IntPtr LoadLibrary(string strDllName)
	{
		if (IsWindows)
		{
			return _LoadLibrary(strDllName);
		}
		IntPtr hModule = _LoadLibraryLinux(strDllName, DlFlags.RTLD_LAZY);
		if (IntPtr.Zero == hModule)
		{
			// dlopen searches library paths only for names without a slash, so a second attempt is
			// relative to the working folder.
			hModule = _LoadLibraryLinux("./" + strDllName, DlFlags.RTLD_LAZY);
		}
		return hModule;
    }

	internal static int FreeLibrary(IntPtr hModule)
    {
		if (IsWindows)
		{
			return _FreeLibrary(hModule);
		}
		if (_FreeLibraryLinux(hModule) != 0)
		{
			// dlclose returns 0 on success, so the result is flipped to match FreeLibrary's
			// non-zero success.
			return 0;
		}
		return 1;
    }

	internal static IntPtr GetProcAddress(IntPtr hModule, string strFuncName)
	{
		if (IsWindows)
		{
			return _GetProcAddress(hModule, strFuncName);
		}
		return _GetProcAddressLinux(hModule, strFuncName);
    }

	internal static string GetSystemDirectory()
	{
		if (IsWindows)
		{
			StringBuilder sb = new StringBuilder(Convert.ToInt32(MAX_PATH_AND_FILENAME));
			NativeOS._GetSystemDirectory(sb, MAX_PATH_AND_FILENAME);
			return sb.ToString();
		}
		return "/etc/Drarivan"; // hardcoded for Linux Loader
	}

	internal static string GetWorkerDllTempPathFromIniFile()
	{
		string loaderIni = "";
		string strWorkerDllTempPath = "";

		// examine config file pegasusworkerloader.ini in the same folder 
		// as this assembly for Temporary directory
		loaderIni = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "pegasusworkerloader.ini");

		if (File.Exists(loaderIni))
		{	
			SimpleIniReader ini = new SimpleIniReader(loaderIni);
			strWorkerDllTempPath = ini.GetValue("pegasusworkerloader", "tempdir");
			// remove trailing slash
			if (strWorkerDllTempPath.Length > 0
				&& strWorkerDllTempPath[strWorkerDllTempPath.Length-1] == Path.DirectorySeparatorChar)
			{
				strWorkerDllTempPath = strWorkerDllTempPath.Substring(0, strWorkerDllTempPath.Length-1);
			}
		}
		return strWorkerDllTempPath;
	}

	internal static bool IsSupportedPlatform(out string platformArchitecture)
	{
		platformArchitecture = "";
		if (IsWindows)
		{
			// Version 5.0 is accepted without querying GetNativeSystemInfo.
			if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0)
			{
				// 32-bit Windows 2000
				return true;
			}
			else
			{
				SYSTEM_INFO si = new SYSTEM_INFO();
				NativeOS.GetNativeSystemInfo(ref si);
				switch (si.processorArchitecture)
				{
				case NativeOS.PROCESSOR_ARCHITECTURE_INTEL:
					return true; // 32-bit Windows (or Windows 2000)
				case NativeOS.PROCESSOR_ARCHITECTURE_AMD64:
					return true; // 64-bit Windows
				}
				// Only set for unsupported architectures; it is the raw numeric code appended to
				// the exception text.
				platformArchitecture = si.processorArchitecture.ToString();
			}
			return false; // don't support Itanium, Alpha, or anything else
		}
		return true;
	}
}
}
