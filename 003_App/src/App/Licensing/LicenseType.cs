/*
 * Enumerates license kinds as ints: full is 0, trial 1, and LicType2012 4.
 */
namespace App.Licensing
{
	internal enum LicenseType : int
	{
		LicTypeFull,
		LicTypeTrial,
		LicType2012 = 4
	}
}
