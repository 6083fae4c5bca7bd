/*
 * Expands a substitution pattern by recursive descent over one shared cursor. ParseSequence
 * dispatches on each character and stops at an unconsumed ')', or at ':' while inside a
 * conditional branch. $N inserts regex group N, %N inserts condition group N-1, and ?N/?%N choose
 * between two branches. Every output character passes through AppendLiteral, which applies the
 * current case mode; the branch not taken is parsed under Suppress, which consumes it without
 * output.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Http
{
	/// <summary>
	/// Expands back-references, conditional parts, case modifiers and escapes
	/// in a substitution pattern.
	/// </summary>
	internal class ReplacementExpander
	{
		private readonly string m_pattern;
		private readonly GroupList m_groups;
		private readonly GroupList m_conditionGroups;
		/// <summary>
		/// Every Parse method advances m_pos past exactly what it consumed.
		/// </summary>
		private int m_pos, m_len;
		/// <summary>
		/// True while parsing a conditional's first branch, so that ':' ends the branch instead of
		/// being output.
		/// </summary>
		private bool m_insideRegex;
		private CaseMode m_DoBslash;
		private string m_result = string.Empty;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="pPattern">the substitution pattern to use</param>
		/// <param name="pGroups">the groups referenced by $N</param>
		/// <param name="pConditionGroups">the groups referenced by %N</param>
		public ReplacementExpander(string pPattern, GroupList pGroups, GroupList pConditionGroups)
		{
			m_pattern = pPattern;
			m_groups = pGroups;
			m_conditionGroups = pConditionGroups;
			m_pos = 0;
			m_len = pPattern.Length;
			m_insideRegex = false;
			m_DoBslash = CaseMode.None;
		}

		public string Expand()
		{
			m_pos = 0;
			m_len = m_pattern.Length;
			ParseSequence();
			return m_result;
		}

		private void ParseSequence()
		{
			while (m_pos != m_len)
			{
				switch (m_pattern[m_pos])
				{
					case '\\' : ParseEscape();	break;
					// Clears the branch flag so ':' within parentheses is literal; the parentheses
					// themselves are not output, so "(a:b)" yields "a:b".
					case '(' :
					{
						m_pos++;
						bool insideRegex = m_insideRegex;	m_insideRegex = false;
						ParseGroup();
						m_insideRegex = insideRegex;
						if (m_pos == m_len) return;
						m_pos++;
						break;
					}
					// Left for the caller to consume; at top level it ends the expansion, so "a)b"
					// yields "a".
					case ')' :	return;
					case ':' :
						if(m_insideRegex) return;
						AppendLiteral(m_pattern[m_pos]);
						m_pos++;
						break;
					case '?' :
						m_pos++;
						ParseMatch();
						break;
					case '$' : ParseVariable();	break;
					case '%' :	ParseEnv();		break;
					default :
						AppendLiteral(m_pattern[m_pos]);
						m_pos++;
						break;
				}
			}
		}

		/// <summary>
		/// "%1" inserts condition group 0 and "%0" inserts nothing. "%%12" reads two digits, index
		/// 11, and the second digit is consumed only when the index exceeds 8. "%%a" yields "%a",
		/// and a trailing "%" stays literal.
		/// </summary>
		private void ParseEnv()
		{
			if(++m_pos == m_len)
			{
				m_pos--;
				AppendLiteral(m_pattern[m_pos]);
				m_pos++;
				return;
			}

			int size = 1;
			if('%' == m_pattern[m_pos])
			{
				if(++m_pos == m_len)
				{
					m_pos--;
					AppendLiteral(m_pattern[m_pos]);
					m_pos++;
					return;
				}
				size = 2;
			}

			if(char.IsDigit(m_pattern[m_pos]))
			{
				int size1 = Math.Min(size, m_len - m_pos);
				string s = m_pattern.Substring(m_pos, size1);
				int index = int.Parse(s) -1;
				if(index >= 0 && index < m_conditionGroups.GetGroupCount())
					Append(m_conditionGroups[index]);
				m_pos++;
				if(index > 8) m_pos ++;
			}
			else
			{
				// just a % sign
				m_pos--;
				AppendLiteral(m_pattern[m_pos]);
				m_pos++;
			}
		}

		/// <summary>
		/// "$&amp;" and "$0" insert the whole match. "$12" inserts group 1 followed by "2", while
		/// "$$12" inserts group 12, consuming the second digit because the index exceeds 9. "$$a"
		/// yields "$a".
		/// </summary>
		private void ParseVariable()
		{
			if(++m_pos == m_len)
			{
				m_pos--;
				AppendLiteral(m_pattern[m_pos]);
				m_pos++;
				return;
			}

			int size = 1;
			if('$' == m_pattern[m_pos])
			{
				if(++m_pos == m_len)
				{
					m_pos--;
					AppendLiteral(m_pattern[m_pos]);
					m_pos++;
					return;
				}
				size = 2;
			}

			char ch = m_pattern[m_pos];
			if(ch == '&')
			{
				m_pos++;
				Append(m_groups[0]);
				return;
			}

			if(char.IsDigit(m_pattern[m_pos]))
			{
				int size1 = Math.Min(size, m_len - m_pos);
				string s = m_pattern.Substring(m_pos, size1);
				int index = int.Parse(s);
				if(m_groups.GetGroupCount() > index)
					Append(m_groups[index]);
				m_pos++;
				if(index > 9) m_pos ++;
			}
			else
			{
				// just a $ sign
				m_pos--;
				AppendLiteral(m_pattern[m_pos]);
				m_pos++;
			}
		}

		/// <summary>
		/// Entered just after '?', with up to two digits naming the group. For a matched group, the
		/// first branch is output and the text after ':' is suppressed; otherwise the reverse
		/// happens. "(?1yes:no)rest" yields "yesrest" when group 1 matched and "norest" when it did
		/// not.
		/// </summary>
		private void ParseMatch()
		{
			if(m_pos == m_len)
			{
				AppendLiteral('?');
				return;
			}
			bool isEnv = true;

			if(m_pos != m_len && m_pattern[m_pos] == '%')
			{
				isEnv = false;	m_pos++;
			}

			if (!char.IsDigit(m_pattern[m_pos]))
			{
				AppendLiteral('?');
				return;
			}

			int size = 1;
			if (m_pos+1 != m_len && char.IsDigit(m_pattern[m_pos+1]))
				size = Math.Min(2, m_len - m_pos);
			else
				size = Math.Min(1, m_len - m_pos);

			int index = int.Parse(m_pattern.Substring(m_pos, size));
			m_pos += size;

			// $-style tests use m_groups[N]; %-style tests use m_conditionGroups[N-1].
			if(isEnv && m_groups.GetGroupCount() > index && m_groups[index].Success || !isEnv && m_conditionGroups.GetGroupCount() > index-1 && m_conditionGroups[index-1].Success)
			{
				m_insideRegex = true;
				ParseSequence();
				m_insideRegex = false;
				if(m_pos != m_len && (m_pattern[m_pos] == ':'))
				{
					m_pos++;
					CaseMode mode = m_DoBslash;
					m_DoBslash = CaseMode.Suppress;
					ParseGroup();
					m_DoBslash = mode;
					return;
				}
			}
			else
			{
				CaseMode mode = m_DoBslash;
				m_DoBslash = CaseMode.Suppress;
				m_insideRegex = true;
				ParseSequence();
				m_insideRegex = false;
				m_DoBslash = mode;
				if(m_pos != m_len && (m_pattern[m_pos] == ':'))
				{
					m_pos++;
					ParseGroup();
				}
			}
		}

		/// <summary>
		/// Runs until an unconsumed ')' or the end, emitting any other stop character literally and
		/// continuing.
		/// </summary>
		private void ParseGroup()
		{
			do
			{
				ParseSequence();
				if (m_pos == m_len || m_pattern[m_pos] == ')') return;
				AppendLiteral(m_pattern[m_pos++]);
			} while (m_pos != m_len);
		}

		/// <summary>
		/// Called on a backslash. A trailing backslash stays literal, and an unknown escape drops
		/// the backslash, so "\(" yields "(".
		/// </summary>
		private void ParseEscape()
		{
			if (++m_pos == m_len)
			{
				AppendLiteral('\\');
				return;
			}

			char ch = m_pattern[m_pos];

			switch (ch)
			{
				case 'a':
					AppendLiteral('\a');	// 0x07
					++m_pos;
					return;
				case 'f':
					AppendLiteral('\f');	// 0x0C
					++m_pos;
					return;					
				case 'n':
					AppendLiteral('\n');	// 0x0A
					++m_pos;
					return;
				case 'r':
					AppendLiteral('\r');	// 0x0D
					++m_pos;
					return;
				case 't':
					AppendLiteral('\t');	// 0x09
					++m_pos;
					return;
				case 'v':
					AppendLiteral('\u000B');// 0x0B
					++m_pos;
					return;
				case 'x':
				{
					if(++m_pos == m_len)
					{
						AppendLiteral('x');
						return;
					}

					if('{' == m_pattern[m_pos])
					{
						m_pos++;
						// Parses the hex digits that follow the opening brace.
						int start = m_pos;
						while (m_pos != m_len && Uri.IsHexDigit(m_pattern[m_pos]))
							m_pos++;
						// "\x{41}" yields 'A' (0x41 = 65); with no hex digits, "x{" is output
						// instead.
						int code = start == m_pos ? -1 : int.Parse(m_pattern.Substring(start, m_pos - start), NumberStyles.HexNumber);
						if (code < 0)
						{
							AppendLiteral('x');
							AppendLiteral('{');
							return;
						}

						// Without a closing brace, the cursor backs up to the backslash and
						// outputs only 'x', so "\x{41" yields "x{41".
						if(m_pos == m_len || '}' != m_pattern[m_pos])
						{
							while(m_pos == m_len || '\\' != m_pattern[m_pos])
								m_pos--;
							m_pos ++;
							AppendLiteral(m_pattern[m_pos++]);
							return;
						}
						m_pos++;
						AppendCode(code);
						return;
					}
					int size = Math.Min(2, m_len - m_pos);
					string tmp = m_pattern.Substring(m_pos, size);
					int code2 = int.Parse(tmp, NumberStyles.HexNumber);
					m_pos += size;
					if (code2 < 0)
					{
						m_pos--;
						AppendLiteral(m_pattern[m_pos++]);
						return;
					}
					AppendCode(code2);
					return;
				}
				case 'c':
				{
					if(++m_pos == m_len)
					{
						m_pos--;
						AppendLiteral(m_pattern[m_pos++]);
						return;
					}
					// "\cA" gives 65 % 32 = 1.
					AppendCode(m_pattern[m_pos++] % 32);
					return;
				}
				case 'e':
				{
					AppendCode(27);
					++m_pos;
					return;
				}
				case '$':
				{
					AppendLiteral('$');
					++m_pos;
					return;			
				}
				case '%':
				{
					AppendLiteral('%');
					++m_pos;
					return;
				}
				default:
				{
					bool res = false;
					switch (m_pattern[m_pos])
					{
						case 'l':
							++m_pos;
							m_DoBslash = CaseMode.LowerNext;
							res = true;
							break;
						case 'L':
							++m_pos;
							m_DoBslash = CaseMode.LowerAll;
							res = true;
							break;
						case 'u':
							++m_pos;
							m_DoBslash = CaseMode.UpperNext;
							res = true;
							break;
						case 'U':
							++m_pos;
							m_DoBslash = CaseMode.UpperAll;
							res = true;
							break;
						case 'E':
							++m_pos;
							m_DoBslash = CaseMode.None;
							res = true;
							break;
					}
					if(res) return;

					// "\0..." reads up to three digits starting at the '0'.
					if ('0' == m_pattern[m_pos])
					{
						int start = m_pos;
						while (m_pos != m_len && m_pos - start < 3 && m_pattern[m_pos] >= '0' && m_pattern[m_pos] <= '9')
							m_pos++;
						string s = m_pattern.Substring(start, m_pos - start);
						int code = int.Parse(s);
						AppendCode(code);
						return;
					}
					AppendLiteral(m_pattern[m_pos]);
					++m_pos;
					return;
				}
			}
		}

		void AppendLiteral(char ch)
		{
			switch (m_DoBslash)
			{
				case CaseMode.Suppress:
					return;
				case CaseMode.LowerNext:
					ch = char.ToLowerInvariant(ch);
					m_DoBslash = CaseMode.None;
					break;
				case CaseMode.UpperNext:
					ch = char.ToUpperInvariant(ch);
					m_DoBslash = CaseMode.None;
					break;
				case CaseMode.LowerAll:
					ch = char.ToLowerInvariant(ch);
					break;
				case CaseMode.UpperAll:
					ch = char.ToUpperInvariant(ch);
					break;
			}
			m_result = string.Concat(m_result, ch);
		}

		void Append(Group c)
		{
			string str = c.Value;
			for (int i = 0; i < str.Length; i++)
				AppendLiteral(str[i]);
		}

		void AppendCode(int val)
		{
			// The cast keeps only the low 16 bits, so "\x{1F600}" yields (char)0xF600.
			AppendLiteral((char) val);
		}

		private enum CaseMode
		{
			None = 0,
			LowerNext = 1,
			UpperNext = 2,
			LowerAll = 3,
			UpperAll = 4,
			Suppress = 5,
		}
	}
}
