/*
 * Dispatches a command-line invocation to one of the command apps discovered at construction. Run
 * parses the base control arguments, then may show control help or carry out an argument-set
 * action (save, list, delete, view or load). It then picks the target app and calls its non-public
 * ControlRun method through reflection. Errors caught along the way are printed through the
 * announcer and give -1; help and completed argument-set actions give 0. Each Show helper builds
 * its own console, announcer and app info, and prints the intro and outro only when Quiet is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrania.Common;

namespace Evrania.Command {
	public class CommandControl {
		private CommandControlArguments Args { get; set; }
		/// <summary>
		/// Filled once in the constructor; ResolveExecutingApp matches the command against this
		/// list.
		/// </summary>
		private IEnumerable<CommandApplicationType> Apps { get; set; }
		/// <summary>
		/// Set only after resolution succeeds; its DeclaredType is the type instantiated and
		/// invoked.
		/// </summary>
		private CommandApplicationType ExecutingApp { get; set; }
		/// <summary>
		/// May be null; it is only passed through to the announcer's command help.
		/// </summary>
		private string HelpFile { get; set; }

		public CommandControl( string helpfile=null ) {
			this.Args = new CommandControlArguments();
			this.Apps = new CommandApplicationIdentifier().IdentifyCommandApps();
			this.HelpFile = helpfile;
		}

		public int Run( string[] args ) {
			return this.Run( string.Empty, args );
		}

		/// <summary>
		/// Uses the InvokeCommand of the app whose DeclaredType is T. The loop does not stop early,
		/// so if several entries match, the last one wins. With no match the command stays empty,
		/// and the command is then taken from the parsed arguments.
		/// </summary>
		public int Run<T>( string[] args ) where T : IExecutingApplication {
			var invokeCommand = string.Empty;

			foreach ( var app in this.Apps ) {
				if ( app.DeclaredType == typeof( T ) ) {
					invokeCommand = app.InvokeCommand;
				}
			}

			return this.Run( invokeCommand, args );
		}

		public int Run( string command, string[] args ) {
			// Parse base arguments...
			try {
				// Validation errors and parse errors both surface as ArgumentException and are
				// reported by ShowArgumentError.
				this.Args.Parse( args, true, false );
				this.Args.Validate();

				// A non-empty explicit command replaces any parsed one. For example, Run("build",
				// args) runs "build" even if the args name another command. An empty explicit
				// command leaves a parsed command intact.
				if ( !string.IsNullOrEmpty( command ) || this.Args.Command == null ) {
					this.Args.Command = command;
				}
			} catch ( ArgumentException aex ) {
				this.ShowArgumentError( aex );
				return -1;
			}

			// Show command controls help file...
			if ( this.Args.ShowControlHelp ) {
				this.ShowControlHelp();
				return 0;
			}

			// Use arg set...
			if ( this.Args.IsArgSetCommand ) {
				// The repository gets both the parsed control arguments and the raw args, which it
				// later turns into the app's arguments.
				var argSetRepo = new ArgumentSetRepository( this.Args, args );
				var argSetAction = argSetRepo.GetAction();

				// Save, List, Delete and View report their result and end the run with 0. Load
				// does not return; it falls through so the loaded set drives the app invocation
				// below.
				if ( argSetAction != ArgumentSetAction.None ) {
					try {
						switch ( argSetAction ) {
							case ArgumentSetAction.Save: {
								this.ShowArgSetSaved( argSetRepo.Save() );
								return 0;
							}
							case ArgumentSetAction.List: {
								this.ShowArgSetList( argSetRepo.List() );
								return 0;
							}
							case ArgumentSetAction.Delete: {
								this.ShowArgSetDelete( argSetRepo.Delete() );
								return 0;
							}
							case ArgumentSetAction.View: {
								this.ShowArgSetView( argSetRepo.View() );
								return 0;
							}
							case ArgumentSetAction.Load: {
								var loaded = argSetRepo.Load();
								if ( loaded == null ) {
									this.ShowArgSetLoadFail();
									return -1;
								}
								// An explicitly supplied command takes precedence; the loaded
								// set's "-command" value is used only when none was given.
								if ( string.IsNullOrEmpty( this.Args.Command ) ) {
									this.Args.Command = CommandArguments.GetArgValue<string>( loaded.ArgumentSet, null, "-command", null );
								}
								break;
							}
						}
					} catch ( Exception ex ) {
						this.ShowExecutionError( ex );
						return -1;
					}
				}

				// This runs even when the action is None, so inside the arg-set path the app
				// always receives the repository's arguments rather than the raw args.
				args = argSetRepo.GetApplicationArgs();
			}

			// Invoke the executing command app...
			try {
				// An ambiguous choice is treated as a request for help and returns 0. A missing or
				// unknown app is a build error and returns -1.
				this.ExecutingApp = this.ResolveExecutingApp();
			} catch ( AmbiguousMatchException ) {
				this.ShowCommandHelp();
				return 0;
			} catch ( ApplicationException aex ) {
				this.ShowBuildError( aex.Message );
				return -1;
			}

			try {
				var instance = Activator.CreateInstance( this.ExecutingApp.DeclaredType );
				// The app type needs a parameterless constructor and a non-public instance
				// ControlRun that accepts (string[], CommandControlArguments) and returns int. Any
				// failure here, including exceptions thrown inside ControlRun, is reported as an
				// execution error.
				var method = this.ExecutingApp.DeclaredType.GetMethod( "ControlRun", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic );
				
				return ( int ) method.Invoke( instance, new object[] { args, this.Args } );
			} catch ( Exception ex ) {
				this.ShowExecutionError( ex );
				return -1;
			}
		}

		/// <summary>
		/// An empty app list throws ApplicationException. A named command is matched
		/// case-insensitively using invariant culture. With no command, a single app is chosen
		/// automatically. For example, with apps "build" and "deploy" and no command,
		/// AmbiguousMatchException is thrown and Run shows command help.
		/// </summary>
		private CommandApplicationType ResolveExecutingApp() {
			CommandApplicationType retVal = null;

			if ( this.Apps == null || !this.Apps.Any() ) {
				throw new ApplicationException( "no command apps found in assembly" );
			}

			if ( !string.IsNullOrEmpty( this.Args.Command ) ) {
				retVal = this.Apps.FirstOrDefault( a => string.Equals( a.InvokeCommand, this.Args.Command, StringComparison.InvariantCultureIgnoreCase ) );
				if ( retVal == null ) {
					throw new ApplicationException( string.Format( "unable to resolve command app '{0}'", this.Args.Command ) );
				}
			} else {
				if ( this.Apps.Count() > 1 ) {
					throw new AmbiguousMatchException( "unspecified command app invoked" );
				} else {
					retVal = this.Apps.First();
				}
			}

			if ( retVal == null ) {
				throw new ApplicationException( "unable to determine executing command app" );
			}

			return retVal;
		}

		#region Announcer
		/// <summary>
		/// Unlike the other helpers, this one adds no console breaks around the error.
		/// </summary>
		private void ShowArgumentError( ArgumentException aex ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
			}

			announcer.ArgumentError( console, aex );

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowBuildError( string message ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			announcer.BuildError( console, message );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowExecutionError( Exception ex ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			announcer.RuntimeException( console, ex );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowControlHelp() {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			// Control help lists the properties of the control arguments that carry an
			// ArgumentAttributeBase-derived attribute.
			var arguments = ReflectionUtil.RetrievePropertyList<ArgumentAttributeBase>( this.Args );

			announcer.ControlHelp( console, appInfo, arguments );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowCommandHelp() {
			var console  = new CommandConsole();
			var announcer  = new CommandAnnouncer();
			var appInfo = new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			// Apps are identified again here instead of reusing the Apps field.
			var identifier = new CommandApplicationIdentifier();

			// ReSharper disable once AssignNullToNotNullAttribute
			announcer.CommandHelp( console, appInfo, identifier.IdentifyCommandApps(), this.HelpFile );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowArgSetList( IEnumerable<ArgumentSetFile> argsets ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			announcer.ListArgSet( console, argsets );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowArgSetSaved( ArgumentSetFile argset ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			announcer.SaveArgSet( console, argset );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowArgSetDelete( ArgumentSetFile argset ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();
			
			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			announcer.DeleteArgSet( console, argset );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowArgSetView( ArgumentSetFile argset ) {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			announcer.ViewArgSet( console, argset );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}

		private void ShowArgSetLoadFail() {
			var console		= new CommandConsole();
			var announcer	= new CommandAnnouncer();
			var appInfo		= new ApplicationInfo();

			if ( !this.Args.Quiet ) {
				announcer.Intro( console, appInfo );
				console.Break();
			}

			// A failed load is reported through ViewArgSet with a null set.
			announcer.ViewArgSet( console, null );
			console.Break();

			if ( !this.Args.Quiet ) {
				announcer.Outro( console );
			}
		}
		#endregion
	}
}
