namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// The patcher for an application object: there is one for each Office host the patchers
    /// know (Word, Excel, PowerPoint, Visio, Project), none for anything else.
    /// </summary>
    public sealed class OfficeApplicationIWPatcher
    {
        private OfficeApplicationIWPatcher(IOfficeAppPatcher patcher)
        {
            OfficeAppPatcher = patcher;
        }

        public IOfficeAppPatcher OfficeAppPatcher { get; }

        public static bool Get(object app, out OfficeApplicationIWPatcher patcher)
        {
            patcher = string.IsNullOrEmpty(BaseOfficeAppPatcher.GetOfficeProcessName(app)) ? null : new OfficeApplicationIWPatcher(new HostPatcher());
            return patcher != null;
        }

        /// <summary>Hands the calls on to the host's patcher through the dispatcher.</summary>
        private sealed class HostPatcher : IOfficeAppPatcher
        {
            public bool IsSaveAllowed(object app, bool ui) => BaseOfficeAppPatcher.IsSaveAllowed(app, ui);
        }
    }
}
