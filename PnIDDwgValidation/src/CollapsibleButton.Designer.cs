using System.ComponentModel;
using System.Windows.Forms;
    
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public partial class CollapsibleButton
    {
        // required for using this control a UserControl on forms.
        private System.ComponentModel.IContainer components; 

        protected override void Dispose(bool disposing)
        {
            // dispose everything we have added
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CollapsibleButton));
            this.SuspendLayout();
            // 
            // CollapsibleButton
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CollapsibleButton";
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.CollapsibleButton_MouseDoubleClick);
            this.ResumeLayout(false);

        }
    }
}
