/*
 * Holds the fixed display and matching settings for one token kind: color, font, token text, an
 * optional closing token, descriptor type, recognition kind and an auto-complete flag. The first
 * constructor makes a single-token style with a null CloseToken and refuses
 * DescriptorType.ToCloseToken. The second makes a paired style and refuses regular-expression
 * recognition.
 */
using System;
using System.Drawing;
using Talvotra.Ape.Editor.RichEditor;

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
		public readonly DescriptorType DescriptorType;
		public readonly DescriptorRecognition Role;
		public readonly bool UseForAutoComplete;

		public TokenStyle(string token, Color color, Font font, DescriptorType descriptorType, DescriptorRecognition dr, bool useForAutoComplete)
		{
			if(descriptorType == DescriptorType.ToCloseToken)
				throw new ArgumentException((string)StringTable.ReadSegment17432Len156());

			this.Color = color;
			this.Font = font;
			this.Token = token;
			this.DescriptorType = descriptorType;
			this.Role = dr;
			this.CloseToken = null;
			UseForAutoComplete=useForAutoComplete;
		}

		/// <summary>
		/// Unlike the first constructor, this one accepts any DescriptorType, and CloseToken takes
		/// whatever is passed, null included.
		/// </summary>
		public TokenStyle(
			string token,
			string closeToken,
			DescriptorType descriptorType,
			DescriptorRecognition dr,
			Color color,
			Font font,
			bool useForAutoComplete)
		{
			// A paired token style cannot be a regular expression.
			if(dr == DescriptorRecognition.RegEx)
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
