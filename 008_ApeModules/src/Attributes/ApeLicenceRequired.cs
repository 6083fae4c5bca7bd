using System;

namespace d
{
	/// <summary>
	/// Marker like the ones in Attributes/jt.cs: nothing reads it.
	/// </summary>
	public class ApeLicenceRequiredAttribute : Attribute
	{
	}
}
