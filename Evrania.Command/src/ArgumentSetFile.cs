/*
 * Persists a named set of command-line arguments as a small XML file with a ".args" extension and
 * reads it back. Save checks its input, builds the XML through Data and writes it into a directory
 * it creates when missing. The Load overloads read that XML and recover the name, description and
 * argument dictionary. XML element names cannot begin with "-", so keys are mapped to and from an
 * "appcmd_" prefix on the way in and out. Args turns the stored dictionary back into a flat
 * argument array that can be run again.
 */
using Evrania.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;

namespace Evrania.Command
{
    internal class ArgumentSetFile
    {
        private const string APPCMD = "appcmd_";

        /// <summary>
        /// Private, so instances come only from Save or Load, and both fill every property.
        /// </summary>
        private ArgumentSetFile() { }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string FileName { get; private set; }

        public Dictionary<string, string> ArgumentSet { get; private set; }

        /// <summary>
        /// Rebuilt from ArgumentSet on each read, so later changes to that dictionary show up here.
        /// </summary>
        public string[] Args
        {
            get { return BuildArgs(ArgumentSet); }
        }

        public string Data
        {
            get { return BuildData(Name, Description, ArgumentSet); }
        }

        public static ArgumentSetFile Save(DirectoryInfo directory, string name, string description, Dictionary<string, string> argset)
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");
            if (argset == null)
                throw new ArgumentNullException("argset");

            // The path comes from the encoded name, not the raw one. Saving under a name that is
            // already in use overwrites that file.
            ArgumentSetFile file = new ArgumentSetFile()
            {
                Name = name,
                Description = description,
                ArgumentSet = argset,
                FileName = Path.Combine(directory.FullName, GetFileName(name))
            };

            if (!directory.Exists)
                directory.Create();

            // WriteAllText replaces any existing file with the same encoded name.
            File.WriteAllText(file.FileName, file.Data);

            return file;
        }

        public static ArgumentSetFile Load(DirectoryInfo directory, string name)
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");
            // Existence is checked here so the exception carries the set's name rather than the
            // encoded file name.
            if (!ArgumentSetFile.Exists(directory, name))
                throw new FileNotFoundException(name);

            return Load(new FileInfo(Path.Combine(directory.FullName, GetFileName(name))));
        }

        public static ArgumentSetFile Load(FileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException("file");
            if (!file.Exists)
                throw new FileNotFoundException(file.Name);

            string data = File.ReadAllText(file.FullName);
            
            string name;
            string description;
            Dictionary<string, string> argset = ParseData(data, out name, out description);

            // Name is read from the XML attribute, not from the file name, so a renamed file keeps
            // its stored name.
            return new ArgumentSetFile()
            {
                Name = name,
                Description = description,
                FileName = file.FullName,
                ArgumentSet = argset
            };
        }

        public static bool Exists(DirectoryInfo directory, string name)
        {
            if (directory == null)
                throw new ArgumentNullException("directory");
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            string filename = Path.Combine(directory.FullName, GetFileName(name));
            return File.Exists(filename);
        }

        /// <summary>
        /// Each pair becomes a child element of a root "argset" element, and the name is set as an
        /// attribute. The description attribute is written only when it has non-blank text.
        /// </summary>
        private static string BuildData(string name, string description, Dictionary<string, string> argset)
        {
            XElement xelement = new XElement("argset",
                argset.Select(kval => new XElement(XName(kval.Key), kval.Value)));

            xelement.SetAttributeValue("name", name);

            if (!String.IsNullOrWhiteSpace(description))
                xelement.SetAttributeValue("description", description);

            return xelement.ToString();
        }

        /// <summary>
        /// XElement.Parse throws on malformed text, and Add throws if two child elements map to the
        /// same key. Name and description are read with null as the fallback.
        /// </summary>
        private static Dictionary<string, string> ParseData(string data, out string name, out string description)
        {
            XElement xelement = XElement.Parse(data);

            name = xelement.AttributeValueOrFallback("name", null);
            description = xelement.AttributeValueOrFallback("description", null);

            Dictionary<string, string> argset = new Dictionary<string,string>();
            foreach (XElement element in xelement.Elements())
            {
                argset.Add(XUnname(element.Name.LocalName), element.Value);
            }

            return argset;
        }

        /// <summary>
        /// Each key becomes "-" plus the key, followed by its value when that value is non-empty.
        /// Example: {"out": "a.txt", "v": ""} gives ["-out", "a.txt", "-v"], so an empty value
        /// yields a bare switch.
        /// </summary>
        private string[] BuildArgs(Dictionary<string, string> argset)
        {
            List<string> listset = new List<string>();

            foreach (KeyValuePair<string, string> pair in argset)
            {
                listset.Add("-" + pair.Key);
                if (!String.IsNullOrEmpty(pair.Value))
                    listset.Add(pair.Value);
            }

            return listset.ToArray();
        }

        /// <summary>
        /// Example: "-verbose" is stored as the element "appcmd_verbose", and XUnname turns it back
        /// into "-verbose". A key without a leading dash passes through unchanged, so a key that
        /// itself begins with "appcmd_" comes back with a dash.
        /// </summary>
        private static string XName(string name)
        {
            if (name.StartsWith("-"))
                return APPCMD + name.Substring(1);
            return name;
        }

        private static string XUnname(string name)
        {
            if (name.StartsWith(APPCMD))
                return "-" + name.Substring(APPCMD.Length);
            return name;
        }

        /// <summary>
        /// The name goes through FileNameEncode and then gets ".args" appended.
        /// </summary>
        private static string GetFileName(string name)
        {
            return String.Format("{0}.args", name.FileNameEncode());
        }
    }
}
