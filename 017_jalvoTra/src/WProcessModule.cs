/*
 * Wraps a ProcessModule behind IWProcessModule, exposing only its file name; WProcess.MainModule
 * builds these through the settable CreateInstance delegate.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace jalvoTra
{
	[ExcludeFromCodeCoverage]
	public class WProcessModule : IWProcessModule
	{
		private ProcessModule ProcessModule { get; set; }
		public WProcessModule(ProcessModule module) { this.ProcessModule = module; }
		public string FileName
		{
			get
			{
				return ProcessModule.FileName;
			}
		}

		public static Func<ProcessModule, IWProcessModule> CreateInstance { get; set; } = (module) => { return new WProcessModule(module); };
	}
}
