namespace BrasaTor
{
    /* mapping of the TK tokens to an opcode (which map to pcodes) they should use
	 * has to be a POD struct to use as a c-style array in Ops below */
    public struct AssignOp
    {
        /// <summary>
        /// tk is the compound-assignment token and opcode is the binary operation applied before
        /// storing.
        /// </summary>
        public int tk, opcode;
        public AssignOp(int _tk, int _opcode) { tk = _tk; opcode = _opcode; }
    };

    // same as above only used for mapping binary ops
    public struct BinaryOp
    {
        public int tk, opcode;
        public BinaryOp(int _tk, int _opcode) { tk = _tk; opcode = _opcode; }
    };

    public class Ops
    {
        // a minimal LUT for evaluating assignments, such as "+=" etc.
        // bad hack
        public static AssignOp[] ASSIGN_OPS = new AssignOp[] {
    new AssignOp((int)TOKEN_ENUM.TK_PLSE, (int)OPCODES.OP_ADD), new AssignOp((int)TOKEN_ENUM.TK_MNSE, (int)OPCODES.OP_SUB),
    new AssignOp((int)TOKEN_ENUM.TK_MULE, (int)OPCODES.OP_MUL), new AssignOp((int)TOKEN_ENUM.TK_DIVE, (int)OPCODES.OP_DIV),
    new AssignOp((int)TOKEN_ENUM.TK_MODE, (int)OPCODES.OP_MOD), new AssignOp((int)TOKEN_ENUM.TK_CATE, (int)OPCODES.OP_CAT),
    new AssignOp((int)TOKEN_ENUM.TK_ANDE, (int)OPCODES.OP_AND), new AssignOp((int)TOKEN_ENUM.TK_ORE,  (int)OPCODES.OP_OR),
    new AssignOp((int)TOKEN_ENUM.TK_XORE, (int)OPCODES.OP_XOR), new AssignOp((int)TOKEN_ENUM.TK_SHLE, (int)OPCODES.OP_SHL),
    new AssignOp((int)TOKEN_ENUM.TK_SHRE, (int)OPCODES.OP_SHR)
    };
        // shorthand for the number of each value below
        // bad hack
        public static int BINARY_COLS = 4,
                  BINARY_ROWS = 11;

        // a minimal LUT for binary ops
        // bad hack
        public static BinaryOp[,] BINARY_OPS = new BinaryOp[,] {
    { new BinaryOp((int)TOKEN_ENUM.TK_LOR, (int)OPCODES.OP_LOR), new BinaryOp(), new BinaryOp(), new BinaryOp() },
    { new BinaryOp((int)TOKEN_ENUM.TK_LAND, (int)OPCODES.OP_LAND), new BinaryOp(), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('|', (int)OPCODES.OP_OR), new BinaryOp(), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('^', (int)OPCODES.OP_XOR), new BinaryOp(), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('&', (int)OPCODES.OP_AND), new BinaryOp(), new BinaryOp(), new BinaryOp() },
    { new BinaryOp((int)TOKEN_ENUM.TK_EQUAL, (int)OPCODES.OP_EQUAL), new BinaryOp((int)TOKEN_ENUM.TK_NE, (int)OPCODES.OP_NE), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('<', (int)OPCODES.OP_LT), new BinaryOp('>', (int)OPCODES.OP_GT), new BinaryOp((int)TOKEN_ENUM.TK_LE, (int)OPCODES.OP_LE), new BinaryOp((int)TOKEN_ENUM.TK_GE, (int)OPCODES.OP_GE) },
    { new BinaryOp((int)TOKEN_ENUM.TK_SHL, (int)OPCODES.OP_SHL), new BinaryOp((int)TOKEN_ENUM.TK_SHR, (int)OPCODES.OP_SHR), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('.', (int)OPCODES.OP_CAT), new BinaryOp(), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('+', (int)OPCODES.OP_ADD), new BinaryOp('-', (int)OPCODES.OP_SUB), new BinaryOp(), new BinaryOp() },
    { new BinaryOp('*', (int)OPCODES.OP_MUL), new BinaryOp('/', (int)OPCODES.OP_DIV), new BinaryOp('%', (int)OPCODES.OP_MOD), new BinaryOp() }
    };
    };
}
