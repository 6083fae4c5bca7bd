/*
 * Expands a regex replacement template against two sets of match groups and appends each output
 * character to a result string. Format drives format_all, a recursive dispatcher that reads the
 * buffer through the shared cursor _position. In the template, '$' tokens pull pattern groups and
 * '%' tokens pull condition groups. Backslash escapes emit control characters or switch case mode,
 * '?' starts a conditional and parentheses bound a nested scope. Nested calls stop on ')', or on
 * ':' inside a conditional, without consuming it, so the caller decides what that character means.
 * Every character passes through put, which applies the current case or suppression state.
 */
using System;
using System.Text.RegularExpressions;

namespace Talvotra.Ape.Common
{
	/// <summary>
	/// Class RegexFormater is used to use Regex.Replace like function
	/// for server side regexp engine.
	/// </summary>
	internal class RegexFormater
	{
		#region Fields

		private string _buffer;
		/// <summary>
		/// Pattern groups, addressed zero-based by $n and ?n; $&amp; and $0 both give group 0.
		/// </summary>
		private TalvotraGroupCollection _grRule;
		/// <summary>
		/// Condition groups, addressed one-based by %n and ?%n, so %1 reads index 0.
		/// </summary>
		private TalvotraGroupCollection _grCond;
		
		private int _position;
		private int _end;
		/// <summary>
		/// True while a conditional's then-branch is being formatted, which makes ':' end
		/// format_all instead of being copied.
		/// </summary>
		private bool _have_conditional;
		private string _result = String.Empty;
		
		/// <summary>
		/// Case mode for put: the next_ states change one character and then fall back to
		/// output_copy, lower and upper last until \E, and output_none drops characters so the
		/// unselected branch of a conditional can be skipped.
		/// </summary>
		private enum output_state
		{
			output_copy,
			output_next_lower,
			output_next_upper,
			output_lower,
			output_upper,
			output_none
		}

		private output_state _state;

		#endregion

		/// <summary>
		/// Initializes a new instance of the RegexFormater class
		/// with filled params.
		/// </summary>
		/// <param name="buffer">The buffer to format ( <b>replacement</b> string )</param>
		/// <param name="grRule">The _rule groups, i.e. groups in pattern</param>
		/// <param name="grCond">The _condition groups, i.e. groups in rule condition</param>
		public RegexFormater(string buffer, TalvotraGroupCollection grRule, TalvotraGroupCollection grCond)
		{
			_buffer = buffer;
			_grRule = grRule;
			_grCond = grCond;
			
			_position = 0;
			_end = buffer.Length;
			_have_conditional = false;
			_state = output_state.output_copy;
		}

		/// <summary>
		/// Formats the string specified in constructor.
		/// </summary>
		/// <returns>Formated string.</returns>
		public string Format()
		{
			_position = 0;
			_end = _buffer.Length;
			format_all();

			return _result;
		}

		private void format_all()
		{
			while (_position != _end)
				switch (_buffer[_position])
				{
					case '\\' :
						format_escape();
						break;
					case '(' :
						_position++;
						// The flag is cleared for the group's contents and restored afterwards, so
						// a ':' inside parentheses does not end an enclosing then-branch.
						bool saved_have_conditional = _have_conditional;
						_have_conditional = false;
						format_until_scope_end();
						_have_conditional = saved_have_conditional;
						// An unclosed '(' simply runs to the end of the buffer.
						if (_position == _end) return;
						_position++;
						break;
					case ')' :
						// The ')' is left unconsumed for format_until_scope_end; at the top level
						// an unmatched ')' ends formatting and the text after it is not output.
						return;
					case ':' :
						if (_have_conditional) return;
						put(_buffer[_position]);
						_position++;
						break;
					case '?' :
						_position++;
						format_conditional();
						break;
					case '$' :
						format_perl();
						break;
					case '%' :
						format_talvotra();
						break;
					default :
						put(_buffer[_position]);
						_position++;
						break;
				}
		}


