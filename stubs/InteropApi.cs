// Stand-in for the host engine's interop assembly (NationalInstruments.TestStand.Interop.API):
// only the members that the plug-in calls, written here from those calls. It never prompts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NationalInstruments.TestStand.Interop.API
{
    public enum PropertyValueTypes { PropValType_NamedType }
    public enum DecimalPointLocalizationOptions { StationOption }
    public enum FindFilePromptOptions { FindFile_PromptHonorUserPreference }
    public enum FindFileSearchListOptions { FindFile_AddDirToSrchList_Ask }

    public class SequenceFile
    {
        public string Path { get; set; }
    }

    public class SequenceContext
    {
        public SequenceFile SequenceFile { get; set; }
    }

    /// <summary>
    /// Named fields, looked up case aside; reading a field that does not exist throws.
    /// </summary>
    public class PropertyObject
    {
        private Dictionary<string, object> mFields;

        internal PropertyObject(IDictionary<string, object> fields)
        {
            mFields = new Dictionary<string, object>(fields, StringComparer.OrdinalIgnoreCase);
        }

        public string GetValString(string lookupString, int options)
        {
            return (string)mFields[lookupString];
        }

        public double GetValNumber(string lookupString, int options)
        {
            return (double)mFields[lookupString];
        }

        public bool Exists(string lookupString, int options)
        {
            return mFields.ContainsKey(lookupString);
        }

        /// <summary>
        /// A name that does not exist is added here; TestStand's SetValString with options 0
        /// reports an unknown property instead and inserts only with PropOption_InsertIfMissing.
        /// </summary>
        public void SetValString(string lookupString, int options, string newValue)
        {
            mFields[lookupString] = newValue;
        }

        public void SetValNumber(string lookupString, int options, double newValue)
        {
            mFields[lookupString] = newValue;
        }
    }

    public class Engine
    {
        private Dictionary<string, Dictionary<string, object>> mTypes = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        public string StationDecimalPoint { get; set; } = ".";

        public List<string> SearchDirectories { get; } = new List<string>();

        /// <summary>
        /// Reads named types from an INI file: [TypeName] sections of Field = value lines,
        /// a quoted value a string, any other a number.
        /// </summary>
        public void LoadTypePaletteFile(string typePaletteFilePath)
        {
            Dictionary<string, object> fields = null;
            foreach (string rawLine in File.ReadAllLines(typePaletteFilePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    fields = mTypes[line.Substring(1, line.Length - 2)] = new Dictionary<string, object>();
                }
                else if (line.Contains('='))
                {
                    string name = line.Substring(0, line.IndexOf('=')).Trim();
                    string value = line.Substring(line.IndexOf('=') + 1).Trim();
                    fields[name] = value.StartsWith("\"") ? value.Trim('"') : (object)double.Parse(value, CultureInfo.InvariantCulture);
                }
            }
        }

        public PropertyObject NewPropertyObject(PropertyValueTypes valueType, bool asArray, string typeNameParam, int options)
        {
            if (!mTypes.TryGetValue(typeNameParam, out Dictionary<string, object> fields))
            {
                throw new ArgumentException("Unknown type '" + typeNameParam + "'.", "typeNameParam");
            }
            return new PropertyObject(fields);
        }

        public string GetLocalizedDecimalPoint(DecimalPointLocalizationOptions options)
        {
            return StationDecimalPoint;
        }

        /// <summary>
        /// Looks for a relative name in the directory of the sequence file, then in each search directory.
        /// </summary>
        public bool FindFile(string fileToFind, out string absolutePath, out bool userCancelled, FindFilePromptOptions promptOption,
            FindFileSearchListOptions srchListOption, bool isCommand, SequenceFile currentSequenceFile)
        {
            // The prompt and search-list options are ignored, so userCancelled stays false and the
            // search list is never changed, whereas TestStand's FindFile can add the found
            // directory to its search list.
            userCancelled = false;
            IEnumerable<string> directories = SearchDirectories;
            if (currentSequenceFile != null && !string.IsNullOrEmpty(currentSequenceFile.Path))
            {
                directories = directories.Prepend(Path.GetDirectoryName(Path.GetFullPath(currentSequenceFile.Path)));
            }
            absolutePath = directories.Select(directory => Path.GetFullPath(Path.Combine(directory, fileToFind))).FirstOrDefault(File.Exists);
            return absolutePath != null;
        }
    }
}
