using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Statistics;
using PixIpLib;

/// <summary>
/// This is the impl class that performs the Crop operation on PixIpImages that 
/// contain binary images.
/// </summary>
internal class BinaryCropImpl : CropImpl
{
	/// <summary>
	/// Binary crop work is inherited from CropImpl.
	/// </summary>
	public BinaryCropImpl(Crop filter) : base(filter){}
}
