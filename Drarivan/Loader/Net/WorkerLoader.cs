using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Drarivan.Loader.Net
{
/// <summary>
/// Implements an unmanaged loader that loads a Win32 DLL from a .NET application.
/// The contents of the DLL are placed in the .NET assembly as a resource (optionally
/// compressed).  They are extracted as an array of bytes and either written to a
/// temporary file that is loaded with LoadLibrary(), or loaded directly from memory.
/// </summary>
internal class WorkerLoader
{
	/// <summary>
	/// Replaces the temp-folder choice when set to a non-empty string; an INI setting or this value
	/// also skips the "Drarivan\&lt;guid&gt;" subfolders.
	/// </summary>
	private string m_defaultSSMPath;

	private const int _SSMHEAD_SIZEOF_NAME = 12;
	/// <summary>
	/// Compared with the first four bytes read as a little-endian uint; on a mismatch the resource
	/// is treated as an uncompressed DLL and reread from offset 0.
	/// </summary>
	private const uint _SSM_SIGNATURE = 5067603u;
	[CLSCompliant(false)]
	private struct _SSMHEAD
	{
		public uint Sig;      // Signature 'SSM',0
		public byte[] Name;   // file name
		public ushort Date;   // date (in MSDOS format)
		public ushort Time;   // time (in MSDOS format)
		public uint UPSize;   // unpacked size in bytes
		public int WinSize;  // maximum window size used during compression
	
		public _SSMHEAD(int iNameSize)
		{
			Name    = new byte[iNameSize];
			Sig     = 0;
			Date    = 0;
			Time    = 0;
			UPSize  = 0;
			WinSize = ( int ) 0;
		}
	}

	private static byte[] SSMInverseFreq = {   0, 255, 139,   1,  69,   3, 128, 232,   2, 102, 137,   8,  38,   4, 103,   5,
												131, 119,  16,  80, 195, 205,  10, 118,  15, 203,   6, 144,  12, 192,  11, 235,
												133, 183, 233, 161,  85,  71, 199,  20, 117, 240, 116,  70,   9,  32,  24, 136,
												7,  76,  86, 236, 138, 141, 196, 193,  28,  94,  49, 224,  14, 184, 248,  59,
												64,  63, 254, 208, 194, 114, 125, 129,  68,  82, 106, 182,  36, 228,  87, 216,
												31,  13,  93,  30, 142,  95,  22, 252,  52, 229,  17, 160, 210,  48, 250,  51,
												18, 200, 140, 101, 148,  43, 198, 126,  83, 220,  50,  53,  26, 100,  21,  25,
											124,  56,  78, 244, 176,  81, 211, 115,  91, 163,  41,  40,  77,  61, 130,  88, 
											246, 201, 202,  54,  44,  57, 120, 247, 226, 132, 209, 112,  90,  19, 104, 212,
											251, 154, 108, 243, 189,  33, 204, 180, 105,  62,  46,  96,  66,  60, 152, 110,
											29,  84, 179, 164, 219,  37, 178, 165, 111,  45, 225,  97,  73, 149,  92,  89,
											109, 234, 242,  23, 214, 188,  74, 168, 218, 239,  58,  55, 253,  34, 134,  42,
											65,  99, 123, 156, 238, 249,  72, 127, 146,  67, 227, 107, 122, 185, 186,  98,
											230, 121,  79, 241, 217,  47, 222, 167, 191,  75, 245, 206, 113, 215, 237, 150,
											174, 172, 162, 157, 207, 197,  27, 175, 170, 190, 177, 135, 181, 187, 223, 166,
											153, 145,  39, 231, 221, 158,  35, 169, 147, 173, 143, 213, 155, 159, 171, 151
										 };
	/// <summary>
	/// Shared by every instance; only the first successful initialize fills these, and the
	/// reference count only grows.
	/// </summary>
	private static IntPtr	m_hWorkerLib		=	IntPtr.Zero;
	private static IntPtr	m_memoryModule		=   IntPtr.Zero;
	private static bool		m_bInitialized		=	false;
	private static int		m_iRefCount			=	0;
	private static string   m_strWorkerLibNameAndPath = null;

	#region Public Members
	public string DefaultSSMPath
	{
		get { return m_defaultSSMPath; }
		set { m_defaultSSMPath = value; }
	}

	internal WorkerLoader()
	{
		// Reset only when no instance has initialized yet, so a later instance never clears the
		// handles of a loaded library.
		if (m_iRefCount == 0)
		{
			m_hWorkerLib			= IntPtr.Zero;
			m_memoryModule			= IntPtr.Zero;
			m_strWorkerLibNameAndPath = null;
			m_bInitialized			= false;
		}
	}

	~WorkerLoader()
	{
	}
	
	internal int WorkerLoaderRefCount()
	{
		return m_iRefCount;
	}

	internal static bool CheckSupportedPlatform()
	{
		return CheckSupportedPlatform(true);
	}

	internal static bool CheckSupportedPlatform(bool bThrowException)
	{
		string platformArch;
		bool bOK = NativeOS.IsSupportedPlatform(out platformArch);
		if (bThrowException && !bOK)
		{
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
			throw new PlatformNotSupportedException("The " + assemblyName.Name + " component does not support this environment." + platformArch);
		}
		return bOK;
	}

	/// <summary>
	/// Main function that the client uses to initialize the object.  Basically what it does is 
	/// open the assembly and search for a named resource identified by the string passed in to
	/// the function.  This resource is the Win32 library pulled in from some other file (perhaps
	/// on disk at build time) and compiled into the assembly as a resource.  The contents are
	/// retrieved and written to a temporary folder and LoadLibrary() is called on the file.  If
	/// the routine fails, an exception is thrown.
	/// </summary>
	/// <param name="strWorkerDllName">The file name of the win32 DLL</param>
	/// <param name="strResourceName">the name of resource to be loaded</param>
	/// <returns>True if successful, otherwise false</returns>
	internal bool WorkerLoaderInitialize(string strWorkerDllName, string strGUID, string strResourceName)
	{
		lock (typeof(WorkerLoader))
		{
			CheckSupportedPlatform();

			// The count is raised before the check, so only the first call per process loads;
			// later calls just return the flag.
			if ((++m_iRefCount == 1)
				&& !File.Exists(Path.Combine(NativeOS.GetSystemDirectory(), "PicWorkerLoaderDebug.txt"))
				)
			{
				if (!m_bInitialized)
				{
					LoadWorkerDllFromAssemblyResource(strWorkerDllName, strGUID, strResourceName);
					WorkerCleanUp.Initialize(GetExtractionNameAndPath(), m_hWorkerLib);
					m_bInitialized = true;
				}
			}
		}
		return m_bInitialized;
	}

	/// <summary>
	/// Main function that the client uses to initialize the object.  Basically what it does is 
	/// open the assembly and search for a named resource identified by the string passed in to
	/// the function.  This resource is the Win32 library pulled in from some other file (perhaps
	/// on disk at build time) and compiled into the assembly as a resource.  They content is
	/// retrieved and is loaded in memory. If the routine is successful, it returns true, otherwise
	/// the exception is thrown.
	/// </summary>
	/// <param name="strWorkerDllName">The file name of the win32 DLL</param>
	/// <param name="strResourceName">the name of resource to be loaded</param>
	/// <returns>True if successful, otherwise false</returns>
	internal bool WorkerLoaderInitializeMemory(string strWorkerDllName, string strGUID, string strResourceName)
	{
		lock (typeof(WorkerLoader))
		{
			CheckSupportedPlatform();

			// The memory variant has no debug-file check; a failure throws after the count was
			// raised, so later calls skip loading and return false.
			if ((++m_iRefCount == 1) && !m_bInitialized)
			{
				MemoryLoadWorkerDllFromAssemblyResource(strWorkerDllName, strGUID, strResourceName);
				WorkerCleanUp.Initialize(m_memoryModule);
				m_bInitialized = true; 
			}
		}
		return m_bInitialized;
	}

    /// <summary>
    /// Finds the function in the loaded dll.
    /// </summary>
    /// <param name="procName">Name of the exported function to look for.</param>
    /// <returns>IntPtr to the exported function.</returns>
	internal IntPtr WorkerLoaderGetProcAddress(string procName)
	{
		// A library loaded from memory takes precedence over one loaded from disk; with neither
		// loaded the result is IntPtr.Zero.
		if (IntPtr.Zero != m_memoryModule)
		{
			return MemoryModule.GetProcAddress(m_memoryModule, procName);
		}
		else if (IntPtr.Zero != m_hWorkerLib)
		{
			return NativeOS.GetProcAddress(m_hWorkerLib, procName);
		}
		else
		{
			return IntPtr.Zero;				
		}
  
	}

    /// <summary>
    /// Returns true if the instance in Worker
    /// </summary>
    /// <returns>True if in a worker</returns>
	internal bool WorkerLoaded()
	{
		return WorkerCleanUp.WorkerLoaded();
	}

    /// <summary>
    /// Called by the client when it is finished with the PegasusWorkerLoader object
    /// </summary>
    /// <returns>Always returns false</returns>
	internal bool WorkerLoaderTerminate()
	{
		return false;
	}
 
	internal string GetExtractionNameAndPath()
	{
		return m_strWorkerLibNameAndPath;
	}

	#endregion

	#region Private Members
	/// <summary>
	/// Retrieve data from an embedded resource and decompress it into a byte array
	/// </summary>
	/// <param name="strWorkerDllName">the resource name (partial, best guess) to search for</param>
	/// <returns>a byte array containing the worker dll</returns>
	private byte[] ReadResourceSSM(string strWorkerDllName, string strResourceName)
	{
		Assembly a = Assembly.GetExecutingAssembly();
		// With no resource name given, one is built from the last dotted segment of the assembly
		// name plus the upper-cased DLL name with an ".ssm" extension, e.g. assembly "A.B" and
		// "w.dll" give "B.W.ssm".
		if (strResourceName == null)
		{
			string strFullName = a.GetName().Name;
			strResourceName = strFullName;
			int i = strFullName.LastIndexOf(".");
			if (i > -1)
			{
				strResourceName = strFullName.Remove(0, i+1);
			}
			string strResName = strWorkerDllName.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
			strResName = Path.ChangeExtension(strResName, ".ssm");
			strResourceName = strResourceName + "." + strResName;
		}

		using (Stream inStream = a.GetManifestResourceStream(strResourceName))
		{
			if (inStream == null)
			{
				throw new WorkerLoaderException("No resource found by the name of " + strResourceName);
			}
			else if (inStream.Length == 0)
			{
				throw new WorkerLoaderException("Zero length resource found by the name of " + strResourceName);
			}

			using(BinaryReader sr = new BinaryReader(inStream))
			{
				// Header layout: 4-byte signature, 12-byte name, two 16-bit MS-DOS date and time
				// fields, 32-bit unpacked size, 32-bit window size, 28 bytes in all.
				_SSMHEAD head = new _SSMHEAD(_SSMHEAD_SIZEOF_NAME);
				bool isCompressed = false;
				head.Sig = sr.ReadUInt32();
				if (_SSM_SIGNATURE == head.Sig)
				{
					isCompressed = true;
					head.Name = sr.ReadBytes(_SSMHEAD_SIZEOF_NAME);
					head.Date = sr.ReadUInt16();
					head.Time = sr.ReadUInt16();
					head.UPSize = sr.ReadUInt32();
					head.WinSize = sr.ReadInt32();
				}
				else
				{
					inStream.Seek(0, SeekOrigin.Begin);
				}

				// Get a buffer to hold the compressed data
				byte[] packedBuffer = new byte[inStream.Length];

				// Read the whole stream 
				int intBytesToRead = (int) inStream.Length;
				int intBytesRead = 0;
				while (intBytesToRead > 0) 
				{
					// Read may return anything from 0 to numBytesToRead.
					int n = inStream.Read(packedBuffer, intBytesRead, intBytesToRead);
					// Break when the end of the file is reached.
					if (n == 0)
					{
						break;
					}

					intBytesRead += n;
					intBytesToRead -= n;
				}

				if (!isCompressed)
				{
					return packedBuffer;
				}

				// Get a buffer to hold the decompressed data
				byte[] unpackedByteArray = new byte[head.UPSize];

				// Unpack
				if (!SSMUnpack(packedBuffer, unpackedByteArray))
				{	
					throw new WorkerLoaderException("Error occurred decompressing resource: " + strResourceName);
				}
				return unpackedByteArray;
			}
		}
	}

	private string GetWorkerDllTempPath(string strWorkerDLLName, string strGuid)
	{
		string strWorkerDllTempPath = "";
		// Order of choice: DefaultSSMPath, then the INI file next to the assembly, then the per-OS
		// default folder, then the Windows folder.
		if (null != DefaultSSMPath && 0 != DefaultSSMPath.Length) strWorkerDllTempPath = DefaultSSMPath;
		if (strWorkerDllTempPath.Length == 0)
		{
			try
			{
				strWorkerDllTempPath = NativeOS.GetWorkerDllTempPathFromIniFile();
			}
			catch { }
		}
		if (strWorkerDllTempPath.Length == 0)
		{
			bool bVista = false;
			// on Vista UAC prevents writing to common app data folder
			try
			{
				// Any NT version above 4 counts here, so everything from Windows 2000 on uses the
				// user's temp folder.
				bVista = (Environment.OSVersion.Platform == PlatformID.Win32NT) &&
					(Environment.OSVersion.Version.Major > 4);
				if (bVista)
				{
					strWorkerDllTempPath = Path.GetTempPath();
				}
				else
				{
					// on non-Vista use the common app data folder
					strWorkerDllTempPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				}
			}
			catch { }
			if (strWorkerDllTempPath.Length == 0)
			{
				// otherwise use the windows folder
				StringBuilder sb = new StringBuilder(Convert.ToInt32(NativeOS.MAX_PATH_AND_FILENAME));
				NativeOS.GetWindowsDirectory(sb, NativeOS.MAX_PATH_AND_FILENAME);
				strWorkerDllTempPath = sb.ToString();
			}
			if (bVista)
			{
				StringBuilder sb = new StringBuilder(Convert.ToInt32(NativeOS.MAX_PATH_AND_FILENAME));
				NativeOS.GetLongPathName(strWorkerDllTempPath, sb, NativeOS.MAX_PATH_AND_FILENAME); // because Vista returns an 8.3 path
				strWorkerDllTempPath = sb.ToString();
			}
			strWorkerDllTempPath = Path.Combine(strWorkerDllTempPath, "Drarivan");
			strWorkerDllTempPath = Path.Combine(strWorkerDllTempPath, strGuid);
		}
		// 64-bit processes get their own "x64" subfolder so 32- and 64-bit copies of the same DLL
		// name never collide.
		if (IntPtr.Size == 8)
		{
			strWorkerDllTempPath = Path.Combine(strWorkerDllTempPath, "x64");
		}
		return Path.Combine(strWorkerDllTempPath, strWorkerDLLName);
	}

	private bool WriteWorkerLibFile(string workerDLLPath, byte[] abResource)
	{
		string strWorkerDllTempPath = Path.GetDirectoryName(workerDLLPath);
		try
		{
			if (!Directory.Exists(strWorkerDllTempPath))
			{
				Directory.CreateDirectory(strWorkerDllTempPath);
				// Returning false after creating the folder makes the caller sleep and retry; the
				// write happens on the next pass.
				return false;
			}
		}
		catch(IOException)
		{
			return false;
		}
		// An existing file is kept; the caller compares its bytes with the resource and deletes it
		// if they differ.
		if (File.Exists(workerDLLPath))
		{
			return true;
		}
		try
		{
			// CreateNew fails if another process created the file in the meantime; that
			// IOException becomes a retry.
			using (FileStream outFile = File.Open(workerDLLPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
			{
				using (BinaryWriter bw = new BinaryWriter(outFile))
				{
					bw.Write(abResource);
				}
			}
			return true;
		}
		catch (IOException)
		{
			return false;
		}
	}

	/// <summary>
	/// Takes a byte array from the embedded resource and writes it to disk so that it can be
	/// loaded with LoadLibrary.
	/// </summary>
	/// <param name="strWorkerDllName">the file name in the temporary folder to use</param>
	private void LoadWorkerDllFromAssemblyResource(string strWorkerDllName, string strGuid, string strResourceName)
	{
		// get the contents of the DLL
		byte[] unpackedByteArray = ReadResourceSSM(strWorkerDllName, strResourceName);

		// build a temporary file name
		m_strWorkerLibNameAndPath = GetWorkerDllTempPath(strWorkerDllName, strGuid);

		// open a file stream and write the unpacked contents of the ssm to the dll to a file
		const int nSleepTime = 100;
		// Up to 100 attempts 100 ms apart, about 10 seconds, to survive other processes writing or
		// holding the same file.
		const int nRetries = 100;
		for (int j = 0; j < nRetries; j++)
		{
			if (!WriteWorkerLibFile(m_strWorkerLibNameAndPath, unpackedByteArray))
			{
				Thread.Sleep(nSleepTime);
				continue;
			}

			// open the file to ensure that it holds exactly the contents of the resource;
			// it stays open without write sharing until the library has been loaded
			FileStream fsWorkerLib;
			try
			{
				// Opened with read-only sharing so no one can change the file between the content
				// check and LoadLibrary.
				fsWorkerLib = File.Open(m_strWorkerLibNameAndPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (IOException)
			{
				Thread.Sleep(nSleepTime);
				continue;
			}
			using (fsWorkerLib)
			{
				if (!WorkerLibFileMatches(fsWorkerLib, unpackedByteArray))
				{
					fsWorkerLib.Close();
					try
					{
						File.Delete(m_strWorkerLibNameAndPath);
					}
					catch (IOException) { }
					catch (UnauthorizedAccessException) { }
					Thread.Sleep(nSleepTime);
					continue;
				}

				// load the library
				m_hWorkerLib = NativeOS.LoadLibrary(m_strWorkerLibNameAndPath);
			}

			if (m_hWorkerLib != IntPtr.Zero)
			{
				break;
			}

			Thread.Sleep(nSleepTime);
		}
		if (m_hWorkerLib == IntPtr.Zero)
		{
			throw new WorkerLoaderException("Failed to load worker dll: " + m_strWorkerLibNameAndPath);
		}
	}

	private static bool WorkerLibFileMatches(Stream stream, byte[] abExpected)
	{
		// A length mismatch rejects at once; otherwise every byte is compared in 80 KB blocks.
		if (stream.Length != abExpected.Length)
		{
			return false;
		}
		byte[] buffer = new byte[81920];
		int offset = 0;
		int n;
		while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
		{
			if (offset + n > abExpected.Length)
			{
				return false;
			}
			for (int i = 0; i < n; i++)
			{
				if (buffer[i] != abExpected[offset + i])
				{
					return false;
				}
			}
			offset += n;
		}
		return offset == abExpected.Length;
	}

	/// <summary>
	/// Takes a byte array from the embedded resource and calls a special Load library
	/// </summary>
	/// <param name="strWorkerDllName">the name of the worker dll</param>
	private void MemoryLoadWorkerDllFromAssemblyResource(string strWorkerDllName, string strGUID, string strResourceName)
	{
		// get the contents of the DLL
		byte[] unpackedByteArray = ReadResourceSSM(strWorkerDllName, strResourceName);

		m_memoryModule = MemoryModule.LoadLibrary(unpackedByteArray);
		if (m_memoryModule == IntPtr.Zero)
		{
			throw new WorkerLoaderException("Failed to load worker dll: " + strWorkerDllName);
		}
	}

	/// <summary>
	/// Copied from SSMUnpack API; unpacks the buffer passed in
	/// note frequency tables are already inverted since
	/// MCT already compresses with the frequency table
	/// </summary>
	private bool SSMUnpack(byte[] InBuffer, byte[] OutBuffer)
	{
		// Input format: a byte below 0xC0 maps through the frequency table to one literal;
		// 0xF0-0xFE copies (low nibble + 1) raw bytes; 0xFF 0xFF ends; 0xC0-0xEF start a
		// back-reference.
		uint token, length, offset;
		byte c;

		int srcIndex = 0;
		int destIndex = 0;
		while (true) 
		{
			c = InBuffer [srcIndex++];
			// There are no bounds checks inside the loop; malformed input surfaces as
			// IndexOutOfRangeException.
			if (c < 0xC0) 
			{ /* rminus frequent literal */
				OutBuffer [destIndex++] = (byte)SSMInverseFreq [c];
			} 
			else if (c >= 0xF0 ) 
			{ /* not an rminus */
				if (c == 0xFF) 
				{	// check for EOF 
					if (InBuffer [srcIndex++] != 0xFF)
						return false;
					break;
				}
				c &= 0x0F;

				// Output literal
				do 
				{
					OutBuffer [destIndex++] = InBuffer [srcIndex++];
				} while (c-- != 0);
				continue; /* for while */
			} 
			else
			{
				token = ((uint)((uint)c << 8)) + InBuffer [srcIndex++];
				// Now we have a two-byte token. Find the length and offset.
				if ((token & 0x2000) == 0) 
				{ /* 8KB model, 3.4 split */
					// 2-byte form: length 3..10 from bits 10-12, distance 1..1024 from the low 10
					// bits, e.g. token 0xC405 copies 4 bytes starting 6 back.
					length = ((token >> 10) & 7) + 3;
					offset = ((token >> 0) & 1023);
				} 
				else 
				{ /* 64KB model, 4.8 split */
					// 3-byte form: length 4..67 from bits 6-11, a 14-bit offset from the low 6
					// bits and the next byte.
					length = ((token >> 6) & 63) + 4;
					offset = ((token & 63) << 8) + InBuffer [srcIndex++];
				}

				// Copy bytes
				int copyIndex = destIndex - (int)(offset + 1);
				// Copies one byte at a time so overlapping runs, with the distance shorter than
				// the length, repeat recent output.
				while (length-- > 0) 
				{
					OutBuffer [destIndex++] = OutBuffer [copyIndex++];
				}

			}

		}
		// Succeeds only when the output was filled exactly to UPSize.
		return ( (srcIndex <= InBuffer.Length) && (OutBuffer.Length == destIndex) );
	}
	#endregion
}
}
