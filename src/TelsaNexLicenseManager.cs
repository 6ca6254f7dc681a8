/*
 * Decides whether a licensed component may be used and hands back a License object for it.
 * GetLicense stores the caller's registry path in shared static state and then picks a path by
 * usage mode. At runtime it checks a key saved in the LicenseContext, and at design time it reads
 * or creates per-user registry values, converts any stored trial data, and copies the accepted key
 * into the context. XSAD lets a user activate through a TrialForm and then persists the result.
 * Most members are thin wrappers that cast object arguments back to their real types.
 */
using App.Licensing;
using Licensing;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TrialNotice;

/// <summary>
/// 定义用于验证许可证的类。
/// </summary>
public sealed class TelsaNexLicenseManager
{
    /// <summary>
    /// Subkey path under HKEY_CURRENT_USER. It is overwritten by every GetLicense call and read by
    /// OpenLicenseRegistryKey, so registry work only targets the right key after GetLicense has
    /// run.
    /// </summary>
    private static string registryKeyPath;
    /// <summary>
    /// Name of the registry value holding trial data, which ConvertTrialData consumes and then
    /// deletes.
    /// </summary>
    private static readonly string trialValueName = StringDecoder.jt("");
    /// <summary>
    /// Name of the registry value holding the evaluation key or the marker string written when the
    /// subkey is first created.
    /// </summary>
    private static readonly string evaluationValueName = StringDecoder.jt("RQB2AGEAbAA=");
    /// <summary>
    /// Name of the registry value holding a full license key; ValidateRegistryLicense prefers it
    /// over the evaluation value.
    /// </summary>
    private static readonly string licenseValueName = StringDecoder.jt("");

    /// <summary>
    /// Accepted values for segment two of stored trial data; ConvertTrialData upgrades the data to
    /// a full license only when that segment matches one entry exactly (Array.IndexOf uses ordinal
    /// string equality).
    /// </summary>
    private static readonly string[] registeredOwners =
    {
        StringDecoder.jt("QQBYAFMAWQBTACAAVABFAEMASABOAE8ATABPAEcASQBFAFMA"),
        StringDecoder.jt("RABJAEUAVABNAEEAUgAgAFYATwBHAEUATAA="),
        StringDecoder.jt("QwBIAFIASQBTACAAUwBQAEUAVABUAE0AQQBOAE4A"),
        StringDecoder.jt("VgBJAEMARQBOAFQARQAgAFIAQQBNAE8ATgAgAFIATwBDAEEAIABDAEEATgBUAEkATgA="),
        StringDecoder.jt("QwBIAFIASQBTACAAUABBAEMARQA="),
        StringDecoder.jt("RABBAE4ASQBFAEwAIABPACcAUwBVAEwATABJAFYAQQBOAA=="),
        StringDecoder.jt("QQAgAFYARQBSAEsAVQBJAEwA"),
    };

    /// <summary>
    /// Returns null when context is null. Otherwise runtime mode uses the key saved in the context,
    /// and any other mode uses the registry. The two paths report failure differently: the runtime
    /// path returns a NullLicense, while the registry path returns null. The key argument must be
    /// set first because later registry helpers read it from static state.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions, string key)
    {
        License license = null;

        registryKeyPath = key;
        if (context != null)
        {
            if (GetUsageMode(context) == LicenseUsageMode.Runtime)
                license = (License)CreateLicense(context, type, instance, allowExceptions);
            else
                license = (License)RequestRegistryLicense(context, type, instance, allowExceptions);
        }

        return license;
    }

    /// <summary>
    /// Shows a TrialForm modally for a LicenseValidator, and if the user confirms with OK and the
    /// form yields a license, writes that license to the registry and the current context. Any
    /// other license object is ignored. The form is disposed even if showing or saving throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void XSAD(IComponent component, object license)
    {
        LicenseValidator validator = license as LicenseValidator;
        if (validator != null)
        {
            TrialForm form = new TrialForm(validator);
            try
            {
                // GetActivatedLicense is called twice, once to test for null and once to take the
                // value, so both calls are expected to return the same object.
                if (ShowFormDialog(form) == System.Windows.Forms.DialogResult.OK
                    && GetActivatedLicense(form) != null)
                {
                    validator = (LicenseValidator)GetActivatedLicense(form);
                    StoreComponentLicense(component, validator);
                }
            }
            finally
            {
                if (form != null)
                    DisposeObject(form);
            }
        }
    }

    /// <summary>
    /// Returns false for null or for any object that is not a LicenseValidator; otherwise it
    /// reports IsTrialLicense.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsTrialComponent(object comoponent)
    {
        LicenseValidator validator = comoponent as LicenseValidator;
        return validator != null && IsTrialLicense(validator);
    }

