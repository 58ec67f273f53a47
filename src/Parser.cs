/*
 * Compiles a script into stack-machine opcodes by recursive descent, appending each opcode to the
 * State's opcode list as it parses. Start fills a two-token lookahead and hands statements to
 * Stmt, which picks one routine per statement kind. Expressions descend from AssignExpr through
 * the BinaryExpr precedence rows to UnaryExpr and BasicExpr, emitting operands before their
 * operators. Names resolve through a shared identifier table indexed by each token's id. Jumps
 * target labels registered on State first and bound later with SetLabel, usually to a NOOP.
 */
namespace BrasaTor
{
	public class Parser
	{
		/// <summary>
		/// Current nesting depth, with 0 as global scope; each declared identifier records its
		/// depth so ScopeDown can clear it.
		/// </summary>
		private int m_scope;
		private State m_S;
		private Lexer m_L;
		/// <summary>
		/// Identifier table: a token's id field indexes into this vector, and entries are only
		/// reset, never removed.
		/// </summary>
		private PrilaRoVector m_ids;
		/// <summary>
		/// The innermost loop's exit label is on top of m_breakstack and its continue target on top
		/// of m_contstack; each loop pushes one of each and pops them when done.
		/// </summary>
		private PrilaRoStack m_breakstack;
		private PrilaRoStack m_contstack;
		/// <summary>
		/// True only while a function body is compiled; ReturnStmt rejects returns outside it, and
		/// DeclStmt passes it to AddVar.
		/// </summary>
		private bool m_infunc;
		/// <summary>
		/// Variable slots allocated in the current function, updated by reference in AddVar and
		/// saved into the Function's vars after the body.
		/// </summary>
		private int m_funcvars;
		/// <summary>
		/// The second token lets AssignExpr, UnaryExpr and BasicExpr tell `x = ...`, `x++` and `f(`
		/// apart before consuming the identifier.
		/// </summary>
		private Token m_lookahead;
		private Token m_lookahead2;

		public Parser (State S, Inputter inputter) {
			m_S = S;
			m_ids = new PrilaRoVector ();
			m_breakstack = new PrilaRoStack ();
			m_contstack = new PrilaRoStack ();
			m_lookahead = new Token ("");
			m_lookahead2 = new Token ("");
			m_L = new Lexer (S, this, inputter);

			// Functions added with AddFunc before Create become identifiers, so scripts can call
			// them by name; the id is the index in m_funcs.
			for (int i = 0; i < m_S.m_funcs.Size (); i++) {
				Identifier id = (Identifier)m_ids[AddID (((Function)m_S.m_funcs[i]).name)];
				id.type = ID_TYPE.ID_FUNC;
				id.id = i;
			}
		}

		public void NextTok () {
			// Type UNKNOWN on the second lookahead marks an empty pipeline, so the first call fills
			// both slots. Later calls shift the second token into the first and read one new
			// token.
			if (m_lookahead2.type == Globals.UNKNOWN) {
				m_lookahead = m_L.GetTokWrapper();
				m_lookahead2 = m_L.GetTokWrapper();
			}
			else {
				m_lookahead = m_lookahead2;
				m_lookahead2 = m_L.GetTokWrapper();
			}
		}
		
		/// <summary>
		/// On a mismatch, reports the expected and actual token names through State.Error. Callers
		/// also use Match(TK_ID) purely to report a non-identifier.
		/// </summary>
		public void Match (int tk) {
			if (m_lookahead.type != tk)
				m_S.Error (m_lookahead.line, "Expected '" + Token.GetTokenName (tk) + "', got '" + Token.GetTokenName (m_lookahead.type) + "'");

			NextTok ();
		}
		
		/// <summary>
		/// Returns PushBack's result, which SetLabel takes as the position to bind a label to.
		/// </summary>
		public int AddOpcode (int id, int line, int val) {
			return m_S.m_opcodes.PushBack (new Opcode(id, line, val));
		}
		
		/// <summary>
		/// Compares the hash before the string, so a repeated name returns its existing index:
		/// AddID("x") twice gives the same index. New entries start as ID_UNDEF.
		/// </summary>
		public int AddID (string buf) {
			int hash = Globals.Hash (buf);
			int size = m_ids.Size ();
			int i;
			for (i = 0; i < size; i++) {
				if (((Identifier)m_ids[i]).hash == hash && string.Compare (((Identifier)m_ids[i]).name, buf) == 0) {
					return i;
				}
			}
	
			Identifier id = new Identifier();
	
			id.name = buf;
			id.hash = hash;
			id.type = ID_TYPE.ID_UNDEF;
	
			return m_ids.PushBack (id);
		}

