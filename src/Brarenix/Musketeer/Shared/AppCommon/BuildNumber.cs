using System.Reflection;

namespace Brarenix.Musketeer.Shared.AppCommon
{
	/// <summary>
	/// The version of the build, as logged with each error.
	/// </summary>
	public static class BuildNumber
	{
		/// <summary>
		/// The file version of the assembly that holds this class, e.g. "27.7.1.20".
		/// </summary>
		public static string VersionStr
		{
			get
			{
				Assembly assembly = typeof(BuildNumber).Assembly;
				var file = (AssemblyFileVersionAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
				return file != null ? file.Version : assembly.GetName().Version.ToString();
			}
		}
	}
}
