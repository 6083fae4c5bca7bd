using System;

namespace Talvotra.Ape.Exceptions
{
	/// <summary>
	/// Base class for Talvotra Ape exceptions
	/// </summary>
	internal class ApeException : Exception
	{
		/// <summary>
		/// _message
		/// </summary>
		protected string _message = String.Empty;

		/// <summary>
		/// Default c'tor
		/// </summary>
		public ApeException() : base()
		{
			_message = "Undefined Talvotra Ape exception";
		}


		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="format">message format</param>
		/// <param name="args">arguments</param>
		public ApeException(string format, params object[] args)
		{
			// String.Format throws on unbalanced braces. A call with one string argument binds to
			// the message constructor, so text with braces should go through that constructor.
			_message = String.Format(format, args);
		}

		/// <summary>
		/// c'tor
		/// </summary>
		/// <param name="message">message</param>
		public ApeException(string message)
		{
			// Only _message is set here. The base Exception keeps its default message, which the
			// Message override hides.
			_message = message;
		}

		/// <summary>
		/// Only this constructor passes the message to the base, so only it keeps an inner
		/// exception.
		/// </summary>
		public ApeException(string message, Exception innerException) : base(message, innerException)
		{
			_message = message;
		}

		public static string ToReadableString(Exception ex)
		{
			// This accepts any Exception. A never-thrown exception has a null StackTrace, which
			// leaves just the message and a trailing space.
			string result = ex.Message;
			result += " " + ex.StackTrace;
			return result;
		}

		/// <summary>
		/// mesage 
		/// </summary>
		public override string Message
		{
			get
			{
				// Every Ape exception reports only _message, whatever message the base holds.
				return _message;
			}
		}

		/// <summary>
		/// ToString
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			// ToString returns only the message, without the type name, stack trace or inner
			// exception, so use ToReadableString when a stack trace is needed.
			return _message;
		}
	}

	/// <summary>
	/// Represents a Talvotra Ape core errors
	/// </summary>
	internal class ApeCoreException : ApeException
	{
		/// <summary>
		/// Inits a new instance of the ApeCoreException class with the specified message
		/// </summary>
		/// <param name="message">message</param>
		public ApeCoreException(string message) : base(message)
		{

		}
	}

	/// <summary>
	/// Represents a Talvotra Ape run-time errors
	/// </summary>
	internal class ApeRuntimeException : ApeException
	{
		/// <summary>
		/// Default c'tor
		/// </summary>
		public ApeRuntimeException() : base()
		{
			// This replaces the generic default text that the base constructor sets.
			_message = "Undefined Talvotra Ape error has occured in the runtime";
		}


		/// <summary>
		/// Inits a new instance of the ApeRuntimeException class with the specified format and arguments
		/// </summary>
		/// <param name="format">format</param>
		/// <param name="args">arguments</param>
		public ApeRuntimeException(string format, params object[] args) : base(format, args)
		{
		}

		/// <summary>
		/// Inits a new instance of the ApeRuntimeException class with the specified message
		/// </summary>
		/// <param name="message">message</param>
		public ApeRuntimeException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Represents a Talvotra Ape errors that occur while an Ape module works in the filter processing mode.
	/// Filter processing mode requires a special code to be taken.
	/// </summary>
	internal class ApeFilterException : ApeException
	{
		/// <summary>
		/// Default c'tor
		/// </summary>
		public ApeFilterException() : base()
		{
			// This replaces the generic default text that the base constructor sets.
			_message = "Undefined Talvotra Ape error has occured in the filter processing mode";
		}


		/// <summary>
		/// Inits a new instance of the ApeFilterException class with the specified format and arguments
		/// </summary>
		/// <param name="format">format</param>
		/// <param name="args">arguments</param>
		public ApeFilterException(string format, params object[] args) : base(format, args)
		{
		}

		/// <summary>
		/// Inits a new instance of the ApeFilterException class with the specified message
		/// </summary>
		/// <param name="message">message</param>
		public ApeFilterException(string message) : base(message)
		{
		}
	}
}
