namespace Talvotra.Ape.Editor.RichEditor
{
	/// <summary>
	/// This interface should be implemented if you want use "goto line" service for your
	/// GUI extender
	/// </summary>
	public interface IGotoLiner
	{
		/// <summary>
		/// Notifies theror GUI extender that we need to jump in specifyed line
		/// </summary>
		/// <param name="line">line number</param>
		void GotoLine(int line);
	}
}
