using System;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Statistics;
using PixIpLib;

/// <summary>
/// This is the impl class that performs the BlackOverscanRemoval operations on color images..
/// </summary>
internal class ColorBlackOverscanRemovalImpl : BlackOverscanRemovalImpl
{
	#region Void & Constructor
	/// <summary>
	/// Color-specific work is inherited from the base.
	/// </summary>
	public ColorBlackOverscanRemovalImpl(BlackOverscanRemoval filter) : base(filter) { }
	#endregion
}
