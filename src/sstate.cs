/*
 * Implements the runtime of a stack-based script virtual machine. State holds the constant pool,
 * opcode list, label table, global variables, function table, call stack and per-call variable
 * pages. Create runs a Parser that fills these tables, and Step then executes opcodes from
 * m_currcode until it hits an error, OP_DONE, a pending wait function or its step budget. Operands
 * and variables are Value objects, which cache a string form, a float form and a numeric flag, and
 * convert between them only when asked. Token and TokenName turn token codes into printable names,
 * and PrilaRoVector wraps an ArrayList for all indexed tables.
 */
using System;
using System.Collections;

namespace BrasaTor
{
	public enum ID_TYPE
	{
		ID_UNDEF,
		ID_VAR,
		ID_FUNC,
		ID_PROTO
	}

	public enum FUNC_TYPE
	{
		FUNC_C,
		FUNC_SHILSCRIPT
	}

	/// <summary>
	/// For OP_PUSH the operand is an index into m_consts. For the jump opcodes it is a label id
	/// that m_labels resolves to an opcode index.
	/// </summary>
	public enum OPCODES
	{
		OP_NOOP,
		OP_PUSH, OP_POP, OP_DUP,
		OP_NOT,  OP_POS,  OP_NEG,  OP_COMP,
		OP_INC,  OP_DEC,
		OP_ADD,  OP_SUB,  OP_MUL,  OP_DIV, OP_MOD, OP_SHL, OP_SHR, 
		OP_CAT,			
		OP_AND,  OP_OR,   OP_XOR,
		OP_LAND, OP_LOR,
		OP_LT,   OP_GT,	  OP_LE,   OP_GE,
		OP_EQUAL, OP_NE,
		OP_CALL, OP_RETURN,
		OP_SETVAR, OP_GETVAR,
		OP_JMP, OP_JT, OP_JF,
		OP_DONE
	}

	/// <summary>
	/// Pairs a token code with the text that GetTokenName prints for it.
	/// </summary>
	public struct TokenName
	{
		public int id;
		public string name;

		public TokenName(int _id, string _name)
		{
			id = _id;
			name = _name;
		}
	}

	/// <summary>
	/// Multi-character tokens start at 256, so a single-character token can use its own character
	/// code as its type without colliding.
	/// </summary>
	public enum TOKEN_ENUM
	{		
		TK_ENDOFSCRIPT = 256,

		TK_SHL,
		TK_SHR,
		TK_INC,
		TK_DEC,
		TK_LAND,
		TK_LOR,
		TK_LE,
		TK_GE,
		TK_EQUAL,
		TK_NE,

		TK_PLSE,
		TK_MNSE,
		TK_MULE,
		TK_DIVE,
		TK_MODE,
		TK_CATE,
		TK_ANDE,
		TK_ORE,
		TK_XORE,
		TK_SHLE,
		TK_SHRE,

		// Keywords
		TK_IF,	
		TK_ELSE,
		TK_FOR,
		TK_WHILE,
		TK_DO,
		TK_CONTINUE,
		TK_BREAK,
		TK_FUNC,
		TK_RETURN,
		TK_VAR,
		TK_PROTOTYPE,
		TK_EXIT,

		TK_ID,
		TK_CONST
	};

	/// <summary>
	/// AddFunc rejects any limittype outside these three members.
	/// </summary>
	public enum PARAM_LIMIT 
	{
		PARAMS_MIN,
		PARAMS_MAX,
		PARAMS_EXACT
	}

	/// <summary>
	/// The state must be built with Create before Step runs. Rewind or CallFunc can then restart it
	/// without parsing again.
	/// </summary>
	public class State
	{
		/// <summary>
		/// Variable ids with SIGN_BIT set refer to the current function page, and masking with
		/// MAX_VARS gives the slot. For example, 0x80000003 reads slot 3 of the top page, while 3
		/// reads m_vars[3].
		/// </summary>
		public const int MAX_VARS		= 0x7FFFFFFF;
		public const uint SIGN_BIT		= 0x80000000;
		public const int NULL_CONST_ID	= 0;
		public const int ZERO_CONST_ID	= 1;
		public const int ONE_CONST_ID	= 2;

