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
      (int)TOKEN_ENUM.TK_IF,   (int)TOKEN_ENUM.TK_ELSE,  (int)TOKEN_ENUM.TK_RETURN,   (int)TOKEN_ENUM.TK_VAR, (int)TOKEN_ENUM.TK_WHILE,
      (int)TOKEN_ENUM.TK_FOR,  (int)TOKEN_ENUM.TK_DO,    (int)TOKEN_ENUM.TK_FUNC, (int)TOKEN_ENUM.TK_BREAK,  (int)TOKEN_ENUM.TK_CONTINUE,
      (int)TOKEN_ENUM.TK_PROTOTYPE, (int)TOKEN_ENUM.TK_EXIT
    };
    };
}
