/*
 * Exercises TelsaNexLicenseManager.GetLicense, its trial notice and the activation dialog against
 * a registry key under HKEY_CURRENT_USER that belongs to one test and is deleted by Dispose.
 * KeyContext, a LicenseContext backed by a dictionary, supplies the saved keys for either usage
 * mode. Drive answers the modal UI: a timer collects message-box texts and presses buttons through
 * private fields. Evaluation keys are made by calling LicenseValidator's private Encrypt, so a
 * test can pick any start date or spoil the signature.
 */
using App.Licensing;
using Licensing;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using TrialNotice;
using Xunit;

public sealed class TelsaNexLicenseManagerTests : IDisposable
{
    // The hidden texts, as the stand-in decoder hands them back.
    const string EvaluationValue = "RQB2AGEAbAA=";
    const string NotFound = "VABoAGUAIABsAGkAYwBlAG4AcwBlACAAZgBvAHIAIAB7ADAAfQAgAHcAYQBzACAAbgBvAHQAIABmAG8AdQBuAGQALAAgAFAAbABlAGEAcwBlACAAdgBpAHMAaQB0ACAAdABoAGUAIABjAG8AbQBwAG8AbgBlAG4AdAAgAHYAZQBuAGQAbwByACAAdABvACAAcAB1AHIAYwBoAGEAcwBlACAAYQAgAGwAaQBjAGUAbgBzAGUALgA=";
    const string Invalid = "VABoAGUAIABsAGkAYwBlAG4AcwBlACAAZgBvAHIAIAB7ADAAfQAgAGkAcwAgAGkAbgB2AGEAbABpAGQALAAgAFAAbABlAGEAcwBlACAAdgBpAHMAaQB0ACAAdABoAGUAIABjAG8AbQBwAG8AbgBlAG4AdAAgAHYAZQBuAGQAbwByACAAdABvACAAcAB1AHIAYwBoAGEAcwBlACAAYQAgAGwAaQBjAGUAbgBzAGUALgA=";
    const string Expired = "VABoAGUAIABlAHYAYQBsAHUAYQB0AGkAbwBuACAAbABpAGMAZQBuAHMAZQAgAGYAbwByACAAewAwAH0AIABoAGEAcwAgAG4AbwB3ACAAZQB4AHAAaQByAGUAZAAsACAAUABsAGUAYQBzAGUAIAB2AGkAcwBpAHQAIAB0AGgAZQAgAGMAbwBtAHAAbwBuAGUAbgB0ACAAdgBlAG4AZABvAHIAIAB0AG8AIABwAHUAcgBjAGgAYQBzAGUAIABhACAAbABpAGMAZQBuAHMAZQAuAA==";
    const string UnregisteredTrial = "VABoAGkAcwAgAGEAcABwAGwAaQBjAGEAdABpAG8AbgAgAGkAcwAgAHUAcwBpAG4AZwAgAGEAbgAgAHUAbgByAGUAZwBpAHMAdABlAHIAZQBkACAAdAByAGkAYQBsACAAdgBlAHIAcwBpAG8AbgAgAG8AZgAgAHsAMAB9AA==";
    const string DaysLeft = "VABoAGUAIABlAHYAYQBsAHUAYQB0AGkAbwBuACAAdwBpAGwAbAAgAGUAeABwAGkAcgBlACAAaQBuACAAewAwAH0AIABkAGEAeQBzAC4A";
    const string LastDay = "VABoAGUAIABlAHYAYQBsAHUAYQB0AGkAbwBuACAAdwBpAGwAbAAgAGUAeABwAGkAcgBlACAAaQBuACAAewAwAH0AIABkAGEAeQAuAA==";
    const string TrialExpired = "VABoAGUAIABwAHIAbwBkAHUAYwB0ACAAdAByAGkAYQBsACAAcABlAHIAaQBvAGQAIABoAGEAcwAgAG4AbwB3ACAAZQB4AHAAaQByAGUAZAAuAA==";
    const string Refused = "The licence key is invalid.";

    /// <summary>
    /// A new GUID for each instance keeps one test's registry state from reaching another, since
    /// xUnit builds a fresh instance for every test.
    /// </summary>
    readonly string path = @"Software\TelsaNexLicenseManagerTests\" + Guid.NewGuid().ToString("N");

    public void Dispose()
    {
        // With false, Dispose does not throw when a test never created the key.
        Registry.CurrentUser.DeleteSubKeyTree(path, false);
    }

