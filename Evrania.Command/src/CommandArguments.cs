/*
 * Maps raw command-line tokens onto the properties of a derived class by reflection. GetArgSet
 * first folds the tokens into a dictionary keyed by switch name, with one leading dash removed.
 * Parse then walks each property carrying an ArgumentAttributeBase. A matching help switch cuts
 * parsing short; otherwise each property goes to a typed setter chosen by its attribute. The
 * setters read the shared dictionary through GetArgExists and GetArgValue, which try the short
 * name before the full name. In strict mode consumed keys are removed so leftovers can be
 * reported, and every setter failure is gathered and thrown together at the end.
 */
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Evrania.Common;
#endregion

namespace Evrania.Command
{
    /// <summary>
    /// Derived classes declare attributed properties to be filled by Parse, and may override
    /// Validate for checks that span several arguments.
    /// </summary>
    public abstract class CommandArguments
    {
        #region Parsing Fields

        /// <summary>
        /// Accepted spellings for an explicit boolean value. ConvertBooleanValue lowercases its
        /// input first, so 'Yes' or 'F' also match, and text in neither array is an error.
        /// </summary>
        private static string[] s_true = new[] { "true", "t", "yes", "y" };
        private static string[] s_false = new[] { "false", "f", "no", "n" };

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with IsValid true and help off; Parse may later set ShowHelp from the arguments.
        /// </summary>
        public CommandArguments()
        {
            IsValid = true;
            ShowHelp = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills this object's attributed properties from args. control picks which help attribute
        /// may end parsing early. strict adds three checks: a switch given under both of its names,
        /// a repeated switch, and an unknown switch. A failing setter doesn't stop the loop;
        /// failures are collected and thrown once as an ArgumentException whose inner
        /// AggregateException holds each of them. Validate is not called here.
        /// </summary>
        public virtual void Parse(string[] args, bool control, bool strict = false)
        {
            Dictionary<string, string> argset = GetArgSet(args);

            // Each item pairs a property (Item1) with its argument attribute (Item2).
            var arguments = ReflectionUtil.RetrievePropertyList<ArgumentAttributeBase>(this);

            // check for help up front...
            foreach (var arg in arguments)
            {
                // Only help attributes whose ControlArgument equals control are checked. When one
                // is present, Parse returns at once and leaves the other properties unparsed, so
                // help can be shown even when required arguments are missing.
                if (arg.Item2 is HelpOptionAttribute && arg.Item2.ControlArgument == control && SetHelpProperty(arg, argset))
                    return;
            }

            List<Exception> exceptions = new List<Exception>();

            foreach (var arg in arguments)
            {
                try
                {
                    // In strict mode, a switch given under both its short and full names is
                    // rejected before its setter runs. Attributes not in the chain below,
                    // HelpOptionAttribute included, are skipped. After a successful setter in
                    // strict mode, its keys are removed, so only unconsumed keys reach the
                    // leftover scan.
                    if (strict)
                        AssertArgInstance(arg.Item2, argset);

                    // set properties based on attribute
                    if (arg.Item2 is StringOptionAttribute)
                        SetStringProperty(arg, argset);
                    else if (arg.Item2 is BooleanOptionAttribute)
                        SetBooleanProperty(arg, argset);
                    else if (arg.Item2 is IntegerOptionAttribute)
                        SetIntegerProperty(arg, argset);
                    else if (arg.Item2 is FileOptionAttribute)
                        SetFileProperty(arg, argset);
                    else if (arg.Item2 is DirectoryOptionAttribute)
                        SetDirectoryProperty(arg, argset);
                    else if (arg.Item2 is ListOptionAttribute)
                        SetListProperty(arg, argset);
                    else if (arg.Item2 is RegexOptionAttribute)
                        SetRegexProperty(arg, argset);
                    else if (arg.Item2 is EnumOptionAttribute)
                        SetEnumProperty(arg, argset);
                    else if (arg.Item2 is EnumListOptionAttribute)
                        SetEnumListProperty(arg, argset);
                    else if (arg.Item2 is UriOptionAttribute)
                        SetUriProperty(arg, argset);
                    else if (arg.Item2 is EmailOptionAttribute)
                        SetEmailProperty(arg, argset);

                    // remove set args
                    if (strict)
                        RemoveArg(arg.Item2, argset);
                }
                catch (Exception ex)
                {
                    // A failed setter leaves its property as it was, and in strict mode its keys
                    // stay in argset.
                    exceptions.Add(ex);
                }
            }

            // make sure no specified args were left out
            if (strict)
            {
                // Keys beginning with '-' are not reported as leftovers. They come from
                // double-dash tokens or from the leading '-command' entry. A key beginning with
                // '$' is a repeat that AddArgValue stored.
                foreach (KeyValuePair<string, string> kvp in argset)
                {
                    if (!kvp.Key.StartsWith("-"))
                    {
                        if (kvp.Key.StartsWith("$"))
                            exceptions.Add(new ArgumentException(string.Format("duplicate argument values: -{0}", kvp.Key.Substring(1))));
                        else
                            exceptions.Add(new ArgumentException(string.Format("unrecognised argument: -{0}", kvp.Key)));
                    }
                }
            }

            // For example, a missing required switch and a malformed integer both end up as inner
            // exceptions of this one throw.
            if (exceptions.Any())
                throw new ArgumentException("AggegateException", new AggregateException(exceptions));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Matches '-?' or '-help' on the command line, because GetArgSet strips one dash and
        /// yields the keys '?' and 'help'.
        /// </summary>
        [HelpOption("?", "help")]
        public bool ShowHelp { get; set; }

        /// <summary>
        /// Set to true by the constructor; the setter is private and nothing in this class changes
        /// it afterwards.
        /// </summary>
        public bool IsValid { get; private set; }

        #endregion

        #region Private/Internal Methods

        /// <summary>
        /// Sets the help property to whether either of its names appears, with or without a value,
        /// and returns the same flag so Parse can stop.
        /// </summary>
        private bool SetHelpProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            HelpOptionAttribute hOption = prop.Item2 as HelpOptionAttribute;

            switch (GetArgExists(argset, hOption.ShortName, hOption.FullName))
            {
                case ArgExistance.ExistsWithNoValue:
                case ArgExistance.ExistsWithValue:
                    {
                        pInfo.SetValue(this, true, null);
                        return true;
                    }
                case ArgExistance.DoesNotExist:
                default:
                    pInfo.SetValue(this, false, null);
                    return false;
            }
        }

        private void SetStringProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            StringOptionAttribute sOption = prop.Item2 as StringOptionAttribute;

            var existance = GetArgExists(argset, sOption.ShortName, sOption.FullName);
            // A required switch that is absent fails here; an optional absent one falls through to
            // Default.
            if (existance == ArgExistance.DoesNotExist && sOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", sOption.FullName ?? sOption.ShortName));
            // A bare switch with no following words fails even when the option is optional.
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a value with a min length of {1}", sOption.FullName ?? sOption.ShortName, sOption.MinimumLength));

            // make sure the length falls within the specified bounds
            var sVal = GetArgValue(argset, sOption.ShortName, sOption.FullName, sOption.Default);
            // Length bounds are checked only for required options; an optional string of any
            // length is stored as given.
            if (sOption.Required)
            {
                if (sVal == null || sVal.Length < sOption.MinimumLength || sVal.Length > sOption.MaximumLength)
                    throw new ArgumentException(string.Format(" -{0} '{1}' not in required length ({2} - {3})", sOption.FullName ?? sOption.ShortName, sVal, sOption.MinimumLength, sOption.MaximumLength));
            }

            pInfo.SetValue(this, sVal, null);
        }

        /// <summary>
        /// The value is converted by ConvertValue to the type of Default. Non-numeric text makes
        /// Convert.ChangeType throw, and Parse collects that error.
        /// </summary>
        private void SetIntegerProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            IntegerOptionAttribute iOption = prop.Item2 as IntegerOptionAttribute;

            var existance = GetArgExists(argset, iOption.ShortName, iOption.FullName);
            if (existance == ArgExistance.DoesNotExist && iOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", iOption.FullName ?? iOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a value in the range ({1} - {2})", iOption.FullName ?? iOption.ShortName, iOption.MinimumValue, iOption.MaximumValue));

