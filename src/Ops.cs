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
    new AssignOp((int)TOKENS.T_ADD_ASSIGN, (int)PCODES.OP_ADD), new AssignOp((int)TOKENS.T_SUB_ASSIGN, (int)PCODES.OP_SUB),
    new AssignOp((int)TOKENS.T_MUL_ASSIGN, (int)PCODES.OP_MUL), new AssignOp((int)TOKENS.T_DIV_ASSIGN, (int)PCODES.OP_DIV),
    new AssignOp((int)TOKENS.T_MOD_ASSIGN, (int)PCODES.OP_MOD), new AssignOp((int)TOKENS.T_CAT_ASSIGN, (int)PCODES.OP_CAT),
    new AssignOp((int)TOKENS.T_AND_ASSIGN, (int)PCODES.OP_AND), new AssignOp((int)TOKENS.T_OR_ASSIGN,  (int)PCODES.OP_OR),
    new AssignOp((int)TOKENS.T_XOR_ASSIGN, (int)PCODES.OP_XOR), new AssignOp((int)TOKENS.T_SHL_ASSIGN, (int)PCODES.OP_SHL),
    new AssignOp((int)TOKENS.T_SHR_ASSIGN, (int)PCODES.OP_SHR)
    };
        // shorthand for the number of each value below
        // bad hack
        public static int BINARY_COLS = 4,
                  BINARY_ROWS = 11;

        // a minimal LUT for binary ops
        // bad hack
        public static BinaryOp[,] BINARY_OPS;
    };
}
