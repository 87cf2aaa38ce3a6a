using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.PropertyLoader.Utility;

namespace NationalInstruments.TestStand.PropertyLoader.ZALVENO
{
    /// <summary>
    /// The TXT Reader uses the PropertyLoaderFileDataInterpreter to interpret to interpret the information
    /// from a txt file and populate the SourceContents instance with the interpreted informations
    /// </summary>
    internal class TXTReader
    {   
        #region Private Instance Fields
        /// <summary>
        /// Each instance is used for a single pass over one file; mLineNo keeps the last line read
        /// so errors can report where parsing stopped.
        /// </summary>
        private PropertyLoaderContext mPropertyLoaderContext;
        private TXTFileFormatOptions mPluginOptions;
        private SequenceFileLoader mSequenceFileLoader;
        private SourceContents mSourceContents;
        private bool mReadOnlyComments; 
        private int mLineNo;
        #endregion

        #region Internal Constructor
        /// <summary>
        /// This constructor is used while reading the data of the txt file
        /// </summary>
        /// <param name="propertyLoaderContext">This is the current context in which the plugin is running</param>;
        /// <param name="sequenceFileLoader">This represents the sequence file which has to be imported from a file or exported to file</param>;
        /// <param name="txtFileFormatOptions">This would contain all the plugin specific options which are siffused in plugin loader</param>;
        /// <param name="sourceContents">This is used as the source while doing an import, for all others case it would be null</param>;
        /// <param name="readOnlyComments">If true, the reader will only load comments from the file and not treat any of the data as real.</param>
        internal TXTReader(PropertyLoaderContext propertyLoaderContext,
                            SequenceFileLoader sequenceFileLoader,
                            SourceContents sourceContents,
                            TXTFileFormatOptions txtFileFormatOptions,
                            bool readOnlyComments)
        {
            mPropertyLoaderContext = propertyLoaderContext;
            mPluginOptions = txtFileFormatOptions;
            mSequenceFileLoader = sequenceFileLoader;
            mSourceContents = sourceContents;
            mReadOnlyComments = readOnlyComments;
            mLineNo = 0;
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// This function will trigger the reading of source files and interpretating the informations
        /// </summary>
        internal void Import()
        {
            try
            {
                ReadFile();
            }
            catch (FileNotFoundException)
            {
                // A missing file is rethrown unchanged so callers can tell it apart from a parse
                // error, which is wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                string filePathError = ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, "FILE_PATH_DESCRIPTION", mPluginOptions.Path);
                // mLineNo is one past the failing line, because the post-loop increment and the
                // reader numbering both advance it, so subtracting 1 reports the line where the
                // failure happened. It stays 0 when the failure comes before any line is read, and
                // then the line part is left empty.
                string lineDescription = mLineNo > 0 ? ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, "LINE_NO_DESCRIPTION", Convert.ToString(mLineNo - 1, CultureInfo.CurrentCulture)) : string.Empty;
                string errorDescription = ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, "ERROR_DESCRIPTION", ex.Message);
                string finalErrorDescription = filePathError + Environment.NewLine +
                                               lineDescription + Environment.NewLine +
                                               errorDescription;
                // Every failure other than a missing file becomes InvalidDataException, and the
                // original exception type is discarded, keeping only its message.
                throw new InvalidDataException(finalErrorDescription);
            }
        }
        #endregion

        #region Private Methods

        private void ReadFile()
        {
            string file = mPluginOptions.Path;
            if (!File.Exists(file))
            {
                string filePath = "";
                bool failedOpenException;
                // A relative or moved path is resolved through the engine search directories,
                // which may prompt the user and can add the directory to the search list.
                bool fileFound = mPropertyLoaderContext.Engine.FindFile(mPluginOptions.Path, out filePath, out failedOpenException,
                    FindFilePromptOptions.FindFile_PromptHonorUserPreference, FindFileSearchListOptions.FindFile_AddDirToSrchList_Ask,
                    false, mPropertyLoaderContext.SequenceContext.SequenceFile);
                if (fileFound)
                {
                    file = filePath;
                }
            }

            // This is checked again because FindFile may fail or the user may cancel, leaving the
            // original path unresolved.
            if (!File.Exists(file))
            {
                string errDescription = ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, "FILE_NOT_EXISTS", mPluginOptions.Path);
                throw new FileNotFoundException(errDescription);
            }
                
            // The extension check runs on the resolved path, so a path found through the search
            // must also end in .txt.
            MiscHelper.ValidateFileExtension(mPropertyLoaderContext.Engine, file, TxtPluginConstants.FileExtension);

            using (DelimitedFileReader reader = new DelimitedFileReader(mPropertyLoaderContext.Engine, file))
            {
                reader.Delimiter = '\t';
                reader.EscapeChar = '"';

                // The parsing is shared across plugins; this reader supplies only the
                // tab-delimited line splitting and the line numbers.
                PropertyLoaderFileDataInterpreter interpreter = new PropertyLoaderFileDataInterpreter(mPropertyLoaderContext,
                    mSequenceFileLoader, mSourceContents, mPluginOptions.GetImportPluginOptions(), mReadOnlyComments, false, false, PropertyLoaderSource.Txt);

                IList<string> line;
                while ((line = reader.ReadLine()) != null)
                {
                    mLineNo = reader.LineNo;
                    interpreter.InterpretLine(line, mLineNo);
                }
                // The end-of-file checks below may throw, and this increment keeps their reported
                // line one past the last record.
                ++mLineNo;    // For the last operation to come to line number after the last read record.

                // These three calls must stay in this order: pending data is flushed before the
                // end-of-file checks, and trailing comments are handled last.
                interpreter.ProcessEndOfSource();

                interpreter.ValidateEndOfFile();

                interpreter.HandleUnprocessedCommentsAtEndOfFile();
            }
        }

        #endregion
    }
}