    /// <summary>
    /// Same type guard as IsTrialComponent; for a LicenseValidator it returns IsExpiredLicense.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsExpiredComponent(object comoponent)
    {
        LicenseValidator validator = comoponent as LicenseValidator;
        return validator != null && IsExpiredLicense(validator);
    }

    /// <summary>
    /// Runtime check against the key the LicenseContext has saved for the type, passing no resource
    /// assembly. A missing key, a key that fails IsValidLicense, or a true IsExpiredLicense each
    /// shows a message naming the type and returns a NullLicense. The checks run in that order, so
    /// the first failure decides which message appears.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static License ValidateSavedLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
        string key = (string)ReadSavedKey(context, type, null);
        if (key == null)
        {
            ShowMessage(FormatMessage(StringDecoder.jt("VABoAGUAIABsAGkAYwBlAG4AcwBlACAAZgBvAHIAIAB7ADAAfQAgAHcAYQBzACAAbgBvAHQAIABmAG8AdQBuAGQALAAgAFAAbABlAGEAcwBlACAAdgBpAHMAaQB0ACAAdABoAGUAIABjAG8AbQBwAG8AbgBlAG4AdAAgAHYAZQBuAGQAbwByACAAdABvACAAcAB1AHIAYwBoAGEAcwBlACAAYQAgAGwAaQBjAGUAbgBzAGUALgA="), GetMemberName(type)));
            return new NullLicense();
        }

        LicenseValidator validator = new LicenseValidator(key);
        if (!IsValidLicense(validator))
        {
            ShowMessage(FormatMessage(StringDecoder.jt("VABoAGUAIABsAGkAYwBlAG4AcwBlACAAZgBvAHIAIAB7ADAAfQAgAGkAcwAgAGkAbgB2AGEAbABpAGQALAAgAFAAbABlAGEAcwBlACAAdgBpAHMAaQB0ACAAdABoAGUAIABjAG8AbQBwAG8AbgBlAG4AdAAgAHYAZQBuAGQAbwByACAAdABvACAAcAB1AHIAYwBoAGEAcwBlACAAYQAgAGwAaQBjAGUAbgBzAGUALgA="), GetMemberName(type)));
            return new NullLicense();
        }

        if (IsExpiredLicense(validator))
        {
            ShowMessage(FormatMessage(StringDecoder.jt("VABoAGUAIABlAHYAYQBsAHUAYQB0AGkAbwBuACAAbABpAGMAZQBuAHMAZQAgAGYAbwByACAAewAwAH0AIABoAGEAcwAgAG4AbwB3ACAAZQB4AHAAaQByAGUAZAAsACAAUABsAGUAYQBzAGUAIAB2AGkAcwBpAHQAIAB0AGgAZQAgAGMAbwBtAHAAbwBuAGUAbgB0ACAAdgBlAG4AZABvAHIAIAB0AG8AIABwAHUAcgBjAGgAYQBzAGUAIABhACAAbABpAGMAZQBuAHMAZQAuAA=="), GetMemberName(type)));
            return new NullLicense();
        }

        // A trial result only adds an informational message box; the validator is still returned
        // as a usable license.
        if (IsTrialLicense(validator))
            ShowMessageWithCaption(FormatMessage(StringDecoder.jt("VABoAGkAcwAgAGEAcABwAGwAaQBjAGEAdABpAG8AbgAgAGkAcwAgAHUAcwBpAG4AZwAgAGEAbgAgAHUAbgByAGUAZwBpAHMAdABlAHIAZQBkACAAdAByAGkAYQBsACAAdgBlAHIAcwBpAG8AbgAgAG8AZgAgAHsAMAB9AA=="), GetMemberName(type)), StringDecoder.jt(""));

