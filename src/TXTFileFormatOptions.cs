/*
 * Gathers the TXT plugin's settings for one import or export from the property loader context and
 * the plugin-specific options object, and checks them before any file work starts. The constructor
 * runs in a fixed order: defaults first, then the context's source location and alias-name check,
 * then the options object, then validation. Because of that order, later steps override earlier
 * ones and validation sees the final values. The optional column choices are kept as one bit mask,
 * which the Add*Information properties test one bit at a time.
 */
using System;
using System.Globalization;
using System.IO;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.PropertyLoader.Utility;

namespace NationalInstruments.TestStand.PropertyLoader.ZALVENO
{
    /// <summary>
    /// This method would process all the file format specific options to this plugin
    /// </summary>
    /// <param name="propertyLoaderContext">This is the current context in which the plugin is running</param>
    /// <param name="pluginSpecificOptions">This parameter is the simplified version of all plugin specific
    /// options which is present is 'options' set within the PropertyLoaderContext</param>
    internal class TXTFileFormatOptions
    {
        #region Private Members

        private PropertyLoaderContext mPropertyLoaderContext;
        private SequenceFileLoader mSequenceFileLoader;
        /// <summary>
        /// Bit mask of optional columns read from the options object; it stays 0 when that option
        /// is absent, so every Add*Information property then reads false.
        /// </summary>
        private Int64 mOptionalInformations;
        #endregion

        #region Internal Constructor
        internal TXTFileFormatOptions(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions, SequenceFileLoader sequenceFileLoader)
        {
            SetDefaultValues();

            mPropertyLoaderContext = propertyLoaderContext;
            mSequenceFileLoader = sequenceFileLoader;
            ReadPropertyLoaderContextData(); // Read common properties
            // Without an options object, DecimalPoint is never assigned and keeps the char
            // default, while the mask and the flattening mode keep their defaults.
            if (pluginSpecificOptions != null)
            {
                ReadPluginSpecificOption(pluginSpecificOptions);
            }
            ValidateOptions();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// This method copies the plugin specific options from this class to ExportPluginOptions
        /// </summary>
        internal ExportPluginOptions GetExportPluginOptions()
        {
            // Only these six values reach the export side; Path and OverwriteExistingFile stay on
            // this object, where the writer reads them directly.
            ExportPluginOptions options = new ExportPluginOptions();
            options.AddCategoryInformation = AddCategoryInformation;
            options.AddSequenceInformation = AddSequenceInformation;
            options.AddTypeInformation = AddTypeInformation;
            options.DecimalPoint = DecimalPoint;
            options.FlattenPropertyLoaderFile = FlattenPropertyLoaderFile;
            options.UseAliasNameColumn = UseAliasNameColumn;
            return options;
        }

        /// <summary>
        /// This method copies the plugin specific options from this class to ImportPluginOptions
        /// </summary>
        internal ImportPluginOptions GetImportPluginOptions()
        {
            ImportPluginOptions options = new ImportPluginOptions();
            options.DecimalPoint = DecimalPoint;
            return options;
        }
        #endregion
        
        #region Properties
        internal string Path { get; private set; }
        internal char DecimalPoint { get; private set; }
        internal bool AddSequenceInformation
        {
            get
            {
                // Example: a mask of 5 (0x01 | 0x04) makes AddSequenceInformation and
                // AddTypeInformation true and AddCategoryInformation false.
                return (mOptionalInformations & TXTOptionalColumns.Sequence) != TXTOptionalColumns.None;
            }
        }
        internal bool AddCategoryInformation
        {
            get
            {
                return (mOptionalInformations & TXTOptionalColumns.Category) != TXTOptionalColumns.None;
            }
        }

        internal bool AddTypeInformation
        {
            get
            {
                return (mOptionalInformations & TXTOptionalColumns.Type) != TXTOptionalColumns.None;
            }
        }

        /// <summary>
        /// Starts true; the writer sets it to false when the target file already exists, which
        /// makes it back up and reread that file.
        /// </summary>
        internal bool OverwriteExistingFile { get; set; }
        internal FlattenPropertyLoaderFile FlattenPropertyLoaderFile { get; set; }
        internal bool UseAliasNameColumn { get; set; }
        #endregion

        #region Private Methods
        private void SetDefaultValues()
        {
            Path = "";
            OverwriteExistingFile = true;
            FlattenPropertyLoaderFile = FlattenPropertyLoaderFile.FlattenAllLoops;
            UseAliasNameColumn = false;
        }

        private void ReadPropertyLoaderContextData()
        {
            Path = mPropertyLoaderContext.SourceLocation;
            if (mSequenceFileLoader != null)
            {
                // Whether to use the alias-name column is decided from the loader's structure, not
                // from the options object; with no loader it stays false.
                UseAliasNameColumn = ExportDataHelper.DoesEntireIntermediateStructureHasAliasName(mSequenceFileLoader);
            }
        }

        private void ReadPluginSpecificOption(PropertyObject options)
        {
            // Fetching the DecimalPoint from the option dialog
            string decimalPointOption = options.GetValString(TxtPluginConstants.DecimalPointLookup, 0);
            // An empty value falls back to the current culture's number decimal separator.
            if (string.IsNullOrEmpty(decimalPointOption))
            {
                DecimalPoint = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.CurrentCulture);
            }
            else if (MiscUtil.StringEqualsIgnoreCase("<StationOptionsDecimalPoint>", decimalPointOption))
            {
                // This marker means the station option's localized decimal point is used; the
                // match ignores case, and only the first character of the returned string is kept.
                DecimalPoint = mPropertyLoaderContext.Engine.GetLocalizedDecimalPoint(DecimalPointLocalizationOptions.StationOption)[0];
            }
            else
            {
                // Any other value contributes only its first character; for example ".x" yields
                // '.'.
                DecimalPoint = decimalPointOption[0];
            }

            // Fetching the Optional Columns the user actually wants to export
            if (options.Exists(TxtPluginConstants.OptionalInformationsToExportLookup, 0))
            {
                // The stored number is truncated to an integer before it is used as the column
                // mask.
                mOptionalInformations = (Int64)options.GetValNumber(TxtPluginConstants.OptionalInformationsToExportLookup, 0);
            }


            // Fetching the File Format Options while exporting
            if (options.Exists(TxtPluginConstants.FileFormatTypeLookup, 0))
            {
                // The stored number is cast straight to the enum; when the option is absent, the
                // FlattenAllLoops default remains.
                FlattenPropertyLoaderFile = (FlattenPropertyLoaderFile)(options.GetValNumber(TxtPluginConstants.FileFormatTypeLookup, 0));
            }
        }

        private void ValidateOptions()
        {
            if (string.IsNullOrEmpty(Path))
            {
                throw new InvalidDataException(ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, "EMPTY_FILE_LOCATION"));
            }
            else if (mPropertyLoaderContext.Operation == Operation.Export && !AddCategoryInformation && !UseAliasNameColumn)
            {
                // An export must write the category column or an alias-name column. Example: a
                // mask of 1 with no alias names throws here, while a mask of 3 passes.
                throw new InvalidDataException(ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, "CATAGORY_COL_WITHOUT_ALIAS"));
            }
        }
        #endregion

        #region Private Class

        /// <summary>
        /// Bit values for the optional-column mask; they combine with OR, so 0x07 selects all three
        /// columns.
        /// </summary>
        private abstract class TXTOptionalColumns
        {
            internal const int None = 0x00;
            internal const int Sequence = 0x01;
            internal const int Category = 0x02;
            internal const int Type = 0x04;
        }
        #endregion
    }
}
