using System;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents permissions class
	/// </summary>
	internal class PixIpPermissions
	{
		/// <summary>
		/// Reads the permissions of the specified section.
		/// </summary>
		[DllImport("pixpermz.dll", EntryPoint = "GetSectionPerm")]
		private static extern int GetSectionPerm(string section, ref Flags perms);

		/// <summary>
		/// Throws a PixLicenseException if none of the specified permissions is allowed.
		/// </summary>
		public static void Check(Flags flags)
		{
			if (!IsCheck(flags))
			{
				throw new PixLicenseException();
			}
		} // Check

		/// <summary>
		/// Determines whether any of the specified permissions is allowed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCheck(Flags flags)
		{
			// If the native call fails to write the value, the flags stay None and every check
			// fails, so no feature is allowed.
			Flags permissions = Flags.None;
			GetSectionPerm("PIXIP", ref permissions);

			// The check passes if any one requested bit is present, not all of them; asking for
			// BarcodesAll passes with only the 1D barcode permission.
			return (permissions & flags) != 0;
		} // IsCheck

		/// <summary>
		/// Gets the permissions allowed in a system.
		/// </summary>
		public static Flags GetFlags()
		{
			Flags permissions = Flags.None;
			GetSectionPerm("PIXIP", ref permissions);

			return permissions;
		} // GetFlags

		/// <summary>
		/// The flags indicating permissions allowed in a system.
		/// </summary>
		[Flags]
		public enum Flags : uint
		{
			// Bit groups
			/// <summary>
			/// Empty flags
			/// </summary>
			None = 0x00000000,
			/// <summary>
			/// Standard features - level 0
			/// </summary>
			Standard = 0x00000100,
			/// <summary>
			/// Color and grayscale features - level 1
			/// </summary>
			Color = 0x00100000,
			/// <summary>
			/// Any 1D barcode systems - level 2
			/// </summary>
			Barcodes1D = 0x00000200,
			/// <summary>
			/// PDF 417 barcode system - level 3
			/// </summary>
			BarcodesPDF417 = 0x00200000,
			/// <summary>
			/// Data matrix barcode system - level 4
			/// </summary>
			BarcodesDataMatrix = 0x00800000,
			/// <summary>
			/// All barcode systems
			/// </summary>
			BarcodesAll = 0x00A00200,
		}; // Flags
	}; //PixIpPermissions
} // namespace ZaldeRix.PixIp
