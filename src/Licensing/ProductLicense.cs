using Licensing;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

[assembly: AssemblyCompany("Brarenix Enterprises Ltd")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyCopyright("Brarenix Security Products, Inc. © 1980-2021")]
[assembly: AssemblyDescription("AxTraxNG")]
[assembly: AssemblyFileVersion("27.7.1.19")]
[assembly: AssemblyInformationalVersion("27.7.1.19")]
[assembly: AssemblyProduct("Brarenix.Server")]
[assembly: AssemblyTitle("Brarenix.Server")]
[assembly: AssemblyVersion("27.7.1.19")]
[assembly: ComVisible(false)]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, SkipVerification = true)]

namespace Licensing
{
    [LicenseProvider(typeof(LicenseProviderType))]
    internal class ProductLicense
    {
        public const string ProductName = "AxTraxNG";

        public const string CompanyName = "Brarenix Enterprises Ltd";

        public const string Copyright = "Brarenix Security Products, Inc. © 1980-2021";

        public const string ProductVersion = "27.7.1.19";

        public const string AssemblyVersion = "27.7.1.19";

        static ProductLicense()
        {
            LicenseManager.Validate(typeof(ProductLicense));
        }
    }
}
