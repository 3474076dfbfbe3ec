/*
 * Adds a required group address option, 1 to 1024 characters long, to the shared unprep options.
 */
using Evrania.Command;

namespace Evrania.Graymail
{
    class UnprepGroupArgs : UnprepArgs
    {
        [StringOption("g", "group", Required = true, MinimumLength = 1, MaximumLength = 1024,
            ValueDescriptor = "Exchange Group", Description = "Exchange Group mail address")]
        public string Group { get; set; }
    }
}
