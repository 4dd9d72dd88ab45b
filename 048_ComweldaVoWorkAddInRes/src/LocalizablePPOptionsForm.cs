using System.Windows.Forms;

namespace Com.weldaVo.WorkAddInRes
{
    /// <summary>
    /// The designed PowerPoint "publish as PDF/XPS" options dialog: slide range, what to publish
    /// (slides, handouts, notes, outline), what to include and the PDF/XPS options. The add-in's
    /// form on top of it fills and reads the controls.
    /// </summary>
    public partial class LocalizablePPOptionsForm : Form
    {
        public LocalizablePPOptionsForm()
        {
            InitializeComponent();
        }
    }
}
