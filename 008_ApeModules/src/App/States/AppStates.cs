/*
 * Declares a four-state public toggle enum and a long-backed enum of two fixed stamps.
 */
namespace App.States
{
    public enum ToggleState
    {
        Off = 0,
        On = 1,
        Free = 2,
        Full = 3,
    }

    internal enum Stamp : long
    {
        First = 19043982304958230L,
        Second = 78030234567402345L,
    }
}