    // Keeps the keys saved in it, as the forms designer (design time) or a built application (run time) does.
    sealed class KeyContext : LicenseContext
    {
        readonly LicenseUsageMode mode;
        internal readonly Dictionary<Type, string> Keys = new Dictionary<Type, string>();
        internal KeyContext(LicenseUsageMode mode) { this.mode = mode; }
        public override LicenseUsageMode UsageMode => mode;
        /// <summary>
        /// A type with nothing saved yields null, which is the no-key case the runtime test
        /// expects.
        /// </summary>
        public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly) => Keys.TryGetValue(type, out string key) ? key : null;
        public override void SetSavedLicenseKey(Type type, string key) => Keys[type] = key;
    }

    // Calls `call` with a Forms timer running: each tick closes an open message box and keeps its text,
    // or posts the top form to the next step, or closes it when no step is left.
    static List<string> Drive(Action call, params Action<Form>[] steps)
    {
        var messages = new List<string>();
        int next = 0;
        // The timer starts before call because call blocks in a modal loop, and the ticks run on
        // that loop every 100 ms.
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count == 0) return;
                Form top = Application.OpenForms[Application.OpenForms.Count - 1];
                // Field returns null when the form has no msgbox_text field, so ordinary forms
                // fall through to the steps.
                object text = Field<object>(top, "msgbox_text");
                // A message box is closed once its text is kept. Otherwise the next step is posted
                // with BeginInvoke, so it runs on the form's thread after this tick returns, and
                // when the steps run out the form is simply closed.
                if (text != null) { messages.Add((string)text); top.Close(); }
                else if (next < steps.Length) top.BeginInvoke(steps[next++], top);
                else top.Close();
            };
            timer.Start();
            call();
        }
        return messages;
    }

    static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(owner);

    static void Click(Form form, string button) => Field<Button>(form, button).PerformClick();

    License Get(KeyContext context, List<string> messages = null)
    {
        License license = null;
        // Runs GetLicense for Component against this test's registry path, with Drive answering
        // any dialogs.
        List<string> shown = Drive(() => license = TelsaNexLicenseManager.GetLicense(context, typeof(Component), null, false, path));
        // When the caller passes no list, any message box fails the test, so a test that expects
        // messages must pass one.
        if (messages != null) messages.AddRange(shown);
        else Assert.Empty(shown);
        return license;
    }

    /// <summary>
    /// This throws if the key was never created, because OpenSubKey then returns null.
    /// </summary>
    object Value(string name) => Registry.CurrentUser.OpenSubKey(path).GetValue(name);

    // An evaluation key started `days` from now, made as LicenseValidator makes one; a user name other
    // than the signed one damages its signature.
    static string EvaluationKey(int days, string userName = "Component")
    {
        var signed = new LicenseValidator(typeof(Component));
        // The fields are joined with '|' as type, user, product, start ticks and signature. Type,
        // product and signature come from a validator built for Component, so only the user name
        // and the start date vary.
        string text = string.Join("|", signed.GetLicenseType(), userName, signed.GetProductName(), DateTime.Now.AddDays(days).Ticks, signed.GetSignature());
        // Encrypt is private, so it is invoked by reflection, with the product name as its second
        // argument.
        return (string)typeof(LicenseValidator).GetMethod("Encrypt", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(signed, new object[] { text, signed.GetProductName() });
    }

    [Fact]
    public void DesignTimeFirstUseStartsAnEvaluation()
    {
        var context = new KeyContext(LicenseUsageMode.Designtime);
        License license = Get(context);

        Assert.True(TelsaNexLicenseManager.IsTrialComponent(license));
        Assert.False(TelsaNexLicenseManager.IsExpiredComponent(license));
        // The same key must appear in the context and in the registry, so later sessions can read
        // it back.
        Assert.Equal(license.LicenseKey, context.Keys[typeof(Component)]);
        Assert.Equal(license.LicenseKey, Value(EvaluationValue));
    }

    [Fact]
    public void DesignTimeLaterUseReadsTheStoredEvaluation()
    {
        string key = Get(new KeyContext(LicenseUsageMode.Designtime)).LicenseKey;
        Assert.Equal(key, Get(new KeyContext(LicenseUsageMode.Designtime)).LicenseKey);

        // Overwriting the stored value with a non-key makes the next design-time call return null
        // after showing Invalid.
        Registry.CurrentUser.OpenSubKey(path, true).SetValue(EvaluationValue, "damaged");
        var messages = new List<string>();
        Assert.Null(Get(new KeyContext(LicenseUsageMode.Designtime), messages));
        Assert.Equal(new[] { Invalid }, messages);
    }

    [Fact]
    public void RunTimeReadsTheKeySavedInItsContext()
    {
        var messages = new List<string>();
        // An empty runtime context still returns a licence, not null, but its key is null.
        Assert.Null(Get(new KeyContext(LicenseUsageMode.Runtime), messages).LicenseKey);

        var context = new KeyContext(LicenseUsageMode.Runtime);
        context.Keys[typeof(Component)] = EvaluationKey(0);
        License license = Get(context, messages);
        Assert.Equal(context.Keys[typeof(Component)], license.LicenseKey);
        // NotFound comes from the first call, which has no saved key; UnregisteredTrial comes from
        // the valid evaluation key.
        Assert.Equal(new[] { NotFound, UnregisteredTrial }, messages);
    }

    /// <summary>
    /// -16 days lies past the fifteen-day evaluation, and +1 starts tomorrow; both must give
    /// Expired.
    /// </summary>
    [Theory]
    [InlineData(-16)]
    [InlineData(1)]
    public void RunTimeRefusesAnEvaluationPastFifteenDaysOrStartedAfterNow(int days)
    {
        var context = new KeyContext(LicenseUsageMode.Runtime);
        context.Keys[typeof(Component)] = EvaluationKey(days);
        var messages = new List<string>();
        Assert.Null(Get(context, messages).LicenseKey);
        Assert.Equal(new[] { Expired }, messages);
    }

    [Fact]
    public void RunTimeRefusesAKeyThatFailsToDecryptOrWhoseSignatureFails()
    {
        // "damaged" cannot be decrypted, and the "Other" user name spoils the signature.
        foreach (string key in new[] { "damaged", EvaluationKey(0, "Other") })
        {
            var context = new KeyContext(LicenseUsageMode.Runtime);
            context.Keys[typeof(Component)] = key;
            var messages = new List<string>();
            Assert.Null(Get(context, messages).LicenseKey);
            Assert.Equal(new[] { Invalid }, messages);
        }
    }

    [Fact]
    public void TrialNoticeShowsTheDaysLeftAndOkSavesNothing()
    {
        License license = Get(new KeyContext(LicenseUsageMode.Designtime));
        string message = null;
        Assert.Empty(Drive(() => TelsaNexLicenseManager.XSAD(new Component(), license), form =>
        {
            message = Field<Label>(form, "messageLabel").Text;
            Click(form, "evaluateButton");
        }));
        Assert.Equal(DaysLeft, message);
        Assert.Equal(license.LicenseKey, Value(EvaluationValue));
        // The default value stays unset, so continuing the evaluation writes nothing beyond the
        // stored key.
        Assert.Null(Value(""));

        bool shown = false;
        // Given an object that is not a licence, XSAD shows no form, so the step never runs.
        Drive(() => TelsaNexLicenseManager.XSAD(new Component(), new object()), form => shown = true);
        Assert.False(shown);
    }

    [Fact]
    public void TrialNoticeTellsTheLastDayAndTheEnd()
    {
        // At -14 days the notice names the last day; at -16 it says the trial has ended.
        foreach (var (days, text) in new[] { (-14, LastDay), (-16, TrialExpired) })
        {
            using (var form = new TrialForm(new LicenseValidator(EvaluationKey(days))))
                Assert.Equal(text, Field<Label>(form, "messageLabel").Text);
        }
    }

    [Fact]
    public void ActivationRefusesInvalidAndEvaluationKeysAndCancelSavesNothing()
    {
        License license = Get(new KeyContext(LicenseUsageMode.Designtime));
        Action<Form> enter(string key) => form =>
        {
            Field<TextBox>(form, "keyTextBox").Text = key;
            Click(form, "okButton");
        };
        // The steps open activation, enter a non-key, enter the evaluation key itself, cancel, and
        // then close the notice with Evaluate.
        List<string> messages = Drive(() => TelsaNexLicenseManager.XSAD(new Component(), license),
            form => Click(form, "activateButton"),
            enter("not a key"),
            enter(license.LicenseKey),
            form => Click(form, "cancelButton"),
            form => Click(form, "evaluateButton"));

        // Both keys get the same refusal, and after Cancel the registry still holds only the
        // evaluation key.
        Assert.Equal(new[] { Refused, Refused }, messages);
        Assert.Equal(license.LicenseKey, Value(EvaluationValue));
        Assert.Null(Value(""));
    }

    [Fact]
    public void EarlierTrialDataOfAnOwnerNotRegisteredIsRemoved()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
        {
            key.SetValue(EvaluationValue, "SQBOAFMAVABBAEwATAA=");
            // The default value holds earlier pipe-separated trial data whose owner field does not
            // match, so GetLicense must delete it and still start an evaluation.
            key.SetValue("", "1|NOT AN OWNER|2|197508209259731|" + DateTime.Now.Ticks);
        }
        License license = Get(new KeyContext(LicenseUsageMode.Designtime));

        Assert.Null(Value(""));
        Assert.True(TelsaNexLicenseManager.IsTrialComponent(license));
    }

    [Fact]
    public void EarlierTrialDataMatchesOnlyItsOwnChecksum()
    {
        // An empty text gives 0x100000000000. A match needs the exact checksum in the fourth field
        // and also a fifth field, so changing the last digit or dropping the fifth field fails.
        Assert.Equal(0x100000000000L, new TrialLicense("").ComputeChecksum(""));
        Assert.True(new TrialLicense("A|B|C|17874568881252|0").ChecksumMatches());
        Assert.False(new TrialLicense("A|B|C|17874568881253|0").ChecksumMatches());
        Assert.False(new TrialLicense("A|B|C|17874568881252").ChecksumMatches());
    }

    [Fact]
    public void TrialAndExpiredAnswerForAnyObject()
    {
        // An object that is not a licence is neither trial nor expired, while an evaluation
        // started 16 days ago counts as both.
        Assert.False(TelsaNexLicenseManager.IsTrialComponent(new object()));
        Assert.False(TelsaNexLicenseManager.IsExpiredComponent(new object()));
        var expired = new LicenseValidator(EvaluationKey(-16));
        Assert.True(TelsaNexLicenseManager.IsTrialComponent(expired));
        Assert.True(TelsaNexLicenseManager.IsExpiredComponent(expired));
    }
}