            // make sure the value falls within the specified bounds
            var iVal = GetArgValue(argset, iOption.ShortName, iOption.FullName, iOption.Default);
            // The range check is skipped whenever the result equals Default, whether that value
            // came from the command line or from the fallback. Example: with Default 0 and range
            // 1-10, omitting the switch or passing 0 both store 0, while 11 fails.
            if (iVal != iOption.Default)
            {
                if (iVal < iOption.MinimumValue || iVal > iOption.MaximumValue)
                    throw new ArgumentException(string.Format(" -{0} '{1}' not in required range ({2} - {3})", iOption.FullName ?? iOption.ShortName, iVal, iOption.MinimumValue, iOption.MaximumValue));
            }

            pInfo.SetValue(this, iVal, null);
        }

        private void SetBooleanProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            BooleanOptionAttribute bOption = prop.Item2 as BooleanOptionAttribute;

            bool bVal = bOption.Default;

            // A bare switch inverts Default, so with Default false, '-verbose' gives true.
            // '-verbose no' gives false through ConvertBooleanValue, and an absent switch gives
            // Default. Required is not consulted for booleans.
            switch (GetArgExists(argset, bOption.ShortName, bOption.FullName))
            {
                case ArgExistance.ExistsWithNoValue:
                    bVal = !bOption.Default;
                    break;
                case ArgExistance.ExistsWithValue:
                    // discern the boolean meaning of the value.
                    bVal = ConvertBooleanValue(GetArgValue(argset, bOption.ShortName, bOption.FullName, bOption.Default.ToString()));
                    break;
                case ArgExistance.DoesNotExist:
                default:
                    bVal = bOption.Default;
                    break;
            }

