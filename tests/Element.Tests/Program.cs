using System;

namespace Element.Tests
{
    static class Program
    {
        // Runs one Game as the first of a process of its own (see ProgramTests).
        static int Main(string[] args)
        {
            return args.Length > 0 && args[0] == "crash" ? ProgramTests.CrashScreen() : 2;
        }
    }
}
