namespace Talvotra.Ape.HardKey
{
	/// <summary>
	/// Backed by long because the values exceed the int range.
	/// </summary>
	internal enum TrialKey : long
	{
		// if this key is present, than totally new program is starte- put first run date into registry
		TrialKeyFirstRun = 19043982304958230L,

		// if this key is present, than user tries to find all old trial keys to get older first start date
		// in this case program access registry using redirector and looks for date in all old keys
		TrialKeyLastRun = 78030234567402345L,
	}
}
