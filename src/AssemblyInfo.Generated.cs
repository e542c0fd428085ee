/// <summary>
/// Constants are copied into each referencing assembly at compile time; changing one requires
/// rebuilding every user.
/// </summary>
internal class AxTraxNGAssemblyInfo {
    public const string AssemblyProduct = "AxTraxNG";
    public const string AssemblyCompany = "Brarenix Security Products, Inc.";
    public const string AssemblyCopyright = "Copyright © Brarenix Security Products, Inc. All Rights Reserved";
    /// <summary>
    /// Must stay four dot-separated numbers, each at most 65534, or the assembly attribute fails.
    /// </summary>
    public const string AssemblyVersion = "27.7.1.20";
    public const string AssemblyFileVersion = "27.7.1.20";
}
