/*
 * Wraps a security Evidence object behind IfVelveMexEvidence; GetHostEvidence<T> forwards to it,
 * and WorkAssembly.Evidence creates instances through the settable CreateInstance delegate.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Policy;

namespace jalvoTra
{
    [ExcludeFromCodeCoverage]
    public class WorkEvidence : IfVelveMexEvidence
	{
		private Evidence Evidence { get; set; }
		public WorkEvidence(Evidence o) { this.Evidence = o; }

		public Evidence Object => Evidence;

		public T GetHostEvidence<T>() where T : EvidenceBase
		{
			return this.Evidence.GetHostEvidence<T>();
		}

		public static Func<Evidence, IfVelveMexEvidence> CreateInstance { get; set; } = (e) => { return new WorkEvidence(e); };
	}
}
