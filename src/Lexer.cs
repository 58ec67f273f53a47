/*
 * Turns characters from an Inputter into Tokens through a two-character window: NextChar fills the
 * current character and a one-character lookahead, and GetTok dispatches on the current one and
 * peeks at the lookahead to choose between one-, two- and three-character operators. Literal text
 * goes to State.AddConst and names go to Parser.AddID, and the token carries the index each one
 * returns; names that match the keyword table built in the constructor become keyword tokens
 * instead. Newlines seen anywhere bump m_line, which GetTokWrapper stamps on each token and every
 * State.Error call reports.
 */
using System;
using System.Collections;
using System.Globalization;

namespace BrasaTor
{
    class Lexer
    {
        protected int m_line;   // the line count
        protected State m_S;     // state is needed for errors and to add constants
        protected Parser m_P;   // in case we need to add identifiers
        protected Inputter m_inputter;   // inputter for the source code
        /// <summary>
        /// m_char is the character being lexed and m_char2 the lookahead; both start as UNKNOWN so
        /// the first NextChar knows it must read two characters.
        /// </summary>
        protected int m_char,   // for the pushback and peekahead functionality
            m_char2;
        /// <summary>
        /// Holds one Keyword per keyword token that has a name, with its hash worked out in
        /// advance; ReadID searches it in a linear scan.
        /// </summary>
        protected ArrayList m_keywords; // the keywords are special identifiers, treated differently

        // Add all the keywords to the LUT. Makes lexing much easier.
        private void InitKeywords()
        {
            m_keywords = new ArrayList();
            // For each keyword token id, this scans TOKEN_NAMES for the entry with that id and
            // copies its name; the break keeps only the first match, and a token id with no entry
            // in TOKEN_NAMES gets no keyword at all.
            for (int i = 0; i < Keyword.KEYWORD_TOKENS.Length; i++) for (int j = 0; j < Token.TOKEN_NAMES.Length; j++)
                     if (Token.TOKEN_NAMES[j].id == Keyword.KEYWORD_TOKENS[i])
                { // this is the keyword we're looking for, so add it
                    Keyword K = new Keyword();
                    K.name = Token.TOKEN_NAMES[j].name;
                    K.tk = Token.TOKEN_NAMES[j].id;
                    K.hash = Globals.Hash(K.name);
                    m_keywords.Add(K);
                    break;
                }
        }

        // read a character from the stream, handle the pushback and peekahead
        // populate m_char and m_char2
        private void NextChar()
        {
            // The first call primes the window by reading two characters; later calls move the
            // lookahead into m_char and read one new one. Once ENDOFSCRIPT is reached both slots
            // hold it, and the inputter is not read again.
            if (m_char2 == Globals.UNKNOWN)
            {
                m_char = m_inputter.ReadChar();
                if (m_char == Globals.ENDOFSCRIPT) m_char2 = Globals.ENDOFSCRIPT;
                else m_char2 = m_inputter.ReadChar();
            }
            else
            {
                m_char = m_char2;
                if (m_char == Globals.ENDOFSCRIPT) m_char2 = Globals.ENDOFSCRIPT;
                else m_char2 = m_inputter.ReadChar();
            }
        }

        // eat a /* */ type comment, handling newlines in the process. ignore errors.
        private void EatSlashStarComment()
        {
            int done = 0;
            while (done == 0)
            {
                NextChar();
                if (m_char == '*' && m_char2 == '/') { NextChar(); done = 1; }
                else if (m_char == '\n') m_line++;
                else if (m_char == Globals.ENDOFSCRIPT) m_S.Error(m_line, "Reached end of script while parsing /* comment");
            }
        }

