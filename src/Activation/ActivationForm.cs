/*
 * A fixed dialog reads a licence key. OK builds a LicenseValidator from the text box and, only if
 * it passes, stores it and closes with DialogResult.OK; Cancel closes with DialogResult.Cancel.
 * Callers read ActiveLicense afterwards, and it stays null unless OK succeeded.
 */
#region Imports
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Licensing;
using TrialNotice;
#endregion

namespace Activation
{
    internal sealed class ActivationForm : Form
    {
        private object activeLicense;

        private object keyTextBox;

        private object okButton;

        private object cancelButton;

        // The trial notice hands in its licence; entering a new key does not need it.
        internal ActivationForm(LicenseValidator license)
        {
            InitializeComponent();
        }

        #region InitializeComponent

        private void InitializeComponent()
        {
            keyTextBox = new TextBox();
            okButton = new Button();
            cancelButton = new Button();
            TrialForm.SuspendControlLayout(this);

            TrialForm.SetLocation(keyTextBox, new Point(12, 12));
            TrialForm.SetName(keyTextBox, "txtLicenseKey");
            TrialForm.SetSize(keyTextBox, new Size(375, 20));
            TrialForm.SetTabIndex(keyTextBox, 0);

            TrialForm.SetLocation(okButton, new Point(231, 44));
            TrialForm.SetName(okButton, "btnOK");
            TrialForm.SetSize(okButton, new Size(75, 23));
            TrialForm.SetTabIndex(okButton, 1);
            TrialForm.SetText(okButton, "OK");
            TrialForm.AddClickHandler(okButton, new EventHandler(OnOkClick));

            TrialForm.SetButtonDialogResult(cancelButton, DialogResult.Cancel);
            TrialForm.SetLocation(cancelButton, new Point(312, 44));
            TrialForm.SetName(cancelButton, "btnCancel");
            TrialForm.SetSize(cancelButton, new Size(75, 23));
            TrialForm.SetTabIndex(cancelButton, 2);
            TrialForm.SetText(cancelButton, "Cancel");

            TrialForm.SetClientSize(this, new Size(399, 79));
            TrialForm.AddControl(TrialForm.GetControls(this), keyTextBox);
            TrialForm.AddControl(TrialForm.GetControls(this), okButton);
            TrialForm.AddControl(TrialForm.GetControls(this), cancelButton);
            TrialForm.SetFormBorderStyle(this, FormBorderStyle.FixedDialog);
            TrialForm.SetMaximizeBox(this, false);
            TrialForm.SetMinimizeBox(this, false);
            TrialForm.SetFormName(this, "ActivationForm");
            TrialForm.SetStartPosition(this, FormStartPosition.CenterScreen);
            TrialForm.SetText(this, "Enter your licence key");
            TrialForm.ResumeControlLayout(this, false);
            TrialForm.PerformControlLayout(this);
        }

        #endregion

        private void OnOkClick(object sender, EventArgs e)
        {
            LicenseValidator validator = new LicenseValidator(((Control)keyTextBox).Text);
            // Either failing check shows the message and returns, which leaves the dialog open for
            // another try.
            if (!validator.IsKeyValid() || validator.HasLicenseFields())
            {
                MessageBox.Show("The licence key is invalid.");
                return;
            }
            activeLicense = validator;
            TrialForm.SetFormDialogResult(this, DialogResult.OK);
        }

        internal LicenseValidator ActiveLicense()
        {
            return (LicenseValidator)activeLicense;
        }
    }
}
