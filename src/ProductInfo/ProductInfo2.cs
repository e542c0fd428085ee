namespace ProductInfo;

internal class ProductInfo2
{
	public const string ProductName = "AxTraxNG";

	public const string CompanyName = "Brarenix Enterprises Ltd";

	public const string Copyright = "Brarenix Security Products, Inc. © 1980-2018";

	/// <summary>
	/// Version and FileVersion hold the same string, so a release changes both together.
	/// </summary>
	public const string Version = "27.5.7.16";

	public const string FileVersion = "27.5.7.16";
}
