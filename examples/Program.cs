using System;
using System.Linq;
using System.Reflection;

namespace Examples
{
    /// <summary>
    /// Runs one part's example: the first argument names the part (the class Examples.&lt;Part&gt;
    /// with a static Run(string[] args)); the remaining arguments go to that example.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var parts = typeof(Program).Assembly.GetTypes()
                .Where(t => t.Namespace == "Examples" && t.GetMethod("Run", BindingFlags.Public | BindingFlags.Static) != null)
                .ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
            if (args.Length == 0 || !parts.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: Examples.exe <part> [args]; parts: " + string.Join(", ", parts.Keys.OrderBy(k => k)));
                return 1;
            }
            parts[args[0]].GetMethod("Run", BindingFlags.Public | BindingFlags.Static)
                .Invoke(null, new object[] { args.Skip(1).ToArray() });
            return 0;
        }
    }
}
