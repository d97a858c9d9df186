using System;
using System.Runtime.InteropServices;
using Drarivan.Common;

namespace Drarivan.Loader.Net
{
/// <summary>
/// Helper class to load and unload worker library. It makes sure the worker library is 
/// only loaded once by one process. On Process_Exit(), the worker library is unloaded 
/// and temp file is deleted. 
/// This class is designed to be used in an unmanaged way. There is only one instance 
/// and all the members are shared/static.
/// </summary>
internal class WorkerCleanUp
{
	public static string strFilePath;
	public static IntPtr hWorkerLib = IntPtr.Zero;
	public static IntPtr memoryModule = IntPtr.Zero;
	private delegate bool WorkerCanDestroyDelegate();

	private static EventHandler eventH = new EventHandler(WorkerCleanUp.ProcessExitHandler);
	private static bool hasAttachedExitHandler = false;

	public static bool WorkerLoaded()
	{
		return  hWorkerLib != IntPtr.Zero;
	}

	public static void ProcessExitHandler(object sender, EventArgs e)
	{
        // We need to collect all garbage to ensure that the worker dll can be destroyed
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        if (hWorkerLib != IntPtr.Zero)
		{
			// Assumes the disk-loaded worker exports WorkerCanDestroy; unlike the memory path, no
			// null check precedes the call.
			IntPtr p = NativeOS.GetProcAddress(hWorkerLib, "WorkerCanDestroy");
			WorkerCanDestroyDelegate workerCanDestroy = (WorkerCanDestroyDelegate) Marshal.GetDelegateForFunctionPointer(p, typeof(WorkerCanDestroyDelegate));
			if (workerCanDestroy())
			{
				int nRC = 0;
				// Up to 100 attempts until FreeLibrary reports success; the handle is cleared only
				// on success.
				for (int i = 0; nRC == 0 && i < 100; ++i)
				{
					nRC = NativeOS.FreeLibrary(hWorkerLib);
				}
				if (nRC != 0)
				{
					hWorkerLib = IntPtr.Zero;
				}
			}
		}

		// On Process_Exit(), the worker library is unloaded and temp file is deleted. 
        try
        {
            // The file is deleted only once the library is unloaded, since Windows keeps a loaded
            // DLL file locked.
            if (strFilePath != null && hWorkerLib == IntPtr.Zero && strFilePath.Length > 0)
            {
                System.IO.File.Delete(strFilePath);
            }
        }
        catch (System.IO.IOException)
        { }
        catch (UnauthorizedAccessException)
        { }

        if( IntPtr.Zero != memoryModule )
		{
			bool bCanDestroy = false;
			IntPtr p = MemoryModule.GetProcAddress(memoryModule, "WorkerCanDestroy");
			if( IntPtr.Zero != p )
			{
				WorkerCanDestroyDelegate workerCanDestroy = 
					(WorkerCanDestroyDelegate) Marshal.GetDelegateForFunctionPointer(p, typeof(WorkerCanDestroyDelegate));
				bCanDestroy = workerCanDestroy();
			}

			if( bCanDestroy )
			{
				// FreeLibrary procedure will eventually return false when calling the n+1 time
				// where n == number of times Memory load has been called
				bool bRetCode;
				do
				{
					bRetCode = MemoryModule.FreeLibrary(memoryModule);
				}
				while(bRetCode);

				memoryModule = IntPtr.Zero;
			}
		}
	}
	public static void Initialize(string FilePath, IntPtr WorkerLib)
	{
		WorkerCleanUp.strFilePath = FilePath;
		WorkerCleanUp.hWorkerLib = WorkerLib;
		AttachProcessExitHandler();
	}

	public static void Initialize(IntPtr memModule) 
	{
		WorkerCleanUp.memoryModule = memModule;
		AttachProcessExitHandler();
	}

	private static void AttachProcessExitHandler()
	{
		// only attach one time
		if (hasAttachedExitHandler)
		{
			return;
		}

		hasAttachedExitHandler = true;
		try
		{
			if (AppDomain.CurrentDomain != null)
			{
				AppDomain.CurrentDomain.DomainUnload += new EventHandler(ProcessExitHandler);
				AppDomain.CurrentDomain.ProcessExit += new EventHandler (ProcessExitHandler);
			}
		}
		catch { }
	}
}
}
