using System;
using System.IO;
using System.Reflection;
using ZaldeRix.PixCore;
using System.Collections.Generic;

namespace ZaldeRix.PixScan
{
  /// <summary>
  /// thunk layer facade
  /// </summary>
  static class ThunkWrapper
  {
    /// <summary>
    /// strings representing thunk assembly and types
    /// </summary>
    private const string
      ThunkAssemblyName = "Renrilio.Torravo.ThunkDriver",
      ThunkName = "Renrilio.Torravo.Thunk.Thunk",
      ThunkGetDriverListMethodName = "GetScannerDrivers",
      ThunkGetDriverMethodName = "GetDriver",
      ThunkDisposeMethodName = "DisposeThunk",
      ThunkFactoryName = "Renrilio.Torravo.Thunk.ThunkFactory",
      ThunkGetThunkMethodName = "GetThunk";

    /// <summary>
    /// static member contains reference to loaded thunk layer assembly
    /// </summary>
    static Assembly m_ThunkAssembly;

    /// <summary>
    /// Returns list of scaner drivers.
    /// </summary>
    /// <param name="scanersType">Type of scanners to get</param>
    /// <returns>list of scanner drivers</returns>
    public static List<IIsisDriverInformation> GetThunkScannerDrivers(ScannerType scanersType)
    {            
      // Stays null if the invoked method returns null. Failures are rethrown by HandleError rather
      // than producing null.
      List<IIsisDriverInformation> thunkDriverList = null;
      HandleError(() =>
      {
        Assembly thunkAssembly = LoadThunk();      
        MethodInfo method = thunkAssembly.GetType(ThunkName, true).GetMethod(ThunkGetDriverListMethodName);
        // Each call asks the factory for a thunk instance with an empty string argument. Whether
        // instances are shared is up to the factory.
        object thunkInstance = thunkAssembly.GetType(ThunkFactoryName).GetMethod("GetThunk", new Type[] { typeof(string) }).Invoke(null, new object[] {""});
        // The method takes a flag where true means connected scanners only and false means all
        // installed ones.
        thunkDriverList = (List<IIsisDriverInformation>)method.Invoke(thunkInstance, new object[] { scanersType == ScannerType.ConnectedScanners });
      });

      return thunkDriverList;
    }

    /// <summary>
    /// Dispose thunk assembly.
    /// </summary>
    public static void DisposeThunk()
    {
      HandleError(() =>
      {
        if (m_ThunkAssembly != null)
        {
          Type factoryType = LoadThunk().GetType(ThunkFactoryName, true);
          MethodInfo method = factoryType.GetMethod(ThunkDisposeMethodName);
          try
          {            
            // Failures from the thunk's own dispose are swallowed so that the cached assembly
            // reference is still cleared.
            method.Invoke(null, null);
          }
          catch (Exception)
          { }

          // Clearing the reference makes the next LoadThunk resolve the assembly again. An
          // assembly already loaded into the domain stays loaded.
          m_ThunkAssembly = null;
        }
      });
    }

    /// <summary>
    /// Returns instance of thunk driver. 
    /// </summary>
    /// <param name="driverName">driver name</param>
    /// <param name="modelName">model name</param>
    /// <param name="initOnLoad">init on load</param>
    /// <param name="driverPlatform">driver platform</param>
    /// <returns>instance of thunk driver</returns>
    public static IIsisDriver GetThunkDriver(string driverName, string modelName, bool initOnLoad, DriverPlatform driverPlatform)
    {                     
      IIsisDriver thunkDriver = null;
      HandleError(() =>
      {
        Assembly thunkAssembly = LoadThunk();
        MethodInfo method = thunkAssembly.GetType(ThunkName, true).GetMethod(ThunkGetDriverMethodName);
        object thunkInstance = thunkAssembly.GetType(ThunkFactoryName).GetMethod("GetThunk", new Type[] { typeof(string) }).Invoke(null, new object[] { "" });
        thunkDriver = (IIsisDriver)method.Invoke(thunkInstance, new object[] { driverName, modelName, initOnLoad, driverPlatform });

      });
      return thunkDriver;
    }

    /// <summary>
    /// Checks whether the thunk layer can be loaded.
    /// If it could not be loaded false is returned, otherwise true.
    /// </summary>
    /// <returns>status</returns>
    public static bool ThunkExists()
    {
      bool result = false;

      try
      {
        result = LoadThunk() != null;
      }
      catch(Exception ex)
      {
        if(PixScanTracer.Trace.Enabled())
          PixScanTracer.Trace.Warning("Following exception occured in ThunkExists method: {0}",ex.ToString());
      }
      return result;
    }

    /// <summary>
    /// Gets default driver platform
    /// </summary>
    /// <value>default driver platform</value>
    public static DriverPlatform DefaultDriverPlatform
    {
      get
      {
        // A 4-byte pointer means a 32-bit process, so a 32-bit driver is picked. Anything else is
        // treated as x64.
        return IntPtr.Size == 4 ? DriverPlatform.Win32 : DriverPlatform.X64;
      }
    }

    /// <summary>
    /// handle iSIS errors and catches native driver not found exception
    /// </summary>
    /// <param name="action">action to perform</param>
    private static void HandleError(Action action)
    {
      try
      {
        action();
      }
      catch (TargetInvocationException ex)
      {
        // Unwraps reflection invocation failures so callers see the thunk's own exception.
        // Throwing it this way resets its stack trace.
        throw ex.InnerException;
      }
      catch (FileNotFoundException ex)
      {
        if(PixScanTracer.Trace.Enabled())
          PixScanTracer.Trace.Info("Following exception occurs when Thunk layer is loaded from {0} :\n{1}",ex.FileName,ex.ToString());

        throw new PixThunkNotFoundException(ex);
      }
    }
    
    /// <summary>
    /// loads thunk assembly if not already loaded
    /// </summary>
    /// <returns>handle to loaded thunk</returns>
    private static Assembly LoadThunk()
    {

      // Caching is not synchronized, so concurrent first calls may each load and assign.
      if (m_ThunkAssembly != null)
        return m_ThunkAssembly;
 
      Assembly thunkAssembly = null;
      try
      {
        // Lookup order: by assembly name first, then the core modules directory, then the
        // BelsaniaDir directory.
        thunkAssembly = Assembly.Load(ThunkAssemblyName);
      }
      catch(FileNotFoundException tfnfEx)
      {
        if (PixScanTracer.Trace.Enabled())
          PixScanTracer.Trace.Warning("Following exception occured in LoadThunk {0}", tfnfEx.ToString());
      }

      if (thunkAssembly == null && !String.IsNullOrEmpty(PixRegister.CoreModulesDir))
      {
        try
        {
          thunkAssembly = Assembly.LoadFrom(Path.Combine(PixRegister.CoreModulesDir, "Renrilio.Torravo.ThunkDriver.dll"));

        }
        catch (FileNotFoundException tfnfEx)
        {
          if (PixScanTracer.Trace.Enabled())
            PixScanTracer.Trace.Warning("Following exception occured in LoadThunk {0}",tfnfEx.ToString());
        }
      }

      if (thunkAssembly == null && !String.IsNullOrEmpty(PixRegister.BelsaniaDir))
      {
        // Last resort without a catch, so a missing file here raises FileNotFoundException to the
        // caller. A null result is cached as null and retried next call.
        thunkAssembly = Assembly.LoadFrom(Path.Combine(PixRegister.BelsaniaDir, "Renrilio.Torravo.ThunkDriver.dll"));
      }      
      m_ThunkAssembly = thunkAssembly;

      return m_ThunkAssembly;
    }

  }
}
