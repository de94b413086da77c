namespace Subassembly.Tests
{
    //Each case runs the host in a folder of its own, since the wrapper's static constructor runs once per process.
    public class ProxyWrapperTests : System.IDisposable
    {
        /// <summary>
        /// The proxy's file name holds the same id that every forwarded call prints.
        /// </summary>
        private const string ProxyDllName = "d3820faeb0e64fe5b40d013a8241a1d7_Proxy.dll";
        private const string TemplateName = "ProxyDllTemplate.tpl";

        private readonly string _folder;

        //Lays Host.exe and Subassembly.dll from the test's output folder into a new temporary folder.
        public ProxyWrapperTests()
        {
            _folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(_folder);
            foreach (string fileName in new string[] { "Host.exe", "Subassembly.dll" })
            {
                System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, fileName), System.IO.Path.Combine(_folder, fileName));
            }
        }

        //Removes the case's folder with all that the host left in it.
        public void Dispose()
        {
            System.IO.Directory.Delete(_folder, true);
        }

        [Xunit.Fact]
        public void FirstUseBuildsTheProxyAndForwardsAllFourCalls()
        {
            CopyTemplate();

            string output = RunHost(0);

            Xunit.Assert.True(System.IO.File.Exists(System.IO.Path.Combine(_folder, ProxyDllName)));
            string expected = "";
            foreach (string methodName in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                // Each forwarded call prints the class and method, the proxy's id and the version
                // that the template's %Version_Proxy% yields.
                expected += "CH_DE_Kabelkanalformstein_zweizuegig_V2020." + methodName + " d3820faeb0e64fe5b40d013a8241a1d7 13.0.613.0\n";
            }
            Xunit.Assert.Equal(expected, output);
        }

        [Xunit.Fact]
        public void ProxyIsReusedUnlessTheTemplateIsNewer()
        {
            string templateFile = CopyTemplate();
            string dllFile = System.IO.Path.Combine(_folder, ProxyDllName);
            string firstOutput = RunHost(0);
            // Kept to show that later runs without a newer template leave the proxy file
            // untouched.
            System.DateTime dllWriteTime = System.IO.File.GetLastWriteTime(dllFile);

            //No template: the existing proxy is used.
            System.IO.File.Delete(templateFile);
            Xunit.Assert.Equal(firstOutput, RunHost(0));
            Xunit.Assert.Equal(dllWriteTime, System.IO.File.GetLastWriteTime(dllFile));

            //A changed template older than the proxy: the existing proxy is still used.
            CopyTemplate();
            System.IO.File.WriteAllText(templateFile, System.IO.File.ReadAllText(templateFile).Replace("%Version_Proxy%", "changed"));
            // The content changed but the file is older than the proxy, so only write times decide
            // whether it is rebuilt.
            System.IO.File.SetLastWriteTime(templateFile, dllWriteTime.AddMinutes(-1));
            Xunit.Assert.Equal(firstOutput, RunHost(0));

            //The same template made newer than the proxy: it is compiled again.
            System.IO.File.SetLastWriteTime(templateFile, dllWriteTime.AddMinutes(1));
            Xunit.Assert.Equal(firstOutput.Replace("13.0.613.0", "changed"), RunHost(0));
        }

        [Xunit.Fact]
        public void MissingOrBrokenTemplateFailsTheTypeInitializer()
        {
            string templateFile = System.IO.Path.Combine(_folder, TemplateName);
            // With no template copied, the failure must name the full path that was looked for;
            // escaping keeps its dots and separators literal.
            Xunit.Assert.Matches("TypeInitializationException.*FileNotFoundException.*" + System.Text.RegularExpressions.Regex.Escape(templateFile), RunHost(1));

            // A template that exists but does not compile.
            System.IO.File.WriteAllText(templateFile, "namespace Autodesk {");
            Xunit.Assert.Contains("Failed to compile assembly from source!", RunHost(1));
        }

        //Copies the template stand-in from the test's output folder into the case's folder.
        private string CopyTemplate()
        {
            string templateFile = System.IO.Path.Combine(_folder, TemplateName);
            // Overwriting lets the template be copied again after being deleted.
            System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, TemplateName), templateFile, true);
            return templateFile;
        }

        //Runs "mono Host.exe" in the case's folder, checks its exit code and returns what it printed.
        private string RunHost(int expectedExitCode)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("mono", "Host.exe");
            startInfo.WorkingDirectory = _folder;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
            {
                // Stderr is drained in the background while stdout is read, so neither pipe can
                // fill and stall the host.
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                // The printed output is the failure message, so a wrong exit code shows what the
                // host wrote.
                Xunit.Assert.True(process.ExitCode == expectedExitCode, output);
                return output;
            }
        }
    }
}
