using System;

namespace Zalterix.ColorLibrary
{
	/// <summary>
	/// Attribute to add the Assembly to the Exceptions Report for the prpducts that use this library.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class AddAssemblyToExceptionReportsAttribute : Attribute
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AddAssemblyToExceptionReportsAttribute()
		{
		}
	}
}
