// Stand-in for Civil 3D: it creates the subassembly wrapper and calls its four public methods, and no more.
namespace Host
{
    internal static class Program
    {
        //The wrapper class is internal, so it is loaded by its name, as the host does.
        private static void Main()
        {
            // Throwing on a missing type means a missing assembly fails here rather than at first
            // use.
            System.Type wrapperType = System.Type.GetType("Subassembly.CH_DE_Kabelkanalformstein_zweizuegig_V2020, Subassembly", true);
            // This runs the wrapper's static constructor; if it throws, nothing catches it and the
            // tests expect exit code 1.
            object wrapper = System.Activator.CreateInstance(wrapperType);

            foreach (string methodName in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                wrapperType.GetMethod(methodName).Invoke(wrapper, null);
            }
        }
    }
}
