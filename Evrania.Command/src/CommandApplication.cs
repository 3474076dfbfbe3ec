/*
 * Drives one run of a console tool. Run shows the intro, parses and validates arguments into a
 * fresh T, shows help when asked, calls the tool's Main and finishes with the outro, then returns
 * 0 or -1 as the exit code. Each stage catches its own exceptions and passes them to overridable
 * reporting hooks, so a failing intro, parse or Main is reported and the run returns -1. The
 * control arguments decide whether banners and help print at all, whether timing is shown and
 * whether parsing is strict. All output goes through the static Cmd console.
 */
using Evrania.Common;
using System;
using System.Diagnostics;

namespace Evrania.Command
{
    /// <summary>
    /// App Base
    ///
    /// ------------------------------------------------------------------------
    /// Primary execution for application. This should be overridden in order
    /// to execute custom actions. Be sure to use the Cmd property when writing 
    /// to console; this allows the console to be replace with a mock for unit 
    /// testing.
    /// 
    /// ------------------------------------------------------------------------
    /// </summary>
    /// <typeparam name="T">UserAppArgs</typeparam>
    public abstract class CommandApplication<T> : IExecutingApplication
        where T : CommandArguments, new()
    {
        /// <summary>
        /// Main Application Method:
        /// 
        /// ---------------------------------------------------------------------
        /// The method should implement the entire app; once it returns the 
        /// app will complete and exit. This method also has control of the
        /// instance of the argument object for your command application.
        /// ---------------------------------------------------------------------
        /// </summary>
        /// <param name="args">The arguments for your app; cannot be null.</param>
        /// <returns>
        /// True indicates a successful run; false indicates that the app failed
        /// and an exit with non-zero status.
        /// </returns>
        protected abstract bool Main(T args);

        /// <summary>
        /// Primary Class Constructor
        /// </summary>
        public CommandApplication()
            : this(new CommandControlArguments())
        {
        }

        /// <summary>
        /// Internal Constructor
        /// </summary>
        /// <param name="ctrl">The control parameters, cannot be null</param>
        internal CommandApplication(CommandControlArguments ctrl)
        {
            // Ctrl is required because the stages read Quiet, Timed, Strict and Echo from it.
            if(ctrl == null)
                throw new ArgumentNullException("ctrl");

            this.AppInfo = new ApplicationInfo();
            this.AppType = new CommandApplicationType(this.GetType());
            // ParseArguments replaces this with a new T on every run, so values set on it before
            // Run are discarded.
            this.Args = new T();
            this.Ctrl = ctrl;
        }

        /// <summary>
        /// Internal method to support CommandControl; runs app, but returns a zero status.
        /// </summary>
        /// <param name="args">Application arguments</param>
        /// <param name="ctrl">Control arguments</param>
        /// <returns>Application exit code</returns>
        internal int ControlRun(string[] args, CommandControlArguments ctrl)
        {
            // Swaps in the caller's control settings before running; they stay in place for any
            // later run of this instance.
            this.Ctrl = ctrl;
            return Run(args);
        }

        /// <summary>
        /// Application Execution
        /// </summary>
        /// <param name="args">Application arguments</param>
        /// <returns>Application exit code</returns>
        public int Run(string[] args)
        {
            // Exit codes: -1 when the intro, argument parsing or Main fails, and 0 after help or a
            // successful Main. A failed intro returns at once, with no help and no outro.
            if (!this.ShowIntro())
                return -1;

            if (!this.ParseArguments(args))
            {
                // Invalid arguments still print help and the outro, so correct usage appears next
                // to the error.
                this.ShowHelp();
                this.ShowOutro();
                return -1;
            }

            // A help request skips Main and counts as success.
            if (this.Args.ShowHelp)
            {
                this.ShowHelp();
                this.ShowOutro();
                return 0;
            }

            if (this.Ctrl.Echo) ShowArguments();

            if (!this.ExecuteMain())
            {
                this.ShowOutro();
                return -1;
            }

            this.ShowOutro();
            return 0;
        }

        /// <summary>
        /// Accessor to app information.
        /// </summary>
        protected ApplicationInfo AppInfo { get; private set; }

        /// <summary>
        /// Accessor to Application arguments instance
        /// </summary>
        protected T Args { get; private set; }

        /// <summary>
        /// Static Console Property
        /// </summary>
        public static CommandConsole Cmd { get { return CommandApplication<T>.s_cmd; } } 
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so every CommandApplication
        /// instance with the same T shares this one console.
        /// </summary>
        private static CommandConsole s_cmd = new CommandConsole();

        /// <summary>
        /// Accessor to control instance
        /// </summary>
        private CommandControlArguments Ctrl { get; set; }

        /// <summary>
        /// Accessor to the App Type
        /// </summary>
        private CommandApplicationType AppType { get; set; }

        /// <summary>
        /// Primary timer for the application...
        /// </summary>
        private System.Diagnostics.Stopwatch Timer { get; set; }

        /// <summary>
        /// Start the application timer...
        /// </summary>
        private void StartTimer()
        {
            // A new stopwatch is created for each run. StopTimer needs StartTimer to have run
            // first. Both are gated by Ctrl.Timed and both are skipped under Ctrl.Quiet, and the
            // outro is only reached after ShowIntro succeeded.
            this.Timer = new Stopwatch();
            this.Timer.Start();
        }

        /// <summary>
        /// Stop the primary application timer
        /// </summary>
        private void StopTimer()
        {
            this.Timer.Stop();
        }

        private bool ShowIntro()
        {
            // Quiet suppresses the intro, help and outro. Because the timer starts here, it also
            // switches timing off.
            if (this.Ctrl.Quiet)
                return true;

            try
            {
                Intro();
                CommandApplication<T>.Cmd.WriteLine();
                if (this.Ctrl.Timed)
                {
                    // The timer starts after the intro text, so it measures parsing, help or Main,
                    // up to the stop in ShowOutro.
                    CommandApplication<T>.Cmd.WriteLine("[timer starting at {0}]", System.DateTime.Now.ToLongTimeString()).WriteLine();
                    this.StartTimer();
                }
                return true;
            }
            catch (Exception aex)
            {
                ShowRuntimeException(aex);
            }

            return false;
        }

        /// <summary>
        /// Intro
        ///
        /// ------------------------------------------------------------------------
        /// This method outputs the intro text for the console application. Remove
        /// an empty space and all of the text to remove this output entirely.
        /// 
        /// ------------------------------------------------------------------------
        /// </summary>
        protected virtual void Intro()
        {
            // Overrides may replace the banner. An exception here fails the run before any
            // argument is parsed.
            CommandAnnouncer ar = new CommandAnnouncer();
            ar.Intro(CommandApplication<T>.Cmd, this.AppInfo);
        }
        
        /// <summary>
        /// Parsing starts from a new T each time, so no values survive from an earlier run.
        /// Validation is skipped when help was requested, so the help switch works even when
        /// required options are missing. ArgumentException and its subclasses, such as
        /// ArgumentNullException, are reported as usage errors, and anything else as a runtime
        /// error. In both cases the result is false.
        /// </summary>
        private bool ParseArguments(string[] args)
        {
            try
            {
                // create the real args
                this.Args = new T();
                this.Args.Parse(args, false, this.Ctrl.Strict);
                if(!this.Args.ShowHelp)
                    Args.Validate();
                return true;
            }
            catch (System.ArgumentException aex)
            {
                ShowArgumentError(aex);
            }
            catch (Exception ex)
            {
                ShowRuntimeException(ex);
            }

            return false;
        }

        /// <summary>
        /// Exceptions thrown by an overridden ArgumentError are swallowed, so reporting a usage
        /// error cannot stop Run from going on to help and the outro.
        /// </summary>
        private void ShowArgumentError(ArgumentException aex)
        {
            try
            {
                ArgumentError(aex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// ArgumentError
        ///
        /// ------------------------------------------------------------------------
        /// This method is overridable to allow for different output when app
        /// arguments are not valid; generally the app should bail out at the 
        /// end of this execution.
        /// 
        /// ------------------------------------------------------------------------
        /// </summary>
        protected virtual void ArgumentError(ArgumentException aex)
        {
            CommandAnnouncer ar = new CommandAnnouncer();
            ar.ArgumentError(CommandApplication<T>.Cmd, aex);
        }

        /// <summary>
        /// Writes each argument of the command with the value it parsed; lists are joined by commas.
        /// </summary>
        private void ShowArguments()
        {
            CommandApplication<T>.Cmd.PushStyle(ConsoleStyle.Info).WriteLine("ARGUMENT VALUES:").PopStyle();
            CommandApplication<T>.Cmd.SetGrid()
                .AddConstantColumn(3, ' ')
                .AddFixedWidthColumn(36, CommandGrid.TextAlign.Left)
                .AddConstantColumn(1, ' ')
                .AddVariableWidthColumn();

            foreach (var prop in ReflectionUtil.RetrievePropertyList<ArgumentAttributeBase>(this.Args))
            {
                object value = prop.Item1.GetValue(this.Args, null);
                if (value is System.Collections.IEnumerable && !(value is string))
                    value = string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>());
                CommandApplication<T>.Cmd.WriteGridRow("-" + (prop.Item2.FullName ?? prop.Item2.ShortName), value);
            }
            CommandApplication<T>.Cmd.WriteLine();
        }

        /// <summary>
        /// An exception from Main is reported and treated like a false return, which gives exit
        /// code -1.
        /// </summary>
        private bool ExecuteMain()
        {
            try
            {
                return Main(this.Args);
            }
            catch (Exception ex)
            {
                ShowRuntimeException(ex);
            }

            return false;
        }

        private void ShowControlHelp()
        {
            if (this.Ctrl.Quiet)
                return;

            var props = ReflectionUtil.RetrievePropertyList<ArgumentAttributeBase>(this.Args);
            CommandAnnouncer ar = new CommandAnnouncer();
            ar.ControlHelp(CommandApplication<T>.Cmd, AppInfo, props);
        }

        private bool ShowHelp()
        {
            // In quiet mode help is skipped but still counts as shown.
            if (this.Ctrl.Quiet)
                return true;

            try
            {
                Help();
                return true;
            }
            catch (Exception ex)
            {
                ShowRuntimeException(ex);
            }

            return false;
        }

        /// <summary>
        /// Help
        ///
        /// ------------------------------------------------------------------------
        /// Allows custom output for help in the app; at the time of this call,
        /// the app arguments have been successfully parsed and validated and
        /// can be queried to drive the help...
        /// 
        /// ------------------------------------------------------------------------
        /// </summary>
        protected virtual void Help()
        {
            if (this.Ctrl.Quiet)
                return;

            var props = ReflectionUtil.RetrievePropertyList<ArgumentAttributeBase>(this.Args);
            CommandAnnouncer ar = new CommandAnnouncer();
            ar.Help(CommandApplication<T>.Cmd, AppType, AppInfo, props);
        }

        /// <summary>
        /// The timer is stopped and reported before Outro runs, so the custom closing text falls
        /// outside the measured time.
        /// </summary>
        private bool ShowOutro()
        {
            if (this.Ctrl.Quiet)
                return true;

            try
            {
                CommandApplication<T>.Cmd.WriteLine();
                if (this.Ctrl.Timed)
                {
                    this.StopTimer();
                    // TimeSpan.ToString prints the elapsed time as hours, minutes and seconds with
                    // fractional seconds, plus days when the run takes that long.
                    CommandApplication<T>.Cmd.WriteLine("[timer stopped at {0} : total time is {1}]", System.DateTime.Now.ToLongTimeString(), this.Timer.Elapsed.ToString()).WriteLine();
                }
                Outro();
                return true;
            }
            catch(Exception ex)
            {
                ShowRuntimeException(ex);
            }

            return false;
        }

        /// <summary>
        ///
        ///
        /// ------------------------------------------------------------------------
        /// Final text out...  Remove call or return and empty line to remove this 
        /// output entirely
        /// 
        /// ------------------------------------------------------------------------
        /// </summary>
        protected virtual void Outro()
        {
            CommandAnnouncer ar = new CommandAnnouncer();
            ar.Outro(CommandApplication<T>.Cmd);
        }

        /// <summary>
        /// Every runtime error passes through here. Unlike ShowArgumentError it has no catch, so an
        /// exception thrown by an overridden RuntimeException leaves Run.
        /// </summary>
        private void ShowRuntimeException(Exception ex)
        {
            RuntimeException(ex);
        }

        /// <summary>
        /// RuntimeException...
        /// </summary>
        /// <param name="ex">An exception</param>
        protected virtual void RuntimeException(Exception ex)
        {
            CommandAnnouncer ar = new CommandAnnouncer();
            ar.RuntimeException(CommandApplication<T>.Cmd, ex);
        }

    }
}
