/*
 * Groups four pointer-sized native handles, laid out in default sequential order.
 */
using System;

namespace ZaldeRix.Drivers
{
	internal struct PixDrvHandle
	{
		public IntPtr lpCode;
		public IntPtr hModule;
		public IntPtr hData;
		public IntPtr hHelp;
	}
}
