/*
 * Modeless progress window driven by validation-manager events. Each handler computes percentages
 * from counters kept in fields and pushes text and bar values into the controls through
 * Control.Invoke followed by Update. The inner bar tracks rules within the current drawing and the
 * outer bar tracks drawings within the run, and both are scaled 0 to 100. Once the form closes,
 * OnClosed clears m_invokeAllowed and the handlers stop touching the controls, while OnEndDrawing
 * still advances its drawing counter.
 */
using System;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices.Core;

using Autodesk.ProcessPower.PnPCommon;
using Autodesk.ProcessPower.PnPProjectCmds;
using Autodesk.ProcessPower.PnPProject;
using Autodesk.ProcessPower.PnIDProject;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    internal partial class ValidationProgressDlg : Form
    {
        public ValidationProgressDlg(AcPpValidationManager validationMgr)
        {
            InitializeComponent();
            HelpRequested += new HelpEventHandler(
                ValidationProgressDlg_HelpRequested
            );

            // The number of rules implementing IAcPpDrawingValidationRule is the denominator for
            // the per-drawing bar; other rules are not counted.
            m_drawingRuleCount = 0;

            AcPpValidationGuidCollection<AcPpValidationRule> rules
                = validationMgr.Rules;
            foreach (AcPpValidationRule rule in rules)
            {
                if (rule is IAcPpDrawingValidationRule)
                    m_drawingRuleCount++;
            }

            m_invokeAllowed = true;
        }

        public void End()
        {
            this.Close();
        }

        private void ValidationProgressDlg_Load(object sender, EventArgs e)
        {
            m_curDwgFileName.Text = string.Empty;
            m_curDwgNumber.Text = string.Empty;
            m_curStatus.Text = string.Empty;
            m_totalErrorNum.Text = string.Empty;
        }

        /// <summary>
        /// The designer also makes this button the form's CancelButton, so pressing Escape routes
        /// here too.
        /// </summary>
        private void n_cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            HelpHookup.InvokeHelpTopic("ValidationProgressDialog");
        }

        /// <summary>
        /// F1 opens the same help topic as the help button.
        /// </summary>
        private void ValidationProgressDlg_HelpRequested(
            System.Object sender, HelpEventArgs hlpevent
        )
        {
            button1_Click(sender, hlpevent);
        }

        #region Public members
        /// <summary>
        /// Typed delegates let Control.Invoke pass its object[] arguments to the lambdas, and each
        /// array must match the delegate's parameter list.
        /// </summary>
        public delegate void RangeInvoker(int minimum, int maximum);
        public delegate void SetTextInvoker(string text);
        public delegate void StepToInvoker(int val);
        #endregion

        #region Non-public members
        internal void OnBeginDrawing(
            object sender, AcPpValidationManagerDrawingEventArgs e
        )
        {
            // This reset comes first, so OnEndDrawingRule's count restarts for each drawing.
            m_drawingRuleIndex = 0;

            if (!m_invokeAllowed)
                return;

            PnPProjectDrawing dwg = ValidationUtils.GetProjectDrawingFromDrawingGuid(
                e.Drawing.FingerprintGuid
            );
            string drawingName = ValidationUtils.GetDrawingNameForDisplay(dwg);

            string title = string.Format(
                LocalResources.IDS_PROCESS_FILENAME_PROMPT, drawingName
            );
            SetTextInvoker setFileName = new SetTextInvoker((string val) =>
            {
                m_curDwgFileName.Text = val;
            }
            );
            // Invoke runs the lambda on the form's UI thread and waits for it, so the label is set
            // before the next step.
            this.Invoke(setFileName, new object[] { title });

            // m_drawingIndex is zero-based, so with 5 drawings the first drawing passes 1 and 5 to
            // the format.
            string progress = string.Format(
                LocalResources.IDS_OVERALL_PROGRESS_PROMPT,
                (m_drawingIndex + 1),
                m_drawingCount
            );
            SetTextInvoker setDrawingNumber = new SetTextInvoker((string val) =>
            {
                m_curDwgNumber.Text = val;
            }
            );
            this.Invoke(setDrawingNumber, new object[] { progress });

            RangeInvoker setProgressRange = new RangeInvoker((
                int minimum, int maximum
            ) =>
            {
                m_progress.Minimum = minimum;
                m_progress.Maximum = maximum;
                m_progress.Value = minimum;
            }
            );

            // Each drawing restarts the inner bar at 0 of 100.
            this.Invoke(setProgressRange, new object[] { 0, 100 });
            this.Update();
        }

        internal void OnBeginValidation(
            object sender, AcPpValidationManagerProjectEventArgs e        
        )
        {
            m_drawingCount = e.Drawings.Count;
            m_drawingIndex = 0;

            // The form is shown before the first Invoke, because Invoke needs the window handle to
            // exist.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(this);

            if (m_invokeAllowed)
            {
                RangeInvoker setOverallRange = new RangeInvoker((
                    int minimum, int maximum
                ) =>
                {
                    m_overallProgress.Minimum = minimum;
                    m_overallProgress.Maximum = maximum;
                    m_overallProgress.Value = minimum;
                }
                );

                this.Invoke(setOverallRange, new object[] { 0, 100 });
                this.Update();
            }
        }

        internal void OnClosed(
            object sender, EventArgs e
        )
        {
            // Uses the sender rather than this, so the flag is cleared on whichever dialog raised
            // the close.
            ValidationProgressDlg dlg = sender as ValidationProgressDlg;
            if (dlg == null)
                return;

            dlg.m_invokeAllowed = false;
        }

        internal void OnDrawingRuleItem(
            object sender, AcPpValidationManagerDrawingRuleItemEventArgs e
        )
        {
            if (!m_invokeAllowed)
                return;

            // Empty text is skipped so the previous status stays visible.
            if (e.Text.Length == 0)
                return;

            SetTextInvoker setStatus = new SetTextInvoker((string val) =>
            {
                m_curStatus.Text = val;
            }
            );
            
            this.Invoke(setStatus, new object[] { e.Text });
            this.Update();
        }

        internal void OnEndDrawing(
            object sender, AcPpValidationManagerDrawingEventArgs e
        )
        {
            int total = m_drawingCount;
            if (total > 0)
            {
                // The counter is incremented whether or not the form is still open, so it stays in
                // step with the drawings processed. With 3 drawings, integer division makes the
                // bar read 33, 66, then 100, and the total > 0 test avoids dividing by zero.
                int percentage = (++m_drawingIndex) * 100 / total;

                if (m_invokeAllowed)
                {
                   StepToInvoker stepOverall = new StepToInvoker((int val) =>
                    {
                        m_overallProgress.Value = val;
                    }
                    );
                    
                    this.Invoke(stepOverall, new object[] { percentage });
                    this.Update();
                }
            }
        }

        internal void OnEndDrawingRule(
            object sender, AcPpValidationManagerDrawingRuleEventArgs e
        )
        {
            int total = m_drawingRuleCount;
            if (total > 0 && m_invokeAllowed)
            {
                StepToInvoker stepProgress = new StepToInvoker((int val) =>
                {
                    m_progress.Value = val;
                }
                );

                // With 12 drawing rules, the third rule-end event gives 3 * 100 / 12 = 25. The
                // counter advances only while the form is open, and more events than counted
                // drawing rules would push the value past the bar's Maximum of 100, which
                // ProgressBar rejects.
                int percentage = (++m_drawingRuleIndex) * 100 / total;
                this.Invoke(stepProgress, new object[] { percentage });
                this.Update();
            }
        }

        internal void OnEndValidation(
            object sender, AcPpValidationManagerProjectEventArgs e
        )
        {
            End();
        }

        internal void OnErrorChanged(
            object sender, AcPpValidationManagerErrorEventArgs e
        )
        {
            if (m_invokeAllowed)
            {
                // Shows the manager's current error total, not a per-drawing count.
                string total = string.Format(
                    LocalResources.IDS_PROCESS_DLG_CURRENT_ERROR_NUMBER,
                    e.Manager.Errors.Count
                ); 

                SetTextInvoker setErrorCount = new SetTextInvoker((string val) =>
                {
                    m_totalErrorNum.Text = val;
                }
                ); 
                
                this.Invoke(setErrorCount, new object[] { total });
                this.Update();
            }
        }

        #endregion

        #region Non-public member variables.
        /// <summary>
        /// m_drawingIndex counts drawings finished so far and m_drawingRuleIndex counts rules
        /// finished in the current drawing; both feed the integer percentages.
        /// </summary>
        private int m_drawingCount;
        private int m_drawingIndex;
        private int m_drawingRuleCount;
        private int m_drawingRuleIndex;
        /// <summary>
        /// OnClosed clears this flag, and every handler that updates controls through Invoke checks
        /// it first.
        /// </summary>
        private bool m_invokeAllowed;
        #endregion
    }
}
