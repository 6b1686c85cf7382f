using System;
using EnvironmentVariables;

namespace Examples
{
    /// <summary>
    /// Lists the process priorities with the display names and values the settings show for them.
    /// </summary>
    public static class EnvironmentVariables
    {
        public static void Run(string[] args)
        {
            foreach (PriorityTypes priority in Enum.GetValues(typeof(PriorityTypes)))
            {
                Console.WriteLine(priority.GetDisplayName() + "\t" + priority + " (0x" + ((int)priority).ToString("X") + ")");
            }
        }
    }
}