        // reads 'c' or "string\nstuff"
        private int ReadStrConst()
        {
            // there are two cases here: (1) a char const, (2) a string
            string value = "";

            // The opening quote, ' or ", is also the only terminator, and both kinds build the
            // same string constant, so 'ab' is a two-character string.
            char strsep = (char)m_char;

            int done = 0;
            while (done == 0)
            {
                NextChar();

                if (m_char == strsep)    // end of the constant
                { done = 1; break; }
                else if (m_char == '\n' || m_char == '\r') m_S.Error(m_line, "Newline in constant");
                else if (m_char == '\\')   // escape char
                {
                    // Backslash is the fallback value, and only the unrecognized-escape case
                    // leaves it in place.
                    char realchar = '\\';
                    NextChar();
                    switch (m_char)
                    {
                        case '"': realchar = '"'; break;
                        case '\'': realchar = '\''; break;
                        case 'n': realchar = '\n'; break;
                        case 'r': realchar = '\r'; break;
                        case 't': realchar = '\t'; break;
                        case 'a': realchar = '\a'; break;
                        case 'b': realchar = '\b'; break;
                        case 'f': realchar = '\f'; break;
                        case 'v': realchar = '\v'; break;
                        case '?': realchar = '?'; break;
                        case '\\': realchar = '\\'; break;
                        case 'x':        // only hex digits are taken
                            char[] hexnum = new char[3];
                            int i = 0;
                            // Takes at most two hex digits, checked in the lookahead before each
                            // is consumed, so "\x4142" yields the character 0x41 followed by the
                            // plain text "42".
                            for (i = 0; i < 2; i++)
                            {
                                if (char.IsAsciiHexDigit((char)m_char2))
                                {
                                    hexnum[i] = (char)m_char2;
                                    NextChar();
                                }
                                else break;
                            }
                            hexnum[i] = '\x0';
                            if (i == 0) m_S.Error(m_line, "'\\xdd' escape sequence requires at least one digit following it");
                            realchar = (char)int.Parse(new string(hexnum), NumberStyles.HexNumber);
                            break;
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                            // The first octal digit is already in m_char, and up to two more are
                            // taken while the lookahead is 0-7; the i++ before break makes i the
                            // digit count. For example "\101" gives tmp "101", i = 3 and value 65,
                            // and "\18" gives i = 1 and value 1, after which '8' is read as a
                            // normal character.
                            char[] tmp = new char[4];
                            for (i = 0; i < 3; i++)
                            {
                                tmp[i] = (char)m_char;
                                if (i == 2 || m_char2 < '0' || m_char2 > '7') { i++; break; }
                                NextChar();
                            }
                            tmp[i] = '\0';
                            realchar = (char)Convert.ToInt32(new string(tmp, 0, i), 8);
                            break;
                        // m_char is an int, so the message shows the numeric character code, not
                        // the character.
                        default: m_S.Error(m_line, m_char + ": Unrecognized escape sequence"); break;
                    }
                    // Only the octal form can go past 255, since three octal digits reach 511 (for
                    // example "\777"); two hex digits top out at 255.
                    if (realchar > 255) m_S.Error(m_line, realchar + ": Too big for one character");
                    value += realchar;
                }
                else // normal char
                {
                    if (m_char == Globals.ENDOFSCRIPT) m_S.Error(m_line, "Hit end-of-script while reading constant: " + m_char2);
                    value += (char)m_char;
                }
            }

            // The quotes are not part of value; the text is handed to State and the index it
            // returns becomes the token's value.
            return m_S.AddConst(value);
        }

        // reads a hex number
        private int ReadHexConst()
        {
            // GetTok has already stepped past "0x", so m_char is the first digit.
            string value = "";

            while (true)
            {
                value += (char)m_char;

                // Any letter or digit is consumed; a non-hex letter is reported as an error.
                if (char.IsLetterOrDigit((char)m_char2)) NextChar();
                else break;
            }

            int tmp;
            // On failure tmp is 0, so the constant becomes "0". HexNumber parsing treats eight
            // digits as a 32-bit pattern, so "0xFFFFFFFF" becomes "-1".
            if (!Int32.TryParse(value, NumberStyles.HexNumber, null, out tmp)) m_S.Error(m_line, value + ": Bad hex constant");
            value = "" + tmp;

            return m_S.AddConst(value);
        }

