// Stand-ins for the component licence providers of the licensing library that the first commit
// names in its [LicenseProvider(typeof(...))] attributes in the built files
// (Licensing3.LicenseKeyProvider, LicenseTypes.DBLicenseProvider and Licensing.LicenseProviderType).
// The library itself is not part of the project, and no
// key or licence file exists for it: at run time every provider refuses the licence, so
// LicenseManager.Validate throws LicenseException. Component licensing is not enforced at design
// time (LicenseUsageMode.Designtime), where the providers grant a licence with an empty key.
using System;
using System.ComponentModel;

namespace Licensing3
{
    public class LicenseKeyProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return Licensing3.RefusingLicense.GetLicense(context, type, instance, allowExceptions);
        }
    }
}

namespace LicenseTypes
{
    public class DBLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return Licensing3.RefusingLicense.GetLicense(context, type, instance, allowExceptions);
        }
    }
}

namespace Licensing
{
    public class LicenseProviderType : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return Licensing3.RefusingLicense.GetLicense(context, type, instance, allowExceptions);
        }
    }
}

namespace Licensing3
{
    /// <summary>
    /// The one rule all the stand-in providers follow.
    /// </summary>
    internal static class RefusingLicense
    {
        internal static License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
            {
                return new DesignTimeLicense();
            }
            if (allowExceptions)
            {
                throw new LicenseException(type, instance, "No valid license is installed for " + (type != null ? type.FullName : "this component") + ".");
            }
            return null;
        }

        private sealed class DesignTimeLicense : License
        {
            public override string LicenseKey
            {
                get { return string.Empty; }
            }

            public override void Dispose()
            {
            }
        }
    }
}
