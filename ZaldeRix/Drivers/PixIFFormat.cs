namespace ZaldeRix.Drivers
{
	/// <summary>
	///   <para>The PIXIFFORMAT structure defines Inh/PIXMAP format.  
	/// </para>
	/// </summary>
	/// <remarks>
	///   <para>
	/// Instead of defining the architecture specific fields (i.e. ucBitsPerPixel),
	///  Inh/PIXMAP format adopts composition approach. Only one format, pEnv field,
	/// describes the architecture information. All other fields are common
	///  accross different architectures. It does not mean that any combination of all
	///  those non-architecture specific fields is valid. The architecture decides
	///  whether a combination of values in the ZaldeRix is valid or not.
	/// 
	/// 
	/// </para>
	/// </remarks>
	internal struct PixIFFormat
	{
		/// <summary>
		/// Only this field describes the architecture; the driver decides which field combinations
		/// are valid.
		/// </summary>
		public PixIFEnvHandle pEnv; // pointer to the environment (i.e. architecture )
		public byte ucSamplesPerPixel;	// pixel composition
		public byte ucBitsPerSample;	// bits per sample.
		/// <summary>
		/// Field order and types set the sequential layout the native side reads, so do not reorder
		/// them.
		/// </summary>
		public uint dwFlags;
		public int iDriver;
		/// <summary>
		/// Packaging values within one driver exclude one another.
		/// </summary>
		public int lPackaging;	// define mutually exclusive classes of packaging in a single driver.
		public int lColorFormat;	// for example color table, run length encoded, etc.
		public int lCompression;
		/// <summary>
		/// This can lock option choices, for example the sample format after the first page.
		/// </summary>
		public byte ucRestrictOption;	// a provision to constrain the of current selections on
						// options within the driver. Such as sample format
						// lock after first page.
	};

}
