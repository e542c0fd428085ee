/// <summary>
/// Holds no state; its only member is an empty public constructor.
/// </summary>
internal class ILLicenseModule
{
	public ILLicenseModule()
	{
	}
}
