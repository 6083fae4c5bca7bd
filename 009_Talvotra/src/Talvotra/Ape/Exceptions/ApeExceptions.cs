namespace Talvotra.Ape.Exceptions
{
	/// <summary>
	/// Represents errors with the regular expression processing
	/// </summary>
	internal sealed class RegexException : ParsingException
	{
		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="regex">incorrect regex</param>
		public RegexException(string regex)
			: base("Unable to compile regular expression '{0}'", regex)
		{

		}

		/// <summary>
		/// The regex text and the ArgumentException are passed as arguments rather than written
		/// into the format, and they fill {0} and {1} in that order.
		/// </summary>
		public RegexException(string regex, System.ArgumentException exception)
			: base("Unable to compile regular expression '{0}'. {1}", regex, exception)
		{

		}
	}

	/// <summary>
	/// Represents errors when there are not enough arguments while parsing a rule
	/// </summary>
	internal sealed class NotEnoughArgsException : ParsingException
	{
		/// <summary>
		/// c'tor
		/// </summary>
		public NotEnoughArgsException()
			: base("Not enough arguments")
		{

		}
	}

	/// <summary>
	/// Represents errors when a number in a rule is out of acceptable range
	/// </summary>
	internal sealed class OutOfRangeException : ParsingException
	{
		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="value">incorrect value</param>
		public OutOfRangeException(object value)
			: base("Value '{0}' is out of acceptable range", value)
		{

		}
	}

	/// <summary>
	/// Represents errors when a number is NAN
	/// </summary>
	internal sealed class WrongNumericFormatException : ParsingException
	{
		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="number">number</param>
		public WrongNumericFormatException(string number)
			: base("Wrong numeric format '{0}'", number)
		{

		}
	}

	/// <summary>
	/// Represents errors when a rule has invalid arguments
	/// </summary>
	internal sealed class WrongArgumentException : ParsingException
	{
		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="arg">argument</param>
		public WrongArgumentException(string arg)
			: base("'{0}' argument is NOT correct", arg)
		{

		}
	}

	/// <summary>
	/// Represents the situation when a rule is not supported (may be in some Talvotra Ape update)
	/// </summary>
	internal sealed class UnsupportedException : ParsingException
	{
		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="statement">unsupported statement</param>
		public UnsupportedException(string statement)
			: base("Talvotra Ape does NOT support '{0}' statement", statement)
		{

		}
	}
}
