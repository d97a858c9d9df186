namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// Barcode symbologies. Each type is one bit, so that the set of types to search for is passed
  /// to the worker as one value (the bits or-ed together) and a result's type comes back as one bit.
  /// </summary>
  public enum BarcodeType : long
  {
    UnknownBarcode = 0,
    Code39Barcode = 1L << 0,
    Interleaved2of5Barcode = 1L << 1,
    Code128Barcode = 1L << 2,
    CodabarBarcode = 1L << 3,
    UPCABarcode = 1L << 4,
    EAN8Barcode = 1L << 5,
    Code93Barcode = 1L << 6,
    UPCEBarcode = 1L << 7,
    EAN13Barcode = 1L << 8,
    Add2Barcode = 1L << 9,
    Add5Barcode = 1L << 10,
    PDF417Barcode = 1L << 11,
    DataMatrixBarcode = 1L << 12,
    Industry2of5Barcode = 1L << 13,
    IATA2of5Barcode = 1L << 14,
    DataLogic2of5Barcode = 1L << 15,
    Invert2of5Barcode = 1L << 16,
    BCDMatrixBarcode = 1L << 17,
    Matrix2of5Barcode = 1L << 18,
    Code32Barcode = 1L << 19,
    EAN128Barcode = 1L << 20,
    PostNetBarcode = 1L << 21,
    QRCodeBarcode = 1L << 22,
    RoyalPost4StateBarcode = 1L << 23,
    AustralianPost4StateBarcode = 1L << 24,
    IntelligentMailBarcode = 1L << 25,
    AztecBarcode = 1L << 26,
    Code39ExtendedBarcode = 1L << 27,
    Code93ExtendedBarcode = 1L << 28,
    PatchCodeBarcode = 1L << 29,
    MicroPDF417Barcode = 1L << 30,
    PharmaCodeBarcode = 1L << 31,
    GS1DataBarBarcode = 1L << 32,
    MicroQRCodeBarcode = 1L << 33,
    PlanetBarcode = 1L << 34
  }
}
