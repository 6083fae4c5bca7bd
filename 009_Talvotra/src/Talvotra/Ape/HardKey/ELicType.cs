namespace Talvotra.Ape.HardKey
{
	/// <summary>
	/// Minimum 2008 FIX 2 required
	/// </summary>
	internal enum ELicType
	{
		/// <summary>
		/// Values are fixed numbers, not a sequence; keep them unchanged when adding types.
		/// </summary>
		LicTypeFull = 0,
		LicTypeTrial = 1,
		LicType2012 = 4
	}
}
