/*
 * Four matching modes for descriptors, implicitly numbered zero through three in declared order.
 */
#region Using Directives

using System.ComponentModel;

#endregion

namespace Talvotra.Ape.Editor.RichEditor
{
	internal enum DescriptorRecognition
	{
		WholeWord,
		StartsWith,
		Contains,
		RegEx
	}
}
