/*
 * Holds a single instruction as three ints: an opcode number, the source line it came from, and an
 * operand value. The static OPCODE_NAMES array lists 37 mnemonic strings, and the default
 * constructor sets all three fields to zero.
 */
namespace BrasaTor
{
    class Opcode
    {
        public int code;
        public int line;
        public int val;

        public static string[] OPCODE_NAMES = new string[] {
    "NOOP",   "PUSH",  "POP",   "DUP",   "NOT",   "POS",   "NEG",
    "COMP",   "INC",   "DEC",   "ADD",   "SUB",   "MUL",   "DIV",
    "MOD",    "SHL",   "SHR",   "CAT",   "AND",   "OR",    "XOR", 
    "LAND",   "LOR",   "LT",    "GT",    "LE",    "GE",    "EQUAL",
    "NE",     "CALL",  "RETURN", "SETVAR", "GETVAR", "JMP",
    "JT",     "JF",    "DONE"
    };

        public Opcode() { code = line = val = 0; }
        public Opcode(int Code, int Line, int Val)
        {
            code = Code;
            line = Line;
            val = Val;
        }
    };
}
