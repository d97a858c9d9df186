using System;

namespace ZaldeRix.PixScan
{
  /// <summary>
  /// Feeder capabilities a scanner reports in its counter tag. The values are bit flags.
  /// </summary>
  [Flags]
  public enum PixFeeder
  {
    /// <summary>
    /// No feeder information. 
    /// </summary>
    None = 0,

    /// <summary>
    /// The scanner has an automatic document feeder that can be checked for paper. 
    /// </summary>
    IsAutomatic = 1,

    /// <summary>
    /// The scanner has a scanning window (flatbed). 
    /// </summary>
    IsScanningWindow = 2
  }

  /// <summary>
  /// Scan-ahead capabilities a scanner reports. The values are bit flags.
  /// </summary>
  [Flags]
  public enum PixScanAheadCaps
  {
    /// <summary>
    /// No scan-ahead capability. 
    /// </summary>
    ePixScanAheadNone = 0,

    /// <summary>
    /// Scan-ahead can be paused. 
    /// </summary>
    ePixScanAheadPauseSupported = 1
  }

  /// <summary>
  /// Requests sent to a driver through the general command.
  /// </summary>
  public enum PixIntGeneralRequests
  {
    /// <summary>
    /// Drops the pages the scanner has already scanned ahead. 
    /// </summary>
    ePixClearScanAheadPages = 1
  }

  /// <summary>
  /// Values of the barcode and patch code enable tags.
  /// </summary>
  public enum PixBarcodeScanningMode
  {
    /// <summary>
    /// Detection is off. 
    /// </summary>
    ePixBarcodeScanningModeNone = 0,

    /// <summary>
    /// Codes are detected on every page. 
    /// </summary>
    ePixBarcodeScanningModeAll = 1
  }

  /// <summary>
  /// Page type detection of the scanner.
  /// </summary>
  public enum PixDetectPageType
  {
    /// <summary>
    /// No detection. 
    /// </summary>
    None = 0,

    /// <summary>
    /// Automatic color detection. 
    /// </summary>
    ACD = 1
  }

  /// <summary>
  /// Kinds of endorser tokens. The values are bit flags, also used as the driver's token mask.
  /// </summary>
  [Flags]
  public enum EndorserTokenTypes
  {
    /// <summary>
    /// No kind. 
    /// </summary>
    eNone = 0,

    /// <summary>
    /// Common tokens (line feed, carriage return and other one-character tokens). 
    /// </summary>
    eCommon = 1,

    /// <summary>
    /// Tokens printed as digits (counters, dates, times). 
    /// </summary>
    eDigit = 2,

    /// <summary>
    /// Tokens printed as letters. 
    /// </summary>
    eLetter = 4,

    /// <summary>
    /// Tokens printed as month names. 
    /// </summary>
    eMonth = 8
  }

  /// <summary>
  /// How the endorser prints.
  /// </summary>
  public enum PixEndorserPrintTypes
  {
    /// <summary>
    /// The endorser does not print. 
    /// </summary>
    ePrintDisabled = 0,

    /// <summary>
    /// The endorser prints the endorser string. 
    /// </summary>
    ePrintOn = 1,

    /// <summary>
    /// The endorser prints the endorser string and reports the printed string with the page. 
    /// </summary>
    ePrintOnDouble = 2
  }

  /// <summary>
  /// When the endorser prints on a page.
  /// </summary>
  public enum EndorserMode
  {
    /// <summary>
    /// Before the page is scanned. 
    /// </summary>
    BeforeScan = 0,

    /// <summary>
    /// After the page is scanned. 
    /// </summary>
    AfterScan = 1
  }

  /// <summary>
  /// The page side the endorser prints on.
  /// </summary>
  public enum EndorserSides
  {
    /// <summary>
    /// Front side. 
    /// </summary>
    Front = 0,

    /// <summary>
    /// Back side. 
    /// </summary>
    Back = 1
  }

  /// <summary>
  /// Direction of the printed endorser string.
  /// </summary>
  public enum EndorserOrientation
  {
    /// <summary>
    /// Not turned. 
    /// </summary>
    Degrees0 = 0,

    /// <summary>
    /// Turned 90 degrees. 
    /// </summary>
    Degrees90 = 1,

    /// <summary>
    /// Turned 180 degrees. 
    /// </summary>
    Degrees180 = 2,

    /// <summary>
    /// Turned 270 degrees. 
    /// </summary>
    Degrees270 = 3
  }

  /// <summary>
  /// Blank page deletion of the scanner.
  /// </summary>
  public enum BlankPageDeletionMode
  {
    /// <summary>
    /// Blank pages are kept. 
    /// </summary>
    Off = 0,

    /// <summary>
    /// Blank pages are deleted. 
    /// </summary>
    On = 1
  }

  /// <summary>
  /// What the endorser (imprinter) does for a page that blank page deletion removes.
  /// </summary>
  public enum BlankPageImprinterBehaviorMode
  {
    /// <summary>
    /// The deleted page is still endorsed and counted. 
    /// </summary>
    Imprint = 0,

    /// <summary>
    /// The deleted page is neither endorsed nor counted. 
    /// </summary>
    Skip = 1
  }
}
