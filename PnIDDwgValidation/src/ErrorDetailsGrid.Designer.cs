namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    partial class ErrorDetailsGrid
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDetailsGrid));
            this.m_errorDetailsGridView = new System.Windows.Forms.DataGridView();
            this.m_errorImage1 = new System.Windows.Forms.PictureBox();
            this.m_errorImage2 = new System.Windows.Forms.PictureBox();
            this.m_descriptionToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_detailDescription = new ReadOnlyTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorDetailsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorImage1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorImage2)).BeginInit();
            this.SuspendLayout();
            // 
            // m_errorDetailsGridView
            // 
            this.m_errorDetailsGridView.AllowUserToAddRows = false;
            this.m_errorDetailsGridView.AllowUserToResizeColumns = false;
            this.m_errorDetailsGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.m_errorDetailsGridView, "m_errorDetailsGridView");
            this.m_errorDetailsGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.m_errorDetailsGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_errorDetailsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.m_errorDetailsGridView.ColumnHeadersVisible = false;
            this.m_errorDetailsGridView.MultiSelect = false;
            this.m_errorDetailsGridView.Name = "m_errorDetailsGridView";
            this.m_errorDetailsGridView.RowHeadersVisible = false;
            this.m_errorDetailsGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.m_errorDetailsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.m_errorDetailsGridView.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_errorDetailsGridView_Scroll);
            this.m_errorDetailsGridView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_errorDetailsGridView_MouseDown);
            this.m_errorDetailsGridView.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_errorDetailsGridView_CellLeave);
            this.m_errorDetailsGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_errorDetailsGridView_CellMouseDown);
            this.m_errorDetailsGridView.Leave += new System.EventHandler(this.m_errorDetailsGridView_Leave);
            this.m_errorDetailsGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.m_errorDetailsGridView_RowsAdded);
            this.m_errorDetailsGridView.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_errorDetailsGridView_CellEnter);
            this.m_errorDetailsGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.m_errorDetailsGridView_ColumnWidthChanged);
            this.m_errorDetailsGridView.SelectionChanged += new System.EventHandler(this.m_errorDetailsGridView_SelectionChanged);
            // 
            // m_errorImage1
            // 
            resources.ApplyResources(this.m_errorImage1, "m_errorImage1");
            this.m_errorImage1.Name = "m_errorImage1";
            this.m_errorImage1.TabStop = false;
            // 
            // m_errorImage2
            // 
            resources.ApplyResources(this.m_errorImage2, "m_errorImage2");
            this.m_errorImage2.Name = "m_errorImage2";
            this.m_errorImage2.TabStop = false;
            // 
            // m_descriptionToolTip
            // 
            this.m_descriptionToolTip.AutoPopDelay = 5000;
            this.m_descriptionToolTip.InitialDelay = 300;
            this.m_descriptionToolTip.ReshowDelay = 300;
            this.m_descriptionToolTip.ShowAlways = true;
            // 
            // m_detailDescription
            // 
            resources.ApplyResources(this.m_detailDescription, "m_detailDescription");
            this.m_detailDescription.BackColor = System.Drawing.SystemColors.Control;
            this.m_detailDescription.Multiline = true;
            this.m_detailDescription.Name = "m_detailDescription";
            this.m_detailDescription.ReadOnly = true;
            this.m_detailDescription.MouseHover += new System.EventHandler(this.m_detailDescription_MouseHover);
            // 
            // ErrorDetailsGrid
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_detailDescription);
            this.Controls.Add(this.m_errorImage2);
            this.Controls.Add(this.m_errorImage1);
            this.Controls.Add(this.m_errorDetailsGridView);
            this.Name = "ErrorDetailsGrid";
            this.Load += new System.EventHandler(this.ErrorDetailsGrid_Load);
            this.Resize += new System.EventHandler(this.ErrorDetailsGrid_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorDetailsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorImage1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorImage2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView m_errorDetailsGridView;
        private System.Windows.Forms.PictureBox m_errorImage1;
        private System.Windows.Forms.PictureBox m_errorImage2;
        private System.Windows.Forms.ToolTip m_descriptionToolTip;
        private ReadOnlyTextBox m_detailDescription;



    }
}
