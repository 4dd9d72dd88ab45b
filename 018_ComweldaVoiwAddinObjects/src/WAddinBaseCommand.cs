using System.Runtime.InteropServices;
using System;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;

namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>
    /// Base class for all WS Commands
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [Guid("1D6C5AF7-55F7-41EC-A8E2-7A9035B4D5C3")]
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class WAddinBaseCommand : WBaseCommand, IWAddinBaseInterface3
    {
        /// <summary>
        /// Determines if command requires online mode or not. Connection.Mode in outputs of the command object.
        /// </summary>
        /// <value>Determines the Context items required by the command, a true value indicating that expanded
        /// profile information is required by the command to execute.</value>
        public virtual IWEnumConnectionMode ConnectionMode
        {
            get
            {
                // A server chosen in the command's context takes precedence; ContextItems may be
                // null, which falls through to the preferred server.
                IWWeldaVoServer server = ContextItems?.ObjectByName("weldaVo.Selected.Server") as IWWeldaVoServer;
                // With neither a selected nor a preferred server the command is treated as
                // offline.
                return server != null ? server.IsConnected : WServerMgr.Instance.PreferredServer == null ? IWEnumConnectionMode.iwOffline : WServerMgr.Instance.PreferredServer.IsConnected;
            }
        }

        /// <summary>
        /// Specifies the name of the calling program.
        /// </summary>
        public virtual string ApplicationName { get; set; }

        /// <summary>
        /// Specifies the object on which the command acts.
        /// </summary>
        /// <value>This may be a Word, Excel, or Powerpoint object.</value>
        public virtual object ApplicationObject { get; set; }

        /// <summary>
        /// Specifies the image that will be used for the progress window
        /// </summary>
        public virtual string ImageName { get; set; }

        public virtual IWIntegratedApplication IntegratedApplication { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        protected WAddinBaseCommand() : base()
        {
        }

    }
}
