/*
 * Carries out the save, load, list, view and delete actions for argument sets, which are stored in
 * a per-executable folder under the user's application data. GetAction picks one action from the
 * control arguments, and the caller then invokes the matching method. Load replaces the held
 * arguments with the saved set, so GetApplicationArgs must be read after Load to return them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Evrania.Common;

namespace Evrania.Command
{
    internal class ArgumentSetRepository
    {
        /// <summary>
        /// Static, so once resolved the directory is shared by every instance.
        /// </summary>
        private static DirectoryInfo s_directory;

        public ArgumentSetRepository(CommandControlArguments ctrl, string[] args)
        {
            this.Ctrl = ctrl;
            this.Args = args;
        }

        private CommandControlArguments Ctrl { get; set; }

        private string[] Args { get; set; }

        private DirectoryInfo Directory
        {
            get
            {
                if (s_directory == null)
                {
                    // Resolved on first use from the application data folder, a fixed subfolder
                    // and the executable's name.
                    s_directory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evrania.Command", new ApplicationInfo().Executable));
                }
                return s_directory;
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins; for example, if both load and
        /// save are given, Load is chosen. An empty string counts as absent.
        /// </summary>
        internal ArgumentSetAction GetAction()
        {
            if (NN(Ctrl.Load))
                return ArgumentSetAction.Load;

            if (NN(Ctrl.Save))
                return ArgumentSetAction.Save;

            if (Ctrl.List)
                return ArgumentSetAction.List;

            if (NN(Ctrl.View))
                return ArgumentSetAction.View;

            if (NN(Ctrl.Delete))
                return ArgumentSetAction.Delete;

            if (NN(Ctrl.Import))
                return ArgumentSetAction.Import;

            if (NN(Ctrl.Export))
                return ArgumentSetAction.Export;

            return ArgumentSetAction.None;
        }

        /// <summary>
        /// Loads the set before deleting it so the caller can report its name. Returns null when no
        /// such set exists.
        /// </summary>
        public ArgumentSetFile Delete()
        {
            if (!ArgumentSetFile.Exists(Directory, Ctrl.Delete)) 
                return null;

            ArgumentSetFile argset = ArgumentSetFile.Load(Directory, Ctrl.Delete);
            File.Delete(argset.FileName);

            return argset;
        }

        public ArgumentSetFile View()
        {
            // Unlike Delete and Load, this does not check existence first, so a missing set
            // surfaces as a FileNotFoundException from ArgumentSetFile.Load.
            return ArgumentSetFile.Load(Directory, Ctrl.View);
        }

        public IEnumerable<ArgumentSetFile> List()
        {
            if (Directory.Exists)
            {
                // Deferred: the files are read each time the result is enumerated, and an
                // unreadable file throws at that point.
                return Directory.GetFiles("*.args")
                    .Select(f => ArgumentSetFile.Load(f));
            }

            return new List<ArgumentSetFile>();
        }

        public ArgumentSetFile Save()
        {
            Dictionary<string, string> argset = CommandArguments.GetArgSet(Args);
            // Keeps the save switch itself out of the stored set.
            argset.Remove("-save"); // remove the save argument

            // The part Before gives for ":" becomes the name and the part After gives becomes the
            // description. When Before yields null, the whole value is used as the name and the
            // description is empty.
            string name = Ctrl.Save.Before(":") ?? Ctrl.Save;
            string description = Ctrl.Save.After(":") ?? String.Empty;

            // Trimming can leave a blank name, and ArgumentSetFile.Save rejects a blank name.
            return ArgumentSetFile.Save(Directory, name.Trim(), description.Trim(), argset);
        }

        internal ArgumentSetFile Load()
        {
            if (!ArgumentSetFile.Exists(Directory, Ctrl.Load))
                return null;

            ArgumentSetFile argset = ArgumentSetFile.Load(Directory, Ctrl.Load);
            // From here on, GetApplicationArgs returns the saved set instead of the original
            // command line.
            this.Args = argset.Args;

            return argset;
        }

        private bool NN(string val)
        {
            return !String.IsNullOrEmpty(val);
        }

        internal string[] GetApplicationArgs()
        {
            return Args;
        }
    }
}
