using System;
using System.IO;
using System.Reflection;

namespace jalvoTra
{
	/// <summary>
	/// An assembly as WorkAssembly wraps it.
	/// </summary>
	public interface IfVelveMexAssembly
	{
		Assembly Object { get; }
		Type[] GetTypes();
		string[] GetManifestResourceNames();
		Stream GetManifestResourceStream(string name);
		IfVelveMexEvidence Evidence { get; }
		string CodeBase { get; }
	}
}
