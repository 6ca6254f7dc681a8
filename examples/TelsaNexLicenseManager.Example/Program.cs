using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

// A component licensed as a Windows Forms component is: its constructor asks LicenseManager, whose
// provider hands the request to the library.
[LicenseProvider(typeof(ExampleLicenseProvider))]
public sealed class ExampleComponent : Component
{
    internal readonly License License;

    public ExampleComponent()
    {
        License = LicenseManager.Validate(typeof(ExampleComponent), this);
    }
}

public sealed class ExampleLicenseProvider : LicenseProvider
{
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
        return TelsaNexLicenseManager.GetLicense(context, type, instance, allowExceptions, @"Software\TelsaNexLicenseManagerExample");
    }
}

// Stands in for the forms designer (design time) and for the built application's embedded licences
// (run time): it keeps the keys saved in it.
sealed class ExampleLicenseContext : LicenseContext
{
    private readonly LicenseUsageMode mode;
    private readonly Dictionary<Type, string> keys;

    internal ExampleLicenseContext(LicenseUsageMode mode, Dictionary<Type, string> keys)
    {
        this.mode = mode;
        this.keys = keys;
    }

    public override LicenseUsageMode UsageMode => mode;

    public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly)
    {
        return keys.TryGetValue(type, out string key) ? key : null;
    }

    public override void SetSavedLicenseKey(Type type, string key)
    {
        keys[type] = key;
    }
}

static class Program
{
    [STAThread]
    static void Main()
    {
        var keys = new Dictionary<Type, string>();
        foreach (LicenseUsageMode mode in new[] { LicenseUsageMode.Designtime, LicenseUsageMode.Runtime })
        {
            LicenseManager.CurrentContext = new ExampleLicenseContext(mode, keys);
            var component = new ExampleComponent();
            Console.WriteLine("{0}: evaluation {1}, expired {2}", mode,
                TelsaNexLicenseManager.IsTrialComponent(component.License), TelsaNexLicenseManager.IsExpiredComponent(component.License));
            if (mode == LicenseUsageMode.Designtime)
                TelsaNexLicenseManager.XSAD(component, component.License);
        }
    }
}
