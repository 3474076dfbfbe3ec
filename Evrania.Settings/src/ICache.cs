using System.Collections.Generic;

namespace Evrania.Settings
{
	/// <summary>
	/// Settings cache interface. Implement this interface to
	/// set values in a cache. Use this interface to access
	/// values in a cache.
	/// </summary>
	public interface ICache
	{
		void WriteValue                    (string key, string value);
		string ReadValue                   (string key, string fallback);
		void WriteValues                   (string key, IEnumerable<string> values);
		IEnumerable<string> ReadValues     (string key, IEnumerable<string> fallback);
		void WriteData                     (string key, byte[] data);
		byte[] ReadData                    (string key);
		void WriteValuePairs               (string key, IDictionary<string,string> vpairs);
		Dictionary<string, string> ReadValuePairs (string key, Dictionary<string,string> fallback);
		bool Contains                      (string key);
		void Clear                         (string key);
	}
}
