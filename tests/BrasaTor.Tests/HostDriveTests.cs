/*
 * Drives a compiled State from the host side: calling script functions with CallFunc,
 * single-stepping, holding a script with a wait function, rewinding, and checking truth values.
 */
using System.Collections.Generic;
using BrasaTor;
using Xunit;

namespace BrasaTor.Tests
{
    public class HostDriveTests
    {
        [Fact]
        public void CallFuncRunsAScriptFunction()
        {
            State s = Host.Create("var g = 1; function sub(a, b) { return a - b; } function isa() { return g == \"a\"; }",
                new ListOutputter());
            s.Push(new Value(10));
            s.Push(new Value(3));
            // CallFunc takes the pushed values as arguments and returns 1 for a known function;
            // its body runs only on the following Steps, and the result, 10 - 3 = 7, is left on
            // the stack.
            Assert.Equal(1, s.CallFunc("sub", 2));
            // The step cap turns a hang into a test failure instead of an endless loop.
            for (int i = 0; i < 100 && !s.Done(); i++)
                s.Step(1);
            Assert.Equal(7, s.Pop().GetNum());
            Assert.Equal(0, s.CallFunc("nosuch", 0));
            // g is still unassigned: its declaration has not run.
            Assert.Equal(1, s.CallFunc("isa", 0));
            for (int i = 0; i < 100 && !s.Done(); i++)
                s.Step(1);
            Assert.Equal(0, s.Pop().GetNum());

            // A PrilaRoStack built from another keeps its top value, 2 here.
            PrilaRoStack stack = new PrilaRoStack();
            stack.Push(1);
            stack.Push(2);
            Assert.Equal(2, new PrilaRoStack(stack).Top());
        }

        [Fact]
        public void SingleStepsToTheEnd()
        {
            ListOutputter output = new ListOutputter();
            State s = Host.Create("var i = 0; while (i < 3) i++; print(i);", output);
            int steps = 0;
            while (s.Step(1) != 0)
                Assert.True(++steps < 1000);
            Assert.True(s.Done());
            Assert.Equal("3", Assert.Single(output.Lines));
        }

        [Fact]
        public void WaitFuncHoldsTheScript()
        {
            int answer = 0;
            List<int> calls = new List<int>();
            State.WAITFUNC wait = (st, user, query) => { calls.Add(query); return answer; };
            State s = new State();
            s.AddFunc("wait", (st, count, user) => { st.SetWaitFunc(wait, null); st.Push(new Value("")); return 1; },
                0, PARAM_LIMIT.PARAMS_EXACT, null);
            s.AddFunc("print", Program.Print, 1, PARAM_LIMIT.PARAMS_MIN, null);
            ListOutputter output = new ListOutputter();
            Assert.Equal(1, s.Create(new StringInputter("wait(); print(\"after\");"), output, null));

            // While the wait function answers 0, Step returns 2 and print does not run; answering
            // 1 lets the script finish.
            Assert.Equal(2, s.Step(1000));
            Assert.Equal(2, s.Step(1000));
            Assert.Empty(output.Lines);
            answer = 1;
            Assert.Equal(0, s.Step(1000));
            Assert.Equal("after", Assert.Single(output.Lines));

            // After a rewind the script reaches wait() again; rewinding while it is held calls the
            // wait function with WAIT_TERM, the only query left after calls is cleared.
            s.Rewind();
            answer = 0;
            Assert.Equal(2, s.Step(1000));
            calls.Clear();
            s.Rewind();
            Assert.Equal(new[] { State.WAIT_TERM }, calls);
        }

        [Fact]
        public void RewindRunsTheScriptAgain()
        {
            ListOutputter output = new ListOutputter();
            State s = Host.Create("var n = 5; n++; print(n);", output);
            while (s.Step(1000) != 0) { }
            // The declaration runs again after Rewind, so n restarts at 5 and both runs print 6.
            s.Rewind();
            while (s.Step(1000) != 0) { }
            Assert.Equal(new[] { "6", "6" }, output.Lines);
        }

        [Fact]
        public void AnyNonZeroValueIsTrue()
        {
            var lines = Host.Run(@"var x = -2;
if (x) print(""if"");
if (!x) print(""not"");
do { x++; print(""do"", x); } while (x);");
            // -2 counts as true, and the do loop stops once x reaches 0.
            Assert.Equal(new[] { "if", "do -1", "do 0" }, lines);
        }
    }
}