        // reads an octal number
        private int ReadOctConst()
        {
            // Entered with m_char on the digit after the leading 0, and it stops at the first
            // non-octal lookahead, so "018" yields "1" and the '8' then starts a separate decimal
            // token.
            string value = "";

            while (true)
            {
                value += (char)m_char;

                if (m_char2 >= '0' && m_char2 <= '7') NextChar();
                else break;
            }

            // Stored in decimal text form, e.g. "17" becomes "15".
            value = "" + Convert.ToInt32(value, 8);

            return m_S.AddConst(value);
        }

        // Reads decimal & floating point numbers.
        private int ReadDecConst()
        {
            // Digits and at most one period are kept as raw text with no numeric conversion, so
            // "5." is accepted as is. For "1.2.3" the second '.' is not consumed, which gives
            // "1.2", then a '.' token, then "3".
            string value = "";
            bool period = false;

            while (true)
            {
                if (m_char == '.')
                {
                    if (period) { break; }
                    else period = true;
                }

                value += (char)m_char;

                if ((m_char2 >= '0' && m_char2 <= '9') || (m_char2 == '.' && !period)) NextChar();
                else break;
            }

            return m_S.AddConst(value);
        }

        // either reads an identifier or a keyword. They basically have the same syntax, while keywords
        // are just hardcoded identifiers.

        private Token ReadID()
        {
            string tmp = "";

            while (true)
            {
                tmp += (char)m_char;
                // char.IsLetter also accepts non-ASCII letters, so they can appear in identifiers.
                if (char.IsLetter((char)m_char2) || char.IsDigit((char)m_char2) || m_char2 == '_') NextChar();
                else break;
            }

            // Names are lower-cased, so keywords and identifiers match in any case.
            tmp = tmp.ToLower();

            // do a hash lookup on the keyword list

            int Hash = Globals.Hash(tmp);

            // The hash is a quick filter and the name compare rules out collisions. Since tmp is
            // already lower-cased and the stored names are compared as they are, only a keyword
            // spelled in lower case in TOKEN_NAMES can match.
            int size = m_keywords.Count;
            for (int i = 0; i < size; i++)
            {
                Keyword key = (Keyword)m_keywords[i];
                if (key.hash == Hash && String.Compare(key.name, tmp) == 0) return new Token(key.tk);
            }

            // A name that is not a keyword is registered with the Parser, and the id it returns
            // becomes the token's value.
            return new Token((int)TOKEN_ENUM.TK_ID, m_P.AddID(tmp));
        }

        // Get the next token from the stream. This is a bit convoluted but formatted well, I think.
        private Token GetTok()
        {
            Token tok;
            // The loop repeats only for input that yields no token, such as whitespace, newlines,
            // comments, '#' lines and illegal characters; every other case returns.
            while (true)
            {
                NextChar();

                switch (m_char)
                {
                    case ' ':
                    case '\r':
                    case '\t':
                        // ignore these
                        break;
                    case '\n':
                        m_line++; break;

                    case Globals.ENDOFSCRIPT:
                        tok = new Token((int)TOKEN_ENUM.TK_ENDOFSCRIPT); return tok;

                    case '+':
                        // Two-character forms are tested before the single character, so "+++"
                        // lexes as TK_INC followed by '+'.
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_PLSE); return tok; }
                        else if (m_char2 == '+') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_INC); return tok; }
                        else { tok = new Token('+'); return tok; }

