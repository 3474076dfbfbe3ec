/*
 * Adds a required input file option, which must already exist, to the shared unprep options.
 */
using System.IO;
using Evrania.Command;

namespace Evrania.Graymail
{
    class UnprepFileArgs : UnprepArgs
    {
        [FileOption("i", "input", Required = true, MustExist = true,
            ValueDescriptor = "Input File", Description = "File containing Exchange mail address")]
        public FileInfo InputFile { get; set; }
    }
}
