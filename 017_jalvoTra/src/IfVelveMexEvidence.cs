using System.Security.Policy;

namespace jalvoTra
{
	/// <summary>
	/// Assembly evidence as WorkEvidence wraps it.
	/// </summary>
	public interface IfVelveMexEvidence
	{
		Evidence Object { get; }
		T GetHostEvidence<T>() where T : EvidenceBase;
	}
}
