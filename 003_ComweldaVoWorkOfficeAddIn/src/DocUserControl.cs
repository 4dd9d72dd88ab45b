using Com.weldaVo.IWAddinInterfaces;
using System.ComponentModel;
using System.Windows.Forms;

namespace Com.weldaVo.WorkOfficeAddIn
{
    ///
    /// <summary>
    /// A container to wrap content of page in it.
    /// </summary>
    public class DocUserControl : UserControl, IWAddinTaskPaneHost
    {
        /// <summary>
        /// Holds designer-style components and is disposed together with the control.
        /// </summary>
        private IContainer components;

        #region Construction

        ///
        /// <summary>
        /// Private construction to limit to create the object by CreateInstance only
        /// </summary>
        private DocUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// create an instance
        /// </summary>
        /// <param name="docFullName">the project automation file name</param>
        /// <param name="ribbonID">the ribbon id</param>
        /// <param name="handler">Handler to capture events from ribbon buttons clicked</param>
        /// <returns>The instance that can be used to show within task pane</returns>
        public static IWAddinTaskPaneHost CreateInstance(string docFullName, string ribbonID, IWWrapAddinCommon handler)
        {
            // This is the only way to build the control. RibbonID and ActionHandler are fixed here
            // and have no public setter.
            return new DocUserControl() { ActionHandler = handler, RibbonID = ribbonID, DocumentFullName = docFullName };
        }

        /// <summary>
        /// Unlike the two properties below, this one can be changed after creation.
        /// </summary>
        public string DocumentFullName { get; set; }
        public string RibbonID { get; private set; }
        public IWWrapAddinCommon ActionHandler { get; private set; }

        #endregion

        #region Overriden methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
