/*
 * Holds two fixed long constants, named for the trial's first and last runs.
 */
namespace App.Licensing
{
	internal enum TrialKeys : long
	{
		TrialKeyFirstRun = 19043982304958230L,
		TrialKeyLastRun = 78030234567402345L
	}
}