		public const int WAIT_QUERY		= 0;
		public const int WAIT_TERM		= 1;

		public static PrilaRoVector VarPage = null;

		public Outputter m_outputter;
		public object m_user;
		public PrilaRoVector m_funcs;
		public PrilaRoStack m_callstack;
		public PrilaRoVector m_consts;
		public PrilaRoVector m_opcodes;

		public uint m_currcode;

		public PrilaRoVector m_vars;

		public PrilaRoStack m_stack;

		public PrilaRoVector m_labels;

		public PrilaRoStack m_pages;

		public WAITFUNC m_waitfunc;
		public object m_waituser;

		public string m_err;

		public delegate int WAITFUNC(State s, object vp, int i);

		public State()
		{
			m_outputter = null;
			m_user = null;
			m_waitfunc = null;
			m_waituser = null;

			m_funcs		= new PrilaRoVector();
			m_callstack	= new PrilaRoStack();
			m_consts	= new PrilaRoVector();
			m_opcodes	= new PrilaRoVector();
			m_vars		= new PrilaRoVector();
			m_stack		= new PrilaRoStack();
			m_labels	= new PrilaRoVector();
			m_pages		= new PrilaRoStack();

			// These three constants are added first so that their pool indexes 0, 1 and 2 match
			// NULL_CONST_ID, ZERO_CONST_ID and ONE_CONST_ID.
			AddConst("");
			AddConst("0");
			AddConst("1");
		}

		/// <summary>
		/// Returns 1 on success and 0 on a null argument or a parse failure. Error throws, so the
		/// catch turns a fatal parse error into text on the outputter.
		/// </summary>
		public int Create(Inputter inputter, Outputter outputter, object user)
		{
			if(inputter == null || outputter == null)
				return 0;

			m_outputter = outputter;
			m_user = user;

			try
			{
				Parser p = new Parser(this, inputter);
				p.Start();
			}
			catch(Exception e)
			{
				Output(e.ToString());
				return 0;
			}

			m_currcode = 0;

			return 1;
		}

		/// <summary>
		/// Registers a host function under a lowercased name. It returns 1 or 0, not the function's
		/// index.
		/// </summary>
		public int AddFunc(string name, Function.FUNC func, int lparams, PARAM_LIMIT limittype, object user)
		{
			if(m_funcs.Size() >= Function.MAX_FUNCS)
				return 0;
			if(func == null || lparams < 0 || (int)limittype < 0 || (int)limittype > (int)PARAM_LIMIT.PARAMS_EXACT)
				return 0;

			string lname = name.ToLower();

			Function f = new Function();
			f.name = lname;
			f.type = (int)FUNC_TYPE.FUNC_C;
			f.lparams = lparams;
			f.limittype = limittype;
			f.address = func;
			f.calllabel = 0;
			f.user = user;
			f.baked = true;

			m_funcs.PushBack(f);

			return 1;
		}

