/*
 * Makes the highlighter treat every keyword and container that the base class marks as an error as
 * an ordinary one. Its overrides return the base keyword and container lists with the error lists
 * appended after them, and they return empty error lists. As a result, ApplyHighlighting passes
 * those entries with the normal colours and a true flag, and its error loops run zero times. The
 * nested Helper builds each merged list as a new array on every call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace App.Popup
{
	class ExtendedHighlighter : KeywordHighlighter
	{
		#region Methods 

		// Protected Methods 

		protected override string[] getKeywords()
		{
			return Helper.GetKeywordsCombined(this);
		}
		protected override string[] getUnexceptedKeywords()
		{
			return Helper.GetUnexceptedKeywordsEmpty(this);
		}
		protected override string[] getContainers()
		{
			return Helper.GetContainersCombined(this);
		}
		protected override string[] getUnexceptedContainers()
		{
			return Helper.GetUnexceptedContainersEmpty(this);
		}

		#endregion Methods 

		sealed class Helper
		{
			#region Methods 

			// Internal Methods 

			internal static void CopyBaseKeywords(Array oba, Array obb, int ss)
			{
				oba.CopyTo(obb, ss);
			}
			internal static void CopyKeywords(Array oba, Array obb, int ss)
			{
				oba.CopyTo(obb, ss);
			}
			internal static void CopyContainers(Array oba, Array obb, int ss)
			{
				oba.CopyTo(obb, ss);
			}
			internal static void CopyUnexceptedContainers(Array oba, Array obb, int ss)
			{
				oba.CopyTo(obb, ss);
			}
			internal static string[] GetContainersCombined(object obj)
			{
				// The array is sized to hold both lists, and the second list is copied in at an
				// offset equal to the first list's length. For example, 10 Containers and 14
				// UnexceptedContainers give a 24-slot array with the error entries at indices 10
				// to 23.
				string[] sa = new string[KeywordHighlighter.Containers.Length + KeywordHighlighter.UnexceptedContainers.Length];
				CopyContainers(KeywordHighlighter.Containers, sa, 0);
				CopyUnexceptedContainers(KeywordHighlighter.UnexceptedContainers, sa, KeywordHighlighter.Containers.Length);
				return sa;
			}
			internal static string[] GetKeywordsCombined(object obj)
			{
				string[] sa = new string[KeywordHighlighter.Keywords.Length + KeywordHighlighter.UnexceptedKeywords.Length];
				CopyBaseKeywords(KeywordHighlighter.Keywords, sa, 0);
				CopyKeywords(KeywordHighlighter.UnexceptedKeywords, sa, KeywordHighlighter.Keywords.Length);
				return sa;
			}
			internal static string[] GetUnexceptedKeywordsEmpty(object obj)
			{
				// A fresh empty array, so the error-keyword loop in ApplyHighlighting does nothing
				// for this subclass.
				return new string[0];
			}
			internal static string[] GetUnexceptedContainersEmpty(object obj)
			{
				return new string[0];
			}

			#endregion Methods 
		}
	}
}
