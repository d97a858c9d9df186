namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// How BarcodeXpress locates and loads its native worker library.
  /// </summary>
  public enum NativeLoader
  {
    /// <summary>
    /// The worker dll is loaded by name with LoadLibrary, from the given directory or through the
    /// system search order. This is the default.
    /// </summary>
    LoadLibrary,

    /// <summary>
    /// The worker is extracted from the assembly's resources into a directory and loaded from there.
    /// </summary>
    SSMLoader,

    /// <summary>
    /// The worker is read from the assembly's resources and loaded from memory.
    /// </summary>
    MemoryLoader
  }
}
