/*
 * Shows a fixed-size notice dialog driven by a LicenseValidator. The constructor stores the
 * validator, builds the controls in InitializeComponent, then has UpdateTrialNotice fill the
 * labels from the validator's user name, status and start date. The activate button opens an
 * ActivationForm; if that returns a license, the form keeps it, sets its result to OK and closes,
 * and the caller reads it back through GetActivatedLicense. Every control property is set through
 * static NoInlining helpers that take object arguments and cast them to the WinForms types.
 */
#region Imports
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Activation;
using App.Licensing;
#endregion

namespace TrialNotice
{
    internal sealed class TrialForm : Form
    {
        /// <summary>
        /// Holds the validator given to the constructor as object; each use casts it back to
        /// LicenseValidator, and Dispose clears it.
        /// </summary>
        private object license;

        /// <summary>
        /// Stays null unless the activation dialog returns a license, so a null from
        /// GetActivatedLicense means the user did not activate.
        /// </summary>
        private object activatedLicense;

        /// <summary>
        /// The control fields are typed object and reach their real types only through the helper
        /// casts, so passing the wrong control to a helper fails at run time with
        /// InvalidCastException rather than at compile time.
        /// </summary>
        private object visitLabel;

        private object webSiteLink;

        private object activateButton;

        private object evaluateButton;

        private object evaluateLabel;

        private object messageLabel;

        private object logoPicture;

        private object purchaseLink;

        private object welcomeLabel;

        private object infoLabel;

        private object components;

        internal TrialForm(LicenseValidator license)
        {
            this.license = license;
            // Controls must exist before UpdateTrialNotice writes to them; with the calls swapped,
            // the helpers would cast a null field and throw NullReferenceException on the property
            // access.
            InitializeComponent();
            UpdateTrialNotice();
        }

        #region Dispose

        /// <summary>
        /// Drops the license references so the form no longer holds them; base.Dispose then
        /// disposes the child controls added to Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                license = null;
                activatedLicense = null;
                if (components != null)
                {
                    // Runs only when components was assigned; Dispose skips the call otherwise.
                    TrialForm.DisposeComponents(components);
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Follows the usual designer order: BeginInit on the picture box and SuspendLayout on the
        /// form, then all property settings and control additions, then EndInit,
        /// ResumeLayout(false) and a single PerformLayout, so layout runs once instead of after
        /// each Location or Size change.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(TrialForm.ResolveType(typeof(TrialForm).TypeHandle));
            webSiteLink = new LinkLabel();
            visitLabel = new Label();
            activateButton = new Button();
            evaluateButton = new Button();
            evaluateLabel = new Label();
            messageLabel = new Label();
            logoPicture = new PictureBox();
            purchaseLink = new LinkLabel();
            welcomeLabel = new Label();
            infoLabel = new Label();
            TrialForm.BeginInitialize(logoPicture);
            TrialForm.SuspendControlLayout(this);

            TrialForm.SetLocation(webSiteLink, new Point(109, 184));
            TrialForm.SetName(webSiteLink, StringDecoder.jt("bABsAFcAZQBiAFMAaQB0AGUA"));
            TrialForm.SetSize(webSiteLink, new Size(116, 20));
            TrialForm.SetTabIndex(webSiteLink, 5);
            TrialForm.SetLabelTabStop(webSiteLink, true);
            TrialForm.SetText(webSiteLink, StringDecoder.jt(""));
            TrialForm.AddLinkClickedHandler(webSiteLink, new LinkLabelLinkClickedEventHandler(OnWebSiteLinkClicked));

            TrialForm.SetLocation(visitLabel, new Point(12, 184));
            TrialForm.SetName(visitLabel, StringDecoder.jt(""));
            TrialForm.SetSize(visitLabel, new Size(91, 16));
            TrialForm.SetTabIndex(visitLabel, 6);
            TrialForm.SetText(visitLabel, StringDecoder.jt("VgBpAHMAaQB0ACAAdQBzACAAbwBuAGwAaQBuAGUAIABhAHQAOgA="));

            TrialForm.SetLocation(activateButton, new Point(231, 176));
            TrialForm.SetName(activateButton, StringDecoder.jt("YgB0AG4AQQBjAHQAaQB2AGEAdABlAA=="));
            TrialForm.SetSize(activateButton, new Size(75, 23));
            TrialForm.SetTabIndex(activateButton, 7);
            TrialForm.SetText(activateButton, StringDecoder.jt("QQBjAHQAaQB2AGEAdABlAC4ALgAuAA=="));
            TrialForm.SetUseVisualStyleBackColor(activateButton, true);
            TrialForm.AddClickHandler(activateButton, new EventHandler(OnActivateClick));

            TrialForm.SetButtonDialogResult(evaluateButton, DialogResult.Cancel);
            TrialForm.SetLocation(evaluateButton, new Point(312, 176));
            TrialForm.SetName(evaluateButton, StringDecoder.jt("YgB0AG4ARQB2AGEAbAB1AGEAdABlAA=="));
            TrialForm.SetSize(evaluateButton, new Size(75, 23));
            TrialForm.SetTabIndex(evaluateButton, 8);
            TrialForm.SetText(evaluateButton, StringDecoder.jt("TwBLAA=="));
            TrialForm.SetUseVisualStyleBackColor(evaluateButton, true);
            TrialForm.AddClickHandler(evaluateButton, new EventHandler(OnEvaluateClick));

            TrialForm.SetAutoSize(evaluateLabel, true);
            TrialForm.SetLocation(evaluateLabel, new Point(83, 30));
            TrialForm.SetName(evaluateLabel, StringDecoder.jt("bABiAGwARQB2AGEAbAB1AGEAdABlAA=="));
            TrialForm.SetSize(evaluateLabel, new Size(213, 13));
            TrialForm.SetTabIndex(evaluateLabel, 22);
            TrialForm.SetText(evaluateLabel, StringDecoder.jt(""));

            TrialForm.SetFont(messageLabel, new Font(StringDecoder.jt(""), 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0))));
            TrialForm.SetLocation(messageLabel, new Point(4, 108));
            TrialForm.SetName(messageLabel, StringDecoder.jt(""));
            TrialForm.SetSize(messageLabel, new Size(383, 34));
            TrialForm.SetTabIndex(messageLabel, 23);
            TrialForm.SetText(messageLabel, StringDecoder.jt(""));
            TrialForm.SetTextAlign(messageLabel, ContentAlignment.MiddleCenter);

