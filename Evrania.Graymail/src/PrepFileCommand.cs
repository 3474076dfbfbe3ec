/*
 * Prep command whose mailbox list comes from a text file with one address per line. PrepApp runs
 * the prep itself; this class only reads the file and reports its name as the input.
 */
using Evrania.Command;
using Evrania.Graymail.MailboxPrep;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evrania.Graymail
{
    [CommandAttribute( "Prep-File",
        ListOrder = 12,
        HelpFile = "Evrania.Graymail.Help.PrepFile.help",
        Description = "Prep Mailboxes listed in a file" )]
    class PrepFileApp : PrepApp<PrepFileArgs>
    {
        public override IEnumerable<string> GetAddresses( PrepFileArgs args, PrepConnector prepper )
        {
            Cmd.WriteFixed( 50, "Reading Input File..." );
            var results = ReadAddresses( args.InputFile );
            Cmd.Write( "Done!" ).Break();
            return results;
        }

        public override string GetInput( PrepFileArgs args )
        {
            // Only the file name, without its directory, goes into the report.
            return args.InputFile.Name;
        }

        /// <summary>
        /// Reads the whole file eagerly, trimming each line and skipping blanks and lines that
        /// start with #, so "  # note" is dropped and "  a@b  " becomes "a@b"; duplicates are kept.
        /// </summary>
        public static IEnumerable<string> ReadAddresses( FileInfo input )
        {
            var list = new List<string>();

            using( var reader = new StreamReader( input.OpenRead() ) )
            {
                while( !reader.EndOfStream )
                {
                    var line = reader.ReadLine().Trim();

                    if( string.IsNullOrEmpty(line) || line.StartsWith("#") )
                    {
                        continue;
                    }

                    list.Add( line );
                }
            }

            return list;
        }
    }

    class PrepFileArgs : PrepArgs
    {
        [FileOption( "i", "input",
            Required = true,
            MustExist = true,
            ValueDescriptor = "Input File",
            Description = "File containing Exchange mail address" )]
        public FileInfo InputFile
        {
            get;
            set;
        }
    }
}
