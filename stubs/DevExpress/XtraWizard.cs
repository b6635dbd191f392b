// Stand-in for the DevExpress XtraWizard control, which no registry here serves:
// a Windows Forms panel that shows one page at a time with Next, Cancel and Finish,
// with only the members that xfmUpdateOnline uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraWizard
{
    public enum WizardStyle
    {
        WizardAero
    }

    public class WizardCommandButtonClickEventArgs : EventArgs
    {
    }

    public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);

    public class BaseWizardPage : Panel
    {
        private bool allowNext = true;
        private bool allowCancel = true;

        public BaseWizardPage()
        {
            Dock = DockStyle.Fill;
        }

        public bool AllowNext
        {
            get { return allowNext; }
            set { allowNext = value; UpdateButtons(); }
        }

        public bool AllowCancel
        {
            get { return allowCancel; }
            set { allowCancel = value; UpdateButtons(); }
        }

        private void UpdateButtons()
        {
            WizardControl wizard = Parent as WizardControl;
            if (wizard != null) wizard.UpdateButtons();
        }
    }

    public class WelcomeWizardPage : BaseWizardPage
    {
    }

    public class CompletionWizardPage : BaseWizardPage
    {
        public CompletionWizardPage()
        {
            AllowCancel = false;
        }
    }

    public class WizardControl : Control, ISupportInitialize
    {
        private readonly Label title = new Label();
        private readonly Button nextButton = new Button();
        private readonly Button cancelButton = new Button();
        private int pageIndex;

        public event WizardCommandButtonClickEventHandler NextClick;
        public event CancelEventHandler CancelClick;
        public event CancelEventHandler FinishClick;

        public WizardControl()
        {
            Pages = new List<BaseWizardPage>();
            Dock = DockStyle.Fill;
            title.Dock = DockStyle.Top;
            title.Height = 40;
            title.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 40;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            nextButton.AutoSize = true;
            cancelButton.AutoSize = true;
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(nextButton);
            Controls.Add(title);
            Controls.Add(buttons);
            nextButton.Click += OnNextButtonClick;
            cancelButton.Click += delegate { if (CancelClick != null) CancelClick(this, new CancelEventArgs()); };
        }

        public List<BaseWizardPage> Pages { get; private set; }
        public string NextText { get; set; }
        public string CancelText { get; set; }
        public string FinishText { get; set; }
        /// <summary>
        /// WizardStyle is stored but never read in this stub, so every page gets the same plain
        /// layout, unlike DevExpress, where the style changes how the wizard is drawn.
        /// </summary>
        public WizardStyle WizardStyle { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            pageIndex = index;
            for (int i = 0; i < Pages.Count; i++)
                Pages[i].Visible = i == index;
            Pages[index].BringToFront();
            title.Text = Pages[index].Text;
            UpdateButtons();
        }

        internal void UpdateButtons()
        {
            if (pageIndex >= Pages.Count) return;
            BaseWizardPage page = Pages[pageIndex];
            nextButton.Text = pageIndex == Pages.Count - 1 ? FinishText : NextText;
            nextButton.Enabled = page.AllowNext;
            cancelButton.Text = CancelText;
            cancelButton.Enabled = page.AllowCancel;
        }

        private void OnNextButtonClick(object sender, EventArgs e)
        {
            if (pageIndex == Pages.Count - 1)
            {
                if (FinishClick != null) FinishClick(this, new CancelEventArgs());
                return;
            }
            // The stub always moves to the next page after NextClick and has no Back button. In
            // DevExpress the NextClick arguments carry Handled, which lets a handler keep the
            // current page, and the wizard also shows a Back button.
            if (NextClick != null) NextClick(this, new WizardCommandButtonClickEventArgs());
            ShowPage(pageIndex + 1);
        }
    }
}