		/// <summary>
		/// Returns 2 while a wait function is pending, 1 after running all requested steps, and 0
		/// on OP_DONE or a runtime error. Handlers that set m_currcode themselves use continue to
		/// skip the increment at the bottom of the loop.
		/// </summary>
		public int Step (int steps) 
		{
			while(steps-- > 0)
			{
				if (m_waitfunc != null)
				{
					// The wait function is polled with WAIT_QUERY before each step. A non-zero
					// answer removes it and execution resumes in the same call.
					if (m_waitfunc(this, m_waituser, WAIT_QUERY) != 0)
					{
						m_waitfunc = null;
						m_waituser = null;
					}
					else 
						return 2;
				}

				if (m_currcode >= m_opcodes.Size()) 
				{
					RuntimeError(0, "Reached end of VM code without hitting OP_DONE");
					return 0;
				}

				Opcode op = (Opcode) m_opcodes[(int)m_currcode];

				switch(op.code) 
				{
				case (int)OPCODES.OP_NOOP:
					break;
				case (int)OPCODES.OP_POP:
					m_stack.Pop();
					break;
				case (int)OPCODES.OP_PUSH:
					m_stack.Push(m_consts[op.val]);
					break;
				case (int)OPCODES.OP_DUP:
					m_stack.Push(m_stack.Top());
					break;
				// Any non-zero value counts as true: 3 and -2 give 0, while 0 gives 1.
				case (int)OPCODES.OP_NOT: 
				{
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f != 0.0f) ? 0.0f : 1.0f));
					break;
				}
				case (int)OPCODES.OP_NEG:
				{
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value(-f));
					break;
				}
				case (int)OPCODES.OP_POS:
				{
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					// This case produces the absolute value, so -4 becomes 4.
					m_stack.Top(new Value(Math.Abs(f)));
					break;
				}
				case (int)OPCODES.OP_COMP:
				{
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					// The float is truncated and then bitwise inverted, so 5.9 becomes 5 and then
					// -6.
					m_stack.Top(new Value(~(int) f));
					break;
				}
				case (int)OPCODES.OP_INC:
				{
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value(f + 1));
					break;
				}
				case (int)OPCODES.OP_DEC:
				{
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value(f - 1));
					break;
				}
				// Each binary operator has its right operand on top. It is popped, and the left
				// operand below it is overwritten with the result. For example, with [7, 2] OP_SUB
				// leaves [5].
				case (int)OPCODES.OP_ADD:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value(f + fr));
					break;
				}
				case (int)OPCODES.OP_SUB:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value(f - fr));
					break;
				}
				case (int)OPCODES.OP_MUL:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value(f * fr));
					break;
				}
				case (int)OPCODES.OP_SHL:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					// Both operands are truncated to int first, so 3.7 << 1.2 becomes 3 << 1,
					// which gives 6.
					m_stack.Top(new Value((int)f << (int)fr));
					break;
				}
				case (int)OPCODES.OP_SHR:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((int)f >> (int)fr));
					break;
				}
				case (int)OPCODES.OP_XOR:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((int)f ^ (int)fr));
					break;
				}
				case (int)OPCODES.OP_AND:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((int)f & (int)fr));
					break;
				}
				case (int)OPCODES.OP_OR:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((int)f | (int)fr));
					break;
				}
				case (int)OPCODES.OP_LAND:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f != 0.0 && fr != 0.0) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_LOR:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f != 0.0 || fr != 0.0) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_LT:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f <  fr) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_GT:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f >  fr) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_LE:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f <= fr) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_GE:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					m_stack.Top(new Value((f >= fr) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_DIV:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					// Only an exact float zero is rejected, so a divisor such as 0.001 passes.
					if (fr == 0.0f) 
					{
						RuntimeError(op.line, "Divide by zero");
						return 0;
					}
					m_stack.Top(new Value(f / fr));
					break;
				}
				case (int)OPCODES.OP_MOD:
				{
					float fr = ((Value)m_stack.Top()).GetNum();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					float f = a.GetNum();
					// The divisor is checked after truncation, so 0.5 counts as zero here. 7.5 %
					// 2.9 computes 7 % 2, which gives 1.
					if ((int) fr == 0) 
					{
						RuntimeError(op.line, "Modulus divide by zero");
						return 0;
					}
					m_stack.Top(new Value((int)f % (int)fr));
					break;
				}
				case (int)OPCODES.OP_CAT:
				{
					// Both operands are read in string form, so numbers are concatenated as their
					// float text.
					String fr = ((Value)m_stack.Top()).GetStr();
					m_stack.Pop();
					String f = ((Value)m_stack.Top()).GetStr();
					m_stack.Top(new Value(f+fr));
					break;
				}			
				case (int)OPCODES.OP_EQUAL:
				{
					Value b = (Value)m_stack.Top();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					m_stack.Top(new Value(a.IsEqual(b) ? 1 : 0));
					break;
				}
				case (int)OPCODES.OP_NE:
				{
					Value b = (Value)m_stack.Top();
					m_stack.Pop();
					Value a = (Value)m_stack.Top();
					m_stack.Top(new Value(!a.IsEqual(b) ? 1 : 0));
					break;
				}
				// The operand packs two 16-bit fields. For example 0x00020005 calls function 5
				// with 2 parameters. AddFunc and AddPrilaRoScriptFunc cap m_funcs at 0x10000
				// entries so every id fits the low word.
				case (int)OPCODES.OP_CALL:
				{
					int func_id = (int) Function.LowWord((uint) op.val);
					int lparams = (int) Function.HighWord((uint) op.val);
					// InternalCall sets m_currcode for both kinds of function, which is why the
					// loop continues without incrementing.
					if (InternalCall(op.line, func_id, lparams) <= 0)						
						return 0;
					else
						continue;
				}
				case (int)OPCODES.OP_RETURN: 
				{
					if (m_callstack.Empty()) 
					{						
						RuntimeError(op.line, "Callstack is empty!");
						return 0;
					}
					// The return address that InternalCall pushed is restored, and the callee's
					// variable page is discarded along with it.
					m_currcode = (uint) m_callstack.Top();
					m_callstack.Pop();
					m_pages.Pop();
					continue;
				}
				case (int)OPCODES.OP_GETVAR:
				{
					if ((op.val & SIGN_BIT) != 0)
						m_stack.Push(((PrilaRoVector) m_pages.Top())[op.val & MAX_VARS]);
					else
						m_stack.Push(m_vars[op.val]);
					break;
				}
				case (int)OPCODES.OP_SETVAR:
				{
					if((op.val & SIGN_BIT) != 0) 
					{
						PrilaRoVector v = (PrilaRoVector) m_pages.Top();
						v[op.val & MAX_VARS] = m_stack.Top();
					}
					else 
						m_vars[op.val] = m_stack.Top();
					break;
				}
				case (int)OPCODES.OP_JMP:
					// The label table stores opcode indexes boxed as int, hence the double cast.
					m_currcode = (uint) (int) m_labels[op.val];
					continue;
				// Any non-zero value counts as true here, so a negative condition jumps.
				case (int)OPCODES.OP_JT:
				{
					float f = ((Value) m_stack.Top()).GetNum();
					m_stack.Pop();
					if (f != 0.0f) 
					{
						m_currcode = (uint) (int) m_labels[op.val];
						continue;
					}
					break;
				}
				// Jumps only on an exact zero. A negative value therefore counts as true, as in
				// OP_JT.
				case (int)OPCODES.OP_JF:
				{
					float f = ((Value) m_stack.Top()).GetNum();
					m_stack.Pop();
					if (f == 0.0f) 
					{
						m_currcode = (uint) (int) m_labels[op.val];
						continue;
					}
					break;
				}
				case (int)OPCODES.OP_DONE:
					// After this, m_currcode sits on the last opcode, so Done() reports true.
					MoveToEnd();
					return 0;
				default:
					RuntimeError(op.line, "Unrecognized opcode");
					return 0;
				}
				m_currcode++;
			}

			return 1;
		}

		public int Output(String s)
		{
			if(m_outputter == null)
				return 0;

			return m_outputter.Write(s);
		}

		public int Push(Value val) 
		{
			m_stack.Push(val);
			return m_stack.Size();
		}

		/// <summary>
		/// An empty stack yields an empty-string Value rather than throwing.
		/// </summary>
		public Value Pop() 
		{
			if (m_stack.Empty()) 
				return new Value("");

			Value v = (Value)m_stack.Top();
			m_stack.Pop();
			return v;
		}

		public object GetUserVal() 
		{
			return m_user;
		}

		public void SetUserVal(object user) 
		{
			m_user = user;
		}

		public Outputter GetOutputter()
		{
			return m_outputter;
		}

		public int SetOutputter(Outputter outputter) 
		{
			if (outputter != null) 
			{
				m_outputter = outputter;
				return 1;
			}
			else 
				return 0;
		}

		public void Rewind() 
		{
			InternalRewind(0);
		}

		/// <summary>
		/// Returns 0 and leaves the current function in place if one is already installed.
		/// </summary>
		public int SetWaitFunc(WAITFUNC func, object user) 
		{
			if (m_waitfunc != null) 
				return 0;
			
			m_waitfunc = func;
			m_waituser = user;
			return 1;
		}

		/// <summary>
		/// Names are compared case-sensitively, while AddFunc stores lowercased names. Execution is
		/// placed two opcodes before the end, so a host call's increment, or a script function's
		/// return address, lands on the final opcode.
		/// </summary>
		public int CallFunc(String name, int lparams) 
		{		
			for(int i=0; i<m_funcs.Size(); i++) 
				if (String.Compare(((Function) m_funcs[i]).name, name) == 0) 
				{
					// Keeps the top lparams stack values as the call's arguments and discards the
					// rest.
					InternalRewind(lparams);
					m_currcode = (uint) (m_opcodes.Size() - 2);
					return InternalCall(0, i, lparams);
				}
			return 0;
		}

		public bool Done()
		{
			return m_currcode == m_opcodes.Size() - 1;
		}

		/// <summary>
		/// The top values are popped into temp, which reverses them, and then pushed back, which
		/// restores their order. For example, [a, b, c] with top 2 becomes [b, c].
		/// </summary>
		public void InternalRewind(int top) 
		{
			PrilaRoStack temp = new PrilaRoStack();

			while(top-- > 0 && m_stack.Size() > 0) 
			{
				temp.Push(m_stack.Top());
				m_stack.Pop();
			}
	
			// Tells any pending wait function that execution is being reset, using WAIT_TERM.
			TermWaitFunc();

			m_currcode = 0;
			m_stack.Clear();
			m_callstack.Clear();
			m_pages.Clear();

			while(!temp.Empty()) 
			{
				m_stack.Push(temp.Top());
				temp.Pop();
			}
		}

		/// <summary>
		/// Moves execution to the end first, so the next Step stops instead of running on past the
		/// fault.
		/// </summary>
		public void RuntimeError(int line, String format)
		{
			MoveToEnd();
			String err = "Runtime Error, line " + line + ": "  + format;
			Output(err);
		}
		
		/// <summary>
		/// Writes the message to the console and throws. Create relies on this throw to abort
		/// parsing.
		/// </summary>
		public void Error(int line, String format) {			
			Exception e = new Exception("Fatal error");
			Console.WriteLine(line + ": " + format);
			throw e;
		}

		/// <summary>
		/// Patches a label registered earlier by RegLabel, which allows forward jumps to be emitted
		/// before their target is known.
		/// </summary>
		public void SetLabel(int label, int target) 
		{
			m_labels[label] = target;
		}

		/// <summary>
		/// The returned value is the constant's pool index. CalcAllInfo fills in every cached form
		/// once, so OP_PUSH never has to convert a constant.
		/// </summary>
		public int AddConst(String const_buf)
		{					
			Value val = new Value(const_buf);
			val.CalcAllInfo();

			return m_consts.PushBack(val);
		}

		/// <summary>
		/// Inside a function, num is the caller's running slot counter. With num 3 this returns
		/// 0x80000003 as a negative int and advances num to 4. At global scope a fresh Value is
		/// appended and its index returned. Both paths return -1 when full.
		/// </summary>
		public int AddVar(ref int num, bool infunc)
		{
			if(infunc) 
			{
				if (num >= MAX_VARS)
					return -1;

				uint ret = (uint)(num++);
				ret |= SIGN_BIT;
				return (int) ret;
			} 
			else 
			{
				if (m_vars.Size() >= MAX_VARS) 
					return -1;
				return m_vars.PushBack(new Value());				
			}
		}

		/// <summary>
		/// Returns the new function's index, or -1 when the table is full. Unlike AddFunc, it does
		/// not lowercase the name.
		/// </summary>
		public int AddPrilaRoScriptFunc(String name, int lparams, uint calllabel, bool baked)
		{
			if(m_funcs.Size() >= Function.MAX_FUNCS)
				return -1;

			Function func = new Function();
			func.name = name;
			func.type = (int)FUNC_TYPE.FUNC_SHILSCRIPT;
			func.lparams = lparams;
			func.limittype = PARAM_LIMIT.PARAMS_EXACT;
			func.calllabel = (int) calllabel;
			func.baked = baked;

			return m_funcs.PushBack(func);
		}

		public int RegLabel()
		{
			return m_labels.PushBack(0);
		}

		/// <summary>
		/// Returns 1 on success and 0 after reporting a runtime error. A host function signals
		/// failure by returning 0, and after a successful call execution advances past the call
		/// opcode.
		/// </summary>
		public int InternalCall(int line, int func_id, int lparams) 
		{
			if (func_id < 0 || func_id >= m_funcs.Size()) 
			{
				RuntimeError(line, "Invalid ID for OP_CALL: " + func_id);
				return 0;
			}

			Function func = (Function) m_funcs[func_id];
			if (func.type == (int)FUNC_TYPE.FUNC_C) 
			{
				if (func.address(this, lparams, func.user)==0) 
				{
					RuntimeError(line, "C function '" + func.name + "()' failed!");
					return 0;
				}							
				m_currcode++;
			}
			else 
			{			
				if (!func.baked) 
				{
					RuntimeError(line, "Call to prototyped but not defined function '" + func.name + "()'");
					return 0;
				}

				// Each call gets a fresh page of func.vars empty Values, so locals never persist
				// between calls or leak across recursion.
				PrilaRoVector v = new PrilaRoVector();
				for (int i = 0; i < func.vars; i++)
					v.PushBack(new Value());

				m_pages.Push(v);
				// Pushes the opcode after the call as the return address, and jumps to the opcode
				// index that the function's label resolves to.
				m_callstack.Push(m_currcode + 1);
				m_currcode = (uint)(int) m_labels[func.calllabel];
			}

			return 1;
		}

		public void TermWaitFunc() 
		{
			if(m_waitfunc != null)
				m_waitfunc(this, m_waituser, WAIT_TERM);
		}

		public void MoveToEnd() 
		{
			m_currcode = (uint) (m_opcodes.Size() - 1);
		}


	}

	public struct Token
	{
		public int type;
		public int id;
		public int line;

		public static TokenName[] TOKEN_NAMES =
		{
			new TokenName((int)TOKEN_ENUM.TK_ENDOFSCRIPT, "end-of-script"),
			new TokenName((int)TOKEN_ENUM.TK_SHL,		"<<"),
			new TokenName((int)TOKEN_ENUM.TK_SHR,		">>"),
			new TokenName((int)TOKEN_ENUM.TK_INC,		"++"),
			new TokenName((int)TOKEN_ENUM.TK_DEC,		"--"),
			new TokenName((int)TOKEN_ENUM.TK_LAND,		"&&"),
			new TokenName((int)TOKEN_ENUM.TK_LOR,		"||"),
			new TokenName((int)TOKEN_ENUM.TK_LE,			"<="),
			new TokenName((int)TOKEN_ENUM.TK_GE,			">="),
			new TokenName((int)TOKEN_ENUM.TK_EQUAL,		"=="),
			new TokenName((int)TOKEN_ENUM.TK_NE,			"!="),
			
			new TokenName((int)TOKEN_ENUM.TK_PLSE,		"+="),
			new TokenName((int)TOKEN_ENUM.TK_MNSE,		"-="),
			new TokenName((int)TOKEN_ENUM.TK_MULE,		"*="),
			new TokenName((int)TOKEN_ENUM.TK_DIVE,		"/="),
			new TokenName((int)TOKEN_ENUM.TK_MODE,		"%="),
			new TokenName((int)TOKEN_ENUM.TK_CATE,		".="),
			new TokenName((int)TOKEN_ENUM.TK_ANDE,		"&="),
			new TokenName((int)TOKEN_ENUM.TK_ORE,			"|="),
			new TokenName((int)TOKEN_ENUM.TK_XORE,		"^="),
			new TokenName((int)TOKEN_ENUM.TK_SHLE,		"<<="),
			new TokenName((int)TOKEN_ENUM.TK_SHRE,		">>="),		

			new TokenName((int)TOKEN_ENUM.TK_IF,			"if"),
			new TokenName((int)TOKEN_ENUM.TK_ELSE,		"else"),
			new TokenName((int)TOKEN_ENUM.TK_FOR,			"for"),
			new TokenName((int)TOKEN_ENUM.TK_WHILE,		"while"),
			new TokenName((int)TOKEN_ENUM.TK_DO,			"do"),
			new TokenName((int)TOKEN_ENUM.TK_CONTINUE,	"continue"),
			new TokenName((int)TOKEN_ENUM.TK_BREAK,		"break"),
			new TokenName((int)TOKEN_ENUM.TK_FUNC,		"function"),
			new TokenName((int)TOKEN_ENUM.TK_RETURN,		"return"),
			new TokenName((int)TOKEN_ENUM.TK_VAR,			"var"),
			new TokenName((int)TOKEN_ENUM.TK_PROTOTYPE,	"prototype"),
			new TokenName((int)TOKEN_ENUM.TK_EXIT,		"exit"),

			new TokenName((int)TOKEN_ENUM.TK_ID,			"identifier"),
			new TokenName((int)TOKEN_ENUM.TK_CONST,		"constant")
		};

		public Token(String def)
		{
			type = Globals.UNKNOWN;
			id = 0;
			line = 0;
		}

		public Token(int Type)
		{
			type = Type;
			id = 0;
			line = 0;
		}

		public Token(int Type, int ID)
		{
			type = Type;
			id = ID;
			line = 0;
		}

		public Token(Token t)
		{
			type = t.type;
			id = t.id;
			line = t.line;
		}

		/// <summary>
		/// Codes below 256 are single characters, so the code of '(' yields "(". Unknown codes
		/// above that return a fixed marker string.
		/// </summary>
		public static String GetTokenName(int tk)
		{
			if (tk < (int)TOKEN_ENUM.TK_ENDOFSCRIPT) 
			{
				String name = "" + ((char) tk);
				return name;
			}

			for(int i = 0; i < Token.TOKEN_NAMES.Length; i++)
				if (tk == TOKEN_NAMES[i].id)
					return Token.TOKEN_NAMES[i].name;

			return "<<ERROR!!!>>";
		}
	}

	// Represents a value that can either be accessed as a string or as a natural number.
	public class Value 
	{
		/// <summary>
		/// Each ok flag marks whether its cached form is current. A setter refreshes one form and
		/// marks the others stale, and the getters recompute a stale form on demand.
		/// </summary>
		public String m_str;
		public float  m_num;
		public bool   m_isnum;

		public bool   m_strok;
		public bool   m_numok;
		public bool   m_isnumok;

		
		private void Init()
		{
			m_num = 0.0f;
			m_str = "";

			m_strok = m_numok = m_isnumok = true;
		}
	
		/// <summary>
		/// An empty string counts as numeric. Otherwise only digits and at most one dot are
		/// accepted, so "3.5" and "." are numeric but "-2" and "1.2.3" are not.
		/// </summary>
		private void CalcNumericality() 
		{			
			if (!m_strok)
				CalcStrFromNum();

			m_isnumok = true;
			
			if (m_str.Length == 0) 
				m_isnum = true;
			else 
			{
				int numdotcount = 0;
				
				for(int i=0; i<m_str.Length; i++)
				{
					if(m_str[i] == '.') 
					{
						numdotcount++;
						if (numdotcount > 1) 
						{
							m_isnum = false;
							return;
						}
					}
					else if(!Char.IsDigit(m_str, i))
					{
						m_isnum = false;
						return;
					}
				}

				m_isnum = true;
				return;
			}
		}

		private void CalcStrFromNum() 
		{
			m_str = "" + m_num;
			m_strok = true;
		}
		
		/// <summary>
		/// If parsing fails, the exception is swallowed and m_num keeps whatever it held, which is
		/// 0 after Init. The cached number is still marked current.
		/// </summary>
		private void CalcNumFromStr() 
		{
			try
			{
				m_num = Single.Parse(m_str);
			}
			catch
			{
			}				

			m_numok = true;
		}

		public Value() 
		{
			Init();
		}

		public Value(String val)
		{
			Init();
			SetStr(val);
		}

		public Value(float num)
		{
			Init();
			SetNum(num);
		}

		/// <summary>
		/// Copies all six fields, including the stale flags, so the copy converts lazily exactly as
		/// the source would.
		/// </summary>
		public Value(Value v)
		{
			m_str = v.m_str;
			m_strok = v.m_strok;
			m_num = v.m_num;
			m_isnumok = v.m_isnumok;
			m_isnum = v.m_isnum;
			m_numok = v.m_numok;
		}
	
		/// <summary>
		/// Computes the number first, then the string, then the numeric flag.
		/// </summary>
		public void CalcAllInfo() 
		{
			if(!m_numok) 
				CalcNumFromStr();

			if(!m_strok) 
				CalcStrFromNum();

			if(!m_isnumok) 				
				CalcNumericality();
		}

		public float GetNum() 
		{
			if(!m_numok) 
				CalcNumFromStr();

			return m_num;
		}

		public String GetStr()
		{
			if(!m_strok) 
				CalcStrFromNum();

			return m_str;
		}

		public bool IsNumerical() 
		{
			if(!m_isnumok) 
				CalcNumericality();
			
			return m_isnum;
		}
	
		/// <summary>
		/// A number always counts as numeric, but its string form is rebuilt only when it is next
		/// read.
		/// </summary>
		public void SetNum(float num) 
		{
			m_num = num;
			m_isnum = true;
			m_numok = true;
			m_strok = false;
			m_isnumok = true;
		}

		public void SetStr(String str) 
		{
			m_str = str;
			m_numok = false;
			m_strok = true;
			m_isnumok = false;
		}
		
		/// <summary>
		/// When both values are numeric their floats are compared, so "1.0" equals "1". Otherwise
		/// the strings are compared character by character, so "abc" and "ABC" differ.
		/// </summary>
		public bool IsEqual(Value other) {
			if(IsNumerical() && other.IsNumerical()) 
				return GetNum() == other.GetNum();
			
			if (!m_strok)
				CalcStrFromNum();
			if (!other.m_strok)
				other.CalcStrFromNum();

			int ltmp = m_str.Length;
			int rtmp = other.m_str.Length;

			if (ltmp != rtmp)
				return false;
					
			for (int i = 0; i < ltmp; i++)
				if (m_str[i] != other.m_str[i])
					return false;
					
			return true;
		}

	}

	public class PrilaRoVector
	{
		public ArrayList vector;

		public PrilaRoVector () 
		{ 
			vector = new ArrayList(); 
		}
		
		/// <summary>
		/// Copies the list of references, not the objects they point to.
		/// </summary>
		public PrilaRoVector(PrilaRoVector v) 
		{
			vector = new ArrayList(v.vector);
		}

		public int Size () 
		{ 
			return vector.Count;
		}
		
		public bool Empty () 
		{ 
			if (vector.Count == 0)
				return true;

			return false;
		}
		
		public int Capacity () 
		{ 
			return vector.Capacity;
		}

		//reference type
		public object this [int index] 
		{ 
			get { return vector[index]; } 
			set { vector[index] = value; }
		}

		/// <summary>
		/// Returns the new item's index, which the constant, variable, function and label tables
		/// all use as ids.
		/// </summary>
		public int PushBack(object newItem) 
		{
			return vector.Add(newItem);
		}

		public void PopBack() 
		{
			vector.RemoveAt(vector.Count-1);
		}

		public void Clear() 
		{
			vector.Clear();
		}
		
		public void Reserve(uint reserveSize) 
		{
		}
	}
}
