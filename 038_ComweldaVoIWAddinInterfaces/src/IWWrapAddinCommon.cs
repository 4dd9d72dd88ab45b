using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The add-in's automation object, handed to scripts and tests through the host's COM
    /// add-in entry: it presses the add-in's ribbon and backstage controls and drives its task
    /// panes and servers.
    /// </summary>
    public interface IWWrapAddinCommon
    {
        IWOptions getWOptions();

        void SelectWeldaVoTab();

        /// <summary>Runs the ribbon control with the given ID, if it is enabled.</summary>
        void CheckAndExecuteControl(string id);

        // Ribbon commands.
        void ConnectToServer();
        void WeldaVoSave();
        void WeldaVoBackstageSaveAs();
        void WeldaVoSaveAsVersion();
        void WeldaVoBackstageSaveAsVersion();
        void WeldaVoSaveAsFixedFormat();
        void WeldaVoOpen();
        void WeldaVoBackstageOpen();
        void WeldaVoSendLink();
        void WeldaVoCopyLink();
        void WeldaVoInsertLink();
        void WeldaVoWorkSiteFile();
        void WeldaVoInsertPicture();
        void SavenSyncToweldaVo();
        void OnUpgradeDocument();
        void OnUpgradePresentation();
        void OnUpgradeWorkbook();
        void OpenAboutDialog();
        void OpenHelp();
        void InsertFooter();
        void InsertField(string ribbonID);
        void WeldaVoCompareDocuments();
        void WeldaVoCompareAndCombineDocuments();
        void SelectMailMergeStartingDocument();
        void SelectMailMergeDataSource();
        void WeldaVoToggleNgc();
        string GetNgcBtnImageName();

        // Backstage view.
        string PressBackstageButton(string buttonId);
        string SelectBackstageFilterType(string buttonId);
        void OpenBackstageItem(string documentOrFolderIndex);
        void RefreshBackstageItems();
        string GetDefaultExt();

        // Ribbon texts, as "Key:value" lists.
        string GetRibbonButtons();
        string GetRibbonButtonsTips();

        // Task panes.
        void TimeLine();
        void Properties();
        void Versions();
        void HideWeldaVoPanel();
        string GetWeldaVoPaneHTML();
        IWOfficeTaskPane GetTaskPane();
        void ViewOffline();
        void HideOffline();
        void ShowTaskPane(EOfficeTaskPane ePane);
        void HideTaskPane(EOfficeTaskPane ePane);
        bool IsTaskPaneVisible(EOfficeTaskPane ePane);
        bool IsTaskPaneEnabled(EOfficeTaskPane ePane);
        bool RunActionInTaskPane(EOfficeTaskPane ePane, string jsonActionRequest);
        bool IsActionRunningInTaskPane(EOfficeTaskPane ePane, string jsonActionRequest);
        string TakeSnapshotInTaskPane(EOfficeTaskPane ePane);
        bool IsTaskPaneBusy(EOfficeTaskPane ePane, string jsonQueryRequest);

        // Servers.
        string GetAvailableServers();
        bool SwitchServer(object serverIndexOrName);
        void WorkOffline();
        string CheckConnectivityStatus();
    }
}
