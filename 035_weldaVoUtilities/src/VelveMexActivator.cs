using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;

namespace weldaVo.Utilities
{
    /// <summary>Settable object creation, by type or from a type in an assembly file.</summary>
    public static class VelveMexActivator
    {
        public static Func<Type, object> CreateInstance { get; set; } = type => Activator.CreateInstance(type);
        public static Func<string, string, ObjectHandle> CreateInstanceFrom { get; set; } = (assemblyFile, typeName) => Activator.CreateInstanceFrom(assemblyFile, typeName);

        /// <summary>As CreateInstanceFrom, with a relative assembly path taken from this program's folder.</summary>
        public static Func<string, string, ObjectHandle> CreateInstanceFromCurrentDirectory { get; set; } = (assemblyFile, typeName) =>
            Activator.CreateInstanceFrom(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? typeof(VelveMexActivator).Assembly.Location), assemblyFile), typeName);
    }
}
