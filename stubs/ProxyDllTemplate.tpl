// Stand-in for Subassembly Composer's ProxyDllTemplate.tpl, which Civil 3D ships beside its executable.
// The wrapper fills in the three wild cards and compiles this into the proxy dll; each method of the
// proxy only writes a line naming itself and the filled-in values.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        //The wrapper forwards its Draw here.
        public void Draw()
        {
            WriteCall("Draw");
        }

        //The wrapper forwards its GetLogicalNames here.
        public void GetLogicalNames()
        {
            WriteCall("GetLogicalNames");
        }

        //The wrapper forwards its GetInputParameters here.
        public void GetInputParameters()
        {
            WriteCall("GetInputParameters");
        }

        //The wrapper forwards its GetOutputParameters here.
        public void GetOutputParameters()
        {
            WriteCall("GetOutputParameters");
        }

        //Writes one line naming the called method and the filled-in wild cards.
        private static void WriteCall(string methodName)
        {
            System.Console.WriteLine("%SubassemblyClassName_Proxy%." + methodName + " %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
