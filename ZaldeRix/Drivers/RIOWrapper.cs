/*
 * Exposes a managed IReplaceableIO to native code as a table of C-callable file functions.
 * GetRIOTagValue wraps the private Create, Open, Close, Write, Read, Seek and Unlink methods in
 * delegates, keeps them alive with GCHandles, writes their function pointers into unmanaged memory
 * laid out as PixIOStruct and returns that memory's address as a long. Native callers get back
 * integer file handles, which m_FileHandles maps to the objects the IReplaceableIO produced, and
 * they pass these handles to the later calls. The IReplaceableIO calls run inside try blocks that
 * turn exceptions, and false results, into negative return codes. ReleaseHandle frees the delegate
 * handles and the struct memory.
 */
namespace ZaldeRix.Drivers
{
	using System;
	using System.Collections.Generic;
	using ZaldeRix.PixCore;
	using System.Runtime.InteropServices;
	using System.IO;

	class RIOWrapper : SafeHandle
	{
		private delegate int CloseFunc(Int64 hand);

		private delegate Int64 CreateFunc(
			[MarshalAs(UnmanagedType.LPWStr)]string fileName, UInt32 fileType,
			Int32 owner, Int32 location, Int32 attribute);

		private delegate Int64 OpenFunc(
			[MarshalAs(UnmanagedType.LPWStr)]string fileName, UInt32 fileType,
			Int32 owner, Int32 location, Int32 attribute);

		/// <summary>
		/// Marshalled field by field into unmanaged memory by StructureToPtr, so the field order
		/// and types define the layout the native side reads; reordering or retyping a field shifts
		/// every later function pointer.
		/// </summary>
		internal struct PixIOStruct
		{
			public Int16 version;
			public IntPtr create;
			public IntPtr unlink;
			public IntPtr open;
			public IntPtr close;
			public IntPtr write;
			public IntPtr read;
			public IntPtr seek;
			public IntPtr getBlock;
			public IntPtr mkDir;
			public IntPtr findFirst;
			public IntPtr findNext;
			public IntPtr findClose;
		};

		private delegate Int32 ReadFunc(Int64 hand, IntPtr buffer, Int32 count);

		private delegate Int32 SeekFunc(Int64 hand, Int32 offset, Int32 origin);

		private delegate Int32 UnlinkFunc(
			[MarshalAs(UnmanagedType.LPWStr)]string fileName, Int16 @ref);


		private delegate Int32 WriteFunc(Int64 hand, IntPtr buffer, Int32 count);


		/// <summary>
		/// Starts with a zero base handle; validity is tracked through m_StructMemory instead (see
		/// IsInvalid). The finally block disposes the instance if any field setup throws before
		/// cleanupNeeded is cleared.
		/// </summary>
		public RIOWrapper(IReplaceableIO rio)
			: base(IntPtr.Zero, true)
		{
			bool cleanupNeeded = true;
			try
			{
				m_IO = rio;
				m_DelegateHandles = new List<GCHandle>();
				m_FileHandles = new Dictionary<long, object>();

				cleanupNeeded = false;
			}
			finally
			{
				if (cleanupNeeded)
				{
					Dispose(true);
				}
			}
		}

