using System;
using System.Drawing;

namespace App.Popup
{
	/// <summary>
	/// TokenStyle
	/// </summary>
	internal class TokenStyle
	{
		public readonly Color Color;
		public readonly Font Font;
		public readonly string Token;
		public readonly string CloseToken;
		public readonly Stage DescriptorType;
		public readonly Status Role;
		public readonly bool UseForAutoComplete;

		public TokenStyle(string token, Color color, Font font, Stage descriptorType, Status dr, bool useForAutoComplete)
		{
			// A token style cannot describe a section.
			if(descriptorType == Stage.Section)
				throw new ArgumentException((string)StringTable.ReadSegment17432Len156());

			this.Color = color;
			this.Font = font;
			this.Token = token;
			this.DescriptorType = descriptorType;
			this.Role = dr;
			// A single-token style has no closing token.
			this.CloseToken = null;
			UseForAutoComplete=useForAutoComplete;
		}

		public TokenStyle(
			string token,
			string closeToken,
			Stage descriptorType,
			Status dr,
			Color color,
			Font font,
			bool useForAutoComplete)
		{
			// A paired token style cannot use the SuppressAll role.
			if(dr == Status.SuppressAll)
				throw new ArgumentException((string)StringTable.ReadSegment15908Len116());

			this.Color = color;
			this.Font = font;
			this.Token = token;
			this.DescriptorType = descriptorType;
			this.CloseToken = closeToken;
			this.Role = dr;
			UseForAutoComplete=useForAutoComplete;
		}
	}
}
