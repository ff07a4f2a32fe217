using System;

// The test classes share one test database: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Flow.Tests
{
    /// <summary>
    /// Under Mono the first use of HttpRuntime (a request context, the preference cache) hands ConfigurationManager
    /// to System.Web, which outside a hosted application finds no connection strings. Marking the test domain as a
    /// hosted application rooted at the test folder makes it read web.config there, which scripts/test.sh writes
    /// beside App.config's Flow.Tests.dll.config: both take FlowConnection from Web.Live.config.
    /// </summary>
    internal static class Harness
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HostTheTestDomain()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            domain.SetData(".appVPath", "/");
            domain.SetData(".appPath", domain.BaseDirectory.TrimEnd('/') + "/");
        }
    }
}