            pInfo.SetValue(this, bVal, null);
        }

        private void SetFileProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            FileOptionAttribute fOption = prop.Item2 as FileOptionAttribute;

            var existance = GetArgExists(argset, fOption.ShortName, fOption.FullName);
            if (existance == ArgExistance.DoesNotExist && fOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", fOption.FullName ?? fOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a file name", fOption.FullName ?? fOption.ShortName));

            // make sure the file exists (fOption.MustExist)
            var fVal = GetArgValue(argset, fOption.ShortName, fOption.FullName, fOption.Default);
            // With no value given and an empty Default, the property is left untouched rather than
            // reset.
            if (!string.IsNullOrEmpty(fVal))
            {
                // File.Exists resolves a relative path against the process's current directory.
                if (fOption.MustExist && !File.Exists(fVal))
                    throw new ArgumentException(string.Format(" -{0} requires that the file '{1}' exists", fOption.FullName ?? fOption.ShortName, fVal));

                pInfo.SetValue(this, new FileInfo(fVal), null);
            }
        }

        private void SetDirectoryProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            DirectoryOptionAttribute dOption = prop.Item2 as DirectoryOptionAttribute;

            var existance = GetArgExists(argset, dOption.ShortName, dOption.FullName);
            if (existance == ArgExistance.DoesNotExist && dOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", dOption.FullName ?? dOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a directory path", dOption.FullName ?? dOption.ShortName));

            // make sure the directory exists (dOption.MustExist)
            var dVal = GetArgValue(argset, dOption.ShortName, dOption.FullName, dOption.Default);
            // As with files, an empty result leaves the property unchanged.
            if (!string.IsNullOrEmpty(dVal))
            {
                // Only an exact '.' or '..' is expanded; other relative paths such as '../x' pass
                // through unchanged.
                dVal = NormaliseDirectory(dVal);
                if (dOption.MustExist && !Directory.Exists(dVal))
                    throw new ArgumentException(string.Format(" -{0} requires that the directory '{1}' exists", dOption.FullName ?? dOption.ShortName, dVal));

                pInfo.SetValue(this, new DirectoryInfo(dVal), null);
            }
        }

        /// <summary>
        /// Resolves '.' to Environment.CurrentDirectory and '..' to the full path of its parent;
        /// any other text is returned unchanged.
        /// </summary>
        private string NormaliseDirectory(string dir)
        {
            if (dir == ".")
                return Environment.CurrentDirectory;
            else if (dir == "..")
                return new DirectoryInfo(Environment.CurrentDirectory).Parent.FullName;

            return dir;
        }

        private void SetListProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            ListOptionAttribute lOption = prop.Item2 as ListOptionAttribute;

            var existance = GetArgExists(argset, lOption.ShortName, lOption.FullName);
            if (existance == ArgExistance.DoesNotExist && lOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", lOption.FullName ?? lOption.ShortName));

            // make sure the value falls within the specified bounds
            if (existance == ArgExistance.ExistsWithValue)
            {
                // The empty fallback is only a formality, since ExistsWithValue guarantees a
                // stored value.
                string listVal = GetArgValue(argset, lOption.ShortName, lOption.FullName, string.Empty);
                if (!string.IsNullOrEmpty(listVal))
                {
                    // Example with Delimiter ',': the tokens 'a,', 'b' and ',c' are joined by
                    // GetArgSet into 'a, b ,c'. That splits into 'a', ' b ' and 'c', which are
                    // trimmed to a, b, c. Empty pieces between adjacent delimiters are dropped
                    // before counting.
                    var vals = listVal.Split(new[] { lOption.Delimiter }, StringSplitOptions.RemoveEmptyEntries);
                    string[] lVals = vals.Select(s => s.Trim()).ToArray();

                    if (lVals.Length < lOption.MininumValueCount || lVals.Length > lOption.MaximumValueCount)
                        throw new ArgumentException(string.Format(" -{0} requires min {1} or max {2} values", lOption.FullName, lOption.MininumValueCount, lOption.MaximumValueCount));

                    pInfo.SetValue(this, lVals, null);
                    return;
                }

                // An empty value, such as an empty-string token, yields an empty array without the
                // count check.
                pInfo.SetValue(this, new string[] { }, null);
                return;
            }
            if (existance == ArgExistance.ExistsWithNoValue)
            {
                // A bare switch gives an empty array rather than Default, and skips the count
                // bounds.
                pInfo.SetValue(this, new string[] { }, null);
                return;
            }

            // not exists gets default
            pInfo.SetValue(this, lOption.Default, null);
        }

        private void SetRegexProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            RegexOptionAttribute rOption = prop.Item2 as RegexOptionAttribute;

            var existance = GetArgExists(argset, rOption.ShortName, rOption.FullName);
            if (existance == ArgExistance.DoesNotExist && rOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", rOption.FullName ?? rOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a value", rOption.FullName ?? rOption.ShortName));

            // make sure the value falls within the specified bounds
            string regVal = GetArgValue(argset, rOption.ShortName, rOption.FullName, rOption.Default);
            // If the option is optional and the value is empty or null (absent switch with no
            // Default), the property is left untouched.
            if (!rOption.Required && string.IsNullOrEmpty(regVal))
                return;

            // Regex.Match succeeds on a match anywhere in the value, so Pattern must carry its own
            // ^ and $ to constrain the whole string.
            if (regVal == null || !System.Text.RegularExpressions.Regex.Match(regVal, rOption.Pattern).Success)
                throw new ArgumentException(string.Format(" -{0} '{1}' does not match specified pattern '{2}'", rOption.FullName ?? rOption.ShortName, regVal, rOption.ValueDescriptor ?? rOption.Pattern));

            pInfo.SetValue(this, regVal, null);
        }

        private void SetEnumProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            EnumOptionAttribute eOption = prop.Item2 as EnumOptionAttribute;

            var aType = prop.Item2.GetType();
            // The enum type is the generic argument of the attribute's IEnumOption interface. A
            // prefix match is used because the Type.Name of a generic interface ends in a backtick
            // and its arity.
            var argType = aType.GetInterfaces().First(t => t.Name.StartsWith("IEnumOption")).GetGenericArguments()[0];

            // A mismatch is a declaration error, thrown as InvalidOperationException, but Parse
            // still collects it like any other failure.
            if (pInfo.PropertyType != argType)
                throw new InvalidOperationException("option type does not match declaring attribute");

            var existance = GetArgExists(argset, eOption.ShortName, eOption.FullName);
            if (existance == ArgExistance.DoesNotExist && eOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", eOption.FullName ?? eOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a value", eOption.FullName ?? eOption.ShortName));

            // The attribute is handled here only as EnumOptionAttribute, so Default is fetched by
            // name from its runtime type. Its text becomes the fallback when the switch is absent.
            var defaultProp = prop.Item2.GetType().GetProperty("Default");
            var d = defaultProp.GetValue(prop.Item2, null);

            string strVal = GetArgValue(argset, eOption.ShortName, eOption.FullName, d.ToString());
            if (strVal == null || !EnumUtils.IsEnumValue(strVal, argType))
                throw new ArgumentException(string.Format(" -{0} '{1}' does not exist in '{2}'", eOption.FullName ?? eOption.ShortName, strVal, eOption.ValueDescriptor ?? "enum value"));

            pInfo.SetValue(this, EnumUtils.ParseEnum(strVal, argType, d.ToString()), null);
        }

        private void SetEnumListProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            EnumListOptionAttribute eOption = prop.Item2 as EnumListOptionAttribute;

            var aType = eOption.GetType();
            var argType = aType.GetInterfaces().First(t => t.Name.StartsWith("IEnumListOption")).GetGenericArguments()[0];

            // The property must be exactly an array of the enum type named by the attribute's
            // IEnumListOption interface.
            if (!pInfo.PropertyType.IsArray || pInfo.PropertyType != argType.MakeArrayType())
                throw new InvalidOperationException("option type does not match declaring attribute");

            var existance = GetArgExists(argset, eOption.ShortName, eOption.FullName);

            // if -delta present with no values, the array is empty, not null
            if (existance == ArgExistance.ExistsWithNoValue)
            {
                // MininumValueCount is checked only for a bare switch; a supplied list is not
                // count-checked.
                if (eOption.MininumValueCount > 0)
                    throw new ArgumentException(string.Format(" -{0} requires a value", eOption.FullName ?? eOption.ShortName));

                // Activator with a length of 0 builds a typed empty array of the enum type.
                pInfo.SetValue(this, Activator.CreateInstance(argType.MakeArrayType(), 0), null);
                return;
            }

            // if it doesnt exist, then use the default assigned by the attribute
            if (existance == ArgExistance.DoesNotExist)
            {
                if (eOption.Required)
                    throw new ArgumentException(string.Format(" -{0} is a required argument", eOption.FullName ?? eOption.ShortName));

                var defaultProp = prop.Item2.GetType().GetProperty("Default");
                // Default is fetched by name from the attribute's runtime type, as in
                // SetEnumProperty.
                pInfo.SetValue(this, defaultProp.GetValue(prop.Item2, null), null);
                return;
            }

            // munge the values and create the list moving on
            string strVal = GetArgValue(argset, eOption.ShortName, eOption.FullName, string.Empty);
            // Values are split on ',' only, with no trimming and no use of a delimiter setting.
            // Empty entries are dropped, so a value of ',,' alone gives no values and fails.
            var values = strVal.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (values == null || values.Length == 0)
                throw new ArgumentException(string.Format(" -{0} requires a value", eOption.FullName ?? eOption.ShortName));

            // The array is filled through IList because its element type is known only at run
            // time. The first value that is not a member of the enum aborts the whole list.
            var list = Activator.CreateInstance(argType.MakeArrayType(), values.Length);
            var il = list as System.Collections.IList;
            for (int i = 0; i < values.Length; i++)
            {
                var v = values[i];
                if (EnumUtils.IsEnumValue(v, argType))
                    il[i] = EnumUtils.ParseEnum(v, argType, null);
                else
                    throw new ArgumentException(string.Format(" -{0} '{1}' does not exist in '{2}'", eOption.FullName ?? eOption.ShortName, v, eOption.ValueDescriptor ?? "enum value"));
            }

            pInfo.SetValue(this, list, null);
        }

        private void SetUriProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            UriOptionAttribute uOption = prop.Item2 as UriOptionAttribute;

            var existance = GetArgExists(argset, uOption.ShortName, uOption.FullName);
            if (existance == ArgExistance.DoesNotExist && uOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", uOption.FullName ?? uOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a value", uOption.FullName ?? uOption.ShortName));

            string strVal = GetArgValue(argset, uOption.ShortName, uOption.FullName, uOption.Default);
            // If the option is optional and the value is empty, the property keeps its current
            // value.
            if (!uOption.Required && string.IsNullOrEmpty(strVal))
                return;

            // Only absolute URIs pass; a value such as 'a/b' with no scheme is rejected.
            if (strVal == null || !Uri.IsWellFormedUriString(strVal, UriKind.Absolute))
                throw new ArgumentException(string.Format(" -{0} '{1}' is not a valid uri", uOption.FullName ?? uOption.ShortName, strVal));

            var uri = new Uri(strVal);
            if (!string.IsNullOrEmpty(uOption.Scheme) && (string.Compare(uri.Scheme, uOption.Scheme, true) != 0))
                throw new ArgumentException(string.Format(" -{0} '{1}' is not a valid {2} uri", uOption.FullName ?? uOption.ShortName, strVal, uOption.Scheme));

            pInfo.SetValue(this, uri, null);
        }

        private void SetEmailProperty(Tuple<PropertyInfo, ArgumentAttributeBase> prop, Dictionary<string, string> argset)
        {
            var pInfo = prop.Item1;
            EmailOptionAttribute eOption = prop.Item2 as EmailOptionAttribute;

            var existance = GetArgExists(argset, eOption.ShortName, eOption.FullName);
            if (existance == ArgExistance.DoesNotExist && eOption.Required)
                throw new ArgumentException(string.Format(" -{0} is a required argument", eOption.FullName ?? eOption.ShortName));
            if (existance == ArgExistance.ExistsWithNoValue)
                throw new ArgumentException(string.Format(" -{0} requires a value", eOption.FullName ?? eOption.ShortName));

            string eVal = GetArgValue(argset, eOption.ShortName, eOption.FullName, eOption.Default);
            if (!eOption.Required && string.IsNullOrEmpty(eVal))
                return;

            if (eVal == null || !System.Text.RegularExpressions.Regex.Match(eVal, @"^[A-Za-z0-9._%-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}$").Success)
                throw new ArgumentException(string.Format(" -{0} '{1}' is not a valid email address", eOption.FullName ?? eOption.ShortName, eVal));

            pInfo.SetValue(this, eVal, null);
        }

        /// <summary>
        /// Groups tokens into name/value pairs. Each valid switch name starts a new entry, and the
        /// non-switch tokens after it are joined with single spaces as its value, or null if there
        /// are none. Words before the first switch go under '-command'. Example: build --quiet -out
        /// a b gives -command=build, -quiet=null and out='a b'.
        /// </summary>
        internal static Dictionary<string, string> GetArgSet(string[] args)
        {
            var argset = new Dictionary<string, string>();
            string argName = null;
            string argVal = null;

            for (int i = 0; i < args.Length; i++)
            {
                if (IsValidArgName(args[i]))
                {
                    // Flushes the pending switch under its name minus one dash. If no switch has
                    // been seen yet, the accumulated words are recorded as the command instead.
                    if (!string.IsNullOrEmpty(argName))
                        AddArgValue(argName.Substring(1), argVal, argset);
                    else if (!string.IsNullOrEmpty(argVal))
                        argset["-command"] = argVal;

                    argName = args[i];
                    argVal = null;
                }
                else
                {
                    if (argVal == null)
                        argVal = args[i];
                    else
                        argVal = argVal + string.Format(" {0}", args[i]);
                }
            }

            // Flushes the final pending switch, or the lone command words, the same way.
            if (!string.IsNullOrEmpty(argName))
                AddArgValue(argName.Substring(1), argVal, argset);
            else if (!string.IsNullOrEmpty(argVal))
                argset["-command"] = argVal;

            return argset;
        }

        /// <summary>
        /// A second occurrence of a name is kept under '$' plus the name, so the strict check in
        /// Parse can report it. Setters read only the first value.
        /// </summary>
        private static void AddArgValue(string arg, string val, Dictionary<string, string> argset)
        {
            if (argset.ContainsKey(arg))
                argset.Add("$" + arg, val);
            else
                argset.Add(arg, val);
        }

        /// <summary>
        /// Accepts '-?' and '--?' as special cases. Otherwise a name is one or two leading dashes
        /// followed by one or more letters only. So '-5', '-a1', '--' and '---x' are all values,
        /// not switch names.
        /// </summary>
        private static bool IsValidArgName(string arg)
        {
            if (arg == "-?" || arg == "--?")
                return true;

            // if not begining with '-' return false.
            if (!arg.StartsWith("-"))
                return false;

            // start after leading '-' or '--'
            int startIndex = arg.StartsWith("--") ? 2 : 1;

            if (arg.Length == startIndex)
                return false;

            // if any non-letters return false
            for (int i = startIndex; i < arg.Length; i++)
            {
                if (!Char.IsLetter(arg[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Lets setters tell an absent switch from a bare one (stored value null) and from one
        /// followed by a value.
        /// </summary>
        internal enum ArgExistance
        {
            DoesNotExist,
            ExistsWithNoValue,
            ExistsWithValue
        };

        /// <summary>
        /// Looks up the short name first and uses the full name only when the short key is missing.
        /// A found value is converted to T; an absent key or a null (bare switch) returns fallback
        /// as it is.
        /// </summary>
        internal static T GetArgValue<T>(Dictionary<string, string> argset, string shortname, string longname, T fallback)
        {
            string val = null;

            if (!string.IsNullOrEmpty(shortname) && argset.ContainsKey(shortname))
                val = argset[shortname];
            else if (!string.IsNullOrEmpty(longname) && argset.ContainsKey(longname))
                val = argset[longname];

            if (val != null)
                return ConvertValue<T>(val);

            return (fallback);
        }

        /// <summary>
        /// Uses the same short-then-full lookup; a stored null means the switch was given with no
        /// following words.
        /// </summary>
        internal static ArgExistance GetArgExists(Dictionary<string, string> argset, string shortname, string longname)
        {
            if (!string.IsNullOrEmpty(shortname) && argset.ContainsKey(shortname))
                return argset[shortname] == null ? ArgExistance.ExistsWithNoValue : ArgExistance.ExistsWithValue;
            else if (!string.IsNullOrEmpty(longname) && argset.ContainsKey(longname))
                return argset[longname] == null ? ArgExistance.ExistsWithNoValue : ArgExistance.ExistsWithValue;

            return ArgExistance.DoesNotExist;
        }

        /// <summary>
        /// Removes both keys before throwing, so the leftover scan in Parse doesn't report them a
        /// second time as unrecognised.
        /// </summary>
        internal static void AssertArgInstance(ArgumentAttributeBase arg, Dictionary<string, string> argset)
        {
            if (!string.IsNullOrEmpty(arg.ShortName) && argset.ContainsKey(arg.ShortName) && !string.IsNullOrEmpty(arg.FullName) && argset.ContainsKey(arg.FullName))
            {
                RemoveArg(arg, argset);
                throw new ArgumentException(string.Format("duplicate argument values: -{0} and -{1}", arg.ShortName, arg.FullName));
            }
        }

        /// <summary>
        /// Deletes whichever of the two keys are present. A '$' duplicate key stays, so strict mode
        /// can still report it.
        /// </summary>
        internal static void RemoveArg(ArgumentAttributeBase arg, Dictionary<string, string> argset)
        {
            if (!string.IsNullOrEmpty(arg.ShortName) && argset.ContainsKey(arg.ShortName))
                argset.Remove(arg.ShortName);
            if (!string.IsNullOrEmpty(arg.FullName) && argset.ContainsKey(arg.FullName))
                argset.Remove(arg.FullName);
        }

        /// <summary>
        /// Convert.ChangeType throws on text that can't become T, for example 'abc' as an int.
        /// </summary>
        internal static T ConvertValue<T>(string value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Matching is case-insensitive via ToLower: 'Y' gives true, and 'off' throws.
        /// </summary>
        private static bool ConvertBooleanValue(string value)
        {
            if (s_true.Contains(value.ToLower()))
                return true;
            if (s_false.Contains(value.ToLower()))
                return false;

            throw new ArgumentException(string.Format("unrecognized switch argument '{0}'", value));
        }

        #endregion

        /// <summary>
        /// Hook for checks that span several arguments. It is empty here and Parse doesn't call it,
        /// so callers invoke it after parsing.
        /// </summary>
        public virtual void Validate()
        {
        }
    }
}