		public void ScopeUp () {
			m_scope++;
		}
		
		/// <summary>
		/// Entries at or deeper than the scope being left go back to ID_UNDEF, so indexes held by
		/// tokens stay valid. Because DeclStmt rejects any name not ID_UNDEF, an inner declaration
		/// cannot shadow a live outer one; a depth-2 name becomes free again once depth 2 is left.
		/// </summary>
		public void ScopeDown () {
			// get rid of identifiers of the scope being left
			for (int i = 0; i < m_ids.Size (); i++) {
				if (((Identifier)m_ids[i]).scope >= m_scope) {
					((Identifier)m_ids[i]).type = ID_TYPE.ID_UNDEF;
					((Identifier)m_ids[i]).id = 0;
					((Identifier)m_ids[i]).scope = 0;

				}
			}
			
			m_scope--;
		}

		/// <summary>
		/// Reads the first two tokens, then compiles statements until end of script. Afterwards
		/// each function in m_funcs not yet baked is reported, catching prototypes never given a
		/// body.
		/// </summary>
		public void Start () {
			NextTok();
			
			while (m_lookahead.type != (int)TOKEN_ENUM.TK_ENDOFSCRIPT) {
				Stmt ();
			}

			// The OP_DONE at the end means execution stops after the top-level code instead of
			// running into the appended function bodies.
			AddOpcode ((int)OPCODES.OP_DONE, m_lookahead.line, 0);
			
			for (int i = 0; i < m_S.m_funcs.Size(); i++) {
				Function f = (Function)m_S.m_funcs[i];
				if (f.baked == false) {
					m_S.Error (m_lookahead.line, "Function '" + f.name + "()' prototyped but not defined");
				}
			}
		}
		
		/// <summary>
		/// Single-character tokens such as '{' and ';' arrive with their char code as the token
		/// type; anything else unrecognised is compiled as an expression statement.
		/// </summary>
		public void Stmt () {
			switch (m_lookahead.type) {
				case (int)TOKEN_ENUM.TK_IF:
					IfStmt ();
					break;
				case (int)TOKEN_ENUM.TK_WHILE:
					WhileStmt ();
					break;
				case (int)TOKEN_ENUM.TK_DO:
					DoStmt ();
					break;
				case (int)TOKEN_ENUM.TK_FOR:
					ForStmt ();
					break;
				case (int)TOKEN_ENUM.TK_BREAK:
					BreakStmt ();
					break;
				case (int)TOKEN_ENUM.TK_CONTINUE:
					ContinueStmt ();
					break;
				case (int)TOKEN_ENUM.TK_VAR:
					DeclStmt ();
					break;
				case (int)TOKEN_ENUM.TK_FUNC:
					FuncStmt ();
					break;
				case (int)TOKEN_ENUM.TK_RETURN:
					ReturnStmt ();
					break;
				case (int)TOKEN_ENUM.TK_PROTOTYPE:
					PrototypeStmt ();
					break;
				case (int)TOKEN_ENUM.TK_EXIT:
					ExitStmt ();
					break;
				case '{':
					CompoundStmt ();
					break;
				case ';':
					Match (';');
					break;
				default:
					ExprStmt ();
					break;
			}
		}
		
		/// <summary>
		/// Both labels are registered first because the jumps to them are emitted before their
		/// targets exist. Layout: condition, JF false, then-branch, JMP exit, false: NOOP,
		/// else-branch, exit: NOOP; without an else the JMP lands on the next NOOP.
		/// </summary>
		public void IfStmt () {
			int falselabel = m_S.RegLabel();
			int exitlabel = m_S.RegLabel();
			
			Match ((int)TOKEN_ENUM.TK_IF);
			Match ('(');
			Expr ();
			Match (')');
			// OP_JF jumps over the then-branch. The OP_JMP after it skips the else-branch. Both
			// labels land on NOOPs, so a jump always has an opcode to target.
			AddOpcode ((int)OPCODES.OP_JF, m_lookahead.line, falselabel);
			ScopeUp();
			Stmt ();
			ScopeDown();
			AddOpcode((int)OPCODES.OP_JMP, m_lookahead.line, exitlabel);
			m_S.SetLabel (falselabel, AddOpcode((int)OPCODES.OP_NOOP, m_lookahead.line, 0));

			if (m_lookahead.type == (int)TOKEN_ENUM.TK_ELSE) {
				Match ((int)TOKEN_ENUM.TK_ELSE);
				ScopeUp();
				Stmt();
				ScopeDown();
			}

			m_S.SetLabel (exitlabel, AddOpcode((int)OPCODES.OP_NOOP, m_lookahead.line, 0));
		}
		