		/// <summary>
		/// Can be called only after construction, since it fills m_DelegateHandles. getBlock,
		/// mkDir, findFirst, findNext and findClose are never assigned, so they stay IntPtr.Zero in
		/// the marshalled table.
		/// </summary>
		public unsafe long GetRIOTagValue()
		{
			CreateFunc createFunc = new CreateFunc(Create);

			OpenFunc openFunc = new OpenFunc(Open);

			CloseFunc closeFunc = new CloseFunc(Close);

			WriteFunc writeFunc = new WriteFunc(Write);

			ReadFunc readFunc = new ReadFunc(Read);

			SeekFunc seekFunc = new SeekFunc(Seek);

			UnlinkFunc unlinkFunc = new UnlinkFunc(Unlink);

			// A function pointer from GetFunctionPointerForDelegate stays valid only while its
			// delegate is alive; these handles keep each delegate reachable after this method
			// returns, until ReleaseHandle frees them.
			GCHandle createGCHandle = GCHandle.Alloc(createFunc);
			m_DelegateHandles.Add(createGCHandle);

			GCHandle openGCHandle = GCHandle.Alloc(openFunc);
			m_DelegateHandles.Add(openGCHandle);

			GCHandle closeGCHandle = GCHandle.Alloc(closeFunc);
			m_DelegateHandles.Add(closeGCHandle);

			GCHandle writeGCHandle = GCHandle.Alloc(writeFunc);
			m_DelegateHandles.Add(writeGCHandle);

			GCHandle readGCHandle = GCHandle.Alloc(readFunc);
			m_DelegateHandles.Add(readGCHandle);

			GCHandle seekGCHandle = GCHandle.Alloc(seekFunc);
			m_DelegateHandles.Add(seekGCHandle);

			GCHandle unlinkGCHandle = GCHandle.Alloc(unlinkFunc);
			m_DelegateHandles.Add(unlinkGCHandle);

			PixIOStruct pixIOStruct;
			pixIOStruct = new PixIOStruct();

			pixIOStruct.version = 4;
			IntPtr createFuncPtr = Marshal.GetFunctionPointerForDelegate(createFunc);
			pixIOStruct.create = createFuncPtr;

			IntPtr openFuncPtr = Marshal.GetFunctionPointerForDelegate(openFunc);
			pixIOStruct.open = openFuncPtr;

			IntPtr closeFuncPtr = Marshal.GetFunctionPointerForDelegate(closeFunc);
			pixIOStruct.close = closeFuncPtr;

			IntPtr writeFuncPtr = Marshal.GetFunctionPointerForDelegate(writeFunc);
			pixIOStruct.write = writeFuncPtr;

			IntPtr readFuncPtr = Marshal.GetFunctionPointerForDelegate(readFunc);
			pixIOStruct.read = readFuncPtr;

			IntPtr seekFuncPtr = Marshal.GetFunctionPointerForDelegate(seekFunc);
			pixIOStruct.seek = seekFuncPtr;

			IntPtr unlinkFuncPtr = Marshal.GetFunctionPointerForDelegate(unlinkFunc);
			pixIOStruct.unlink = unlinkFuncPtr;

			// The table lives in unmanaged memory so its address stays fixed for native code; the
			// pointer is kept in m_StructMemory for FreeHGlobal in ReleaseHandle. fDeleteOld is
			// false because the memory is fresh.
			m_StructMemory = Marshal.AllocHGlobal(Marshal.SizeOf(pixIOStruct));
			Marshal.StructureToPtr(pixIOStruct, m_StructMemory, false);
            return (long)m_StructMemory.ToPointer();
		}

		private Int64 Create(string fileName, uint fileType, int owner,
			int location, int attribute)
		{
			// The same negative code is returned for a null result and for any exception, so a
			// native caller cannot tell those two failures apart.
			Int64 newHandle = -4508;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Try to create file: {0}", fileName);

			try
			{
				// Enum.Parse accepts the decimal text of the number, so fileType 3 becomes the
				// PixFileType whose value is 3; the ASCII initializer only supplies the enum type.
				PixFileType ft = PixFileType.ASCII;
				ft = (PixFileType)
					Enum.Parse(ft.GetType(), fileType.ToString(), true);

				object createdFile = m_IO.Create(fileName, ft);

				// Handles are added to the map only on success, so a failed create leaves no entry
				// behind.
				if (null != createdFile)
				{
					newHandle = GenerateFileHandle();
					m_FileHandles[newHandle] = createdFile;
				}
				else
					newHandle = -4508;
			}
			catch (Exception)
			{
				if (NativeTracer.Tracer.Enabled())
					NativeTracer.Tracer.Info("Error during creating file: {0}", fileName);

				newHandle = -4508;
			}

			return newHandle;
		}

		private Int64 Open(string fileName, uint fileType, int owner,
			int location, int attribute)
		{
			Int64 newHandle = -4515;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Try to open file: {0}", fileName);

			try
			{
				PixFileType ft = PixFileType.ASCII;
				ft = (PixFileType)
					Enum.Parse(ft.GetType(), fileType.ToString(), true);

				// The low nibble of attribute carries the access mode and the next nibble the
				// share mode; for example attribute 0x21 gives access 1 and share 0x20.
				PixFileAccess a = (PixFileAccess)(attribute & 0xF);
				PixFileShare s = (PixFileShare)(attribute & 0xF0);

				object openedFile = m_IO.Open(fileName, ft, a, s);

				if (null != openedFile)
				{
					newHandle = GenerateFileHandle();
					m_FileHandles[newHandle] = openedFile;
				}
				else
					newHandle = -4515;
			}
			catch (Exception)
			{
				if (NativeTracer.Tracer.Enabled())
					NativeTracer.Tracer.Info("Error during opening file: {0}", fileName);

				newHandle = -4515;
			}

			return newHandle;
		}

