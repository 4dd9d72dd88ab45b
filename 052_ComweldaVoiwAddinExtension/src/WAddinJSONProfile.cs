using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>A document from a profile in JSON, as the server or a task pane writes it ("IWDocumentFromJSONProfile").</summary>
    public class WAddinJSONProfile : WAddinCommand, IWAddinJSONProfile
    {
        public IWDocument GetIWDocumentFromJSON(string profile)
        {
            return WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(profile, null, null, null);
        }

        protected override int ExecuteCommand() => 0;
    }
}
