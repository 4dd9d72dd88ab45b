using System.Runtime.Serialization;

namespace imInstallerInterface
{
	/// <summary>
	/// A mark file (JSON): which process runs the product build installed in InstallLocation.
	/// </summary>
	[DataContract]
	public class SxSMakeData
	{
		[DataMember]
		public int ProcessId { get; set; }

		[DataMember]
		public string InstallLocation { get; set; }
	}
}
