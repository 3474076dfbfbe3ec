/*
 * Persists settings as one file per key inside the user's isolated storage for the assembly, under
 * a directory named after the profile. Each read, write, Contains and Clear method turns the key
 * into a path with GetKeyFile, opens the store, and works on that single file; the writers first
 * call EnsureProfilePath so the directory exists. Text, line lists, length-prefixed bytes and
 * key/value dictionaries each use their own file format, and the dictionary methods are built on
 * ReadData and WriteData. Read and write failures are swallowed, giving the fallback or doing
 * nothing, while Contains and Clear let storage exceptions through.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

namespace Evrania.Settings
{
	/// <summary>
	/// Isolated Storage cache. Store your settings into the
	/// isolated storage of the app. These values will be
	/// persisted after the same application closes and
	/// re-open.
	/// </summary>
	public class IsoCache : ICache
	{
		#region Constructors
		/// <summary>
		/// Create a new configuration
		/// </summary>
		public IsoCache (string profile = null)
		{
			// A null, empty or whitespace profile falls back to the directory "empty"; otherwise
			// Profile keeps the text as given and only the directory name is sanitized, e.g. "my
			// profile.v2" becomes "my_profile_v2".
			if (!string.IsNullOrWhiteSpace (profile))
			{
				Profile     = profile;
				ProfilePath = this.PathSafe (profile);
			}
			else
			{
				Profile     = "empty";
				ProfilePath = "empty";
			}
		}
		#endregion Constructor

		#region Properties
		/// <summary>
		/// Settings profile
		/// </summary>
		public string Profile { get; private set; }

		/// <summary>
		/// Path to settings directory
		/// </summary>
		string ProfilePath { get; set; }
		#endregion Properties

		#region To Interface
		/// <summary>
		/// Read a value
		/// </summary>
		public string ReadValue (string key, string fallback = null)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			// Any exception, such as a file that cannot be opened, ends in the fallback, just as a
			// missing file does.
			try
			{
				var     file  = this.GetKeyFile (key);
				using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
				{
					if (ifile.FileExists (file))
					{
						var chars = "";
						using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.Open, FileAccess.Read, ifile))
						{
							using (var settingReader = new StreamReader (stream))
							{
								// Trim drops leading and trailing whitespace, so a value written
								// as "  x\n" reads back as "x".
								chars = settingReader.ReadToEnd ().Trim ();
								settingReader.Close ();
							}
							stream.Close ();
						}

						return chars;
					}
				}
			}
			catch { }

			return fallback;
		}

		/// <summary>
		/// Write a value
		/// </summary>
		public void WriteValue (string key, string value)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			try
			{
				string file = this.GetKeyFile (key);
				using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
				{
					// The profile directory has to exist before a file can be created inside it.
					this.EnsureProfilePath (ifile);
					// Deleting first means the new file holds only this value; OpenOrCreate alone
					// would keep any tail of a longer earlier value.
					if (ifile.FileExists (file))
						ifile.DeleteFile (file);

					using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.OpenOrCreate, FileAccess.Write, ifile))
					{
						using (var settingWriter = new StreamWriter (stream))
						{
							settingWriter.Write (value);
							settingWriter.Flush ();
							settingWriter.Close ();
						}
						stream.Close ();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Read a context of values
		/// </summary>
		public IEnumerable<string> ReadValues (string key, IEnumerable<string> fallback = null)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			try
			{
				var         file  = this.GetKeyFile (key);
				using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
				{
					if (ifile.FileExists (file))
					{
						var lines = new List<string> ();
						using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.Open, FileAccess.Read, ifile))
						{
							using (var settingReader = new StreamReader (stream))
							{
								// Each line becomes one element without its terminator; an
								// existing but empty file gives an empty list rather than the
								// fallback.
								while (!settingReader.EndOfStream)
									lines.Add (settingReader.ReadLine ());
								settingReader.Close ();
							}
							stream.Close ();
						}

						return lines;
					}
				}
			}
			catch { }

			return fallback;
		}

		/// <summary>
		/// Write a context of values
		/// </summary>
		public void WriteValues (string key, IEnumerable<string> values)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			// A null list removes the key instead of writing an empty file, so a later ReadValues
			// returns its fallback.
			if (values == null)
			{
				this.Clear (key);
				return;
			}

			try
			{
				var     file  = this.GetKeyFile (key);
				using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
				{
					this.EnsureProfilePath (ifile);

					// FileMode.Create truncates an existing file, so no delete is needed here.
					using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.Create, FileAccess.Write, ifile))
					{
						using (var settingWriter = new StreamWriter (stream))
						{
							foreach (var item in values)
								settingWriter.WriteLine (item);

							settingWriter.Close ();
						}
						stream.Close ();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Read binary data
		/// </summary>
		public byte[] ReadData (string key)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			try
			{
				string file = this.GetKeyFile (key);
				using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
				{
					if (ifile.FileExists (file))
					{
						byte[] data = null;

						using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.Open, FileAccess.Read, ifile))
						{
							using (var settingReader = new BinaryReader (stream))
							{
								// The layout is a 4-byte Int32 count followed by that many bytes,
								// matching WriteData; the count tells the reader where the payload
								// ends.
								var     count = settingReader.ReadInt32 ();
								data          = settingReader.ReadBytes (count);
							}
							stream.Close ();
						}

						return data;
					}
				}
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Write binary data
		/// </summary>
		public void WriteData (string key, byte[] data)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			// Null data removes the key, so ReadData afterwards returns null.
			if (data == null)
			{
				this.Clear (key);
				return;
			}

			try
			{
				string file = this.GetKeyFile (key);
				using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
				{
					this.EnsureProfilePath (ifile);

					using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream (file, FileMode.OpenOrCreate, FileAccess.Write, ifile))
					{
						using (var settingWriter = new BinaryWriter (stream))
						{
							// The length goes first, e.g. a 3-byte array is stored as 7 bytes: the
							// Int32 3, then the data.
							settingWriter.Write (data.Length);
							settingWriter.Write (data);
							settingWriter.Close ();
						}
						stream.Close ();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Read value pairs
		/// </summary>
		public Dictionary<string, string> ReadValuePairs (string key,
			Dictionary<string, string> fallback = null)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			// The dictionary lives inside the ReadData payload, so a missing key or an unreadable
			// file returns the fallback before any parsing.
			var data = this.ReadData (key);
			if (data == null)
				return fallback;

			try
			{
				using (var ms = new MemoryStream (data))
				{
					using (var br = new BinaryReader (ms))
					{
						// The payload is an Int32 pair count followed by alternating key and value
						// strings, each length-prefixed by BinaryWriter. A duplicate key makes Add
						// throw, and that, like truncated data, ends in the fallback.
						var count = br.ReadInt32 ();
						var vpair = new Dictionary <string, string> (count);

						for (int i = 0; i < count; ++i)
						{
							var dkey = br.ReadString ();
							var dval = br.ReadString ();
							vpair.Add (dkey, dval);
						}

						return vpair;
					}
				}
			}
			catch { }

			return fallback;
		}

		/// <summary>
		/// Write value pairs
		/// </summary>
		public void WriteValuePairs (string key, IDictionary<string, string> vpairs)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			if (vpairs == null)
			{
				this.Clear (key);
				return;
			}

			try
			{
				using (var ms = new MemoryStream ())
				{
					using (var bs = new BinaryWriter (ms))
					{
						bs.Write (vpairs.Count);
						foreach (var item in vpairs)
						{
							bs.Write (item.Key);
							// Null values are stored as empty strings, so they read back as ""
							// rather than null.
							bs.Write (item.Value ?? string.Empty);
						}
					}

					// By now the BinaryWriter has been disposed, which flushes it; ToArray still
					// works on the closed MemoryStream and passes the whole buffer to WriteData,
					// which adds its own length prefix.
					this.WriteData (key, ms.ToArray ());
				}
			}
			catch { }
		}

		/// <summary>
		/// Value indexer
		/// </summary>
		public string this [string key]
		{
			get { return ReadValue (key); }
			set { WriteValue (key, value); }
		}

		/// <summary>
		/// Check for a value
		/// </summary>
		public bool Contains (string key)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			// Only the file's existence is checked; its contents are not read, and storage errors
			// are not caught here.
			string file = this.GetKeyFile (key);
			using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
			{
				return ifile.FileExists (file);
			}
		}

		/// <summary>
		/// Clear a value
		/// </summary>
		public void Clear (string key)
		{
			if (string.IsNullOrWhiteSpace (key))
				throw new ArgumentNullException ("key");

			string file = this.GetKeyFile (key);
			using (IsolatedStorageFile ifile = IsolatedStorageFile.GetUserStoreForAssembly ())
			{
				// Clearing a missing key does nothing, and the profile directory is left in place.
				if (ifile.FileExists (file))
					ifile.DeleteFile (file);
			}
		}
		#endregion To Interface

		#region Privates
		/// <summary>
		/// Safely ensures the directory exists
		/// </summary>
		void EnsureProfilePath (IsolatedStorageFile ifile)
		{
			if (ifile == null)
				throw new ArgumentNullException ("ifile");

			if (!ifile.DirectoryExists (ProfilePath))
				ifile.CreateDirectory (ProfilePath);
		}

		/// <summary>
		/// Create a safe path (file path or key path)
		/// </summary>
		string PathSafe (string name)
		{
			// \W matches any character that is not a letter, digit or underscore, so the result
			// contains no separators or dots; keys such as "a.b" and "a b" both become "a_b" and
			// share one file.
			return Regex.Replace (name, @"\W", "_");
		}

		/// <summary>
		/// Get key -> file name
		/// </summary>
		string GetKeyFile (string key)
		{
			// For example, profile "user-1" and key "window.size" give "user_1/window_size" where
			// the separator is '/'.
			return string.Format ("{0}{1}{2}", this.ProfilePath, Path.DirectorySeparatorChar, this.PathSafe (key));
		}
		#endregion Privates
	}
}
