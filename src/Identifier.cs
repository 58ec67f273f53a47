namespace BrasaTor
{
    public class Identifier
    {
        public string name;   // the identifier's name
        public int hash;    // its hash value
        /// <summary>
        /// Starts as ID_UNDEF until the parser assigns a type.
        /// </summary>
        public ID_TYPE type;    // its type (can be changed later)
        public int scope;   // the scope it's in
        public int id;      // an id, useful to the Parser
        public Identifier()
        {
            name = "";
            type = ID_TYPE.ID_UNDEF;
            scope = id = 0;
        }
    };

    public class Keyword
    {
        public string name;   // keyword's name
        public int hash;    // its hash value
        public int tk;      // its given token number
        public Keyword()
        {
            tk = hash = 0;
        }

        /// <summary>
        /// Order does not matter, but each entry must also appear in Token.TOKEN_NAMES or
        /// InitKeywords silently omits it.
        /// </summary>
        public static int[] KEYWORD_TOKENS = new int[] {
      (int)TOKENS.T_IF,   (int)TOKENS.T_ELSE,  (int)TOKENS.T_RETURN,   (int)TOKENS.T_THREAD, (int)TOKENS.T_WHILE,
      (int)TOKENS.T_FOR,  (int)TOKENS.T_DO,    (int)TOKENS.T_FUNCTION, (int)TOKENS.T_BREAK,  (int)TOKENS.T_CONTINUE,
      (int)TOKENS.T_GOTO, (int)TOKENS.T_LABEL
    };
    };
}
