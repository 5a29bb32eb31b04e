using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
namespace Subassembly {
    // The subassembly class for external code references.
    //
    // This proxy subassembly compiles the actual subassembly logic 
    // source code as another DLL file (if the DLL doesn't exist yet or is 
    // outdated) and loads it as a plug-in. In this way, we can debug the 
    // dynamically compiled subassembly logic DLL as a standard DLL project.
    internal class RStO12_Tafel_6_Zeile_1_V2019_1 {
        private static object _subassemblyProxy; // The subassembly instance for proxing

        // Interface methods cache for better performance
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        // Initialize the proxied subassembly
        static RStO12_Tafel_6_Zeile_1_V2019_1() {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string realSubassemblyDllFile = Path.Combine(executingPath, "277a756b7e674c5ca87104c70cf5ca93_Proxy.dll");
            string realSubassemblyTemplateFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ProxyDllTemplate.tpl");

            bool ifNeedToCompile = false;
            // Compile when the DLL is missing, or when the template was written after it; a DLL
            // present with no template is loaded as it is.
            if (!File.Exists(realSubassemblyDllFile))
                ifNeedToCompile = true;
            else if (File.Exists(realSubassemblyTemplateFile)) {
                // Only the write times are compared, so a DLL is rebuilt only when the template is
                // strictly newer.
                DateTime dllWriteTime = File.GetLastWriteTime(realSubassemblyDllFile);
                DateTime templateWriteTime = File.GetLastWriteTime(realSubassemblyTemplateFile);
                if (dllWriteTime < templateWriteTime)
                    ifNeedToCompile = true;
            }

            if (ifNeedToCompile) {
                string codes = File.ReadAllText(realSubassemblyTemplateFile);
                codes = codes.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_6_Zeile_1_V2019_1");
                codes = codes.Replace("%XamlFileName_Proxy%", "277a756b7e674c5ca87104c70cf5ca93");
                codes = codes.Replace("%Version_Proxy%", "13.0.613.0");
            
                string assemblyWinforms = "System.Windows.Forms.dll";
                string assemblyCSharp = "Microsoft.CSharp.dll";
                string assemblySystem = "System.dll";
                string[] assemblyReferenced = { assemblyWinforms, assemblyCSharp, assemblySystem };
                // The stale DLL is removed before compiling, so a failed compile leaves no DLL
                // behind and the next load tries to compile again.
                if (File.Exists(realSubassemblyDllFile))
                    File.Delete(realSubassemblyDllFile);
                CompileCodes(codes, assemblyReferenced, realSubassemblyDllFile);
            }

            // This runs even when no compile was needed, so an existing DLL is loaded without the
            // template.
            InitializeMethods(realSubassemblyDllFile);
        }

        // Initialize interface methods
        private static void InitializeMethods(string dllFile) {
            // A load failure fails the static constructor, carrying its cause.
            try {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // The template must produce this exact namespace and class name, or the load fails.
                Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_6_Zeile_1_V2019_1", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception e) {
                throw new System.ApplicationException("Failed to load " + dllFile + "!", e);
            }
        }

        // Compile the specific C# source codes to a DLL
        private static void CompileCodes(
            string sourceCodes,
            string[] assembliesReferenced,
            string outputDLLPath) {
            // Passing true adds debug information; the output path set here controls where
            // the DLL is written.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider pr = new Microsoft.CSharp.CSharpCodeProvider()) {
                System.CodeDom.Compiler.CompilerResults results = pr.CompileAssemblyFromSource(cp, sourceCodes);
                // A compile error escapes the static constructor, so the type cannot be used for
                // the rest of the process.
                if (results.Errors.HasErrors)
                    throw new System.ApplicationException("Failed to compile assembly from source!" + string.Join(Environment.NewLine, new System.Collections.ArrayList(results.Errors).ToArray()));
            }
        }

        /// <summary>
        /// Each entry point passes no arguments, so the loaded method must take no parameters.
        /// </summary>
        public void Draw() {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames() {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetOutputParameters() {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetInputParameters() {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
