/*
 * Exception types raised by Ape, all built on ApeException: a plain message error, and
 * ParseException and FilterException for parsing and filter-stage failures. The specific argument
 * and statement errors derive from ParseException, so a single catch of ParseException covers
 * them. Each one fixes its own message template, with a {0} slot passed its constructor argument.
 */
using System;

namespace App.Errors
{
    internal class ApeMessageException : ApeException
    {
        public ApeMessageException( string m ) : base( m ) {
        }
    }

    internal class ParseException : ApeException
    {
        /// <summary>
        /// The parameterless constructors set Message2 to a generic text instead of passing a
        /// message to the base.
        /// </summary>
        public ParseException() {
            Message2 = "Undefined Talvotra Ape error has occured during parsing process";
        }

        public ParseException( string m, params object[] p ) : base( m, p ) {
        }

        public ParseException( string m ) : base( m ) {
        }
    }

    internal class FilterException : ApeException
    {
        public FilterException() {
            Message2 = "Undefined Talvotra Ape error has occured in the filter processing mode";
        }

        public FilterException( string m, params object[] p ) : base( m, p ) {
        }

        public FilterException( string m ) : base( m ) {
        }
    }

    internal sealed class NotEnoughArgumentsException : ParseException
    {
        /// <summary>
        /// Takes no argument and always reports the same fixed message.
        /// </summary>
        public NotEnoughArgumentsException() : base( "Not enough arguments" ) {
        }
    }

    internal sealed class ArgumentFormatException : ParseException
    {
        public ArgumentFormatException( string m ) : base( "'{0}' argument is NOT correct", m ) {
        }
    }

    internal sealed class RegexCompileException : ParseException
    {
        public RegexCompileException( string e ) : base( "Unable to compile regular expression '{0}'", e ) {
        }

        /// <summary>
        /// The caught ArgumentException is passed for the {1} slot, after the pattern in {0}.
        /// </summary>
        public RegexCompileException( string e, ArgumentException exception )
            : base( "Unable to compile regular expression '{0}'. {1}", e, exception ) {
        }
    }

    internal sealed class ValueOutOfRangeException : ParseException
    {
        public ValueOutOfRangeException( object p )
            : base( "Value '{0}' is out of acceptable range", p ) {
        }
    }

    internal sealed class WrongNumericFormatException : ParseException
    {
        public WrongNumericFormatException( string p )
            : base( "Wrong numeric format '{0}'", p ) {
        }
    }

    internal sealed class UnsupportedStatementException : ParseException
    {
        public UnsupportedStatementException( string p )
            : base( "Talvotra Ape does NOT support '{0}' statement", p ) {
        }
    }
}
