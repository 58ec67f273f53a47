/*
 * Wraps a non-generic System.Collections.Stack of objects behind Push, Pop, Top and Size; the
 * parser keeps loop labels and parameter lists in it. The copy constructor clones the source
 * stack.
 */
using System.Collections;

namespace BrasaTor
{
	public class PrilaRoStack
	{
		public Stack Stack
		{
			get { return stack; }
		}
		protected Stack stack;

		public PrilaRoStack ()
		{
			stack = new Stack();
		}
	
		public PrilaRoStack (PrilaRoStack s)
		{
			stack = (Stack)s.Stack.Clone();
		}

		public void Push (object item)
		{
			stack.Push (item);
		}

		public void Pop ()
		{
			stack.Pop ();
		}

		public object Top ()
		{
			return stack.Peek ();
		}

		/// <summary>
		/// Replaces the top element by popping it and pushing the replacement.
		/// </summary>
		public void Top (object replacement)
		{
			stack.Pop ();
			stack.Push (replacement);
		}

		public bool Empty ()
		{
			return stack.Count == 0;
		}
	
		public int Size ()
		{
			return stack.Count;
		}

		public void Clear ()
		{
			stack.Clear ();
		}
	}
}