        return validator;
    }

    /// <summary>
    /// Design-time check built on the registry. It converts stored trial data first, then takes the
    /// full license value if present, else the evaluation value. On success the key is copied into
    /// the LicenseContext with SetSavedLicenseKey, presumably so the runtime path can find it
    /// later. Failure shows a message and returns null, and the registry key is disposed on every
    /// path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static License ValidateRegistryLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
        RegistryKey registry = (RegistryKey)GetLicenseRegistryKey();
        try
        {
            if (registry == null)
            {
                ShowMessage(FormatMessage(StringDecoder.jt("VABoAGUAIABsAGkAYwBlAG4AcwBlACAAZgBvAHIAIAB7ADAAfQAgAGkAcwAgAG4AbwB0ACAAaQBuAHMAdABhAGwAbABlAGQALAAgAFAAbABlAGEAcwBlACAAdgBpAHMAaQB0ACAAdABoAGUAIABjAG8AbQBwAG8AbgBlAG4AdAAgAHYAZQBuAGQAbwByACAAdABvACAAcAB1AHIAYwBoAGEAcwBlACAAYQAgAGwAaQBjAGUAbgBzAGUALgA="), GetMemberName(type)));
                return null;
            }

            if (GetRegistryValue(registry, trialValueName) != null)
                LoadStoredLicense(registry);

            LicenseValidator validator = null;
            if (GetRegistryValue(registry, licenseValueName) != null)
            {
                validator = new LicenseValidator((string)GetRegistryValue(registry, licenseValueName));
            }
            else if (GetRegistryValue(registry, evaluationValueName) != null)
            {
                string value = (string)GetRegistryValue(registry, evaluationValueName);
                if (AreStringsEqual(value, StringDecoder.jt("SQBOAFMAVABBAEwATAA=")))
                {
                    validator = new LicenseValidator(type);
                    SetRegistryValue(registry, evaluationValueName, GetLicenseKey(validator));
                }
                validator = new LicenseValidator((string)GetRegistryValue(registry, evaluationValueName));
            }

            // The validator is null only when neither registry value exists.
            if (validator == null || !IsValidLicense(validator))
            {
                ShowMessage(FormatMessage(StringDecoder.jt("VABoAGUAIABsAGkAYwBlAG4AcwBlACAAZgBvAHIAIAB7ADAAfQAgAGkAcwAgAGkAbgB2AGEAbABpAGQALAAgAFAAbABlAGEAcwBlACAAdgBpAHMAaQB0ACAAdABoAGUAIABjAG8AbQBwAG8AbgBlAG4AdAAgAHYAZQBuAGQAbwByACAAdABvACAAcAB1AHIAYwBoAGEAcwBlACAAYQAgAGwAaQBjAGUAbgBzAGUALgA="), GetMemberName(type)));
                return null;
            }

            StoreSavedLicenseKey(context, type, GetLicenseKey(validator));
            return validator;
        }
        finally
        {
            if (registry != null)
                DisposeObject(registry);
        }
    }

    /// <summary>
    /// Turns stored trial data into a full license entry when its checksum matches and segment two
    /// is among registeredOwners. Segments one, two and three feed the LicenseValidator constructor
    /// in that order. The trial value is deleted afterwards whether or not conversion happened, and
    /// deleting passes false so a missing value does not throw. Flush then forces the change to
    /// disk.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ConvertTrialData(RegistryKey registry)
    {
        string data = GetRegistryValue(registry, trialValueName) as string;
        TrialLicense trial = new TrialLicense(data);
        try
        {
            if (HasLicenseData(trial))
            {
                object value = GetKeyValue(trial);
                string owner = (string)value;
                if (value != null && Array.IndexOf(registeredOwners, owner) >= 0)
                {
                    LicenseValidator validator = new LicenseValidator((string)GetProductName(trial), (string)GetKeyValue(trial), (string)GetProductVersion(trial));
                    try
                    {
                        SetRegistryValue(registry, licenseValueName, GetLicenseKey(validator));
                    }
                    finally
                    {
                        if (validator != null)
                            DisposeObject(validator);
                    }
                }
            }
        }
        finally
        {
            if (trial != null)
                DisposeObject(trial);
        }
        DeleteRegistryValue(registry, trialValueName, false);
        FlushRegistryKey(registry);
    }

    /// <summary>
    /// Persists an activated license: it removes the evaluation value, writes the full license key,
    /// flushes, and records the key in LicenseManager.CurrentContext for the component's type. If
    /// the registry key cannot be obtained, nothing is stored.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SaveLicense(IComponent component, LicenseValidator license)
    {
        RegistryKey registry = (RegistryKey)GetLicenseRegistryKey();
        try
        {
            if (registry != null)
            {
                DeleteRegistryValue(registry, evaluationValueName, false);
                SetRegistryValue(registry, licenseValueName, GetLicenseKey(license));
                FlushRegistryKey(registry);
                StoreSavedLicenseKey(GetCurrentLicenseContext(), component.GetType(), GetLicenseKey(license));
            }
        }
        finally
        {
            if (registry != null)
                DisposeObject(registry);
        }
    }

    /// <summary>
    /// Opens the subkey writable and, when it does not exist, creates it and seeds the evaluation
    /// value with the marker string that ValidateRegistryLicense later replaces with a generated
    /// key. The caller owns and must dispose the returned key.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static RegistryKey OpenLicenseRegistryKey()
    {
        RegistryKey registry = (RegistryKey)OpenRegistrySubKey(Registry.CurrentUser, registryKeyPath, true);
        if (registry == null)
        {
            registry = (RegistryKey)CreateRegistrySubKey(Registry.CurrentUser, registryKeyPath);
            SetRegistryValue(registry, evaluationValueName, StringDecoder.jt("SQBOAFMAVABBAEwATAA="));
        }
        return registry;
    }

    /// <summary>
    /// Runtime for a running application; the other LicenseUsageMode value is Designtime.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static LicenseUsageMode GetUsageMode(object context)
    {
        return ((LicenseContext)context).UsageMode;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateLicense(object context, Type type, object instance, bool allowExceptions)
    {
        return ValidateSavedLicense((LicenseContext)context, type, instance, allowExceptions);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object RequestRegistryLicense(object context, Type type, object instance, bool allowExceptions)
    {
        return ValidateRegistryLicense((LicenseContext)context, type, instance, allowExceptions);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static DialogResult ShowFormDialog(object form)
    {
        return ((Form)form).ShowDialog();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetActivatedLicense(object form)
    {
        return ((TrialForm)form).GetActivatedLicense();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void StoreComponentLicense(object component, object license)
    {
        SaveLicense((IComponent)component, (LicenseValidator)license);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void DisposeObject(object value)
    {
        ((IDisposable)value).Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool IsTrialLicense(object license)
    {
        return ((LicenseValidator)license).HasLicenseFields();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool IsExpiredLicense(object license)
    {
        return ((LicenseValidator)license).IsLicenseActive();
    }

    /// <summary>
    /// Passing null as the assembly leaves it to the context to decide where to look for the saved
    /// key.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object ReadSavedKey(object context, Type type, object resourceAssembly)
    {
        return ((LicenseContext)context).GetSavedLicenseKey(type, (Assembly)resourceAssembly);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool IsValidLicense(object license)
    {
        return ((LicenseValidator)license).IsKeyValid();
    }

    /// <summary>
    /// Supplies the type's simple name, without namespace, that the messages insert at their {0}
    /// placeholder.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetMemberName(object member)
    {
        return ((MemberInfo)member).Name;
    }

    /// <summary>
    /// string.Format throws FormatException if the format string's placeholders need more than the
    /// one argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object FormatMessage(object format, object argument)
    {
        return string.Format((string)format, argument);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static DialogResult ShowMessageWithCaption(object text, object caption)
    {
        return MessageBox.Show((string)text, (string)caption);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static DialogResult ShowMessage(object text)
    {
        return MessageBox.Show((string)text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetLicenseRegistryKey()
    {
        return OpenLicenseRegistryKey();
    }

    /// <summary>
    /// RegistryKey.GetValue returns null for a missing value, which the callers use as their
    /// "absent" test.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetRegistryValue(object registry, object name)
    {
        return ((RegistryKey)registry).GetValue((string)name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void LoadStoredLicense(object registry)
    {
        ConvertTrialData((RegistryKey)registry);
    }

    /// <summary>
    /// Uses string equality, which is ordinal and case-sensitive, and two nulls compare equal.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool AreStringsEqual(object left, object right)
    {
        return (string)left == (string)right;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetLicenseKey(object license)
    {
        return ((License)license).LicenseKey;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetRegistryValue(object registry, object name, object value)
    {
        ((RegistryKey)registry).SetValue((string)name, value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void StoreSavedLicenseKey(object context, Type type, object key)
    {
        ((LicenseContext)context).SetSavedLicenseKey(type, (string)key);
    }

    /// <summary>
    /// Whether stored trial data is trusted depends only on TrialLicense.ChecksumMatches.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool HasLicenseData(object trial)
    {
        return ((TrialLicense)trial).ChecksumMatches();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetKeyValue(object trial)
    {
        return ((TrialLicense)trial).GetSegmentTwo();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetProductName(object trial)
    {
        return ((TrialLicense)trial).GetSegmentOne();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetProductVersion(object trial)
    {
        return ((TrialLicense)trial).GetSegmentThree();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void DeleteRegistryValue(object registry, object name, bool throwOnMissingValue)
    {
        ((RegistryKey)registry).DeleteValue((string)name, throwOnMissingValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void FlushRegistryKey(object registry)
    {
        ((RegistryKey)registry).Flush();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object GetCurrentLicenseContext()
    {
        return LicenseManager.CurrentContext;
    }

    /// <summary>
    /// OpenSubKey returns null when the subkey is absent, which triggers creation in
    /// OpenLicenseRegistryKey.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object OpenRegistrySubKey(object registry, object name, bool writable)
    {
        return ((RegistryKey)registry).OpenSubKey((string)name, writable);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static object CreateRegistrySubKey(object registry, object name)
    {
        return ((RegistryKey)registry).CreateSubKey((string)name);
    }

    /// <summary>
    /// Placeholder license returned by ValidateSavedLicense on failure. It has no key and holds
    /// nothing to release, so a caller gets a non-null License without a usable key.
    /// </summary>
    private class NullLicense : License
    {
        public override string LicenseKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Dispose()
        {
        }
    }
}
