/*
 * Test hosts: StringInputter feeds a string one character at a time, returning ENDOFSCRIPT when it
 * runs out, and ListOutputter collects every line written, so the scripts' output can be asserted.
 */
using System.Collections.Generic;
using BrasaTor;
using Xunit;

// Console.SetOut in the compile-error tests is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaTor.Tests
{
    class StringInputter : Inputter
    {
        private readonly string m_text;
        private int m_pos;

        public StringInputter(string text) { m_text = text; }

        public override int ReadChar() { return m_pos < m_text.Length ? m_text[m_pos++] : Globals.ENDOFSCRIPT; }
    }

    class ListOutputter : Outputter
    {
        public readonly List<string> Lines = new List<string>();

        public override int Write(string line) { Lines.Add(line); return 1; }
    }

    // A host as the example is: the example's print function, Create, then Step until it returns 0.
    static class Host
    {
        public static State Create(string script, ListOutputter output)
        {
            State s = new State();
            s.AddFunc("print", Program.Print, 1, PARAM_LIMIT.PARAMS_MIN, null);
            // Asserting here makes a compile error fail the calling test at once.
            Assert.Equal(1, s.Create(new StringInputter(script), output, null));
            return s;
        }

        public static List<string> Run(string script)
        {
            ListOutputter output = new ListOutputter();
            State s = Create(script, output);
            // Step returns 0 once the script ends or stops on an error.
            while (s.Step(1000) != 0) { }
            return output.Lines;
        }
    }
}