		private Int32 Close(Int64 hand)
		{
			Int32 retVal = 0;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Try to close file with handle: {0}", hand);

			try
			{
				// An unknown handle makes the dictionary indexer throw, which lands in the catch
				// and returns the failure code.
				if (!m_IO.Close(m_FileHandles[hand]))
					retVal = -4507;
			}
			catch (Exception)
			{
				retVal = -4507;
			}
			finally
			{
				// Runs whether or not Close succeeded, so the handle is gone after any close
				// attempt and later calls on it fail.
				m_FileHandles.Remove(hand);
			}

			return retVal;
		}

		private Int32 Write(Int64 hand, IntPtr buffer, Int32 count)
		{
			Int32 result = 0;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Try to write {0} bytes", count);

			try
			{
				// The native buffer is copied into a managed array of exactly count bytes before
				// being passed on; a count of zero writes an empty array.
				Byte[] data = new Byte[count];
				Marshal.Copy(buffer, data, 0, count);

				if (!m_IO.Write(m_FileHandles[hand], data))
					result = -4512;
			}
			catch (Exception)
			{
				result = -4512;
			}

			return result;
		}

		private Int32 Read(Int64 hand, IntPtr buffer, Int32 count)
		{
			Int32 result = 0;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Try to read {0} bytes", count);

			try
			{
				Byte[] data = new Byte[count];
				// Read returns how many bytes it filled, and only that many are copied back into
				// the native buffer, so a short read of 10 out of 100 leaves the other 90 native
				// bytes untouched.
				result = m_IO.Read(m_FileHandles[hand], data, count);

				Marshal.Copy(data, 0, buffer, result);
			}
			catch (Exception)
			{
				result = -4546;
			}

			return result;
		}

		private Int32 Seek(Int64 hand, Int32 offset, Int32 origin)
		{
			Int32 result = 0;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Seek to offset {0}", offset);

			// Origin 0, 1 and 2 map to SeekOrigin Begin, Current and End. This parse sits before
			// the try block, so its failures are not converted to the -4517 code.
			SeekOrigin realOrigin = SeekOrigin.Begin;
			realOrigin = (SeekOrigin)
				Enum.Parse(realOrigin.GetType(), origin.ToString(), true);

			try
			{
				result = m_IO.Seek(m_FileHandles[hand], offset, realOrigin);
			}
			catch (Exception)
			{
				result = -4517;
			}

			return result;
		}

		private Int32 Unlink(string fileName, Int16 @ref)
		{
			Int32 result = 0;

			if (NativeTracer.Tracer.Enabled())
				NativeTracer.Tracer.Info("Try to unlink file {0}", fileName);

			try
			{
				if (!m_IO.Unlink(fileName))
					result = -4524;
			}
			catch (Exception)
			{
				result = -4524;
			}

			return result;
		}

		/// <summary>
		/// Frees every delegate handle first, then the table memory; zeroing m_StructMemory makes
		/// IsInvalid report true afterwards. Open file objects are dropped from the map without
		/// being closed.
		/// </summary>
		protected override bool ReleaseHandle()
		{
			for (int i = 0; i < m_DelegateHandles.Count; ++i)
			{
				GCHandle deleg = m_DelegateHandles[i];
				deleg.Free();
			}

			Marshal.FreeHGlobal(m_StructMemory);

			m_StructMemory = IntPtr.Zero;
			m_FileHandles.Clear();
			return true;
		}

		Int64 GenerateFileHandle()
		{
			// Handles start at 1 and only grow, so a closed handle's number is never reused within
			// one wrapper.
			long newHandle = m_FileHandleCount + 1;
			m_FileHandleCount = newHandle;
			return newHandle;
		}

		public IReplaceableIO RIO
		{
			get
			{ return m_IO; }
		}

		public override bool IsInvalid
		{
			// Invalid until GetRIOTagValue has allocated the table, and again once ReleaseHandle
			// has cleared it.
			get { return (IsClosed || (m_StructMemory == IntPtr.Zero)); }
		}

		private ValueType m_GCHandle;

		private IReplaceableIO m_IO;
		private List<GCHandle> m_DelegateHandles;
		IntPtr m_StructMemory;
		/// <summary>
		/// Maps each handle given to native code to the object returned by IReplaceableIO.Create or
		/// Open; entries are removed by Close and by ReleaseHandle.
		/// </summary>
		Dictionary<long, object> m_FileHandles;
		long m_FileHandleCount;
	}
}
