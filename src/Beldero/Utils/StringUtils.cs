/*
 * String helpers plus a small lexer. Extension methods split, slice and join strings, and the
 * surrogate helpers rebuild characters that arrive one UTF-16 unit at a time. The Parse and Print
 * helpers use the invariant culture, except for bool. IterTokens walks the text once and picks a
 * Parse* helper from the current character. It yields Token values that hold ranges into the
 * source rather than copies, while BlockToken describes delimited strings and comments.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace Beldero.Utils {
	public static class StringUtils {
		/// <summary>
		/// This structure encapsulates a string token.
		/// </summary>
		public struct Token {
			public TokenType type; //!< Token type
			/// <summary>
			/// min..max and bodyMin..bodyMax are half-open ranges into source. For block tokens the
			/// body leaves out the delimiters; for other tokens both ranges match.
			/// </summary>
			public int min; //!< Minimum index in source string
			public int max; //!< Maximum index in source string
			public int bodyMin; //!< Minimum index of the body in source string
			public int bodyMax; //!< Maximum index of the body in source string
			public string source; //!< Source string

			/// <summary>
			/// Gets the content body.
			/// </summary>
			public string Body {
				get {
					// Substring runs on each read, and a default Token, whose source is null,
					// yields null.
					return source == null? null : source.Substring(bodyMin, bodyMax - bodyMin);
				}
			}
			/// <summary>
			/// Gets the whole token, including sentinels.
			/// </summary>
			public string Data {
				get {
					return source == null? null : source.Substring(min, max - min);
				}
			}

			/// <summary>
			/// Gets the content body in lower case.
			/// </summary>
			public string body {
				get {
					return source == null? null : source.Substring(bodyMin, bodyMax - bodyMin).ToLowerInvariant();
				}
			}
			/// <summary>
			/// Gets the whole token, including sentinels, in lower case.
			/// </summary>
			public string data {
				get {
					return source == null? null : source.Substring(min, max - min).ToLowerInvariant();
				}
			}

			/// <summary>
			/// Token to string in data.
			/// </summary>
			public override string ToString() {
				return this.Data;
			}

			/// <summary>
			/// Token to data string cast.
			/// </summary>
			public static explicit operator string(Token tok) {
				return tok.Data;
			}
		}

		/// <summary>
		/// This structure encapsulates the the relationship of comment and string token types.
		/// </summary>
		public struct BlockToken
		{
			public TokenType type; //!< Block token type
			public string start; //!< Token start literal
			public string end; //!< Token end literal, or the newline character if NULL.
			public string escape; //!< Token escape string
			public string escape2; //!< Token secondary escape string

			/// <summary>
			/// Initializes a new instance of the <see cref="T:Beldero.Utils.StringUtils+BlockToken"/> struct.
			/// </summary>
			/// <param name="start">Start string literal.</param>
			/// <param name="end">End string literal.</param>
			/// <param name="escape">Escape string literal.</param>
			/// <param name="escape2">Secondary escape string literal.</param>
			public BlockToken(string start, string end = null, string escape = null, string escape2 = null) {
				// The type is inferred: a start containing a double or single quote makes a
				// String, and anything else, such as "//", makes a Comment.
				type = start.Contains("\"") || start.Contains("'") ? TokenType.String : TokenType.Comment;
				this.start = start;
				this.end = end;
				this.escape = escape;
				this.escape2 = escape2;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="T:Beldero.Utils.StringUtils+BlockToken"/> struct.
			/// </summary>
			/// <param name="type">Token type.</param>
			/// <param name="start">Start string literal.</param>
			/// <param name="end">End string literal.</param>
			/// <param name="escape">Escape string literal.</param>
			/// <param name="escape2">Secondary escape string literal.</param>
			public BlockToken(TokenType type, string start, string end = null, string escape = null, string escape2 = null) {
				this.type = type;
				this.start = start;
				this.end = end;
				this.escape = escape;
				this.escape2 = escape2;
			}
		}

		/// <summary>
		/// Token types.
		/// </summary>
		public enum TokenType {
			None           = 0,
			Identifier     = 1,
			Number         = 2,
			String         = 4,
			Symbol         = 8,
			Comment        = 16,
			Whitespace     = 32,
			Newline        = 64,
			Object         = 128,
			/// <summary>
			/// NonPrintable is Whitespace | Newline (32 + 64), and Skippable adds Comment (16). So
			/// skip = Skippable drops all three kinds from IterTokens.
			/// </summary>
			NonPrintable   = 96,
			Skippable      = 112,
			All = 255
		}
		// characters used to split lines
		public static string[] newline_separators = new string[]{"\r\n","\n\r","\n","\r"};
		
		/// <summary>
		/// Split lines.
		/// </summary>
		public static string[] SplitLines(this string s) {
			// Empty lines are kept: "a\n\nb" gives "a", "" and "b".
			return s.Split(StringUtils.newline_separators, StringSplitOptions.None);
		}
		
		/// <summary>
		/// Split a string between two.
		/// </summary>
		public static bool SplitBy(this string s, string sep, out string s0, out string s1) {
			s0 = s;
			s1 = String.Empty;
			if(String.IsNullOrEmpty(sep)) return false;
			// Splits at the first occurrence only, so "a=b=c" with "=" gives "a" and "b=c". On
			// failure s0 keeps the whole input and s1 is empty.
			int index = s.IndexOf(sep);
			if(index < 0) return false;
			s0 = s.Substring(0, index);
			s1 = s.Substring(index+sep.Length);
			return true;
		}
		
		/// <summary>
		/// Performs a `Slice` operation that emulates the common python notation. Example:<br/>
		/// - "Hello world!".Slice(0) == "Hello world!"
		/// - "Hello world!".Slice(0,5) == "Hello"
		/// - "Hello world!".Slice(-6,-1) == "world"
		/// </summary>
		/// <returns>Empty or the sliced string..</returns>
		/// <param name="s">String to operate.</param>
		/// <param name="iStart">Start index.</param>
		public static string Slice(this string s, int iStart) {
			return Slice(s, iStart, s.Length);
		}
		
		/// <summary>
		/// Performs a `Slice` operation that emulates the common python notation. Example:<br/>
		/// - "Hello world!".Slice(0) == "Hello world!"
		/// - "Hello world!".Slice(0,5) == "Hello"
		/// - "Hello world!".Slice(-6,-1) == "world"
		/// </summary>
		/// <returns>Empty or the sliced string..</returns>
		/// <param name="s">String to operate.</param>
		/// <param name="iStart">Start index.</param>
		/// <param name="iEnd">End index.</param>
		public static string Slice(this string s, int iStart, int iEnd) {
			if(s.Length == 0) return String.Empty;
			// Negative indices count from the end, then both are clamped. For "Hello world!"
			// (length 12), Slice(-6,-1) gives 6 and 11, hence "world", and Slice(5,100) runs to
			// the end.
			if(iStart < 0) iStart += s.Length;
			if(iEnd < 0) iEnd += s.Length;
			iStart = Mathf.Clamp(iStart, 0, s.Length);
			iEnd = Mathf.Clamp(iEnd, 0, s.Length);
			if(iStart >= iEnd) return string.Empty;
			return s.Substring(iStart, iEnd - iStart);
		}
		
		/// <summary>
		/// String builder Join functionality. 
		/// </summary>
		/// <param name="s">Separator.</param>
		/// <param name="parts">Interable input of strings.</param>
		public static string Join(this string s, params string[] parts) {
			// The cast selects the IEnumerable<string> overload instead of this params one or the
			// generic one.
			return Join(s, (IEnumerable<string>)parts);
		}
		
		/// <summary>
		/// String builder Join functionality.
		/// </summary>
		/// <param name="s">Separator.</param>
		/// <param name="parts">Interable input of strings.</param>
		public static string Join(this string s, IEnumerable<string> parts) {
			StringBuilder sb = new StringBuilder();
			foreach(var part in parts) {
				// The separator goes in only once the builder holds text, so leading empty parts
				// add none: ",".Join("", "a", "b") gives "a,b".
				if(sb.Length != 0) sb.Append(s);
				sb.Append(part);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// String builder Join functionality. Stringizes input objects as it goes.
		/// </summary>
		/// <param name="s">Separator.</param>
		/// <param name="parts">Interable input of objects.</param>
		public static string Join<T>(this string s, IEnumerable<T> parts) {
			StringBuilder sb = new StringBuilder();
			foreach(var part in parts) {
				if(sb.Length != 0) sb.Append(s);
				sb.Append(part.ToString());
			}
			return sb.ToString();
		}
		
		/// Input a char and get a string
		public static string InputCharOrPair(char input_char, ref char prev_input_char) {
			// Characters are fed one at a time, and prev_input_char is kept between calls. The
			// first surrogate is held and null is returned; the second completes the pair, in
			// either order. Any non-surrogate drops a held unit, and '\0' returns null.
			if(char.IsHighSurrogate(input_char) || char.IsLowSurrogate(input_char)) {
				if(prev_input_char != '\0') {
					string ret = SurrogatePairToString(input_char, prev_input_char);
					prev_input_char = '\0';
					return ret;
				} else {
					prev_input_char = input_char;
					return null;
				}
			} else {
				prev_input_char = '\0';
				return input_char == '\0' ? null : char.ToString(input_char);
			}
		}

		/// Convert high and low surrogate to string
		public static string SurrogatePairToString(char a, char b)
		{
			// Two units of the same kind, or non-surrogates, give null; in InputCharOrPair this
			// also discards both units.
			if(char.IsHighSurrogate(a) && char.IsLowSurrogate(b)) {
				return char.ConvertFromUtf32(char.ConvertToUtf32(a, b));
			} else if(char.IsHighSurrogate(b) && char.IsLowSurrogate(a)) {
				return char.ConvertFromUtf32(char.ConvertToUtf32(b, a));
			}
			return null;
		}

		/// Return a copy of [s] minus the last logical codepoint
		public static string StringMinusCodepoint(string s) {
			if(string.IsNullOrEmpty(s)) return string.Empty;
			// A trailing high-low pair, one character outside the Basic Multilingual Plane, is
			// removed whole so no lone surrogate is left.
			if(s.Length > 1 && char.IsLowSurrogate(s[s.Length-1]) && char.IsHighSurrogate(s[s.Length-2])) {
				return s.Substring(0, s.Length - 2);
			} else {
				return s.Substring(0, s.Length - 1);
			}
		}
		
		/// Parse bool from string, or fallback.
		public static bool ParseBool(string s, bool fallback = false)
		{
			bool ret;
			return bool.TryParse(s, out ret)? ret : fallback;
		}

		/// Parse int from string, or fallback.
		public static int ParseInt(string s, int fallback = 0)
		{
			int ret;
			// The invariant culture makes "1,000" read as 1000 on any device locale.
			// NumberStyles.Number also allows a sign and surrounding spaces.
			return int.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out ret)? ret : fallback;
		}

		/// Parse floating point value from string, or fallback.
		public static float ParseFloat(string s, float fallback = 0f)
		{
			float ret;
			// The invariant culture reads "1.5" the same on any device locale, matching the form
			// PrintFloat writes.
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out ret) ? ret : fallback;
		}

		/// <summary>
		/// Prints the bool.
		/// </summary>
		/// <returns>The bool.</returns>
		public static string PrintBool(bool value)
		{
			return value.ToString();
		}
		
		/// <summary>
		/// Prints the int.
		/// </summary>
		/// <returns>The int.</returns>
		public static string PrintInt(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Prints the float.
		/// </summary>
		/// <returns>The float.</returns>
		public static string PrintFloat(float value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
		
		//! Parse newline token
		static void ParseNewline(string text, int len, ref int pos, char c, ref Token tok) {
			tok.type = TokenType.Newline;
			tok.min = tok.bodyMin = pos;
			pos += 1;
			if(pos < len) {
				// "\r\n" and "\n\r" become one Newline token, while "\n\n" gives two.
				if(c == '\r') {
					if(text[pos] == '\n') pos += 1;
				} else if(c == '\n' && text[pos] == '\r') {
					pos += 1;
				}
			}
			tok.max = tok.bodyMax = pos;
		}
		
		//! Parse whitespace token
		static void ParseWhitespace(string text, int len, ref int pos, char c, ref Token tok) {
			tok.type = TokenType.Whitespace;
			tok.min = tok.bodyMin = pos;
			pos += 1;
			while(pos < len) {
				c = text[pos];
				// The run stops at line breaks, so each one still gets its own Newline token.
				if(c == '\r' ||  c == '\n' || ! char.IsWhiteSpace(c))
					break;
				pos += 1;
			}
			tok.max = tok.bodyMax = pos;
		}
		
		//! Parse identifier token
		static void ParseIdentifier(string text, int len, ref int pos, char c, ref Token tok) {
			tok.type = TokenType.Identifier;
			tok.min = tok.bodyMin = pos;
			pos += 1;
			while(pos < len) {
				c = text[pos];
				if(c == '_' || char.IsLetterOrDigit(c))
					pos += 1;
				else break;
			}
			tok.max = tok.bodyMax = pos;
		}
		
		//! Parse number token
		static void ParseNumber(string text, int len, ref int pos, char c, ref Token tok) {
			tok.type = TokenType.Number;
			tok.min = tok.bodyMin = pos;
			pos += 1;
			// flags tracks which part of the number is being read: 0 for integer digits, 1 after
			// '.', 2 just after 'e' or 'E', and 3 after an exponent sign or digit, where only
			// digits continue. "1.5e-3" is read whole; "12.x" stops after "12." and "1.2.3" stops
			// after "1.2".
			int flags = 0;
			while(pos < len) {
				c = text[pos];
				if(char.IsDigit(c)) {
					if(flags == 2) flags = 3;
				} else {
					if(flags == 0) {
						if(c == '.') flags = 1;
						else if(c == 'e' || c == 'E') flags = 2;
						else break;
					} else if(flags == 1) {
						if(c == 'e' || c == 'E') flags = 2;
						else break;
					} else if(flags == 2) {
						if(c == '-' || c == '+') flags = 3;
						else break;
					} else break;
				}
				pos += 1;
			}
			tok.max = tok.bodyMax = pos;
		}
		
		//! Parse block (string, comment) token
		static void ParseBlock(string text, int len, ref int pos, char c, ref Token tok, BlockToken bt) {
			// A String without an end literal closes on its own start literal. A Comment without
			// one closes before a line break, which is left for the next Newline token. Escape
			// sequences are skipped whole, so an escaped delimiter does not close the block. An
			// unclosed block runs to the end of the text.
			bool hasEnd = !String.IsNullOrEmpty(bt.end);
			string lEnd = bt.end, lEsc = bt.escape, lEscB = bt.escape2;
			if(bt.type == TokenType.String && String.IsNullOrEmpty(lEnd))
				lEnd = bt.start;
			int symlenEnd = String.IsNullOrEmpty(lEnd)? 0 : lEnd.Length;
			bool hasBlockEnd = symlenEnd != 0;
			int symlenEsc = String.IsNullOrEmpty(lEsc)? 0 : lEsc.Length;
			bool hasEscape = symlenEsc != 0;
			int symlenEscB = String.IsNullOrEmpty(lEscB)? 0 : lEscB.Length;
			bool hasEscapeB = symlenEscB != 0;
			
			tok.type = bt.type;
			tok.min = pos;
			pos += bt.start.Length;
			tok.bodyMin = pos;
			while(pos < len) {
				if(hasEscape && String.Compare(text, pos, lEsc, 0, symlenEsc) == 0) {
					pos += symlenEsc;
				} else if(hasEscapeB && String.Compare(text, pos, lEscB, 0, symlenEscB) == 0) {
						pos += symlenEscB;
				} else {
					if(hasBlockEnd && String.Compare(text, pos, lEnd, 0, symlenEnd) == 0) {
						tok.bodyMax = pos;
						pos += symlenEnd;
						tok.max = pos;
						return;
					} else if(! hasEnd) {
						c = text[pos];
						if(c == '\r' || c == '\n') {    // terminating newline
							tok.max = tok.bodyMax = pos;
							return;
						}
					}
					pos += 1;
				}
			}
			tok.max = tok.bodyMax = pos;
		}
		
		//! Parse generic symbol token
		static void ParseSymbol(string text, int len, ref int pos, char c, ref Token tok) {
			// Every other character is its own token, so "+=" gives two Symbol tokens.
			tok.type = TokenType.Symbol;
			tok.min = tok.bodyMin = pos;
			pos += 1;
			tok.max = tok.bodyMax = pos;
		}
		
		/// <summary>
		/// Lexical tokenize the intput string with a series of token recognitions
		/// and return a certain amount of these tokens as an iterator. Block tokens
		/// (a pair of start and ending delimiters) are stated as an array of start/end
		/// tokens
		/// </summary>
		/// <returns>Token enumerable.</returns>
		/// <param name="text">Input text.</param>
		/// <param name="block_toks">Block token array.</param>
		/// <param name="skip">Token types to skip.</param>
		public static IEnumerable<Token> IterTokens(string text, int pos = 0, BlockToken[] block_toks = null, TokenType skip = TokenType.None) {
			if(String.IsNullOrEmpty(text)) yield break;
			
			// One Token variable is reused, but as a struct each yield hands out a copy, so later
			// parsing does not change tokens already returned.
			Token tok = new Token() { source = text };
			int len = text.Length;
			if(pos < 0) {
				yield break;
			}
			
			while(pos < len) {
				char c = text[pos];
				// Line breaks are tested before char.IsWhiteSpace, which also accepts them. A '.'
				// starts a number only when a digit follows it.
				if(c == '\r' || c == '\n') {
					ParseNewline(text, len, ref pos, c, ref tok);
				} else if(char.IsWhiteSpace(c)) {
					ParseWhitespace(text, len, ref pos, c, ref tok);
				} else if(c == '_' || char.IsLetter(c)) {
					ParseIdentifier(text, len, ref pos, c, ref tok);
				} else if(char.IsDigit(c)) {
					ParseNumber(text, len, ref pos, c, ref tok);
				} else if(c == '.' && pos+1 < len && char.IsDigit(text[pos+1])) {
					ParseNumber(text, len, ref pos, c, ref tok);
				} else {
					bool isTokenized = false;
					// Block starts are tried in array order and the first match wins. A longer
					// start that begins with a shorter one is only recognised if it is listed
					// first.
					for(int i = 0; block_toks != null && i < block_toks.Length; i++) {
						var bt = block_toks[i];
						isTokenized = String.Compare(text, pos, bt.start, 0, bt.start.Length) == 0;
						if(isTokenized) {
							ParseBlock(text, len, ref pos, c, ref tok, bt);
							break;
						}
					}
					if(! isTokenized) {
						ParseSymbol(text, len, ref pos, c, ref tok);
					}
				}
				// skip is a bit mask over TokenType, and a token is yielded only when its type
				// shares no bit with it.
				if((tok.type & skip) == 0)
					yield return tok;
			}
		}

		/// <summary>
		/// Gets the next token in the enumerator, or the default token value if out of range.
		/// </summary>
		/// <returns>The next token.</returns>
		/// <param name="tok_iter">Token enumerator.</param>
		public static Token NextToken(this IEnumerator<Token> tok_iter)
		{
			// At the end of the sequence it returns default(Token), whose type is None and whose
			// source is null.
			return tok_iter.MoveNext()? tok_iter.Current : default(Token);
		}
	}
}
