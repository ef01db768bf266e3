using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks the method the runtime runs once when this module loads (the framework here does
    /// not ship the attribute).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

internal partial class Module1
{
    /// <summary>
    /// The library's start, run once when it loads: the start-up context is made, the native
    /// module initialised (its cleanup registered for the unload), and the context freed.
    /// </summary>
    [ModuleInitializer]
    internal static unsafe void StartModule()
    {
        c.LanguageSupport context;
        AllocateContext(&context);
        try
        {
            InitializeNativeModule(&context);
        }
        finally
        {
            FreeContext(&context);
        }
    }
}
