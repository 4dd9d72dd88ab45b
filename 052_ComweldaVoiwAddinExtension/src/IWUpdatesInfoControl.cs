using System;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>The control of the update bar: it tells when the user clicks its link.</summary>
    public interface IWUpdatesInfoControl
    {
        event EventHandler HyperLinkClick;
    }
}
