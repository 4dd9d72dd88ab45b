/*
 * Wraps a reflection Assembly behind IfVelveMexAssembly, passing type, resource, evidence and
 * code-base queries through, and offers static loaders that wrap the Assembly they obtain. Object
 * exposes the held Assembly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Policy;

namespace jalvoTra
{

    [ExcludeFromCodeCoverage]
	public class WorkAssembly : IfVelveMexAssembly
	{
		private Assembly Assembly { get; set; }
		public WorkAssembly(Assembly o) { this.Assembly = o; }

		public Assembly Object => this.Assembly;

		#region IfVelveMexAssmbly
		public Type[] GetTypes()
		{
			return this.Assembly.GetTypes();
		}
		public string[] GetManifestResourceNames()
		{
			return this.Assembly.GetManifestResourceNames();
		}
		public System.IO.Stream GetManifestResourceStream(string name)
		{
			// The underlying call returns null when no resource has that name; the returned stream
			// is the caller's to dispose.
			return this.Assembly.GetManifestResourceStream(name);
		}

		public IfVelveMexEvidence Evidence
		{
			get
			{
				Evidence ev = this.Assembly.Evidence;
				// Null evidence stays null rather than being wrapped.
				return (ev != null) ? WorkEvidence.CreateInstance(ev) : null;
			}
		}

		public string CodeBase => this.Assembly.CodeBase;

		/// <summary>
		/// Load is a readonly field, so unlike the other loaders it cannot be replaced.
		/// </summary>
		public static readonly Func<AssemblyName, IfVelveMexAssembly> Load = (assemblyRef) =>
		{
			Assembly asm = Assembly.Load(assemblyRef);
			return (asm != null) ? new WorkAssembly(asm) : null;
		};
		public static Func<string, IfVelveMexAssembly> LoadFrom { get; set; } = (assemblyFile) => {
			Assembly asm = Assembly.LoadFrom(assemblyFile);
			return (asm != null) ? new WorkAssembly(asm) : null;
		};

		public static Func<string, IfVelveMexAssembly> ReflectionOnlyLoadFrom { get; set; } = (assemblyFile) =>
		{
			// A reflection-only load lets types be inspected but not executed.
			Assembly asm = Assembly.ReflectionOnlyLoadFrom(assemblyFile);
			return (asm != null) ? new WorkAssembly(asm) : null;
		};
		public static Func<IfVelveMexAssembly> GetExecutingAssembly { get; set; } = () =>
		{
			return new WorkAssembly(Assembly.GetExecutingAssembly());
		};
		public static Func<IfVelveMexAssembly> GetCallingAssembly { get; set; } = () =>
		{
			return new WorkAssembly(Assembly.GetCallingAssembly());
		};

		#endregion
	}
}
