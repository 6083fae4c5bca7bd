/*
 * Three string slot arrays of 17, 17 and 16 entries, initially null.
 */
namespace App.Tables
{
	internal class SymbolTable
	{
		public string[] NameSlots = new string[17];
		public string[] AliasSlots = new string[17];
		public string[] CodeSlots = new string[16];
	}
}