		/// <summary>
		/// Formats apache-like tokens. Mathes for apache group is true,
		/// if proper group is in pattern part of rule.
		/// 
		/// %1 - %9 - condition groups
		/// 
		/// </summary>
		///
		private void format_talvotra()
		{
			// real position
			if( (_position += 1) == _end)
			{
				// A trailing '%' is emitted as itself.
				put(_buffer[--_position]);
				_position++;

				return;
			}

			int dig_cnt = 1;

			// A doubled '%' allows a two-digit group number, so %%12 reads condition group 12; at
			// the end of the buffer or before a non-digit it yields a single '%'.
			if( '%' == _buffer[_position])
			{
				if( (_position += 1) == _end)
				{
					put(_buffer[--_position]);
					_position++;

					return;
				}
				else
					dig_cnt = 2;
			}

			if( Char.IsDigit( _buffer[_position] ) )
			{
				int size = Math.Min(dig_cnt, _end - _position);


				int num = int.Parse(_buffer.Substring(_position, size));
				// Condition numbers are one-based: %3 becomes index 2, and an out-of-range index
				// emits nothing.
				num--;

				if (num >= 0 && num < _grCond.Size()) put(_grCond[ num ]);

				_position++;
				// A value above 8 here means two digits were parsed, so the second one is skipped
				// as well.
				if (num > 8) _position++; //in order to skip next char
			}
			else
			{
				// Steps back to emit the '%' before a non-digit, leaving that character for
				// format_all.
				put(_buffer[--_position]);
				_position++;
			}
		}

		/// <summary>
		/// Formats perl-like tokens. Mathes for perl group is true,
		/// if proper group is in pattern part of rule.
		/// 
		/// $1 - $9 - rule groups
		/// $&	- rule group 0
		/// 
		/// </summary>
		///
		private void format_perl()
		{
			// real position
			if( (_position += 1) == _end)
			{
				put(_buffer[--_position]);
				_position++;

				return;
			}

			int dig_cnt = 1;

			// As with '%', '$$' permits two digits, so $$12 reads pattern group 12, while $3 reads
			// group 3 directly without a one-based shift.
			if( '$' == _buffer[_position])
			{
				if( (_position += 1) == _end)
				{
					put(_buffer[--_position]);
					_position++;

					return;
				}
				else
					dig_cnt = 2;
			}

			char c = _buffer[_position];
			if (c == '&')
			{
				_position++;
				put( _grRule[0] );
				return;
			}
			if( Char.IsDigit( _buffer[_position] ) )
			{
				int size = Math.Min(dig_cnt, _end - _position);


				int num = int.Parse(_buffer.Substring(_position, size));

				if (_grRule.Size() > num)put(_grRule[ num ]);

				_position++;
				if (num > 9) _position++; //in order to skip next char
			}
			else
			{
				put(_buffer[--_position]);
				_position++;
			}
		}

		/// <summary>
		/// Reads one or two digits after the '?' and an optional '%', then tests whether that group
		/// matched. Given ?1yes:no, a successful group 1 emits yes and formats no with output
		/// suppressed; otherwise the reverse happens. The else-branch runs to the enclosing ')' or
		/// the buffer end, so a conditional is bounded by parentheses, as in (?1yes:no)rest.
		/// </summary>
		private void format_conditional()
		{
			if (_position == _end)
			{
				put('?');
				return;
			}

			bool rule = true;

			if (_position != _end && _buffer[_position] == '%')
			{
				rule = false;
				_position++;
			}

			// Without a digit the '?' is emitted as a literal.
			if (!Char.IsDigit(_buffer[_position]))
			{
				put('?');
				return;
			}

			int size = 1;

			if (_position + 1 != _end && Char.IsDigit(_buffer[_position+1]))
				size = Math.Min(2, _end - _position);
			else
				size = Math.Min(1, _end - _position);


			int num = int.Parse(_buffer.Substring(_position, size));

			_position += size;

			// Pattern groups are tested zero-based and condition groups one-based, matching $n and
			// %n.
			if ( (rule && _grRule.Size() > num && _grRule[ num ].Success)
				|| (!rule && _grCond.Size() > num - 1 && _grCond[ num - 1 ].Success) )
			{
				_have_conditional = true;
				format_all();
				_have_conditional = false;
				if (_position != _end && _buffer[_position] == ':')
				{
					_position++;
					// negative conditional
					output_state saved_state = _state;
					// The else-branch is consumed with output suppressed; because the flag is now
					// cleared, a ':' inside it ends nothing.
					_state = output_state.output_none;

					format_until_scope_end();
					_state = saved_state;
				}
			}
			else
			{
				// The then-branch is walked only to move the cursor past it.
				output_state saved_state = _state;
				_state = output_state.output_none;
				_have_conditional = true;
				format_all();
				_have_conditional = false;
				_state = saved_state;
				if (_position != _end && _buffer[_position] == ':')
				{
					_position++;
					format_until_scope_end();
				}

			}

		}

		private void put(char c)
		{
			switch(_state)
			{
				case output_state.output_none:
					return;
				case output_state.output_next_lower:
					c = Char.ToLowerInvariant(c);
					_state = output_state.output_copy;
					break;
				case output_state.output_next_upper:
					c = Char.ToUpperInvariant(c);
					_state = output_state.output_copy;
					break;
				case output_state.output_lower:
					c = Char.ToLowerInvariant(c);
					break;
				case output_state.output_upper:
					c = Char.ToUpperInvariant(c);
					break;
			}
			_result += c;

		}

