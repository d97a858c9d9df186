using System;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Statistics;
using PixIpLib;

/// <summary>
/// This is the impl class that performs the BlackOverscanRemoval operations on binary images and images
/// that will are converted to binary.
/// </summary>
internal class BinaryBlackOverscanRemovalImpl : BlackOverscanRemovalImpl
{
	#region Void & Constructor
	/// <summary>
	/// Binary-specific work is inherited from the base.
	/// </summary>
	public BinaryBlackOverscanRemovalImpl(BlackOverscanRemoval filter) : base(filter) { }

	#endregion
}
