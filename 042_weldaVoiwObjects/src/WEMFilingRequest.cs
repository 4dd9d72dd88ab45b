using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A request to the server to file one e-mail message: the document profile to file it
    /// with, the e-mail's filing profile and extra "name=value" properties.
    /// </summary>
    public class WEMFilingRequest : WObjectBase, IWEMFilingRequest
    {
        public WDocument DocProfile { get; } = new WDocument();
        IWDocument IWEMFilingRequest.DocProfile => DocProfile;

        public WEmailFilingProfile EmailFilingProfile { get; } = new WEmailFilingProfile();
        IWEmailProfile IWEMFilingRequest.EmailFilingProfile => EmailFilingProfile;

        public WStrings OtherProperties { get; } = new WStrings();
        IWStrings IWEMFilingRequest.OtherProperties => OtherProperties;
    }
}