		private void put(Group gr)
		{
			String s = gr.Value;

			for(int i = 0; i < s.Length; ++i)
			{
				char c = s[i];

				put(c);
			}

		}

		/// <summary>
		/// Formats until ')' or the end, copying any ':' that stopped format_all and continuing;
		/// the cursor is left on the ')' for the caller to skip.
		/// </summary>
		private void format_until_scope_end()
		{

			do
			{
				format_all();
				if (_position == _end || _buffer[_position] == ')') return;
				put(_buffer[_position++]);
			} while (_position != _end);
		}

		/// <summary>
		/// The cursor starts on the backslash and ends past the last character used. A trailing
		/// backslash is emitted as itself, and a character with no special meaning, such as \\ or
		/// \(, is emitted literally.
		/// </summary>
		private void format_escape()
		{
			if ((_position += 1) == _end)
			{
				put('\\');
				return;
			}

			switch( _buffer[ _position ] )
			{
				case 'a':
					put('\a');
					_position++;
					return;
				case 'f':
					put('\f');
					_position++;
					return;
				case 'n':
					put('\n');
					_position++;
					return;
				case 'r':
					put('\r');
					_position++;
					return;
				case 't':
					put('\t');
					_position++;
					return;
				case 'v':
					put('\v');
					_position++;
					return;
				case 'x':
					// \x{...} takes hex digits up to the closing brace, while \xHH takes at most
					// two, so \x20 gives a space.
					if ((_position += 1) == _end)
					{
						put('x');
						return;
					}
					else
						if (_buffer[_position] == '{')
					{
						_position++;
						int close = _buffer.IndexOf('}', _position);
						int result = int.Parse(_buffer.Substring(_position, (close < 0 ? _end : close) - _position), System.Globalization.NumberStyles.HexNumber);
						if (close >= 0) _position = close;
						if (result < 0)
						{
							put('x');
							put('{');
							return;
						}
						// Without a closing brace, the cursor walks back to the backslash and only
						// the 'x' is emitted, so the following text is read again normally.
						if (_buffer[_position] != '}')
						{
							while (_buffer[_position] != '\\') _position--;
							_position++;
							put(_buffer[_position++]);
							return;
						}
						_position++;
						put(result);
						return;
					}
					else
					{
						int result, size = Math.Min(2, _end - _position);
						result = Int32.Parse(_buffer.Substring(_position, size), System.Globalization.NumberStyles.HexNumber);
						_position += size;
						if (result < 0)
						{
							_position--;
							put(_buffer[_position++]);
							return;
						}
						put(result);
						return;

					}
				case 'c':
					if ((_position += 1) == _end)
					{
						_position--;
						put(_buffer[_position++]);
						return;
					}
					else
					{
						// \c maps a character to its code modulo 32, so \cA gives 65 % 32 = 1.
						put(unchecked(_buffer[_position++] % 32));
						return;
					}
				case 'e':
					// \e gives the escape character, code 27.
					put(27);
					_position++;
					return;
				case '$':
					put('$');
					_position++;
					return;
				case '%':
					put('%');
					_position++;
					return;
			}
			
			{
				bool l_rf = false;
				char c = _buffer[ _position ];

				switch (c)
				{
					case 'l':
						_position++;
						_state = output_state.output_next_lower;
						l_rf = true;
						break;
					case 'L':
						_position++;
						_state = output_state.output_lower;
						l_rf = true;
						break;
					case 'u':
						_position++;
						_state = output_state.output_next_upper;
						l_rf = true;
						break;
					case 'U':
						_position++;
						_state = output_state.output_upper;
						l_rf = true;
						break;
					case 'E':
						_position++;
						_state = output_state.output_copy;
						l_rf = true;
						break;
				}

				if (l_rf) return;

				// \0 plus up to two more digits is read as a decimal number, so \012 gives the
				// character with code 12.
				if (_buffer[_position] == '0')
				{
					int size = 0;
					while (size < 3 && _position + size != _end && Char.IsDigit(_buffer[_position + size])) size++;
					int num = int.Parse(_buffer.Substring(_position, size));
					_position += size;
					put(num);
					return;
				}

				put(_buffer[ _position++ ]);
			}
		}

		/// <summary>
		/// Emits the character with this code through put, so case modes apply.
		/// </summary>
		private void put(int val)
		{
			put((char)val);
		}
	}
}
