// Stand-in for the CAD host's proxy template: each call prints its name and the values put in.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime {
    public class %SubassemblyClassName_Proxy% {
        private static void Print(string call) {
            Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw() {
            Print("Draw");
        }
        public void GetLogicalNames() {
            Print("GetLogicalNames");
        }
        public void GetInputParameters() {
            Print("GetInputParameters");
        }
        public void GetOutputParameters() {
            Print("GetOutputParameters");
        }
    }
}
