/*
 * A filing progress window built on IfiwForm. Initialize and SetLocation take a
 * System.Drawing.Point, FormWidth and FormHeight are read-only, and UpdateProgress takes the
 * status text.
 */
using System.Drawing;

namespace weldaVo.IWInterfaces
{
    /// <summary>The progress window of email filing.</summary>
    public interface IfiwFilingProgress : IfiwForm
    {
        string Caption { get; set; }
        int FormHeight { get; }
        int FormWidth { get; }
        bool IsClosed { get; }
        void Initialize(Point oPoint);
        void SetFormImage(int nIconIndex);
        void SetLocation(Point pt);
        void UpdateProgress(string str);
    }
}
