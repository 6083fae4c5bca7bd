namespace Talvotra.Ape.Editor.RichEditor
{
	/// <summary>
	/// Type of Notification. 
	/// Used to specify the severity of the info message.
	/// </summary>
	public enum EInfoType
	{
		/// <summary>
		/// Informative message.
		/// </summary>
		INFO,
		/// <summary>
		/// User could be interested to check this message since some potential error/misconfiguration 
		/// may take place while executing the script.
		/// </summary>
		WARNING,
		/// <summary>
		/// Probably the directive is missing or does not allowed in this context.
		/// </summary>
		ERROR
	}
}