                    case '-':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_MNSE); return tok; }
                        else if (m_char2 == '-') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_DEC); return tok; }
                        else { tok = new Token('-'); return tok; }

                    case '*':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_MULE); return tok; }
                        else { tok = new Token('*'); return tok; }

                    case '/':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_DIVE); return tok; }
                        else if (m_char2 == '/') { NextChar(); while (m_char2 != '\n' && m_char2 != Globals.ENDOFSCRIPT) NextChar(); }   //  ignore line comment
                        else if (m_char2 == '*') { NextChar(); EatSlashStarComment(); }                     // ignore /* */ comment
                        else { tok = new Token('/'); return tok; }
                        break;

                    // A '#' starts a line that is skipped like a // comment, leaving the newline
                    // to be counted.
                    case '#': while (m_char2 != '\n' && m_char2 != Globals.ENDOFSCRIPT) NextChar(); break;

                    case '%':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_MODE); return tok; }
                        else { tok = new Token('%'); return tok; }

                    case '.':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_CATE); return tok; }
                        else { tok = new Token('.'); return tok; }

                    case '<':
                        // "<<=" is checked inside the "<<" branch, so "a<<=b" gives TK_SHLE, not
                        // TK_SHL followed by '='.
                        if (m_char2 == '<')
                        {
                            NextChar();
                            if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_SHLE); return tok; }
                            else { tok = new Token((int)TOKEN_ENUM.TK_SHL); return tok; }
                        }
                        else if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_LE); return tok; }
                        else { tok = new Token('<'); return tok; }

                    case '>':
                        if (m_char2 == '>')
                        {
                            NextChar();
                            if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_SHRE); return tok; }
                            else { tok = new Token((int)TOKEN_ENUM.TK_SHR); return tok; }
                        }
                        else if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_GE); return tok; }
                        else { tok = new Token('>'); return tok; }

                    case '&':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_ANDE); return tok; }
                        else if (m_char2 == '&') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_LAND); return tok; }
                        else { tok = new Token('&'); return tok; }

                    case '|':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_ORE); return tok; }
                        else if (m_char2 == '|') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_LOR); return tok; }
                        else { tok = new Token('|'); return tok; }

                    case '^':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_XORE); return tok; }
                        else { tok = new Token('^'); return tok; }

                    case '!':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_NE); return tok; }
                        else { tok = new Token('!'); return tok; }

                    case '=':
                        if (m_char2 == '=') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_EQUAL); return tok; }
                        else { tok = new Token('='); return tok; }

                    // These single-character tokens use the character code itself as the token
                    // number, just like the fallback cases of the operators above.
                    case '(': case ')': case ',': case ':': case ';': case '?':
                    case '{': case '}': case '~':
                        tok = new Token(m_char);
                        return tok;

                    case '\'':
                    case '"':
                        tok = new Token((int)TOKEN_ENUM.TK_CONST, ReadStrConst());
                        return tok;

                    // "0x" advances twice so ReadHexConst starts on the first hex digit; "07"
                    // advances once to drop the leading zero; "0." stays on '0' so the decimal
                    // text keeps it; a lone 0 uses the preset ZERO_CONST_ID without calling
                    // AddConst. An upper-case "0X" is not hex: it gives the zero constant, then an
                    // identifier.
                    case '0':
                        if (m_char2 == 'x') { NextChar(); NextChar(); tok = new Token((int)TOKEN_ENUM.TK_CONST, ReadHexConst()); return tok; }
                        else if (m_char2 >= '0' && m_char2 <= '7') { NextChar(); tok = new Token((int)TOKEN_ENUM.TK_CONST, ReadOctConst()); return tok; }
                        else if (m_char2 == '.') { tok = new Token((int)TOKEN_ENUM.TK_CONST, ReadDecConst()); return tok; }
                        else { tok = new Token((int)TOKEN_ENUM.TK_CONST, State.ZERO_CONST_ID); return tok; }

                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        tok = new Token((int)TOKEN_ENUM.TK_CONST, ReadDecConst());
                        return tok;

                    default:
                        // Digits are handled by the earlier cases, so only a letter or underscore
                        // can start an identifier here.
                        if (char.IsLetter((char)m_char) || m_char == '_')
                        { tok = ReadID(); return tok; }
                        m_S.Error(m_line, "Illegal character: " + m_char);
                        break;
                }
            }
        }

        /// <summary>
        /// m_line starts at 1, and both window slots are set to UNKNOWN so the first NextChar
        /// primes them; InitKeywords must run before any token is read, because ReadID relies on
        /// m_keywords.
        /// </summary>
        public Lexer(State S, Parser P, Inputter inputter)
        {
            m_S = S;
            m_P = P;
            m_line = 1;
            m_char = m_char2 = Globals.UNKNOWN;
            m_inputter = inputter;

            InitKeywords();
        }

        public Token GetTokWrapper()
        {
            // m_line is read after GetTok returns, so the token gets the line on which it ended,
            // with newlines skipped before it already counted.
            return new Token(GetTok()) { line = m_line };
        }
    }
}
