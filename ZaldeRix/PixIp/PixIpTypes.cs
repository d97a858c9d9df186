using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Tells how a filter uses its region.
	/// </summary>
	public enum PixIpRegionType
	{
		/// <summary>
		/// The filter works inside the region only. Regions saved before the type existed read
		/// back as this value.
		/// </summary>
		RegionOfInterest = 0,
		IncludeRegion = RegionOfInterest,
		Include = RegionOfInterest,
		/// <summary>
		/// The filter works outside the region; the region is left unchanged.
		/// </summary>
		ExcludeRegion = 1
	}; // PixIpRegionType

	/// <summary>
	/// Specifies what the BinaryLineRemoval filter does with the lines it finds.
	/// </summary>
	public enum BinaryLineRemovalMode
	{
		/// <summary>
		/// Removes the lines; text crossed by them is not reconnected.
		/// </summary>
		RemoveLines = 0,
		/// <summary>
		/// Keeps the lines; text crossed by them is reconnected and smoothed.
		/// </summary>
		ReconstructLines = 1,
		/// <summary>
		/// Removes the lines and reconnects the text crossed by them.
		/// </summary>
		ReconstructForms = 2
	}; // BinaryLineRemovalMode

	/// <summary>
	/// Tags of the drivers that move images between the PixIp image forms.
	/// </summary>
	internal static class PixIpTag
	{
		/// <summary>
		/// The DIB (a global memory handle) that the CLIP2RAS driver reads.
		/// </summary>
		public const TagId IP_TAG_HDIB = (TagId)1501;
		/// <summary>
		/// The DIB that the RAS2CLIP driver writes.
		/// </summary>
		public const TagId IP_TAG_HDIB_OUT = (TagId)1502;
		/// <summary>
		/// The function a target driver calls at the end of each zone, with the image it made.
		/// </summary>
		public const TagId IP_TAG_ECALLBACK = (TagId)1503;
	}; // PixIpTag
} // namespace ZaldeRix.PixIp
