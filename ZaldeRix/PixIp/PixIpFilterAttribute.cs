using System;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents filter attribute class
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	internal sealed class PixIpFilterAttribute : System.Attribute
	{
		// Member variables
		private String m_ClassName;
		/// <summary>
		/// Permission bits that must be granted before the filter is listed by GetAvailableFilters.
		/// </summary>
		private PixIpPermissions.Flags m_Permissions;
		/// <summary>
		/// Constructor
		/// </summary>
		public PixIpFilterAttribute(String className, PixIpPermissions.Flags permissions)
		{
			m_ClassName = className;
			m_Permissions = permissions;
		} // PixIpFilterAttribute

		/// <summary>
		/// Gets the name of filter class
		/// </summary>
		public String ClassName
		{
			get
			{
				return m_ClassName;
			} // get
		} // ClassName

		/// <summary>
		/// Gets the permissins of filter class
		/// </summary>
		public PixIpPermissions.Flags Permissions
		{
			get
			{
				return m_Permissions;
			} // get
		} // Permissions
	}; // PixIpFilterAttribute
} // namespace ZaldeRix.PixIp
