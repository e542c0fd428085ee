using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Brarenix.Musketeer.Shared.RILShared
{
	/// <summary>
	/// Reading of values the database keeps as JSON text.
	/// </summary>
	public static class JsonExtensions
	{
		/// <summary>
		/// The value a JSON text holds, read by the public properties of T.
		/// </summary>
		public static T FromJson<T>(this string json)
		{
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
		}
	}
}
