/*
 * Runs scripts through the Host helpers and checks the printed lines, covering operators,
 * precedence, control flow, script functions, compile-time rejections and runtime errors. Create
 * compiles the script and Step runs it until it returns 0. Compile errors go to the console, which
 * these tests capture, while runtime errors arrive through the outputter.
 */
using System;
using System.IO;
using BrasaTor;
using Xunit;

namespace BrasaTor.Tests
{
    public class EngineTests
    {
        [Fact]
        public void RunsAScript()
        {
            var lines = Host.Run(@"
var a; var b = 3, c = ""x\ty\""\x41"";   // line comment
print(""["" . a . ""]"", b, c);           # hash comment
a = 10; a += 2; a -= 1; a *= 2; a /= 4; print(a); a %= 3; print(a);
a = ""p""; a .= ""q""; print(a); /* block
comment */ a = 12; a &= 10; a |= 5; a ^= 3; a <<= 2; a >>= 1; print(a);
var i = 5; print(i++, i, ++i, i--, i, --i);
print(!0, !3, -4, +(-4), ~5, 0x1f);
print(1 || 0, 1 && 0, 6 | 1, 6 ^ 3, 6 & 3, 2 == 2, 2 != 2, 1 < 2, 1 > 2, 2 <= 2, 3 >= 4);
print(1 << 3, 16 >> 2, ""a"" . ""b"", 1 + 2, 5 - 7, 3 * 4, 7 / 2, 7 % 3);
var n = 0;
while (1) { n++; if (n == 2) continue; if (n > 3) break; print(""w"", n); }
do { n--; } while (n > 2); print(""do"", n);
for (var k = 0; k < 3; k++) if (k == 1) print(""for"", k); else print(k);
prototype twice(x);
function f(x) { var r = 7; return twice(x) + r; }
function twice(x) { return x * 2; }
function sum(m) { if (m == 0) return 0; return m + sum(m - 1); }
print(""fn"", f(5), sum(4));
exit;
print(""not reached"");
");
            // Traced: a goes 10, 12, 11, 22, 5.5; the bitwise line gives 8, 13, 14, 56, 28; the
            // increments print 5 6 7 7 6 5, so arguments are evaluated left to right; the while
            // loop skips 2 and breaks at 4; exit keeps the last print from running.
            Assert.Equal(new[] {
                "[] 3 x\ty\"A", "5.5", "2", "pq", "28", "5 6 7 7 6 5", "1 0 -4 4 -6 31",
                "1 0 7 5 2 1 0 1 0 1 0", "8 4 ab 3 -2 12 3.5 1", "w 1", "w 3", "do 2",
                "0", "for 1", "2", "fn 17 10" }, lines);
        }

        [Fact]
        public void PrecedenceFollowsTheRows()
        {
            // Each pair gives another result if the two neighbouring rows were swapped.
            var lines = Host.Run(@"print(1 || 0 && 0, 0 && 0 | 1, 1 | 3 ^ 3, 2 ^ 3 & 1, 1 & 2 == 2,
                2 == 1 < 3, 1 < 1 << 1, 1 << 2 . 0, 1 . 9 + 1, 1 + 2 * 3, 8 - 2 - 1, -2 * -3);");
            // Each result shows which operator binds tighter, for example 1 << 2 . 0 is 1 << "20",
            // which is 1048576, and 1 . 9 + 1 is "1" . 10, which is 110, while 8 - 2 - 1 groups
            // leftwards to give 5.
            Assert.Equal("1 0 1 3 1 0 1 1048576 110 7 5 6", Assert.Single(lines));
        }

        [Theory]
        [InlineData("var x;\ny = 1;", "2: Undeclared identifier: y")]
        [InlineData("var x;\nbreak;", "2: Illegal break")]
        [InlineData("prototype p(a);\nvar x;", "p()' prototyped but not defined")]
        [InlineData("var x;\nvar x;", "2: x already declared")]
        public void CompileErrorsFailCreate(string script, string message)
        {
            // The console is swapped for a writer so the message can be checked, and it is
            // restored in finally so a failed assert leaves nothing redirected.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Assert.Equal(0, new State().Create(new StringInputter(script), new ListOutputter(), null));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains(message, printed.ToString());
        }

        [Fact]
        public void DivisionByZeroStopsTheScript()
        {
            foreach (string op in new[] { "/", "%" })
            {
                ListOutputter output = new ListOutputter();
                State s = Host.Create("var a = 1;\na = a " + op + " 0;\nprint(a);", output);
                // Step returns 0 at the runtime error, and print(a) never runs, so the error is
                // the only line.
                Assert.Equal(0, s.Step(1000));
                Assert.Equal(op == "/" ? "Runtime Error, line 2: Divide by zero"
                    : "Runtime Error, line 2: Modulus divide by zero", Assert.Single(output.Lines));
            }
        }

        /// <summary>
        /// Pops count values and prepends each, so with the last argument on top the result keeps
        /// argument order: exact("a", "b") pops "b", then "a", and pushes "ab".
        /// </summary>
        static int Join(State s, int count, object user)
        {
            string r = "";
            for (int i = 0; i < count; i++)
                r = s.Pop().GetStr() + r;
            s.Push(new Value(r));
            return 1;
        }

        /// <summary>
        /// Returns 0 only when Create fails, so the rejected argument counts below are caught at
        /// compile time.
        /// </summary>
        static int Compile(string script)
        {
            State s = new State();
            s.AddFunc("exact", Join, 2, PARAM_LIMIT.PARAMS_EXACT, null);
            s.AddFunc("least", Join, 2, PARAM_LIMIT.PARAMS_MIN, null);
            s.AddFunc("most", Join, 2, PARAM_LIMIT.PARAMS_MAX, null);
            s.AddFunc("print", Program.Print, 1, PARAM_LIMIT.PARAMS_MIN, null);
            ListOutputter output = new ListOutputter();
            if (s.Create(new StringInputter(script), output, null) == 0)
                return 0;
            while (s.Step(1000) != 0) { }
            Assert.Equal("ab abc a", Assert.Single(output.Lines));
            return 1;
        }

        [Fact]
        public void HostFunctionsAreCalledAndTheirCountsChecked()
        {
            // The rejected calls print errors to the console, which is silenced here.
            TextWriter console = Console.Out;
            Console.SetOut(new StringWriter());
            try
            {
                Assert.Equal(1, Compile("print(exact(\"a\", \"b\"), least(\"a\", \"b\", \"c\"), most(\"a\"));"));
                Assert.Equal(0, Compile("exact(1);"));
                Assert.Equal(0, Compile("least(1);"));
                Assert.Equal(0, Compile("most(1, 2, 3);"));
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
