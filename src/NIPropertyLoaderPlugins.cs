/*
 * Registers a single tab-delimited text format with the TestStand property loader.
 * NIPropertyLoaderPlugins is exported through MEF as the IPropertyLoaderPlugins collection and,
 * once constructed, holds one TXTPropertyLoaderPlugin that the host enumerates. Each Import,
 * ValidateImport, Export or GetImportPropertyItems call first checks its arguments for null. It
 * then builds a fresh TXTFileFormatOptions from the context and the plugin-specific options, and
 * hands those options to a TXTReader or TXTWriter that does the file work. No state is kept
 * between calls, and several of the option, alias and source-browsing entry points throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Composition;
using NationalInstruments.TestStand.PropertyLoader;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.PropertyLoader.Utility;

namespace NationalInstruments.TestStand.PropertyLoader.ZALVENO
{
	#region NIPropertyLoaderPlugins Class
	/// <summary>
	/// The NIPropertyLoaderPlugins can contain one or more IPropertyLoaderPlugins.
	/// </summary>
	[Export(typeof(IPropertyLoaderPlugins))]
	public class NIPropertyLoaderPlugins : IPropertyLoaderPlugins
	{
        /// <summary>
        /// Backing list for Count and both enumerators; it is private and only the constructor adds
        /// to it, so Count is always 1.
        /// </summary>
        private List<IPropertyLoaderPlugin> mPropertyLoaderPlugins = new List<IPropertyLoaderPlugin>();

        /// <summary>
		/// Constructor
		/// </summary>
		public NIPropertyLoaderPlugins()
		{
            mPropertyLoaderPlugins.Add(new TXTPropertyLoaderPlugin());
        }

        public int Count
        {
            get
            {
                return mPropertyLoaderPlugins.Count;
            }
        }

        public IEnumerator<IPropertyLoaderPlugin> GetEnumerator()
        {
            return mPropertyLoaderPlugins.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator that IEnumerable requires; it returns the same list
        /// enumerator as the generic overload.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mPropertyLoaderPlugins.GetEnumerator();
        }
    }
    #endregion

    #region TXTPropertyLoaderPlugin class
    /// <summary>
    /// One file-format plugin for tab-delimited .txt property loader files; it has no fields, so
    /// every call works only from its arguments.
    /// </summary>
    internal class TXTPropertyLoaderPlugin : IPropertyLoaderPlugin
    {

        public TXTPropertyLoaderPlugin()
        {
        }

        public void GetPluginInformation(PropertyLoaderPluginInfo pluginInformation)
        {
            if (pluginInformation == null)
            {
                throw new ArgumentNullException("pluginInformation");
            }

            // Fixed values that describe this plugin to the host: a file-format source whose files
            // use the txt extension, plus its description, icon and identifier.
            pluginInformation.Id = "28EE5C36-0A80-4E4D-BFB9-19FE8A294614";
            pluginInformation.Type = SourceType.FileFormat;
            pluginInformation.Description = "NI TXT File Format";
            pluginInformation.FormatDescription = "NI Tab Delimited Text (*.txt)";
            pluginInformation.Extension = "txt";
            pluginInformation.IconName = "ni_file.ico";
        }

        /// <summary>
        /// Creates an empty instance of the engine named type that holds this plugin's options.
        /// Import and ValidateImport get the import type and Export gets the export type; any other
        /// operation returns null.
        /// </summary>
        public PropertyObject GetPluginSpecificOptions(PropertyLoaderContext propertyLoaderContext)
        {
            if (propertyLoaderContext == null)
            {
                throw new ArgumentNullException("propertyLoaderContext", "Parameter propertyLoaderContext cannot be empty.");
            }

            PropertyObject liSettingObj = null;

            //Get Option Schema
            if ((propertyLoaderContext.Operation == Operation.Import) || (propertyLoaderContext.Operation == Operation.ValidateImport))
            {
                // The named type "ZALVENOFileImportOptions" must already exist as a type in the
                // engine, because the plugin never defines it.
                liSettingObj = propertyLoaderContext.Engine.NewPropertyObject
                                    (PropertyValueTypes.PropValType_NamedType, false, "ZALVENOFileImportOptions", 0);
            }
            else if (propertyLoaderContext.Operation == Operation.Export)
            {
                liSettingObj = propertyLoaderContext.Engine.NewPropertyObject
                                   (PropertyValueTypes.PropValType_NamedType, false, "ZALVENOFileExportOptions", 0);
            }

            return liSettingObj;
        }

        /// <summary>
        /// No summary text is produced for the options, and any call throws NotSupportedException,
        /// like the other entry points here that only throw.
        /// </summary>
        public string GetPluginSpecificOptionsSummary(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions)
        {
            throw new NotSupportedException();
        }

        public void DisplayPluginSpecificOptionsHelp(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tells the host that the TXT format supports alias names and groups; only the override
        /// options object is checked for null because the context is never read.
        /// </summary>
        public void GetOverrideOption(PropertyLoaderContext propertyLoaderContext, OverrideOptions propertyLoaderOverrideOptions)
        {
            if (propertyLoaderOverrideOptions == null)
            {
                throw new ArgumentNullException("propertyLoaderOverrideOptions");
            }

            propertyLoaderOverrideOptions.SupportsAliases = true;
            propertyLoaderOverrideOptions.SupportsGroups = true;
        }

        public void ConfigurePluginSpecificOptions(PropertyLoaderContext propertyLoaderContext, PropertyObject options, SequenceFileLoader sequenceFileLoader)
        {
            throw new NotSupportedException();
        }

        public void ImportAlias(PropertyLoaderContext propertyLoaderContext, AliasNames aliasNames)
        {
            throw new NotSupportedException();
        }

        public void ExportAlias(PropertyLoaderContext propertyLoaderContext, AliasNames aliasNames)
        {
            throw new NotSupportedException();
        }
        public void Import(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
                ImportOptions importOptions, PropertyObject pluginSpecificOptions, out string importSummary)
        {
            if (propertyLoaderContext == null)
            {
                throw new ArgumentNullException("propertyLoaderContext");
            }

            if (sequenceFileLoader == null)
            {
                throw new ArgumentNullException("sequenceFileLoader");
            }

            if (importOptions == null)
            {
                throw new ArgumentNullException("importOptions");
            }

            if (pluginSpecificOptions == null)
            {
                throw new ArgumentNullException("pluginSpecificOptions");
            }

            // Constructing the options also validates them, so an empty SourceLocation throws
            // InvalidDataException before the reader touches the disk.
            TXTFileFormatOptions txtFileFormatOptions = new TXTFileFormatOptions(propertyLoaderContext, pluginSpecificOptions, sequenceFileLoader);
            // The reader applies the file's data through the sequence file loader. No
            // SourceContents is passed and readOnlyComments is false, so rows are treated as real
            // data and not only as comments.
            TXTReader txtReader = new TXTReader(propertyLoaderContext, sequenceFileLoader, null, txtFileFormatOptions, false);
            // A missing file rethrows FileNotFoundException. Any other failure is rethrown as an
            // InvalidDataException that names the path, the line and the original message.
            txtReader.Import();
            // No summary is built; callers get an empty string rather than null.
            importSummary = "";
        }

        public void Export(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
                ExportOptions exportOptions, PropertyObject pluginSpecificOptions, out string exportSummary)
        {
            if (propertyLoaderContext == null)
            {
                throw new ArgumentNullException("propertyLoaderContext");
            }

            if (sequenceFileLoader == null)
            {
                throw new ArgumentNullException("sequenceFileLoader");
            }

            if (exportOptions == null)
            {
                throw new ArgumentNullException("exportOptions");
            }

            if (pluginSpecificOptions == null)
            {
                throw new ArgumentNullException("pluginSpecificOptions");
            }

            // For Export, validation also requires either the category column or alias names on
            // the whole structure; with neither, InvalidDataException is thrown here.
            TXTFileFormatOptions txtFileFormatOptions = new TXTFileFormatOptions(propertyLoaderContext, pluginSpecificOptions, sequenceFileLoader);
            // When the target file already exists, the writer backs it up and rereads it for
            // comments only before it writes the new rows.
            TXTWriter txtWriter = new TXTWriter(propertyLoaderContext, sequenceFileLoader, txtFileFormatOptions);
            txtWriter.Export();
            exportSummary = "";
        }

        public void ValidateImport(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
            ImportOptions importOptions, PropertyObject pluginSpecificOptions)
        {
            if (propertyLoaderContext == null)
            {
                throw new ArgumentNullException("propertyLoaderContext");
            }

            if (sequenceFileLoader == null)
            {
                throw new ArgumentNullException("sequenceFileLoader");
            }

            if (importOptions == null)
            {
                throw new ArgumentNullException("importOptions");
            }

            if (pluginSpecificOptions == null)
            {
                throw new ArgumentNullException("pluginSpecificOptions");
            }

            // Runs the same read as Import, with the same options and reader settings, but returns
            // no summary; any failure surfaces as the reader's exception.
            TXTFileFormatOptions txtFileFormatOptions = new TXTFileFormatOptions(propertyLoaderContext, pluginSpecificOptions, sequenceFileLoader);
            TXTReader txtReader = new TXTReader(propertyLoaderContext, sequenceFileLoader, null, txtFileFormatOptions, false);
            txtReader.Import();
        }

        public void GetImportPropertyItems(PropertyLoaderContext propertyLoaderContext, ImportPropertyItems importPropertyItems, PropertySourceGroups propertySourceGroups, Options options, PropertyObject pluginSpecificOptions)
        {
            if (propertyLoaderContext == null)
            {
                throw new ArgumentNullException("propertyLoaderContext");
            }

            if (importPropertyItems == null)
            {
                throw new ArgumentNullException("importPropertyItems");
            }

            if (propertySourceGroups == null)
            {
                throw new ArgumentNullException("propertySourceGroups");
            }

            if (pluginSpecificOptions == null)
            {
                throw new ArgumentNullException("pluginSpecificOptions");
            }

            // There is no sequence file loader here, so the alias-name check is skipped and
            // UseAliasNameColumn stays false.
            TXTFileFormatOptions txtFileFormatOptions = new TXTFileFormatOptions(propertyLoaderContext, pluginSpecificOptions, null);
            // The reader gets this SourceContents and no sequence file loader, so interpreted
            // items go into the caller's importPropertyItems and propertySourceGroups rather than
            // into a sequence file.
            SourceContents sourceContents = new SourceContents(importPropertyItems, propertySourceGroups);
            TXTReader txtReader = new TXTReader(propertyLoaderContext, null, sourceContents, txtFileFormatOptions, false);
            txtReader.Import();
        }

        /// <summary>
        /// Viewing or browsing the source file is not offered by this plugin; both calls throw
        /// NotSupportedException.
        /// </summary>
        public void ViewPropertyLoaderSource(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions)
        {
            throw new NotSupportedException();
        }

        public string BrowsePropertyLoaderSource(PropertyLoaderContext propertyLoaderContext, string sourceLocation, PropertyObject pluginSpecificOptions)
        {
            throw new NotSupportedException();
        }
    }

    #endregion
}
