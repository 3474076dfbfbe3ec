/*
 * Declares the double-dash control switches parsed through CommandArguments: quiet, timed, strict,
 * echo, log, the named argument-set commands and control help. Every full name starts with '-'
 * because GetArgSet strips one dash, so '--quiet' yields the key '-quiet' and never collides with
 * a single-dash application switch. Validate then allows at most one argument-set command and
 * records in IsArgSetCommand whether one was given.
 */
namespace Evrania.Command
{
   using System;
   using System.Collections.Generic;
   using System.IO;

   internal class CommandControlArguments : CommandArguments
   {
      #region Attributes

      /// <summary>
      /// '-command' is the key GetArgSet fills with the words before the first switch, so the
      /// tokens 'build --quiet' set Command to 'build'.
      /// </summary>
      [StringOption(null, "-command", ControlArgument = true, Default = null, ValueDescriptor = "command", MinimumLength = 2, MaximumLength = 24, Description = "command to execute")]
      public string Command { get; set; }

      [BooleanOption(null, "-quiet", ControlArgument = true, Default = false, Required = false, Description = "supress descriptors")]
      public bool Quiet { get; set; }

      [BooleanOption(null, "-timed", ControlArgument = true, Default = false, Required = false, Description = "times execution of app")]
      public bool Timed { get; set; }

      [BooleanOption(null, "-strict", HelpVisible = true, ControlArgument = true, Default = false, Required = false, Description = "fails on unrecognised or duplicate arguments")]
      public bool Strict { get; set; }

      [BooleanOption(null, "-echo", HelpVisible = false, ControlArgument = true, Default = false, Required = false, Description = "echo all argument values")]
      public bool Echo { get; set; }

      [FileOption(null, "-log", HelpVisible = false, ControlArgument = true, Default = null, Required = false, Description = "log output to specified file")]
      public System.IO.FileInfo Log { get; set; }

      /// <summary>
      /// With Required false, SetStringProperty skips the 2-24 length bounds, so those lengths are
      /// not enforced for Load, Save, View, Delete, Export or Import.
      /// </summary>
      [StringOption(null, "-load", ControlArgument = true, Required = false, ValueDescriptor = "set name", MinimumLength = 2, MaximumLength = 24, Description = "use named set of arguments")]
      public string Load { get; set; }

      [BooleanOption(null, "-list", ControlArgument = true, Default = false, Required = false, Description = "list all named sets of arguments")]
      public bool List { get; set; }

      [StringOption(null, "-save", ControlArgument = true, Required = false, ValueDescriptor = "set name [:description]", MinimumLength = 2, MaximumLength = 24, Description = "save named set of arguments")]
      public string Save { get; set; }

      [StringOption(null, "-view", ControlArgument = true, Required = false, ValueDescriptor = "set name", MinimumLength = 2, MaximumLength = 24, Description = "view named set of arguments")]
      public string View { get; set; }

      [StringOption(null, "-delete", ControlArgument = true, Required = false, ValueDescriptor = "set name", MinimumLength = 2, MaximumLength = 24, Description = "delete named set of arguments")]
      public string Delete { get; set; }

      [StringOption(null, "-export", HelpVisible = false, ControlArgument = true, Required = false, ValueDescriptor = "set name", MinimumLength = 2, MaximumLength = 24, Description = "export named set of arguments")]
      public string Export { get; set; }

      [StringOption(null, "-import", HelpVisible = false, ControlArgument = true, Required = false, ValueDescriptor = "set name", MinimumLength = 2, MaximumLength = 24, Description = "import named set of arguments")]
      public string Import { get; set; }

      /// <summary>
      /// '--?' and '--help' give the keys '-?' and '-help'. A single-dash '-?' gives '?' instead,
      /// which is the key of the base ShowHelp.
      /// </summary>
      [HelpOption("-?", "-help", ControlArgument = true)]
      public bool ShowControlHelp { get; set; }
      #endregion
      #region Public Methods

      /// <summary>
      /// Call this after Parse. Each set command given, whether a true flag or a non-empty string,
      /// counts once. Two or more, such as '--load a --save b', throw; exactly one sets
      /// IsArgSetCommand.
      /// </summary>
      public override void Validate()
      {
         int argCount = V(Load) + V(List) + V(Save) + V(View) + V(Delete) + V(Export) + V(Import);

         if (argCount > 1)
            throw new ArgumentException("argument set control commands are mutually exclusive");

         IsArgSetCommand = (argCount == 1);
      }

      /// <summary>
      /// These overloads turn a flag or an optional string into 0 or 1 for the count, with null and
      /// empty both counting as absent.
      /// </summary>
      private int V(bool value)
      {
         if (value == false)
            return 0;
         return 1;
      }

      private int V(string value)
      {
         if (string.IsNullOrEmpty(value))
            return 0;
         return 1;
      }

      #endregion

      #region Public Properties

      public bool IsArgSetCommand { get; set; }

      #endregion
   }
}
