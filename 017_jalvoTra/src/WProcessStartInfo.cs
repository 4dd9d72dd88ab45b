/*
 * Wraps a ProcessStartInfo and forwards Arguments, UseShellExecute, FileName and Verb to it, so
 * setting them on the wrapper changes the held object. CreateInstance starts from an empty
 * ProcessStartInfo, and Object hands that same instance to WProcess.StartWithStartInfo.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace jalvoTra
{
    [ExcludeFromCodeCoverage]
    public class WProcessStartInfo : IWProcessStartInfo
	{
		public ProcessStartInfo ProcessStartInfo { get; set; }
		public WProcessStartInfo(ProcessStartInfo psi)
		{
			this.ProcessStartInfo = psi;
		}

		public string Arguments
		{
			get
			{
				return ProcessStartInfo.Arguments;
			}

			set
			{
				ProcessStartInfo.Arguments = value;
			}
		}

		public bool UseShellExecute
		{
			get
			{
				return ProcessStartInfo.UseShellExecute;
			}

			set
			{
				ProcessStartInfo.UseShellExecute = value;
			}
		}

		public string FileName
		{
			get
			{
				return ProcessStartInfo.FileName;
			}

			set
			{
				ProcessStartInfo.FileName = value;
			}
		}

		public string Verb
		{
			get
			{
				return ProcessStartInfo.Verb;
			}

			set
			{
				ProcessStartInfo.Verb = value;
			}
		}

		/// <summary>
		/// Each call yields a fresh, independent start info.
		/// </summary>
		public static Func<IWProcessStartInfo> CreateInstance { get; set; } = () => { return new WProcessStartInfo(new ProcessStartInfo()); } ;

		public ProcessStartInfo Object => ProcessStartInfo;
	}
}
