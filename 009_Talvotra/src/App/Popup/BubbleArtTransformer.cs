/*
 * Pairs a single character with a Level value in each token. The token list's helper moves a
 * builder's accumulated text into a string list.
 */
using System.Collections.Generic;
using System.Text;

namespace App.Popup
{
	class CharToken
	{
		private readonly char bubbleArtChar;
		private readonly Level savetotoken;

		public char Character { get { return bubbleArtChar; } }
		public Level SaveToken { get { return savetotoken; } }
		public CharToken(char ch, Level savetotoken)
		{
			bubbleArtChar = ch;
			this.savetotoken = savetotoken;
		}
	}
	
	class TokenList : List<CharToken>
	{
		#region Parsing bubble art

		private void AddBubbleArt(List<string> ut, StringBuilder sb)
		{
			ut.Add(sb.ToString());
			// Emptying the builder lets the same builder collect the next piece.
			sb.Remove(0, sb.Length);
		}

		#endregion
	}
}
