using System;
using System.IO;
using BrasaTor;

// The host's part: feed a script file in, print lines out, give the script a print function.
class FileInputter : Inputter
{
    private readonly string m_text;
    private int m_pos;

    public FileInputter(string path) { m_text = File.ReadAllText(path); }

    public override int ReadChar() { return m_pos < m_text.Length ? m_text[m_pos++] : Globals.ENDOFSCRIPT; }
}

class ConsoleOutputter : Outputter
{
    public override int Write(string line) { Console.WriteLine(line); return 1; }
}

public static class Program
{
    // Pops its arguments (the last one is on top) and writes them joined by spaces.
    public static int Print(State s, int count, object user)
    {
        string[] args = new string[count];
        for (int i = count - 1; i >= 0; i--)
            args[i] = s.Pop().GetStr();
        s.Output(string.Join(" ", args));
        s.Push(new Value(""));
        return 1;
    }

    static int Main(string[] argv)
    {
        State s = new State();
        s.AddFunc("print", Print, 1, PARAM_LIMIT.PARAMS_MIN, null);
        if (s.Create(new FileInputter(argv[0]), new ConsoleOutputter(), null) == 0)
            return 1;
        while (s.Step(1000) != 0) { }
        return 0;
    }
}
