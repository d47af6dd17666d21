using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using GlobalTriggers;
using Xunit;

namespace GlobalTriggers.Tests
{
    /// <summary>
    /// The resolve handler that finds plug-in trigger assemblies named in saved XML.
    /// </summary>
    public class TriggerManagerTests
    {
        [Fact]
        public void AssembliesResolveFromThePluginsFolderAndOthersFailAsUsual()
        {
            string strDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string strPlugins = Path.Combine(strDirectory, "plugins");
            Directory.CreateDirectory(strPlugins);
            // Saving a real assembly into plugins gives the handler a file to find.
            AssemblyBuilder oBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName("PluginTriggers"), AssemblyBuilderAccess.Save, strPlugins);
            oBuilder.DefineDynamicModule("PluginTriggers", "PluginTriggers.dll");
            oBuilder.Save("PluginTriggers.dll");

            string strCurrentDirectory = Environment.CurrentDirectory;
            // Plug-ins are looked up under the current directory.
            Environment.CurrentDirectory = strDirectory;
            try
            {
                // The static constructor registers the resolve handler, so it must run before the
                // loads.
                RuntimeHelpers.RunClassConstructor(typeof(TriggerManager).TypeHandle);
                Assert.Equal(Path.Combine(strPlugins, "PluginTriggers.dll"),
                    Assembly.Load("PluginTriggers, Version=0.0.0.0").Location);
                // An assembly that is no plug-in fails as it would without the handler.
                Assert.Throws<FileNotFoundException>(() => Assembly.Load("MissingTriggers, Version=0.0.0.0"));
            }
            finally
            {
                // Restored even on failure so later tests see the usual directory.
                Environment.CurrentDirectory = strCurrentDirectory;
            }
        }
    }
}
