// Stand-in for the DevExpress XtraEditors controls, which no registry here serves:
// plain Windows Forms controls with only the members that xfmUpdateOnline uses.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        private readonly Control owner;

        internal AppearanceObject(Control owner)
        {
            this.owner = owner;
            Options = new AppearanceOptions();
        }

        public Font Font
        {
            get { return owner.Font; }
            set { owner.Font = value; }
        }

        public AppearanceOptions Options { get; private set; }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
            Appearance = new AppearanceObject(this);
        }

        public AppearanceObject Appearance { get; private set; }
    }

    public class ProgressBarProperties : ISupportInitialize
    {
        public bool ShowTitle { get; set; }
        /// <summary>
        /// Step is stored here but never passed to the ProgressBar's own Step, unlike DevExpress,
        /// where Properties.Step sets how far PerformStep moves the bar.
        /// </summary>
        public int Step { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl()
        {
            Properties = new ProgressBarProperties();
        }

        public ProgressBarProperties Properties { get; private set; }

        public object EditValue
        {
            get { return Value; }
            set { Value = System.Convert.ToInt32(value); }
        }

        public int Position
        {
            get { return Value; }
            set { Value = value; }
        }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }
    }
}