            TrialForm.SetImage(logoPicture, TrialForm.GetResourceObject(resources, StringDecoder.jt("")));
            TrialForm.SetLocation(logoPicture, new Point(7, 9));
            TrialForm.SetName(logoPicture, StringDecoder.jt(""));
            TrialForm.SetSize(logoPicture, new Size(70, 67));
            TrialForm.SetSizeMode(logoPicture, PictureBoxSizeMode.CenterImage);
            TrialForm.SetPictureTabIndex(logoPicture, 24);
            TrialForm.SetPictureTabStop(logoPicture, false);

            TrialForm.SetLocation(purchaseLink, new Point(83, 64));
            TrialForm.SetName(purchaseLink, StringDecoder.jt("bABsAFAAdQByAGMAaABhAHMAZQA="));
            TrialForm.SetSize(purchaseLink, new Size(242, 20));
            TrialForm.SetTabIndex(purchaseLink, 26);
            TrialForm.SetLabelTabStop(purchaseLink, true);
            TrialForm.SetText(purchaseLink, StringDecoder.jt(""));
            TrialForm.AddLinkClickedHandler(purchaseLink, new LinkLabelLinkClickedEventHandler(OnPurchaseLinkClicked));

            TrialForm.SetAutoSize(welcomeLabel, true);
            TrialForm.SetFont(welcomeLabel, new Font(StringDecoder.jt(""), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0))));
            TrialForm.SetLocation(welcomeLabel, new Point(83, 9));
            TrialForm.SetName(welcomeLabel, StringDecoder.jt(""));
            TrialForm.SetSize(welcomeLabel, new Size(225, 14));
            TrialForm.SetTabIndex(welcomeLabel, 25);
            TrialForm.SetText(welcomeLabel, StringDecoder.jt(""));

            TrialForm.SetAutoSize(infoLabel, true);
            TrialForm.SetLocation(infoLabel, new Point(83, 46));
            TrialForm.SetName(infoLabel, StringDecoder.jt(""));
            TrialForm.SetSize(infoLabel, new Size(208, 13));
            TrialForm.SetTabIndex(infoLabel, 27);
            TrialForm.SetText(infoLabel, StringDecoder.jt(""));

            TrialForm.SetAutoScaleBaseSize(this, new Size(5, 14));
            TrialForm.SetClientSize(this, new Size(399, 209));
            TrialForm.AddControl(TrialForm.GetControls(this), infoLabel);
            TrialForm.AddControl(TrialForm.GetControls(this), purchaseLink);
            TrialForm.AddControl(TrialForm.GetControls(this), welcomeLabel);
            TrialForm.AddControl(TrialForm.GetControls(this), logoPicture);
            TrialForm.AddControl(TrialForm.GetControls(this), messageLabel);
            TrialForm.AddControl(TrialForm.GetControls(this), evaluateLabel);
            TrialForm.AddControl(TrialForm.GetControls(this), evaluateButton);
            TrialForm.AddControl(TrialForm.GetControls(this), activateButton);
            TrialForm.AddControl(TrialForm.GetControls(this), visitLabel);
            TrialForm.AddControl(TrialForm.GetControls(this), webSiteLink);
            TrialForm.SetFont(this, new Font(StringDecoder.jt(""), 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))));
            TrialForm.SetFormBorderStyle(this, FormBorderStyle.FixedDialog);
            TrialForm.SetIcon(this, TrialForm.GetResourceObject(resources, StringDecoder.jt("")));
            TrialForm.SetMaximizeBox(this, false);
            TrialForm.SetMinimizeBox(this, false);
            TrialForm.SetFormName(this, "");
            TrialForm.SetStartPosition(this, FormStartPosition.CenterScreen);
            TrialForm.SetText(this, StringDecoder.jt("UwBrAGkAbgBTAG8AZgB0ACAATABpAGMAZQBuAHMAZQAgAE4AbwB0AGkAZgBpAGMAYQB0AGkAbwBuAA=="));
            TrialForm.EndInitialize(logoPicture);
            TrialForm.ResumeControlLayout(this, false);
            TrialForm.PerformControlLayout(this);
        }

        #endregion

        #region Announcement Events

        /// <summary>
        /// Both link handlers pass the same StringDecoder.jt result to Process.Start, so the two
        /// links lead to the same target.
        /// </summary>
        private void OnWebSiteLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TrialForm.StartProcess(StringDecoder.jt("aAB0AHQAcAA6AC8ALwB3AHcAdwAuAHMAawBpAG4AcwBvAGYAdAAuAGMAbwBtAC8A"));
        }

        private void OnPurchaseLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            TrialForm.StartProcess(StringDecoder.jt("aAB0AHQAcAA6AC8ALwB3AHcAdwAuAHMAawBpAG4AcwBvAGYAdAAuAGMAbwBtAC8A"));
        }

        /// <summary>
        /// Opens the activation dialog on the same validator; if ActiveLicense is null after it
        /// closes, this form stays open and nothing is stored.
        /// </summary>
        private void OnActivateClick(object sender, EventArgs e)
        {
            ActivationForm activationForm = new ActivationForm((LicenseValidator)license);
            try
            {
                TrialForm.ShowActivationDialog(activationForm);
                if (TrialForm.GetActiveLicense(activationForm) != null)
                {
                    activatedLicense = TrialForm.GetActiveLicense(activationForm);
                    // Setting DialogResult to OK before closing lets the code that showed this
                    // form modally tell activation apart from the Cancel result of the evaluate
                    // button.
                    TrialForm.SetFormDialogResult(this, DialogResult.OK);
                    TrialForm.CloseForm(this);
                }
            }
            finally
            {
                // Disposal sits in finally so the activation form is released even when ShowDialog
                // or ActiveLicense throws.
                if (activationForm != null)
                {
                    TrialForm.DisposeObject(activationForm);
                }
            }
        }

        /// <summary>
        /// Only closes; the Cancel result comes from the button's DialogResult set in
        /// InitializeComponent.
        /// </summary>
        private void OnEvaluateClick(object sender, EventArgs e)
        {
            TrialForm.CloseForm(this);
        }

        #endregion

        #region Trial Period Notification

        /// <summary>
        /// The welcome label is always filled; for a license that fails IsTrialLicense the method
        /// returns straight after, leaving the other labels with their initial text.
        /// </summary>
        private void UpdateTrialNotice()
        {
            TrialForm.SetText(welcomeLabel, TrialForm.FormatText(StringDecoder.jt("VwBlAIaNOzRjOK4APBVtDDIYpgDmPRAJgHDrSBDIlhDxAN7AYDEeWCNPwmIyHAEVHjH8UNQFFCT7IKZYdPT0SAQYxGJyXZ0RgoB="), TrialForm.GetUserName(license)));
            if (!TrialForm.IsTrialLicense(license))
            {
                return;
            }
            if (TrialForm.IsExpiredLicense(license))
            {
                // FormatMessage gets an empty argument array, so the format string must hold no
                // placeholders or string.Format throws FormatException.
                TrialForm.SetText(messageLabel, TrialForm.FormatMessage(StringDecoder.jt("VABoAGUAIABwAHIAbwBkAHUAYwB0ACAAdAByAGkAYQBsACAAcABlAHIAaQBvAGQAIABoAGEAcwAgAG4AbwB3ACAAZQB4AHAAaQByAGUAZAAuAA=="), new object[0]));
                TrialForm.SetVisible(evaluateLabel, false);
                // The expired branch hides the evaluation label and replaces the OK button text,
                // and returns before any date arithmetic.
                TrialForm.SetText(evaluateButton, StringDecoder.jt(""));
                return;
            }
            // Elapsed is now minus start; TimeSpan.Days truncates toward zero, so 3 days 20 hours
            // counts as 3, and a start date in the future gives a negative count.
            TimeSpan elapsed = TrialForm.GetElapsed(TrialForm.GetNow(), TrialForm.GetStartDate(license));
            // Remaining days are 15 minus elapsed days: 10 elapsed shows 5 with the first format,
            // while exactly 14 elapsed shows 1 with the second format; 15 or more shows zero or a
            // negative number.
            if (elapsed.Days != 14)
            {
                TrialForm.SetText(messageLabel, TrialForm.FormatText(StringDecoder.jt("VABoAGUAIABlAHYAYQBsAHUAYQB0AGkAbwBuACAAdwBpAGwAbAAgAGUAeABwAGkAcgBlACAAaQBuACAAewAwAH0AIABkAGEAeQBzAC4A"), 15 - elapsed.Days));
                return;
            }
            TrialForm.SetText(messageLabel, TrialForm.FormatText(StringDecoder.jt("VABoAGUAIABlAHYAYQBsAHUAYQB0AGkAbwBuACAAdwBpAGwAbAAgAGUAeABwAGkAcgBlACAAaQBuACAAewAwAH0AIABkAGEAeQAuAA=="), 15 - elapsed.Days));
        }

        #endregion

        /// <summary>
        /// Returns null unless OnActivateClick stored a license.
        /// </summary>
        internal LicenseValidator GetActivatedLicense()
        {
            return (LicenseValidator)activatedLicense;
        }

        /// <summary>
        /// Casts to Container, so any other IContainer type assigned to components would throw
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeComponents(object container)
        {
            ((Container)container).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type ResolveType(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginInitialize(object component)
        {
            ((ISupportInitialize)component).BeginInit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SuspendControlLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLocation(object control, Point value)
        {
            ((Control)control).Location = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetName(object control, object value)
        {
            ((Control)control).Name = (string)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSize(object control, Size value)
        {
            ((Control)control).Size = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTabIndex(object control, int value)
        {
            ((Control)control).TabIndex = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetLabelTabStop(object label, bool value)
        {
            ((Label)label).TabStop = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetText(object control, object value)
        {
            ((Control)control).Text = (string)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddLinkClickedHandler(object linkLabel, object handler)
        {
            ((LinkLabel)linkLabel).LinkClicked += (LinkLabelLinkClickedEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetUseVisualStyleBackColor(object button, bool value)
        {
            ((ButtonBase)button).UseVisualStyleBackColor = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddClickHandler(object control, object handler)
        {
            ((Control)control).Click += (EventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetButtonDialogResult(object button, DialogResult value)
        {
            ((Button)button).DialogResult = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoSize(object control, bool value)
        {
            ((Control)control).AutoSize = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFont(object control, object value)
        {
            ((Control)control).Font = (Font)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTextAlign(object label, ContentAlignment value)
        {
            ((Label)label).TextAlign = value;
        }

        /// <summary>
        /// ResourceManager.GetObject returns null for an unknown name, which SetImage and SetIcon
        /// then assign as no image or icon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceObject(object resourceManager, object name)
        {
            return ((ResourceManager)resourceManager).GetObject((string)name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetImage(object pictureBox, object value)
        {
            ((PictureBox)pictureBox).Image = (Image)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSizeMode(object pictureBox, PictureBoxSizeMode value)
        {
            ((PictureBox)pictureBox).SizeMode = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPictureTabIndex(object pictureBox, int value)
        {
            ((PictureBox)pictureBox).TabIndex = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetPictureTabStop(object pictureBox, bool value)
        {
            ((PictureBox)pictureBox).TabStop = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleBaseSize(object form, Size value)
        {
            ((Form)form).AutoScaleBaseSize = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object form, Size value)
        {
            ((Form)form).ClientSize = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetControls(object control)
        {
            return ((Control)control).Controls;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddControl(object controls, object control)
        {
            ((Control.ControlCollection)controls).Add((Control)control);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormBorderStyle(object form, FormBorderStyle value)
        {
            ((Form)form).FormBorderStyle = value;
        }

        /// <summary>
        /// A resource of another type than Icon makes this cast throw InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIcon(object form, object value)
        {
            ((Form)form).Icon = (Icon)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMaximizeBox(object form, bool value)
        {
            ((Form)form).MaximizeBox = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMinimizeBox(object form, bool value)
        {
            ((Form)form).MinimizeBox = value;
        }

        /// <summary>
        /// Same effect as SetName, used only for the form itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormName(object control, object value)
        {
            ((Control)control).Name = (string)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object form, FormStartPosition value)
        {
            ((Form)form).StartPosition = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EndInitialize(object component)
        {
            ((ISupportInitialize)component).EndInit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PerformControlLayout(object control)
        {
            ((Control)control).PerformLayout();
        }

        /// <summary>
        /// The returned Process, which can be null, is ignored by both link handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StartProcess(object fileName)
        {
            return System.Diagnostics.Process.Start((string)fileName);
        }

        /// <summary>
        /// Blocks until the activation form closes; the DialogResult it returns is not used by
        /// OnActivateClick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowActivationDialog(object form)
        {
            return ((Form)form).ShowDialog();
        }

        /// <summary>
        /// OnActivateClick calls this twice, once to test for null and once to store the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetActiveLicense(object form)
        {
            return ((ActivationForm)form).ActiveLicense();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormDialogResult(object form, DialogResult value)
        {
            ((Form)form).DialogResult = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseForm(object form)
        {
            ((Form)form).Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUserName(object validator)
        {
            return ((LicenseValidator)validator).GetUserName();
        }

        /// <summary>
        /// Formats one argument, so only the {0} placeholder is filled; the day count arrives boxed
        /// as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatText(object format, object argument)
        {
            return string.Format((string)format, argument);
        }

        /// <summary>
        /// UpdateTrialNotice goes past the welcome text only when HasLicenseFields returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsTrialLicense(object validator)
        {
            return ((LicenseValidator)validator).HasLicenseFields();
        }

        /// <summary>
        /// UpdateTrialNotice takes its expired branch when this returns true; the value comes from
        /// IsLicenseActive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsExpiredLicense(object validator)
        {
            return ((LicenseValidator)validator).IsLicenseActive();
        }

        /// <summary>
        /// Uses local time; DateTime subtraction ignores Kind, so a start date kept in UTC shifts
        /// the elapsed time by the local offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetStartDate(object validator)
        {
            return ((LicenseValidator)validator).GetStartDate();
        }

        /// <summary>
        /// Arguments are end then start; swapping them negates the result and the day count shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan GetElapsed(DateTime end, DateTime start)
        {
            return end - start;
        }

        /// <summary>
        /// The arguments must be an object array or the cast throws; an empty array leaves no
        /// placeholders to fill.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatMessage(object format, object arguments)
        {
            return string.Format((string)format, (object[])arguments);
        }

        /// <summary>
        /// Used only to hide the evaluation label when the trial has expired.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetVisible(object control, bool value)
        {
            ((Control)control).Visible = value;
        }
    }
}
