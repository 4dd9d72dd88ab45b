using System;
using Microsoft.Office.Core;   // IRibbonControl must come from here

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Delegate defination to call OnFileOpen event 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    internal delegate void OnOfficeFileOpenHandler(object sender, OfficeDocumentCallbackEventArgs e);

    /// <summary>
    /// Delegate defination to call OnFileClose event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    internal delegate void OnOfficeFileCloseHandler(object sender, OfficeDocumentCallbackEventArgs e);

    /// <summary>
    /// Delegate defination to call UpdateUI
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    internal delegate void OnUpdateUIHandler(object sender, OfficeUIEventArgs e);
}
