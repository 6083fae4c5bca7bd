/*
 * Four descriptor kinds, implicitly numbered zero to three in declared order.
 */
#region Using Directives


#endregion

namespace Talvotra.Ape.Editor.RichEditor
{
	internal enum DescriptorType
	{
		Word,
		ToEOL,
		ToCloseToken,
		ToEOW
	}
}
