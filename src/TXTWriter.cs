using System.Collections.Generic;
using System.IO;
using NationalInstruments.TestStand.PropertyLoader.Utility;

namespace NationalInstruments.TestStand.PropertyLoader.ZALVENO
{
    /// <summary>
    /// This TXTWriter is a container class which would process the sequence informations and create 
    /// text file corresponding to the settings in TXTFileFormatOptions
    /// </summary>
    internal class TXTWriter
    {
        #region Private Instance Fields
        private PropertyLoaderContext mPropertyLoaderContext;
        private TXTFileFormatOptions mPluginOptions;
        private SequenceFileLoader mSequenceFileLoader;
        #endregion

        #region Internal Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyLoaderContext">This is the current context in which the plugin is running</param>
        /// <param name="sequenceFileLoader">This represents the sequence file being exported</param>
        /// <param name="txtFileFormatOptions">This would contain all the plugin specific options which are provided from plugin loader option dialog</param>
        internal TXTWriter(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader, TXTFileFormatOptions txtFileFormatOptions)
        {
            mPropertyLoaderContext = propertyLoaderContext;
            mPluginOptions = txtFileFormatOptions;
            mSequenceFileLoader = sequenceFileLoader;
        }
        #endregion
        
        #region Internal Methods
        /// <summary>
        /// This method would do following operation
        /// 1) Validate the file location
        /// 2) Reinterpret the existing file to abide the append, update, override, duplicate update only modes if these options are selected
        /// 3) Create PropertyLoaderFileDataCreator to collect information to be written in file
        /// 4) Use DelimitedFileWriter to write the List of string in no cost more than 2 iteration of List (If ACCESS is available)
        /// </summary>
        internal void Export()
        {
            // Step 1: Validating File Extension
            MiscHelper.ValidateFileExtension(mPropertyLoaderContext.Engine, mPluginOptions.Path, TxtPluginConstants.FileExtension);
            MiscHelper.ValidateIfAbsolutePath(mPropertyLoaderContext.Engine, mPluginOptions.Path);

            // An existing target file is always merged, never overwritten, whatever the caller
            // set.
            if (File.Exists(mPluginOptions.Path))
            {
                mPluginOptions.OverwriteExistingFile = false;
            }

            // Step 2
            if (!mPluginOptions.OverwriteExistingFile)
            {
                // The backup is taken before the existing file is read, so a failed merge still
                // leaves a copy.
                MiscHelper.BackupFile(mPluginOptions.Path);
                // Reading with readOnlyComments loads only the existing file's comments, so they
                // can be kept in the new output.
                TXTReader txtReader = new TXTReader(mPropertyLoaderContext, mSequenceFileLoader, null, mPluginOptions, true);
                txtReader.Import();
            }

            // Step 3
            PropertyLoaderFileDataCreator creator = new PropertyLoaderFileDataCreator(mPropertyLoaderContext,
                                                                                      mSequenceFileLoader,
                                                                                      mPluginOptions.GetExportPluginOptions());
            LinkedList<List<CellData>> dataToInsertInFile = creator.GetDataToInsertInFile();


            // Step 4
            string directoryName = Path.GetDirectoryName(mPluginOptions.Path);
            // Missing parent folders are created; ValidateIfAbsolutePath ensures the path has a
            // directory part.
            Directory.CreateDirectory(directoryName);
            // The writer is opened with false, so the file is rewritten in full; the merge has
            // already happened in memory through the reader above.
            DelimitedFileWriter writer = new DelimitedFileWriter(mPluginOptions.Path, false);
            writer.Delimiter = '\t';
            writer.EscapeChar = '"';
            writer.WriteLines(dataToInsertInFile);
        }
        #endregion
    }
}
