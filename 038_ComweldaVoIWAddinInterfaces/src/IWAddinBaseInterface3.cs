using System;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command bound to a ribbon control: its host application, its ribbon texts and image,
    /// and the events the add-in listens to.
    /// </summary>
    public interface IWAddinBaseInterface3 : IWAddinBaseInterface
    {
        /// <summary>Name of the calling program.</summary>
        string ApplicationName { get; set; }

        /// <summary>The host's application object the command acts on.</summary>
        object ApplicationObject { get; set; }

        /// <summary>Wrapper of the host application.</summary>
        IWIntegratedApplication IntegratedApplication { get; set; }

        /// <summary>Resource name or file of the ribbon image, when Picture is null.</summary>
        string ImageName { get; }

        /// <summary>Ribbon image of the command, or null.</summary>
        object Picture { get; }

        string Label { get; }

        string Description { get; }

        string Supertip { get; }

        string Screentip { get; }

        bool Enabled { get; }

        bool Visible { get; }

        /// <summary>Help topic opened from the command's dialogs.</summary>
        string HelpFile { get; set; }

        /// <summary>Raised when the command's ribbon state changed and the ribbon should be refreshed.</summary>
        event EventHandler OnRefresh;

        /// <summary>Raised when the command has run successfully.</summary>
        event EventHandler<WCommandCallbackEventArgs> ExecuteSucceeded;
    }
}
