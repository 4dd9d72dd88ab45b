/*
 * A Windows Forms options dialog for exporting a PowerPoint presentation to PDF or XPS. On Load it
 * fills the combo boxes, reloads the saved ExportPowerPointParameters and copies them into the
 * checkboxes, range radio buttons and the PDF or XPS group. Event handlers keep dependent controls
 * in step, and the slides-per-page handler writes the handout output type into the parameters at
 * once. OnOk copies the controls back through updateParams and then persists the parameters.
 * Doc2Convert and ExportParams are read from Load onward, and a null ExportParams is replaced with
 * a new object in Load.
 */
using System;
using Com.weldaVo.WorkAddInRes;
using weldaVo.Common.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Windows.Forms;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    // interesting events:
    // comboBoxPublishWhat_SelectedIndexChanged
    // comboBoxSlidesPerPage_SelectedIndexChanged
    [System.Runtime.InteropServices.ComVisible(false)]
    class PPOptionsForm : LocalizablePPOptionsForm, IExportOptionsControl
    {
        /// <summary>
        /// Presentation being exported. Its active window's selection and its PrintOptions.Ranges
        /// supply the slide ranges in updateParams.
        /// </summary>
        private Presentation m_Doc2Convert;
        /// <summary>
        /// Shared by Load, the change handlers and updateParams. It is either supplied through
        /// ExportParams or created in Load.
        /// </summary>
        private ExportPowerPointParameters m_exportParameters;
        public PPOptionsForm()
        {
            // Handlers are attached before Load sets any values, so the values Load sets fire them
            // too. Setting slides-per-page in Load writes the same output type back, and ticking
            // ISO locks two other boxes.
            comboBoxSlidesPerPage.SelectedIndexChanged += new System.EventHandler(this.comboBoxSlidesPerPage_SelectedIndexChanged);
            comboBoxPublishWhat.SelectedIndexChanged += new System.EventHandler(this.comboBoxPublishWhat_SelectedIndexChanged);
            checkBoxISO.CheckedChanged += new System.EventHandler(this.checkBoxISO_CheckedChanged);

            // Filling is deferred to Load so that Doc2Convert and ExportParams, which are set
            // after construction, are already in place.
            this.Load += PPOptionsForm_Load;
        }

        public Presentation Doc2Convert
        {
            get
            {
                return m_Doc2Convert;
            }
            set
            {
                m_Doc2Convert = value;
            }
        }

        public ExportPowerPointParameters ExportParams
        {
            get { return m_exportParameters; }
            set { m_exportParameters = value; }
        }
        /// <summary>
        /// Any exception stops the filling where it happens and is only logged. The form then still
        /// opens with the controls set up to that point.
        /// </summary>
        private void PPOptionsForm_Load(object sender, EventArgs e)
        {
            try
            {
                if (m_exportParameters == null)
                {
                    m_exportParameters = new ExportPowerPointParameters();
                }

                // updateParams and comboBoxPublishWhat_SelectedIndexChanged match the combo text
                // against these same resource strings, so the strings must stay identical.
                comboBoxPublishWhat.Items.Add(LocalizableResources.PP_PUBLISH_SLIDES);
                comboBoxPublishWhat.Items.Add(LocalizableResources.PP_PUBLISH_HANDOUTS);
                comboBoxPublishWhat.Items.Add(LocalizableResources.PP_PUBLISH_NOTESPAGES);
                comboBoxPublishWhat.Items.Add(LocalizableResources.PP_PUBLISH_OUTLINEOVERVIEW);

                // These are boxed ints, so SelectedItem = 4 in Load matches the item 4 by value.
                // The handler parses the text back, and each count has its own handout output
                // type.
                comboBoxSlidesPerPage.Items.Add(1);
                comboBoxSlidesPerPage.Items.Add(2);
                comboBoxSlidesPerPage.Items.Add(3);
                comboBoxSlidesPerPage.Items.Add(4);
                comboBoxSlidesPerPage.Items.Add(6);
                comboBoxSlidesPerPage.Items.Add(9);
            
                // Loading the saved values before reading any field lets them override the
                // defaults of a newly created object.
                m_exportParameters.Load();

                checkBoxFrame.Checked = (m_exportParameters.FrameSlides == MsoTriState.msoTrue);
                checkBoxHidden.Checked = (m_exportParameters.PrintHiddenSlides == MsoTriState.msoTrue);
                checkBoxBitmapText.Checked = m_exportParameters.BitmapMissingFonts;

                // Each range radio button is enabled only when it matches the saved range type;
                // a saved Selection only when the window has a selection, else All stays ticked.
                // Selection is also enabled further down when the window has a non-empty
                // selection. Any other unlisted type leaves the buttons as the designer set them.
                switch (m_exportParameters.RangeType)
                {
                    case PpPrintRangeType.ppPrintAll:
                        radioButtonAll.Enabled = true;
                        radioButtonAll.Checked = true;
                        break;

                    case PpPrintRangeType.ppPrintCurrent:
                        radioButtonCurrent.Enabled = true;
                        radioButtonCurrent.Checked = true;
                        break;

                    case PpPrintRangeType.ppPrintSelection:
                        // A null selection falls back to ppSelectionNone through ??. With no
                        // window selection a saved Selection range is disabled and left unticked.
                        radioButtonSelection.Enabled = (GetCurrentSelection()?.Type ?? PpSelectionType.ppSelectionNone) != PpSelectionType.ppSelectionNone;
                        radioButtonSelection.Checked = radioButtonSelection.Enabled;
                        break;

                    case PpPrintRangeType.ppPrintNamedSlideShow:
                        radioButtonCustom.Enabled = true;
                        radioButtonCustom.Checked = true;
                        // The saved show name is written as text, so the box need not list it.
                        comboBoxCustom.Text = m_exportParameters.SlideShowName;

                        break;

                    case PpPrintRangeType.ppPrintSlideRange:
                        radioButtonPages.Enabled = true;
                        radioButtonPages.Checked = true;
                        domainUpDown1.Enabled = true;
                        domainUpDown2.Enabled = true;
                        label3.Enabled = true;
                        label4.Enabled = true;

                        break;
                }

                // Build slides has no entry of its own and is shown as Slides. Clicking OK then
                // saves it as ppPrintOutputSlides, for example BuildSlides is loaded and Slides is
                // saved.
                switch (m_exportParameters.OutputType)
                {
                    case PpPrintOutputType.ppPrintOutputSlides:
                        comboBoxPublishWhat.SelectedItem = LocalizableResources.PP_PUBLISH_SLIDES;
                        break;

                    case PpPrintOutputType.ppPrintOutputOutline:
                        comboBoxPublishWhat.SelectedItem = LocalizableResources.PP_PUBLISH_OUTLINEOVERVIEW;
                        break;

                    case PpPrintOutputType.ppPrintOutputNotesPages:
                        comboBoxPublishWhat.SelectedItem = LocalizableResources.PP_PUBLISH_NOTESPAGES;
                        break;

                    case PpPrintOutputType.ppPrintOutputBuildSlides:
                        comboBoxPublishWhat.SelectedItem = LocalizableResources.PP_PUBLISH_SLIDES;
                        break;

                    // For handouts the publish combo gets its text and the count is picked
                    // separately. Selecting 1 fires the slides-per-page handler, which stores
                    // ppPrintOutputOneSlideHandouts again.
                    case PpPrintOutputType.ppPrintOutputOneSlideHandouts:
                        comboBoxPublishWhat.Text = LocalizableResources.PP_PUBLISH_HANDOUTS;
                        comboBoxSlidesPerPage.SelectedItem = 1;
                        break;

                    case PpPrintOutputType.ppPrintOutputTwoSlideHandouts:
                        comboBoxPublishWhat.Text = LocalizableResources.PP_PUBLISH_HANDOUTS;
                        comboBoxSlidesPerPage.SelectedItem = 2;
                        break;

                    case PpPrintOutputType.ppPrintOutputThreeSlideHandouts:
                        comboBoxPublishWhat.Text = LocalizableResources.PP_PUBLISH_HANDOUTS;
                        comboBoxSlidesPerPage.SelectedItem = 3;
                        break;

                    case PpPrintOutputType.ppPrintOutputFourSlideHandouts:
                        comboBoxPublishWhat.Text = LocalizableResources.PP_PUBLISH_HANDOUTS;
                        comboBoxSlidesPerPage.SelectedItem = 4;
                        break;

                    case PpPrintOutputType.ppPrintOutputSixSlideHandouts:
                        comboBoxPublishWhat.Text = LocalizableResources.PP_PUBLISH_HANDOUTS;
                        comboBoxSlidesPerPage.SelectedItem = 6;
                        break;

                    case PpPrintOutputType.ppPrintOutputNineSlideHandouts:
                        comboBoxPublishWhat.Text = LocalizableResources.PP_PUBLISH_HANDOUTS;
                        comboBoxSlidesPerPage.SelectedItem = 9;
                        break;
                }

                checkBoxDocumentProperties.Checked = m_exportParameters.IncludeDocProperties;
                // Only a true value changes the box. False leaves it as the designer set it.
                if (m_exportParameters.DocStructureTags)
                {
                    checkBoxDocumentStructureTags.Enabled = true;
                    checkBoxDocumentStructureTags.Checked = true;
                }

                // Only the group for the saved format is shown. A value other than XPS or PDF
                // leaves both groups as designed.
                switch (m_exportParameters.ExportFormat)
                {
                    case PpFixedFormatType.ppFixedFormatTypeXPS:
                    {
                         groupBoxPDF.Visible = false;
                         groupBoxXPS.Visible = true;
                        if (m_exportParameters.KeepIRM)
                        {
                            checkBoxPreserve.Enabled = true;
                            checkBoxPreserve.Checked = true;
                        }

                        break;
                    }
                    case PpFixedFormatType.ppFixedFormatTypePDF:
                    {
                        //show the PDF options
                        groupBoxPDF.Visible = true;
                        groupBoxXPS.Visible = false;
                        // Ticking ISO here fires checkBoxISO_CheckedChanged. That ticks and locks
                        // document properties and bitmap text, overriding the value set just
                        // above.
                        if (m_exportParameters.UseISO19005_1)
                        {
                            checkBoxISO.Checked = true;
                        }
                        if (m_exportParameters.BitmapMissingFonts)
                        {
                            checkBoxBitmapText.Checked = true;
                        }
                        break;
                    }
                }

                // This check runs whatever the saved range type is. With slides selected,
                // Selection becomes available even when All was restored.
                Selection sel = GetCurrentSelection();
                if ((sel != null) && (sel.Type != PpSelectionType.ppSelectionNone))
                {
                    radioButtonSelection.Enabled = true;
                }
            }
            catch (Exception exp)
            {
                // The exception is swallowed, so the caller of Show never sees a failed load.
                Log.Debug("Exception on PPT Load Form", exp, 0);
            }
        }

        /// <summary>
        /// Each link of the chain may be null, and any exception from these COM property reads is
        /// turned into null. Callers therefore only need a null test.
        /// </summary>
        private Selection GetCurrentSelection()
        {
            try
            {
                return m_Doc2Convert?.Application?.ActiveWindow?.Selection;
            }
            catch
            {
                return null;
            }
        }
        
        
        /// <summary>
        /// Ticking forces both boxes on and locks them. Unticking unlocks them but leaves them
        /// ticked, so the user has to clear them by hand.
        /// </summary>
        private void checkBoxISO_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxISO.Checked)
            {
                checkBoxDocumentProperties.Checked = true;
                checkBoxDocumentProperties.Enabled = false;

                checkBoxBitmapText.Checked = true;
                checkBoxBitmapText.Enabled = false;
            }
            else
            {
                checkBoxDocumentProperties.Enabled = true;
                checkBoxBitmapText.Enabled = true;
            }
        }

        private void comboBoxPublishWhat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null SelectedItem casts to null and takes the else branch. The comparison is by
            // string value.
            if((string)comboBoxPublishWhat.SelectedItem == LocalizableResources.PP_PUBLISH_HANDOUTS)
            {
                label2.Enabled = true;
                comboBoxSlidesPerPage.Enabled = true;
                label5.Enabled = true;
                radioButtonHorizontal.Enabled = true;
                radioButtonVertical.Enabled = true;
                // Any saved order other than horizontal-first ticks Vertical.
                if(m_exportParameters.HandoutOrder == PpPrintHandoutOrder.ppPrintHandoutHorizontalFirst)
                    radioButtonHorizontal.Checked = true;
                else
                    radioButtonVertical.Checked = true;
            }
            else
            {
                label2.Enabled = false;
                comboBoxSlidesPerPage.Enabled = false;
                label5.Enabled = false;
                radioButtonHorizontal.Enabled = false;
                radioButtonVertical.Enabled = false;
            }
        }

        /// <summary>
        /// The output type is written as soon as the count changes, not at OK. This is why
        /// updateParams' handout branch sets only the handout order. For example, picking 6 stores
        /// ppPrintOutputSixSlideHandouts at once.
        /// </summary>
        private void comboBoxSlidesPerPage_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch(int.Parse(comboBoxSlidesPerPage.Text))
            {
                case 1:
                    m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputOneSlideHandouts;
                    break;

                case 2:
                    m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputTwoSlideHandouts;
                    break;
        
                case 3:
                    m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputThreeSlideHandouts;
                    break;

                case 4:
                    m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputFourSlideHandouts;
                    break;

                case 6:
                    m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputSixSlideHandouts;
                    break;

                case 9:
                    m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputNineSlideHandouts;
                    break;
            }
        }

        /// <summary>
        /// Copies the control states into m_exportParameters in this order: frame and hidden flags,
        /// range, output type, then the format flags. If a range cannot be added the method throws
        /// and the later fields stay unchanged.
        /// </summary>
        private void updateParams()
        {
            m_exportParameters.FrameSlides = checkBoxFrame.Checked ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            m_exportParameters.PrintHiddenSlides = checkBoxHidden.Checked ? MsoTriState.msoTrue : MsoTriState.msoFalse;

            // The first ticked range button wins. If none is ticked, RangeType keeps its loaded
            // value.
            if(radioButtonAll.Checked)
            {
                m_exportParameters.RangeType = PpPrintRangeType.ppPrintAll;
            }
            else if(radioButtonCurrent.Checked)
            {
                m_exportParameters.RangeType = PpPrintRangeType.ppPrintCurrent;
            }
            else if(radioButtonSelection.Checked)
            {
                m_exportParameters.RangeType = PpPrintRangeType.ppPrintSelection;
                // The parameters record Selection, but the presentation's print options get an
                // explicit slide range. That range spans the selected slides.
                var pOpts = m_Doc2Convert.PrintOptions;
                pOpts.RangeType = PpPrintRangeType.ppPrintSlideRange;
                // The Selection radio button is enabled in Load only when a selection existed.
                var slideRange = GetCurrentSelection().SlideRange;
                // SlideRange is indexed from 1, so items 1 and Count are the first and last
                // selected slides. For example, with slides 3, 4 and 5 selected this adds
                // Ranges.Add(3, 5).
                PrintRange pRange = pOpts.Ranges.Add(slideRange[1].SlideIndex, slideRange[slideRange.Count].SlideIndex);
                m_exportParameters.Range = pRange;
            }
            else if(radioButtonPages.Checked)
            {
                m_exportParameters.RangeType = PpPrintRangeType.ppPrintSlideRange;
                PrintRange pRange = null;
                var pOptions = m_Doc2Convert.PrintOptions;
                try
                {
                    // The two spinner values are the first and last slide of the range, cast to
                    // int.
                    pRange = pOptions.Ranges.Add((int)domainUpDown1.Value, (int)domainUpDown2.Value);
                }
                catch (Exception exp)
                {
                    Log.Debug("Exception on PPT Print Range", exp, 0);
                    iwMessageBox.Show(LocalizableResources.IDS_PPT_RANGE_ERROR,
                        LocalizableResources.MSGBOX_CAPTION_ERROR,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    // Rethrowing after the message box ends OnOk before Persist, so the saved
                    // settings are left as they were.
                    throw new InvalidOperationException("Failed to add print range.", exp);
                }
                m_exportParameters.Range = pRange;
            }
            else if(radioButtonCustom.Checked)
            {
                m_exportParameters.RangeType = PpPrintRangeType.ppPrintNamedSlideShow;
                // The name is taken as typed, whether or not it came from the list.
                m_exportParameters.SlideShowName = comboBoxCustom.Text;
            }


            // Exact match against the resource strings added in Load. Text that matches none of
            // them leaves OutputType as it was.
            if(string.Compare(comboBoxPublishWhat.Text, LocalizableResources.PP_PUBLISH_SLIDES) == 0)
            {
                m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputSlides;
            }
            else if(string.Compare(comboBoxPublishWhat.Text, LocalizableResources.PP_PUBLISH_OUTLINEOVERVIEW) == 0)
            {
                m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputOutline;
            }
            else if(string.Compare(comboBoxPublishWhat.Text, LocalizableResources.PP_PUBLISH_NOTESPAGES) == 0)
            {
                m_exportParameters.OutputType = PpPrintOutputType.ppPrintOutputNotesPages;
            }
            else if(string.Compare(comboBoxPublishWhat.Text, LocalizableResources.PP_PUBLISH_HANDOUTS) == 0)
            {
                // Only the order is stored here, since the slides-per-page handler has already set
                // the handout OutputType.
                if(radioButtonHorizontal.Checked)
                {
                    m_exportParameters.HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutHorizontalFirst;
                }
                else
                {
                    m_exportParameters.HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst;
                }
            }

            // These flags are copied whichever format group is visible, so hidden PDF or XPS
            // options keep their last state.
            m_exportParameters.IncludeDocProperties = checkBoxDocumentProperties.Checked;
            m_exportParameters.DocStructureTags = checkBoxDocumentStructureTags.Checked;

            m_exportParameters.KeepIRM = checkBoxPreserve.Checked;
            m_exportParameters.UseISO19005_1 = checkBoxISO.Checked;
            m_exportParameters.BitmapMissingFonts = checkBoxBitmapText.Checked;
        }

        /// <summary>
        /// updateParams runs first and may throw, so Persist is only reached when every control was
        /// copied successfully.
        /// </summary>
        public void OnOk()
        {
            updateParams();
            m_exportParameters.Persist();
        }
    }
}
