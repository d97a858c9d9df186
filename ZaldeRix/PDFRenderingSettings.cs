namespace ZaldeRix
{
    /// <summary>
    /// How PDF pages are rendered into images when they are read.
    /// </summary>
    public struct PDFRenderingSettings
    {
        /// <summary>
        /// The rendering method.
        /// </summary>
        public PixPDFRendering Rendering;

        /// <summary>
        /// The resolution, in dpi, pages are rendered at.
        /// </summary>
        public int Resolution;

        /// <summary>
        /// Whether each page is rendered at a resolution detected from its content instead of
        /// <see cref="Resolution"/>.
        /// </summary>
        public bool DetectPageResolution;
    }
}
