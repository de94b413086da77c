namespace Subassembly
{
    internal class CH_DE_Kabelkanalformstein_zweizuegig_V2020
    {
        //The static constructor of the wrapper has the main responsibility of generating the proxy dll,
        //which is a complete replica of your subassembly, leaving the UI out.
        //
        //Static constructors make the code and all associated methods run only once.
        //So, the generation will only occur once per process.
        //
        //The code below will only generate a new dll if the proxy dll doesn't already exist next to the wrapper or
        //if the template file is newer than the existing proxy dll.
        static CH_DE_Kabelkanalformstein_zweizuegig_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            
            //The proxy dll is produced alongside the wrapper.
            string dllFolderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The file name prefix is the same value that is substituted for %XamlFileName_Proxy%
            // below.
            string dllFile = System.IO.Path.Combine(dllFolderPath, "d3820faeb0e64fe5b40d013a8241a1d7_Proxy.dll");

            //Determine the location of the ProxyDllTemplate.tpl file, which is always located in the applications' executable folder
            string subassemblyComposerTargetDllPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            // The template is looked up beside the host executable, not beside this wrapper.
            string templateFile = System.IO.Path.Combine(subassemblyComposerTargetDllPath, "ProxyDllTemplate.tpl");

            //Whether we need to generate the proxy dll
            bool needToGenerateProxyDll = false;

            //Is there a proxy dll file?
            if (!System.IO.File.Exists(dllFile))
                needToGenerateProxyDll = true;
            else
            {
                if (System.IO.File.Exists(templateFile))
                {
                    //Has the template file been updated?
                    var dllFileLastWriteTime = System.IO.File.GetLastWriteTime(dllFile);
                    var templateFileLastWriteTime = System.IO.File.GetLastWriteTime(templateFile);

                    // Regeneration happens only when the template is strictly newer, so equal
                    // timestamps keep the existing proxy dll.
                    if (dllFileLastWriteTime < templateFileLastWriteTime)
                        needToGenerateProxyDll = true;
                }
                //Otherwise there is a dll and no template file, so the existing dll is used.
            }

            if (needToGenerateProxyDll)
            {
                //Read out the content of the template file
                string templateContent = System.IO.File.ReadAllText(templateFile);

                //Replace the wild cards
                string dllContent = templateContent.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Kabelkanalformstein_zweizuegig_V2020");
                dllContent = dllContent.Replace("%XamlFileName_Proxy%", "d3820faeb0e64fe5b40d013a8241a1d7");
                dllContent = dllContent.Replace("%Version_Proxy%", "13.0.613.0");


                //We need these assemblies to compile the proxy
                string winformAssembly = "System.Windows.Forms.dll";
                string csharpAssembly = "Microsoft.CSharp.dll";
                string systemAssembly = "System.dll";
                string[] assemblies = new string[] { winformAssembly, csharpAssembly, systemAssembly};
                
                //If the DLL already exists, then delete it.
                if (System.IO.File.Exists(dllFile))
                    System.IO.File.Delete(dllFile);

                //Start generating the proxy content
                CompileCodes(dllContent, assemblies, dllFile);
            }

            //Load the proxy dll into memory and hook the various methods
            InitializeMethods(dllFile);

        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(dllFile);
                // With throwOnError set to true, a missing type throws here. The name must match
                // what the template produces after the class name is substituted.
                System.Type subassemblyType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Kabelkanalformstein_zweizuegig_V2020", true);

                // GetMethod by name alone finds only public methods and throws if the name is
                // overloaded. The wrappers pass no arguments, so each target must take none.
                _DrawMethod = subassemblyType.GetMethod("Draw");
                _GetLogicalNamesMethod = subassemblyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subassemblyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subassemblyType.GetMethod("GetOutputParameters");

                // One proxy instance is created per process and shared by every wrapper instance,
                // because the fields are static.
                _subassemblyProxy = System.Activator.CreateInstance(subassemblyType);
            }
            catch (System.Exception)
            {
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks the compiler to include debug information alongside the
            // output.
            System.CodeDom.Compiler.CompilerParameters parameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            // The proxy must be a class library so it can be loaded with LoadFrom.
            parameters.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults results = provider.CompileAssemblyFromSource(parameters, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    // This exception escapes the static constructor, so the class fails to
                    // initialize and stays unusable for the rest of the process.
                    throw new System.ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }
        }

        private static object _subassemblyProxy;
        private static System.Reflection.MethodInfo _DrawMethod;
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        private static System.Reflection.MethodInfo _GetInputParametersMethod;
        private static System.Reflection.MethodInfo _GetOutputParametersMethod;


        //The wrapper simply calls into the proxy.
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        //The wrapper simply calls into the proxy.
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        //The wrapper simply calls into the proxy.
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        //The wrapper simply calls into the proxy.
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

    }
}
