using System;
using System.IO;
using Xunit;

// The client's settings and paths are process-wide singletons, and the engine tests set windir: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace RALBETO.Tests
{
    internal static class TestRun
    {
        // Mono takes the user's application-data folder from XDG_CONFIG_HOME; ClientPaths reads it once, when
        // any test first touches it, so it is pointed at a temporary folder before the first test.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",
                Path.Combine(Path.GetTempPath(), "ralbeto-config-" + Guid.NewGuid().ToString("N")));
        }
    }
}
