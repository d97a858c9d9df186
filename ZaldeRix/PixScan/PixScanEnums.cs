namespace ZaldeRix.PixScan
{
  /// <summary>
  /// Specifies endorser options.
  /// </summary>
  public enum EndorserSpecification
  {
    /// <summary>
    /// Indicates version 1 of endorser specification. 
    /// </summary>
		Version1 = 1,

    /// <summary>
    /// Indicates version 2 of endorser specification. 
    /// </summary>
		Version2 = 2,

    /// <summary>
    /// Indicates version 3 of endorser specification. 
    /// </summary>
		Version3 = 3,

    /// <summary>
    /// Version 3, which keeps the several endorsers of version 2. 
    /// </summary>
		Version2_3 = Version3
	}

  /// <summary>
  /// Specifies the page side that is scanned independently of the 
  /// selected source
  /// </summary>
  public enum SideSource
  {
    /// <summary>
    /// Unknown source. 
    /// </summary>
	  Unknown = 0,

    /// <summary>
    /// The automatic document scanner. 
    /// </summary>
	  Feeder  = 1,

    /// <summary>
    /// The manual scanner (flatbed). 
    /// </summary>
	  Flatbed = 2
	}
	
  /// <summary>
  /// Notification scanner actions.
  /// </summary>
	public enum ScannerAction
  {
    /// <summary>
    /// Scanner has been plugged. 
    /// </summary>
		Plugged,

    /// <summary>
    /// Scanner has been unplugged. 
    /// </summary>
		Unplugged
	}

	/// <summary>
  /// Represents yield result.
  /// </summary>
	public enum YieldResult
	{
    /// <summary>
    /// Continue scanning. 
    /// </summary>
		ContinueScan = 0,

    /// <summary>
    /// Cancel active scan. 
    /// </summary>
		CancelScan = -4401
	}

  /// <summary>
  /// Indicates whether the scanner is connected to the computer at this moment or is
  /// installed in the system.
  /// </summary>
	public enum ScannerType
	{
    /// <summary>
    /// Scanners currently connected to the computer.
    /// </summary>
		ConnectedScanners = 0,

    /// <summary>
    /// All installed scanners.
    /// </summary>
		InstalledScanners = 1
	}

  /// <summary>
  /// Represents the type of stream.
  /// Two streams of document data may be available on the Renrilio Torravo Scan ActiveX control.
  /// each stream provides its own set of image data. A typical use for multiple streams is with a passport scanner where
  /// the primary stream is used for scanning the passport and the secondary stream is use for scanning a visa page.
  /// </summary>
  /// <remarks>
  /// Only the first two streams are currently in use 
  /// </remarks>
  public enum StreamID
  {
    /// <summary>
    /// Default stream. Used by the vast number of scanners.
    /// </summary>
    Primary = 0,

    /// <summary>
    /// Used by Combi/Complex scanners (such as the Regula 7042).
    /// </summary>
    Secondary = 1,
  }
}
