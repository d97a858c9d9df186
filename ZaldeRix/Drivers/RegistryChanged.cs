/*
 * Callback with no return value, taking one pointer-sized custom parameter.
 */
using System;

namespace ZaldeRix.Drivers {
	public delegate void RegistryChanged(IntPtr customParam);
}
