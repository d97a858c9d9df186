namespace ZaldeRix.PixIp.Dialogs {
    /// <summary>
    /// Filter names that more than the catalogue refers to.
    /// </summary>
    internal static class CommonFilterNames {
        public const string BarcodeDetection = "BarcodeDetection";
    }
}
