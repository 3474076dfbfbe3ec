/*
 * Reads descriptive strings about the running tool from the entry assembly's attributes, its file
 * version and the current process. The entry assembly is the tool that started the process, so the
 * values describe that tool and not this library. Every property looks its value up again on each
 * read, with nothing cached.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Evrania.Command
{
    /// <summary>
    /// ApplicationInfo
    ///
    /// ------------------------------------------------------------------------
    /// Provides accessors to application info based on attribution in 
    /// the AssemblyInfo.cs
    /// 
    /// ------------------------------------------------------------------------
    /// </summary>
    public class ApplicationInfo
    {
        /// <summary>
        /// Application Title accessor.
        /// </summary>
        public string Title          
        { 
            get 
            {
                // An empty title becomes null, as with every attribute-based property below, so
                // callers only need a null check.
                AssemblyTitleAttribute attribute = GetAssemblyAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
                if (attribute != null && !string.IsNullOrEmpty(attribute.Title))
                    return attribute.Title;
                return null;
            } 
        }

        /// <summary>
        /// Application Description accessor.
        /// </summary>
        public string Description
        {
            get
            {
                AssemblyDescriptionAttribute attribute = GetAssemblyAttribute(typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;
                if (attribute != null && !string.IsNullOrEmpty(attribute.Description))
                    return attribute.Description;
                return null;
            }
        }

        /// <summary>
        /// Application Company accessor.
        /// </summary>
        public string Company
        {
            get
            {
                AssemblyCompanyAttribute attribute = GetAssemblyAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
                if (attribute != null && !string.IsNullOrEmpty(attribute.Company))
                    return attribute.Company;
                return null;
            }
        }

        /// <summary>
        /// Application Product accessor.
        /// </summary>
        public string Product
        {
            get
            {
                AssemblyProductAttribute attribute = GetAssemblyAttribute(typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
                if (attribute != null && !string.IsNullOrEmpty(attribute.Product))
                    return attribute.Product;
                return null;
            }
        }

        /// <summary>
        /// Application Copyright accessor.
        /// </summary>
        public string Copyright
        {
            get
            {
                AssemblyCopyrightAttribute attribute = GetAssemblyAttribute(typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
                if (attribute != null && !string.IsNullOrEmpty(attribute.Copyright))
                    return attribute.Copyright;
                return null;
            }
        }

        /// <summary>
        /// Application Version accessor.
        /// </summary>
        public string Version
        {
            get
            {
                // Uses the file version resource of the entry assembly's file, which can differ
                // from its assembly version.
                FileVersionInfo fi = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                return fi.FileVersion;
            }
        }

        /// <summary>
        /// Executable accessor.
        /// </summary>
        public string Executable
        {
            get
            {
                // The process name has no file extension. CommandHelp writes it for the [app/]
                // insert.
                return Process.GetCurrentProcess().ProcessName;
            }
        }

        /// <summary>
        /// Primary getter for artibute (defined in AssemblyInfo.cs). Should an attribute not
        /// exist, the function will return a null result and the calling function should return
        /// a null result TO the consumer
        /// </summary>
        /// <param name="t">Attribute type</param>
        /// <returns>Attribute instance or null</returns>
        private static Attribute GetAssemblyAttribute(Type t)
        {
            // When more than one instance is present, the first one returned by reflection is
            // used. With none present, the result is null.
            object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(t, false);
            if(attributes != null && attributes.Any())
                return attributes.First() as Attribute;
            return null;
        }

    }
}
