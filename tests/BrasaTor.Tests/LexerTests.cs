/*
 * Checks that keywords and names ignore case (Print is called as print, A as a), that a leading
 * zero reads octal so 010 is 8 and 017 is 15, and that fractions lex.
 */
using BrasaTor;
using Xunit;

namespace BrasaTor.Tests
{
    public class LexerTests
    {
        [Fact]
        public void NamesOctalsAndFractionsLex()
        {
            State s = new State();
            s.AddFunc("Print", Program.Print, 1, PARAM_LIMIT.PARAMS_MIN, null);
            ListOutputter output = new ListOutputter();
            Assert.Equal(1, s.Create(new StringInputter(@"VAR A = 010, b = 017;
While (a < 9) a++;
IF (a == 9) print(""\101\1012"", a, B, 0.5 * 2, 0.5);
Else print(""no"");"), output, null));
            while (s.Step(1000) != 0) { }
            Assert.Equal("AA2 9 15 1 0.5", Assert.Single(output.Lines));
        }
    }
}
