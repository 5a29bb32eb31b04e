using System;
using System.Reflection;

namespace Example {
    // Plays the CAD host's part: loads the subassembly class by name and makes the host's four calls.
    internal static class Program {
        private static void Main() {
            Type type = Assembly.Load("RStO12_Tafel_6_Zeile_1_V2019_1").GetType("Subassembly.RStO12_Tafel_6_Zeile_1_V2019_1", true);
            object subassembly = Activator.CreateInstance(type);
            foreach (string call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                type.GetMethod(call).Invoke(subassembly, null);
        }
    }
}
