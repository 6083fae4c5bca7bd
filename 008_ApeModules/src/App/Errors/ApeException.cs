/*
 * Exception types whose text lives in the settable Message2. Each constructor fills Message2, and
 * both Message and ToString return it, so the base Exception never receives the text.
 */
using System;

namespace App.Errors
{
	/// <summary>
	/// Base class of the module's exceptions; Message reports Message2.
	/// </summary>
	internal class ApeException : Exception
	{
		public ApeException()
		{
			Message2 = "Undefined Talvotra Ape exception";
		}

		public ApeException(string format, params object[] args)
		{
			Message2 = String.Format(format, args);
		}

		public ApeException(string message)
		{
			Message2 = message;
		}

		protected string Message2 { get; set; }

		public override string Message
		{
			get { return Message2; }
		}

		/// <summary>
		/// Returns only Message2, with no type name or stack trace, so a logged exception shows
		/// just its text.
		/// </summary>
		public override string ToString()
		{
			return Message2;
		}
	}

	internal class ApeRuntimeException : ApeException
	{
		public ApeRuntimeException()
		{
			Message2 = "Undefined Talvotra Ape error has occured in the runtime";
		}

		public ApeRuntimeException(string format, params object[] args) : base(format, args)
		{
		}

		public ApeRuntimeException(string message) : base(message)
		{
		}
	}
}