		/// <summary>
		/// Layout: cond: NOOP, condition, JF exit, body, JMP cond, exit: NOOP. Labels are pushed
		/// before the body so break and continue inside it reach this loop; every opcode carries
		/// the while keyword's line.
		/// </summary>
		public void WhileStmt () {
			int cond = m_S.RegLabel();
			int exitlabel = m_S.RegLabel();
			int line = m_lookahead.line;
			
			m_breakstack.Push (exitlabel);
			m_contstack.Push (cond);
			
			Match ((int)TOKEN_ENUM.TK_WHILE);
			Match ('(');
			m_S.SetLabel (cond, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));
			Expr ();
			Match (')');
			AddOpcode ((int)OPCODES.OP_JF, line, exitlabel);
			ScopeUp();
			Stmt ();
			ScopeDown();
			AddOpcode ((int)OPCODES.OP_JMP, line, cond);
			m_S.SetLabel (exitlabel, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));

			m_breakstack.Pop ();
			m_contstack.Pop ();
		}
		
		/// <summary>
		/// Layout: loop: NOOP, body, cond: NOOP, condition, JT loop, exit: NOOP, so the body runs
		/// at least once.
		/// </summary>
		public void DoStmt () {
			int loop = m_S.RegLabel();
			int cond = m_S.RegLabel();
			int exitlabel = m_S.RegLabel();
			int line = m_lookahead.line;
			
			m_breakstack.Push (exitlabel);
			m_contstack.Push (cond);
			
			Match ((int)TOKEN_ENUM.TK_DO);
			m_S.SetLabel (loop, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));
			ScopeUp();
			Stmt ();
			ScopeDown();

			int line2 = m_lookahead.line;
			Match ((int)TOKEN_ENUM.TK_WHILE);
			Match ('(');
			m_S.SetLabel (cond, AddOpcode ((int)OPCODES.OP_NOOP, line2, 0));
			Expr ();
			int line3 = m_lookahead.line;
			Match (')');
			Match (';');
			// OP_JT jumps back to the body start. Continue goes to the condition, not to the body,
			// so a do-loop still tests before repeating.
			AddOpcode ((int)OPCODES.OP_JT, line3, loop);
			m_S.SetLabel (exitlabel, AddOpcode ((int)OPCODES.OP_NOOP, line3, 0));

			m_breakstack.Pop ();
			m_contstack.Pop ();
		}

		/// <summary>
		/// The increment clause is parsed before the body but must run after it, so the code jumps
		/// around it: init, topcond: NOOP, condition with JF exit, JMP loop, bottomcond: NOOP,
		/// increments, JMP topcond, loop: NOOP, body, cont: JMP bottomcond, exit: NOOP. For `for
		/// (var i = 0; i &lt; 3; i++)` each pass runs the body, then i++, then the test. An empty
		/// condition emits no JF.
		/// </summary>
		public void ForStmt () {
			int topcond = m_S.RegLabel();
			int bottomcond = m_S.RegLabel();
			int loop = m_S.RegLabel();
			int cont = m_S.RegLabel();
			int exit = m_S.RegLabel();
			int line = m_lookahead.line;
			
			Match ((int)TOKEN_ENUM.TK_FOR);
			Match ('(');
			ScopeUp();
			// this will create a new scope, so variables we create here will be present in the loop only
			
			Stmt();

			// there's always a ; from this loop or the last
			// sucks that statement must handle the ';'

			m_S.SetLabel (topcond, AddOpcode((int)OPCODES.OP_NOOP, line, 0));
			// Pushed only after the init statement, so a break or continue inside it refers to an
			// enclosing loop.
			m_breakstack.Push (exit);
			m_contstack.Push (cont);
			
			if (m_lookahead.type != ';') {
				Expr ();
				AddOpcode ((int)OPCODES.OP_JF, line, exit);
			}
			Match(';');
			
			AddOpcode ((int)OPCODES.OP_JMP, line, loop);
			m_S.SetLabel (bottomcond, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));

			while (m_lookahead.type != ')') {
				Expr ();
				AddOpcode ((int)OPCODES.OP_POP, line, 0);
				if (m_lookahead.type != ')') {
					Match (',');
				}
				else break;
			}
			Match (')');
			 
			AddOpcode ((int)OPCODES.OP_JMP, line, topcond);
			
			m_S.SetLabel (loop, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));
			
			ScopeUp();
			Stmt ();
			ScopeDown();
			
			// The continue target is this jump, so continue still runs the increments and the
			// test.
			m_S.SetLabel (cont, AddOpcode ((int)OPCODES.OP_JMP, m_lookahead.line, bottomcond));
			m_S.SetLabel (exit, AddOpcode ((int)OPCODES.OP_NOOP, m_lookahead.line, 0));
			
			// Closes the scope opened before the init statement, so a variable declared there
			// lives until the loop ends.
			ScopeDown();
			m_breakstack.Pop ();
			m_contstack.Pop ();
		}
		
		/// <summary>
		/// Jumps to the innermost loop's exit label; with no enclosing loop, Error is reported.
		/// </summary>
		public void BreakStmt () {
			int line = m_lookahead.line;
			Match ((int)TOKEN_ENUM.TK_BREAK);
			Match (';');
			if (m_breakstack.Size() == 0)
				m_S.Error (line, "Illegal break");
			AddOpcode ((int)OPCODES.OP_JMP, line, (int)m_breakstack.Top());
		}

		public void ContinueStmt () {
			int line = m_lookahead.line;
			Match ((int)TOKEN_ENUM.TK_CONTINUE);
			Match (';');
			if (m_contstack.Size() == 0)
				m_S.Error (line, "Illegal continue");
			AddOpcode ((int)OPCODES.OP_JMP, line, (int)m_contstack.Top());
		}
		
		/// <summary>
		/// Each value lands on the stack first, then OP_SETVAR stores it and OP_POP drops the copy.
		/// The initializer is compiled before the name becomes ID_VAR, so `var x = x;` reports x as
		/// undeclared.
		/// </summary>
		public void DeclStmt () {
			Match ((int)TOKEN_ENUM.TK_VAR);
			while (true) {
				if (m_lookahead.type != (int)TOKEN_ENUM.TK_ID) {
					Match ((int)TOKEN_ENUM.TK_ID);
				}
				
				int i = m_lookahead.id;
				
				Identifier id = (Identifier)m_ids[i];
				int line = m_lookahead.line;
				if (id.type != ID_TYPE.ID_UNDEF) {
					m_S.Error (line, id.name + " already declared");
				}

				Match ((int)TOKEN_ENUM.TK_ID);
				if (m_lookahead.type == '=') {
					Match ('=');
					Expr ();
				}
				else {
					AddOpcode ((int)OPCODES.OP_PUSH, line, State.NULL_CONST_ID);
				}

				id = (Identifier)m_ids[i];
				id.type = ID_TYPE.ID_VAR;
				id.scope = m_scope;
				// AddVar returns -1 when no slot is left.
				id.id = m_S.AddVar (ref m_funcvars, m_infunc);
				if (id.id == -1) {
					m_S.Error (line, "Ran out of variables!");
				}

				AddOpcode ((int)OPCODES.OP_SETVAR, line, id.id);
				AddOpcode ((int)OPCODES.OP_POP, line, 0);
				
				if (m_lookahead.type == ';') {
					Match (';');
					return;
				}

				Match (',');
			}
		}

		/// <summary>
		/// Layout: JMP skip, def: NOOP, parameter stores, body, PUSH null, RETURN, skip: NOOP, so
		/// top-level code jumps over the body and a body ending without return yields null.
		/// Parameters sit at depth 1 and the closing ScopeDown clears them, while the function's
		/// own identifier is kept at depth 0.
		/// </summary>
		public void FuncStmt () {
			int skipdeflabel = m_S.RegLabel();
			int deflabel = m_S.RegLabel();
			int line = m_lookahead.line;

			if (m_scope != 0) {
				m_S.Error (m_lookahead.line, "Functions must have global scope");
			}
			
			// make sure variables start anew
			m_funcvars = 0;
			
			ScopeUp();

			Match ((int)TOKEN_ENUM.TK_FUNC);
			if (m_lookahead.type != (int)TOKEN_ENUM.TK_ID) {
				Match ((int)TOKEN_ENUM.TK_ID);
			}
			int i = m_lookahead.id;
			Identifier id = (Identifier)m_ids[i];

			if (id.type != ID_TYPE.ID_UNDEF && id.type != ID_TYPE.ID_PROTO) {
				m_S.Error (m_lookahead.line, id.name + " already declared");
			}

			// A prototyped name keeps its id, the m_funcs index set by PrototypeStmt.
			bool proto = id.type == ID_TYPE.ID_PROTO;
			
			id.type = ID_TYPE.ID_FUNC;
			
			if (!proto) {
				id.scope = 0;
				id.id = 0;
			}
			
			string id_name = id.name;

			Match ((int)TOKEN_ENUM.TK_ID);
			Match ('(');
			AddOpcode ((int)OPCODES.OP_JMP, line, skipdeflabel);
			m_S.SetLabel (deflabel, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));

			int params_ = 0;
			if (m_lookahead.type != ')') {
				// pop off params into their own vars
				// params expected is not yet known if this is a prototype'd func
				PrilaRoStack params_ids = new PrilaRoStack();
				PrilaRoStack params_lines = new PrilaRoStack();
				while (true) {
					if (m_lookahead.type == ')') {
						break;
					}
					if (m_lookahead.type != (int)TOKEN_ENUM.TK_ID)
						m_S.Error (m_lookahead.line, "Expected identifier");
					
					int pi = m_lookahead.id;
					Identifier p = (Identifier)m_ids[pi];
					if (p.type != ID_TYPE.ID_UNDEF) {
						m_S.Error (m_lookahead.line, p.name + " already declared");
					}
					p.type = ID_TYPE.ID_VAR;
					p.scope = m_scope;
					p.id = (m_S.AddVar (ref m_funcvars, true));
					if (p.id == -1) m_S.Error(m_lookahead.line, "Ran out of variables!");
					params_ids.Push(p.id);
					params_lines.Push(m_lookahead.line);
					Match ((int)TOKEN_ENUM.TK_ID);
					if (m_lookahead.type != ')') {
						Match (',');
					}
					else break;
				}
				
				params_ = params_ids.Size ();
				// Callers push arguments left to right, so the last one is on top. For f(a, b) the
				// code is SETVAR b, POP, SETVAR a, POP.
				while (params_ids.Size () > 0) { 
					AddOpcode ((int)OPCODES.OP_SETVAR, (int)params_lines.Top(), (int)params_ids.Top());
					AddOpcode ((int)OPCODES.OP_POP, (int)params_lines.Top(), 0);
					params_ids.Pop();
					params_lines.Pop();
				}
			}

			Match (')');
			
			int findex;
			if (!proto) {
				// register a new function
				findex = m_S.AddPrilaRoScriptFunc (id_name, params_, (uint)deflabel, true);
				if (findex == -1) {
					m_S.Error (line, "Can't add '" + id_name + "' - Reached " + Function.MAX_FUNCS + "-function limit");
				}

				// id.id is set before the body is compiled, so the body can call the function by
				// name.
				id = (Identifier)m_ids[i];
				id.id = findex;
			}
			else {
				// The prototype's entry gets its call label now and is marked baked, which Start
				// checks.
				id = (Identifier)m_ids[i];
				findex = id.id;
				
				((Function)m_S.m_funcs[findex]).calllabel = deflabel;
				((Function)m_S.m_funcs[findex]).baked = true;
				
				if (((Function)m_S.m_funcs[findex]).lparams != params_) {
					m_S.Error (line, "Parameters for '" + id_name + "()' definition don't match prototype");
				}
			}

			m_infunc = true;
			
			CompoundStmt ();
			
			m_infunc = false;

			AddOpcode ((int)OPCODES.OP_PUSH, line, State.NULL_CONST_ID);
			AddOpcode ((int)OPCODES.OP_RETURN, line, 0);
			ScopeDown();
			
			m_S.SetLabel (skipdeflabel, AddOpcode ((int)OPCODES.OP_NOOP, line, 0));

			((Function)m_S.m_funcs[findex]).vars = m_funcvars;
			m_funcvars = 0;
		}

		/// <summary>
		/// Registers the name with a parameter count and call label 0. Parameter names are checked
		/// but stay ID_UNDEF.
		/// </summary>
		public void PrototypeStmt () {
			if (m_scope != 0) {
				m_S.Error (m_lookahead.line, "Functions must have global scope");
			}
			
			int line = m_lookahead.line;
			Match ((int)TOKEN_ENUM.TK_PROTOTYPE);
			int i = m_lookahead.id;
			Identifier id = (Identifier)m_ids[i];
	
			if (id.type != ID_TYPE.ID_UNDEF) {
				m_S.Error (m_lookahead.line, id.name + " already declared");
			}
	
			id.type = ID_TYPE.ID_PROTO;
			id.scope = 0;
			id.id = 0;

			string id_name = id.name;
	
			int params_ = 0;
			Match ((int)TOKEN_ENUM.TK_ID);
			Match ('(');
			
			// just count the identifiers - thats all a prototype tells us
			if (m_lookahead.type != ')') {
				while (true) {
					if (m_lookahead.type != (int)TOKEN_ENUM.TK_ID) {
						Match ((int)TOKEN_ENUM.TK_ID);
					}
					
					Identifier par = (Identifier)m_ids[m_lookahead.id];
					if (par.type != ID_TYPE.ID_UNDEF) {
						m_S.Error (m_lookahead.line, par.name + " already declared");
					}
					
					Match ((int)TOKEN_ENUM.TK_ID);
					params_++;
					
					if (m_lookahead.type != ')') {
						Match (',');
					}
					else {
						break;
					}
				}
			}
			
			Match (')');
			Match (';');

			int findex = m_S.AddPrilaRoScriptFunc (id_name, params_, 0, false);
			if (findex == -1) {
				m_S.Error (line, "Can't add '" + id_name + "' - Reached " + Function.MAX_FUNCS + "-function limit");
			}

			id = (Identifier)m_ids[i];
			id.id = findex;
		}
		
		/// <summary>
		/// Emits OP_DONE in place, so running it stops execution like the end of top-level code.
		/// </summary>
		public void ExitStmt () {
			AddOpcode ((int)OPCODES.OP_DONE, m_lookahead.line, 0);
			Match ((int)TOKEN_ENUM.TK_EXIT);
			Match (';');
		}

		public void ReturnStmt () {
			// catch this at parse time instead of doing it at runtime
			// which would be checking if we have a return address on the stack
			if (m_infunc == false) {
				m_S.Error (m_lookahead.line, "Illegal return");
			}
			
			Match ((int)TOKEN_ENUM.TK_RETURN);
			
			// A bare return pushes the null constant so OP_RETURN finds a value either way.
			if (m_lookahead.type == ';') {
				AddOpcode ((int)OPCODES.OP_PUSH, m_lookahead.line, State.NULL_CONST_ID);
			}
			else {
				Expr ();
			}

			AddOpcode ((int)OPCODES.OP_RETURN, m_lookahead.line, 0);
			Match (';');
		}
		
		/// <summary>
		/// The end-of-script check reports a block whose closing '}' never comes.
		/// </summary>
		public void CompoundStmt () {
			Match ('{');
			ScopeUp();
			while (m_lookahead.type != '}') {
				Stmt ();
				if (m_lookahead.type == (int)TOKEN_ENUM.TK_ENDOFSCRIPT) {
					m_S.Error (m_lookahead.line, "Unexpected end of script");
				}
			}
			ScopeDown();
			Match ('}');
		}
		
		public void ExprStmt () {
			Expr ();
			AddOpcode ((int)OPCODES.OP_POP, m_lookahead.line, 0);
			Match (';');
		}

		public void Expr () {
			AssignExpr ();
		}
		
		/// <summary>
		/// Assignment is recognised by peeking: the next token must be '=' or a compound operator
		/// from Ops.ASSIGN_OPS. The right side recurses, so `a = b = 3` stores into b first. For `x
		/// += 2` the code is GETVAR x, PUSH 2, the compound opcode with x as operand, SETVAR x.
		/// </summary>
		public void AssignExpr () {
			bool assn = false;
			int assnop = 0;
			int assntype = 0;
			if (m_lookahead2.type == '=') {
				assnop = '=';
				assntype = 0;
				assn = true;
			}
			else {
				for (int i = 0; i < Ops.ASSIGN_OPS.Length; i++) {
					if (Ops.ASSIGN_OPS[i].tk == m_lookahead2.type) {
						assnop = m_lookahead2.type;
						assntype = Ops.ASSIGN_OPS[i].opcode;
						assn = true;
						break;
					}
				}
			}

			if (assn == true) {
				if (m_lookahead.type != (int)TOKEN_ENUM.TK_ID)
					m_S.Error (m_lookahead.line, "Expected identifier");

				int varid = GetVarID();
				int line = m_lookahead.line;

				Match ((int)TOKEN_ENUM.TK_ID);
				Match (assnop);
				if (assntype != 0) {
					AddOpcode ((int)OPCODES.OP_GETVAR, line, varid);
				}
				AssignExpr ();
				if (assntype != 0) {
					AddOpcode (assntype, line, varid);
				}
				// OP_SETVAR leaves the value on the stack, so an assignment is itself an expression.
				// ExprStmt pops it afterwards.
				AddOpcode ((int)OPCODES.OP_SETVAR, line, varid);
				
				return;
			}

			BinaryExpr (0);
		}
		
		/// <summary>
		/// Row 0 of Ops.BINARY_OPS is parsed outermost, so its operators bind loosest; row
		/// BINARY_ROWS bottoms out in UnaryExpr. The loop makes each row left-associative: `a - b -
		/// c` emits a b - c -. A zero tk ends a row's operator list.
		/// </summary>
		public void BinaryExpr (int row) {
			if (row == Ops.BINARY_ROWS) {
				UnaryExpr ();
				return;
			}
			BinaryExpr (row + 1);
			while (true) {
				bool matched = false;
				for (int j = 0; j < Ops.BINARY_COLS; j++) {
					BinaryOp bop = Ops.BINARY_OPS[row, j];
					if (bop.tk == 0) return;
	
					if (m_lookahead.type == bop.tk) {
						int line = m_lookahead.line;
	
						Match (bop.tk);
						BinaryExpr (row + 1);
						AddOpcode (bop.opcode, line, 0);
	
						matched = true;
						break;
					}
				}

				// no token match in this expression tree level, fall through
				if (!matched) break;
			}
		}
		
		/// <summary>
		/// Prefix operators recurse for their operand, so `-!x` emits x, NOT, NEG, and `-x++`
		/// negates the value from before the increment.
		/// </summary>
		public void UnaryExpr () {
			int line = m_lookahead.line;
			int unop = (int)OPCODES.OP_NOOP;
			switch (m_lookahead.type) {
				case '!':
					unop = (int)OPCODES.OP_NOT;
					break;
				case '-':
					unop = (int)OPCODES.OP_NEG;
					break;
				case '+':
					unop = (int)OPCODES.OP_POS;
					break;
				case '~':
					unop = (int)OPCODES.OP_COMP;
					break;
				// Prefix increment leaves the new value on the stack, because OP_SETVAR does not pop
				// it.
				case (int)TOKEN_ENUM.TK_INC: {
					Match ((int)TOKEN_ENUM.TK_INC);
					int id = GetVarID();
					Match ((int)TOKEN_ENUM.TK_ID);
					AddOpcode ((int)OPCODES.OP_GETVAR, line, id);
					AddOpcode ((int)OPCODES.OP_INC, line, 0);
					AddOpcode ((int)OPCODES.OP_SETVAR, line, id);
					return;
				}
				case (int)TOKEN_ENUM.TK_DEC: {
					Match ((int)TOKEN_ENUM.TK_DEC);
					int id = GetVarID();
					Match ((int)TOKEN_ENUM.TK_ID);
					AddOpcode ((int)OPCODES.OP_GETVAR, line, id);
					AddOpcode ((int)OPCODES.OP_DEC, line, 0);
					AddOpcode ((int)OPCODES.OP_SETVAR, line, id);
					return;
				}
			}

			if (unop != (int)OPCODES.OP_NOOP) {
				Match (m_lookahead.type);
				UnaryExpr ();
				AddOpcode (unop, line, 0);
				return;
			}

			// check for postfix ++/--
			if (m_lookahead.type == (int)TOKEN_ENUM.TK_ID) {
				if (m_lookahead2.type == (int)TOKEN_ENUM.TK_INC) {
					int id = GetVarID();
					Match ((int)TOKEN_ENUM.TK_ID);
					Match ((int)TOKEN_ENUM.TK_INC);
					AddOpcode ((int)OPCODES.OP_GETVAR, line, id);
					// OP_DUP keeps the old value. After OP_SETVAR, OP_POP drops the new copy, so x++ gives
					// the value from before the increment.
					AddOpcode ((int)OPCODES.OP_DUP, line, 0);
					AddOpcode ((int)OPCODES.OP_INC, line, 0);
					AddOpcode ((int)OPCODES.OP_SETVAR, line, id);
					AddOpcode ((int)OPCODES.OP_POP, line, 0);
					return;
				}
				else if (m_lookahead2.type == (int)TOKEN_ENUM.TK_DEC) {
					int id = GetVarID();
					Match ((int)TOKEN_ENUM.TK_ID);
					Match ((int)TOKEN_ENUM.TK_DEC);
					AddOpcode ((int)OPCODES.OP_GETVAR, line, id);
					AddOpcode ((int)OPCODES.OP_DUP, line, 0);
					AddOpcode ((int)OPCODES.OP_DEC, line, 0);
					AddOpcode ((int)OPCODES.OP_SETVAR, line, id);
					AddOpcode ((int)OPCODES.OP_POP, line, 0);
					return;
				}
			}
			
			BasicExpr ();
		}
		
		/// <summary>
		/// A call pushes arguments left to right, checks their count against the function's limit
		/// type, and packs index and count into OP_CALL's operand with Function.MakeWord. With an
		/// exact limit of 2, f(1, 2, 3) is reported.
		/// </summary>
		public void BasicExpr () {
			if (m_lookahead.type == (int)TOKEN_ENUM.TK_ID) {
				if (m_lookahead2.type == '(') {
					int line = m_lookahead.line;
					Identifier id = (Identifier)m_ids[m_lookahead.id];
					if (id.type != ID_TYPE.ID_FUNC && id.type != ID_TYPE.ID_PROTO) {
						m_S.Error (m_lookahead.line, id.name + " is not a function");
					}
					int func_id = id.id;

					Match ((int)TOKEN_ENUM.TK_ID);
					Match ('(');

					int param = 0;
					while (m_lookahead.type != ')') {
						Expr ();
						param++;
						if (m_lookahead.type != ')') {
							Match (',');
						}
						else {
							break;
						}
					}

					Match (')');

					Function f = (Function)m_S.m_funcs[func_id];

					if (((f.limittype == PARAM_LIMIT.PARAMS_EXACT) && (param != f.lparams))
						|| ((f.limittype == PARAM_LIMIT.PARAMS_MIN) && (param < f.lparams))
						|| ((f.limittype == PARAM_LIMIT.PARAMS_MAX) && (param > f.lparams))) {
						m_S.Error (line, f.name + "() doesn't take " + param + " parameters");
					}

					// call
					AddOpcode ((int)OPCODES.OP_CALL, line, (int)Function.MakeWord ((uint)func_id, (uint)param));
				}
				else {
					AddOpcode ((int)OPCODES.OP_GETVAR, m_lookahead.line, GetVarID ());
					Match ((int)TOKEN_ENUM.TK_ID);
				}
			}
			else if (m_lookahead.type == (int)TOKEN_ENUM.TK_CONST) {
				// Constants use PUSH with the constant's index as the operand, which comes from
				// the token's id field.
				AddOpcode ((int)OPCODES.OP_PUSH, m_lookahead.line, m_lookahead.id);
				Match ((int)TOKEN_ENUM.TK_CONST);
			}
			else if (m_lookahead.type == '(') {
				Match ('(');
				Expr ();
				Match (')');
			}
			else {
				m_S.Error (m_lookahead.line, "Expected identifier, constant or '('");
			}
		}
		
		/// <summary>
		/// Does not consume the token; callers Match it afterwards. Undeclared names and
		/// non-variables are reported and 0 is returned.
		/// </summary>
		public int GetVarID () {
			if (m_lookahead.type != (int)TOKEN_ENUM.TK_ID) {
				Match ((int)TOKEN_ENUM.TK_ID);
			}

			Identifier var = (Identifier)m_ids[m_lookahead.id];

			int line = m_lookahead.line;
			if (var.type == ID_TYPE.ID_VAR) return var.id;
	
			if (var.type == ID_TYPE.ID_UNDEF) {
				m_S.Error (line, "Undeclared identifier: " + var.name);
			}
			else {
				m_S.Error (line, "Not a variable: " + var.name);
			}
			
			return 0;
		}
	}
}
