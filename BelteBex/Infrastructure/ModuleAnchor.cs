/*
 * Holds a reference to the manifest module of the assembly that contains ModuleAnchor, which the
 * static constructor sets once before first use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
namespace BelteBex.Infrastructure
{

    class ModuleAnchor
    {
        #region Delegates
        internal delegate void ObjectHandler(Object o);
        #endregion

        internal static Module ManifestModule;
        static ModuleAnchor()
        {
            ManifestModule = typeof(ModuleAnchor).Assembly.ManifestModule;
        }
    }
}
