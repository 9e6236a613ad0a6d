using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    // define the base control we want to use for our project.
    public partial class CollapsibleButton : UserControl
    {
        
        /// <summary>
        /// The control starts expanded, so the first paint rounds only the top corners.
        /// </summary>
        private Boolean m_expanded = true;      // current state of the button (collapsed or opened up).

        private string[] m_tooltipStrings;      // all of the items inside of the button have tooltips.


        private int m_minHeight;                // minimum height enforced when the control is resized.
        private string m_title;                 // the title of the button

        // declare our event so that any dialogs/forms that use this control will notice when it is 
        // collapsed or expanded.
        public event ExpandedEventHandler ExpandStateChanged;

        /// <summary>
        /// UserPaint, AllPaintingInWmPaint and DoubleBuffer move all drawing into OnPaint with
        /// double buffering, which avoids flicker. ResizeRedraw repaints the whole control on every
        /// resize.
        /// </summary>
        public CollapsibleButton()
        {
            // setup the control.
            InitializeComponent();
            this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);			
            this.SetStyle(System.Windows.Forms.ControlStyles.ContainerControl, true);		
        }

        // the text string in the button. 
        public string Title
        {
            get { return m_title; }
            set 
            {
                m_title = value;
            }
        }

        // the set of tooltips to use for the button and any items inside of it
        public string[] ToolTipStrings
        {
            get { return m_tooltipStrings; }
            set { m_tooltipStrings = value; }
        }

        // if the button collapses, enforce a minimum height
        public int MinimumHeight
        {
            get { return m_minHeight; }
            set { m_minHeight = value; }
        }
        
        // setter for m_expanded. notifies a listener of the change.
        public Boolean Expanded
        {
            get { return m_expanded; }
            set 
            {
                // The event fires and the control repaints on every set, even if the value has not
                // changed.
                m_expanded = value;
                if (ExpandStateChanged != null)
                    ExpandStateChanged(this, new EventArgs());
                this.Invalidate();
            }
        }
        
        // so we can enforce a minimum size, we override the OnResize event.
        protected override void OnResize(EventArgs e)
        {
            // make sure it is the minimum height
            System.Drawing.Size s  = this.Size;
            // Setting Size here raises another resize. The guard stops that repeat once the height
            // reaches the minimum. A minimum of zero never adjusts anything.
            if (s.Height < m_minHeight)
            {
                s.Height = m_minHeight;
                this.Size = s;
            }

            // make the update
            base.OnResize(e);
        }

        /// <summary>
        /// The arrow zone is x strictly between Width-14 and Width-2. For a width of 200 that is
        /// 187 to 197, which lines up with the icon drawn 2 pixels from the right edge.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // if we get pressed on our little arrow button, collapse or expand
            if (e.X > this.Width - 14 && e.X < this.Width - 2)
            {
                Expanded = !Expanded;
            }  
        }

        /// <summary>
        /// Only sets the hand cursor inside the arrow zone and never sets it back here.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // as we hover over the arrow, change the cursor to notify the user of where they need to click if they want to expand/collapse.
            if (e.X > this.Width - 14 && e.X < this.Width - 2)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // execute the default painting code
            base.OnPaint(e);

            // Antialias everything we draw in this whole control
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // we draw a title on our button.
            // set up the format of the string
            System.Drawing.StringFormat titleFormat = new System.Drawing.StringFormat();
            titleFormat.Alignment = System.Drawing.StringAlignment.Near;
            titleFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            titleFormat.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            titleFormat.FormatFlags = System.Drawing.StringFormatFlags.NoClip;

            // set up the shapes for drawing the button
            // The title band spans y 2 to 22.
            RectangleF titleRec = new RectangleF(0, 2, this.Width, 20);
            Brush fillBrush;

            // check if this is the item in the tab order that is in focus and color the brush appropriately
            if (!ShowHighLight())
                fillBrush = new SolidBrush(SystemColors.ButtonShadow);
            else
                fillBrush = new SolidBrush(SystemColors.Highlight);

            // draw the title rounded rectangle. round on all 4 corners if it is collapsed, otherwise just leave the top corners rounded.
            GraphicsPath p;
            // When expanded, only the top corners are rounded so the title band joins the content
            // below it. When collapsed, it is a full rounded pill.
            if (m_expanded)
                p = Paths.RoundedRect(titleRec, cornerradius: 5, margin: 1, roundedcorners: (Paths.Corner.TopLeft | Paths.Corner.TopRight));
            else
                p = Paths.RoundedRect(titleRec, cornerradius: 5, margin: 1, roundedcorners: Paths.Corner.All);

            e.Graphics.FillPath(fillBrush, p);
            
            // draw the title for the button.
            RectangleF titleStringRec = new RectangleF(8, 2, this.Width-24, 20);

            // grab the correct image based on whether or not the button is expanded or collapsed.
            Bitmap expIcon = m_expanded ? LocalResources.opm_acpi_dblChevUp : LocalResources.opm_acpi_dblChevDn;
            // make the corners transparent appropriately.
            expIcon.MakeTransparent(expIcon.GetPixel(0, 0));
            
            // The icon is right-aligned 2 pixels in and centred vertically in the title band. For
            // example, a 16-pixel icon in the 20-pixel band at y 2 lands at y 4.
            Rectangle expIconPos = new Rectangle(this.Width - expIcon.Width - 2, (int)((titleRec.Height - expIcon.Height)/2 + titleRec.Y), expIcon.Width, expIcon.Height);            

            // make sure the button is not too small before we try to draw the icon. if it is too small the icon is automatically hidden otherwise when we resize
            // the control with the icon in it, GDI+ crashes :-(
            if (expIconPos.Width > 0 && expIconPos.Height > 0)            
                e.Graphics.DrawImage(expIcon, expIconPos);

            // Set the title color depending on mouse-over or not
            bool bActive = false;              // initial value to use value of ActiveMouseOver

            Font drawFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);

            Brush textBrush = bActive ? new SolidBrush(Color.FromArgb(66, 142, 255)) : new SolidBrush(Color.White);
            e.Graphics.DrawString(this.Title, drawFont, textBrush, titleStringRec, titleFormat);

            textBrush.Dispose();
            drawFont.Dispose();
            expIcon.Dispose();
            p.Dispose();
            fillBrush.Dispose();
            titleFormat.Dispose();
        }

        /// <summary>
        /// Highlighted when the control itself has focus, or when it is the active control of its
        /// nearest container.
        /// </summary>
        protected bool ShowHighLight()
        {
            // check if this button has focus
            if (Focused)
                return true;

            // if not, then check if the parent form is active OR (this button could be nested in another container)
            // either way, we pick the container that is immediately above this class.
            if (Parent != null)
            {
                IContainerControl c = Parent.GetContainerControl();
                if (c != null && c.ActiveControl == this)
                    return true;
            }

            // otherwise, no highlight
            return false;           
        }

        /// <summary>
        /// Repaints so the fill switches between the highlight and shadow colours.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            // highlight the control if it gets focus
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // unhighlight if it loses focus
            Invalidate();
        }

        private void CollapsibleButton_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Focus();
            // The arrow zone is left out because each press there already toggles in OnMouseDown.
            if (e.X > 0 && e.X < this.Width - 14)
            {
                Expanded = !Expanded;
            }
            
        }

        // define all the events for this class
        public delegate void ExpandedEventHandler(object sender, EventArgs args);
    }
}
