using System.Windows.Forms;

namespace weldaVo.CloudUtility.iwFilePicker
{
    /// <summary>
    /// A label whose presence to accessibility tools can be set by its owner (a plain Label keeps
    /// IsAccessible protected).
    /// </summary>
    public class CustomLabelEx : Label
    {
        public new bool IsAccessible
        {
            get { return base.IsAccessible; }
            set { base.IsAccessible = value; }
        }
    }
}
