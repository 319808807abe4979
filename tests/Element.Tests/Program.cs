using System;
using System.Reflection;

namespace Element.Tests
{
    static class Program
    {
        // Runs one test (args: its class and method) in this process of its own: see Driver.Run.
        static int Main(string[] args)
        {
            // Marks this process as the child, so Driver runs the test here rather than starting
            // another process.
            Driver.InChild = true;
            Type type = typeof(Program).Assembly.GetType(args[0]);
            try
            {
                // Invoke wraps a failing test's exception. Its inner exception is printed, and the
                // process exits with 1.
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }
    }
}
