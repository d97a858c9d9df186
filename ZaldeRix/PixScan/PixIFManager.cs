/*
 * Shares one PixIFDriver per normalized file name among all callers, counting how many readers and
 * writers hold it. GetReadFileDriver and GetWriteFileDriver first call OpenFile, which finds or
 * creates the PixIFFile entry and raises its count. They then open the file and start change
 * monitoring only if the driver has no file open yet. Each successful get must be paired with a
 * CloseFile that uses the same name, read flag and rio. When the combined count reaches zero,
 * monitoring stops, both dictionaries drop the entry and the driver is disposed. All of this
 * bookkeeping runs under m_Sync on the single Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
  /// <summary>
  /// Class represents PixIF manager.
  /// </summary>
  class PixIFManager
  {
    /// <summary>
    /// String == is an ordinal comparison, so keys match only when they are exactly equal. Case is
    /// folded earlier by NormalizeFileName when no rio is given.
    /// </summary>
    public class PixIFComparer : IEqualityComparer<string>
    {
      public bool Equals(string left, string right)
      {
        return left == right;
      }

      public int GetHashCode(string obj)
      {
        return obj.GetHashCode();
      }
    }

    /// <summary>
    /// Holds one driver, created in the constructor, together with separate counts of its readers
    /// and writers.
    /// </summary>
    public class PixIFFile : DisposableObject
    {
      private readonly PixIFDriver m_driver = new PixIFDriver();
      private int m_ReaderCounter = 0;
      private int m_WriterCounter = 0;

      public PixIFFile()
      {
        m_driver.CreateDriver();
      }

      internal PixIFDriver Driver
      {
        get
        {
          lock(SyncRoot)
            return m_driver;
        }
      }

      /// <summary>
      /// Each call needs a later Unlock with the same flag, or Counter never returns to zero.
      /// </summary>
      public PixIFDriver Lock(bool read)
      {
        lock(SyncRoot)
        {
          if (read)
            ++m_ReaderCounter;
          else
            ++m_WriterCounter;

          return m_driver;
        }
      }

      /// <summary>
      /// The counts stop at zero, so an extra Unlock cannot push Counter negative.
      /// </summary>
      public void Unlock(bool read)
      {
        lock(SyncRoot)
        {
          if (read)
          {
            if (m_ReaderCounter > 0)
              --m_ReaderCounter;
          }
          else
          {
            if (m_WriterCounter > 0)
              --m_WriterCounter;
          }
        }
      }

      /// <summary>
      /// CloseFile disposes the entry when this sum reaches zero. Example: two readers and one
      /// writer give 3, and three CloseFile calls bring it to 0.
      /// </summary>
      public int Counter
      {
        get
        {
          lock(SyncRoot)
            return m_ReaderCounter + m_WriterCounter;
        }
      }

      /// <summary>
      /// Unlike Counter, Readers and Writers read their fields without taking SyncRoot.
      /// </summary>
      public int Readers
      {
        get { return m_ReaderCounter; }
      }

      public int Writers
      {
        get { return m_WriterCounter; }
      }

      /// <summary>
      /// base.Dispose runs in the finally block, so it still runs if disposing the driver throws.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        try
        {
          if (disposing && m_driver != null)
            m_driver.Dispose();
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }

    /// <summary>
    /// Paired with m_NormalizedFileNames, the reverse lookup from driver to key. OpenFile and
    /// CloseFile add and remove entries in both maps together.
    /// </summary>
    private readonly Dictionary<string, PixIFFile> m_Drivers = new Dictionary<string, PixIFFile>(new PixIFComparer());
    private readonly Dictionary<PixIFDriver, string> m_NormalizedFileNames = new Dictionary<PixIFDriver, string>();
    /// <summary>
    /// Guards both dictionaries. C# locks are reentrant, so the Get methods can call OpenFile and
    /// CloseFile while they already hold it.
    /// </summary>
    private readonly object m_Sync = new object();
    private static readonly PixIFManager m_Instance = new PixIFManager();

    public static PixIFManager Instance
    {
      get { return m_Instance; }
    }

    public PixIFDriver GetReadFileDriver(string fileName, OpenFileMode openMode, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio)
    {
      lock (m_Sync)
      {
        // Any mode other than Null is rejected here, before a count is taken.
        if (openMode != OpenFileMode.Null)
          throw new PixCantOpenFileException(openMode);

        // This increments the reader count before the file is opened. If drv.OpenFile throws, the
        // count is released again before the exception propagates.
        PixIFDriver drv = OpenFile(fileName, true, rio);
        if (drv != null)
        {
          bool opened = false;
          // MonitorUnlock is in the finally block, so the driver is released even if OpenFile
          // throws.
          drv.MonitorLock();
          try
          {
            // The three enum values are OR-ed into one attribute integer for the driver.
            int openAttr = (int)openMode | (int)accessMode | (int)shareMode;
            if (!drv.IsFileOpen())
            {
              drv.OpenFile(fileName, openAttr, rio);

              // Only the caller that actually opens the file starts monitoring. Later readers
              // reuse the open driver.
              FileChangeNotifier.Instance.StartMonitorFile(drv);
            }
            opened = true;
          }
          finally
          {
            drv.MonitorUnlock();
            // opened is still false only when something threw, so the count that OpenFile took is
            // released. The exception then keeps propagating.
            if (!opened)
              CloseFile(fileName, true, rio);
          }
        }
        return drv;
      }
    }

    public PixIFDriver GetWriteFileDriver(string fileName, PixFileType fileType, OpenFileMode openMode, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio)
    {
      lock(m_Sync)
      {
        // The writer count is taken before the checks below. A throw releases it again before the
        // exception propagates.
        PixIFDriver fileDriver = OpenFile(fileName, false, rio);
        if (fileDriver != null)
        {
          bool opened = false;
          fileDriver.MonitorLock();
          try
          {
            int openAttr = (int)openMode | (int)accessMode | (int)shareMode;
            if (!fileDriver.IsFileOpen())
            {
              fileDriver.OpenFile(fileName, fileType, openAttr, rio);
              FileChangeNotifier.Instance.StartMonitorFile(fileDriver);
            }
            else
            {
              if (PixScanTracer.Trace.Enabled())
                PixScanTracer.Trace.Warning("File {0} of type {1} and OpenAttributes 0x{2} already opened by system", fileName, fileType, openAttr.ToString("X"));

              // With OpenForced, finding the file already open is an error and is not shared.
              if ((int)OpenFileMode.OpenForced == (int)openMode)
                throw new PixFileInUseException();

              // Write access to a file that is already open also requires IsEnoughAccessRights.
              if (accessMode == PixFileAccess.Write && !IsEnoughAccessRights(fileDriver))
                throw new PixCantOpenFileException(resources.InvalidAccessRights);
            }
            opened = true;
          }
          finally
          {
            fileDriver.MonitorUnlock();
            if (!opened)
              CloseFile(fileName, false, rio);
          }
        }

        return fileDriver;
      }
    }

    /// <summary>
    /// Uses the first document tag with the given id and tests bit 2 of its value. For example, a
    /// value of 3 gives true and a value of 1 gives false. If no such tag exists, access is
    /// allowed.
    /// </summary>
    internal static bool IsEnoughAccessRights(PixIFDriver fileDriver)
    {
      foreach (ITag tag in fileDriver.DocumentTags)
        if (tag.TagId == (TagId)0x90A)
          return ((int)tag.Value & 2) == 2;
      return true;
    }

    /// <summary>
    /// Without a rio the key is the full path in upper case, so "a.tif" and "A.TIF" in the same
    /// folder share one driver.
    /// </summary>
    internal static string NormalizeFileName(string fileName, IReplaceableIO rio)
    {
      if (rio == null)
        return new FileInfo(fileName).FullName.ToUpper();

      return rio.NormalizeFileName(fileName);
    }

    /// <summary>
    /// Returns null for a driver this manager does not track, for example one already closed.
    /// </summary>
    internal string GetNormalizedFileName(PixIFDriver driver)
    {
      if (m_NormalizedFileNames.ContainsKey(driver))
        return m_NormalizedFileNames[driver];
      return null;
    }

    /// <summary>
    /// Finds or creates the entry for the file. A new entry is registered in both maps before Lock,
    /// so its count starts at 1.
    /// </summary>
    private PixIFDriver OpenFile(string fileName, bool read, IReplaceableIO rio)
    {
      lock(m_Sync)
      {
        string normalizedFileName = NormalizeFileName(fileName, rio);
        if (PixScanTracer.Trace.Enabled())
        {
          PixScanTracer.Trace.Info("Opening PixIFDriver for: {0}", fileName);
          PixScanTracer.Trace.Info("Normalized file name: {0}", normalizedFileName);
        }

        PixIFFile file;
        if (m_Drivers.TryGetValue(normalizedFileName, out file))
        {
          // sanity check: check wether same RIO is used
          if (!ReferenceEquals(rio, file.Driver.RIO))
          {
            if (PixScanTracer.Trace.Enabled())
              PixScanTracer.Trace.Warning("File {0} has been already opened with different RIO.", fileName);
            throw new PixFileInUseException();
          }
        }
        else
        {
          file = new PixIFFile();
          m_Drivers.Add(normalizedFileName, file);
          m_NormalizedFileNames.Add(file.Driver, normalizedFileName);
        }

        return file.Lock(read);
      }
    }

    public void CloseFile(string fileName, bool read, IReplaceableIO rio)
    {
      lock(m_Sync)
      {
        // In some cases, the slashes that used in the file name (fileName) are different 
        // and this causes the mismatch between a key that used in the "Drivers" and the statement
        // than removes the invalid files from it. By this reason, the document contained such 
        // pages will never disposed and will stuck in memory. The intention of this code is 
        // to remove the document without any restrictions that was based on the above slashes 
        // issue. 

        if (PixScanTracer.Trace.Enabled())
          PixScanTracer.Trace.Info("Closing PixIFDriver for: {0}", fileName);

        // The name is normalized with the same rule as OpenFile, so the caller must pass the same
        // rio. A name that is not found is ignored.
        string normalizedFileName = NormalizeFileName(fileName, rio);
        PixIFFile file;
        if (m_Drivers.TryGetValue(normalizedFileName, out file))
        {
          file.Unlock(read);
          // Monitoring stops and the entry leaves both maps before the driver is disposed.
          if (file.Counter == 0)
          {
            // should be disposed
            FileChangeNotifier.Instance.StopMonitorFile(file.Driver);
            m_Drivers.Remove(normalizedFileName);
            m_NormalizedFileNames.Remove(file.Driver);
            file.Dispose();
          }
        }
      }
    }
  }
}
