/*
 * Reads manifest resources embedded in an assembly as XML, text or bytes.
 */
using System.IO;
using System.Reflection;
using System.Xml;
namespace Torbetix {
	#region リソース読み込み
	/// <summary>
	/// リソースを読み込むクラス。
	/// </summary>
	public class ResourceLoader {

		public static XmlDocument LoadResXml(string filename) {
			var assembly = Assembly.GetExecutingAssembly();
			// The name is prefixed with a fixed namespace string before it is looked up in the
			// executing assembly.
			string path = "Produire." + filename;

			Stream stream = assembly.GetManifestResourceStream(path);
			XmlDocument xml = new XmlDocument();
			// A null resolver keeps the XmlDocument from fetching external DTDs or entities.
			xml.XmlResolver = null;

			xml.Load(stream);
			stream.Close();
			return xml;
		}

		internal static string LoadTextWithOptions(Assembly assembly, string path, bool redirect) {
			return LoadText(assembly, path);
		}

		internal static string LoadText(Assembly assembly, string path) {
			var bytes = LoadBytes(assembly, path);
			// The text encoding is chosen from the bytes themselves by FileUtils.DetectEncoding.
			var encoding = FileUtils.DetectEncoding(bytes);
			return encoding.GetString(bytes);
		}

		internal static byte[] LoadBytes(Assembly assembly, string path) {
			var stream = assembly.GetManifestResourceStream(path);
			// A missing resource surfaces as a FileNotFoundException that carries the resource
			// name.
			if (stream == null) throw new FileNotFoundException(path);
			var bytes = FileUtils.ToBytes(stream);
			stream.Close();
			return bytes;
		}

		internal static void ListResourceNames(Assembly assembly) {
			if (assembly == null) assembly = Assembly.GetExecutingAssembly();
			foreach (string name in assembly.GetManifestResourceNames()) {
			}
		}
	}
	#endregion
}
