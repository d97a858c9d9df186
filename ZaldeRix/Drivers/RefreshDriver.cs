/*
 * Callback taking a driver path and a percentage; its bool is marshalled as one byte.
 */
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
	[return: MarshalAs(UnmanagedType.U1)]
	public delegate bool RefreshDriver(string driverPath, int progressPercentage);
}
