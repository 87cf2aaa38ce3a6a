// Stand-in for the property loader's shared utility assembly (NationalInstruments.TestStand.PropertyLoader.Utility):
// a small working replacement, written here from what the plug-in calls, that reads, interprets,
// creates and writes the tab-delimited property files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.PropertyLoader.Utility
{
    public enum PropertyLoaderSource { Txt }

    public static class MiscUtil
    {
        public static bool StringEqualsIgnoreCase(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class ErrorStringHelper
    {
        private static readonly Dictionary<string, string> Messages = new Dictionary<string, string>
        {
            { "EMPTY_FILE_LOCATION", "The file location is empty." },
            { "CATAGORY_COL_WITHOUT_ALIAS", "The Category column can be left out only when every property has an alias name." },
            { "FILE_PATH_DESCRIPTION", "File: {0}" },
            { "LINE_NO_DESCRIPTION", "Line: {0}" },
            { "ERROR_DESCRIPTION", "Error: {0}" },
            { "FILE_NOT_EXISTS", "The file '{0}' does not exist." },
            { "INVALID_FILE_EXTENSION", "The file '{0}' must have the extension '{1}'." },
            { "PATH_NOT_ABSOLUTE", "The path '{0}' is not an absolute path." },
            { "NO_HEADER_ROW", "The file has no header row." },
            { "UNKNOWN_COLUMN", "Unknown column '{0}'." },
            { "MISSING_COLUMNS", "The header row needs a Value column and a Name or Alias column." },
            { "PROPERTY_NOT_FOUND", "No property '{0}' exists in the sequence file." },
            { "INVALID_VALUE", "'{0}' is not a valid {1} value for property '{2}'." },
        };

        public static string GetErrorDescription(Engine engine, string errorCode, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, Messages[errorCode], args);
        }
    }

    public static class MiscHelper
    {
        public static void ValidateFileExtension(Engine engine, string filePath, string extension)
        {
            if (!MiscUtil.StringEqualsIgnoreCase(Path.GetExtension(filePath), extension))
            {
                throw new InvalidDataException(ErrorStringHelper.GetErrorDescription(engine, "INVALID_FILE_EXTENSION", filePath, extension));
            }
        }

        public static void ValidateIfAbsolutePath(Engine engine, string filePath)
        {
            if (!Path.IsPathFullyQualified(filePath))
            {
                throw new InvalidDataException(ErrorStringHelper.GetErrorDescription(engine, "PATH_NOT_ABSOLUTE", filePath));
            }
        }

        public static void BackupFile(string filePath)
        {
            File.Copy(filePath, filePath + ".bak", true);
        }
    }

    public static class ExportDataHelper
    {
        public static bool DoesEntireIntermediateStructureHasAliasName(SequenceFileLoader sequenceFileLoader)
        {
            return sequenceFileLoader.Properties.Count > 0 && sequenceFileLoader.Properties.All(property => !string.IsNullOrEmpty(property.AliasName));
        }
    }

    public class ImportPluginOptions
    {
        public char DecimalPoint { get; set; }
    }

    public class ExportPluginOptions
    {
        public bool AddCategoryInformation { get; set; }
        public bool AddSequenceInformation { get; set; }
        public bool AddTypeInformation { get; set; }
        public char DecimalPoint { get; set; }
        public FlattenPropertyLoaderFile FlattenPropertyLoaderFile { get; set; }
        public bool UseAliasNameColumn { get; set; }
    }

    public class CellData
    {
        internal CellData(string text)
        {
            Text = text ?? "";
        }

        internal string Text { get; }
    }

    /// <summary>
    /// Collects what a preview reads: the items, and each new sequence as a group.
    /// </summary>
    public class SourceContents
    {
        private ImportPropertyItems mImportPropertyItems;
        private PropertySourceGroups mPropertySourceGroups;

        public SourceContents(ImportPropertyItems importPropertyItems, PropertySourceGroups propertySourceGroups)
        {
            mImportPropertyItems = importPropertyItems;
            mPropertySourceGroups = propertySourceGroups;
        }

        internal void Add(PropertyItem item)
        {
            mImportPropertyItems.Add(item);
            if (!string.IsNullOrEmpty(item.Sequence) && !mPropertySourceGroups.Contains(item.Sequence))
            {
                mPropertySourceGroups.Add(item.Sequence);
            }
        }
    }

    /// <summary>
    /// Reads delimited records; a field enclosed in the escape character may hold delimiters,
    /// line breaks and doubled escape characters. LineNo is the line after the record just read.
    /// </summary>
    public class DelimitedFileReader : IDisposable
    {
        private StreamReader mReader;

        public DelimitedFileReader(Engine engine, string filePath)
        {
            mReader = new StreamReader(filePath);
            LineNo = 1;
        }

        public char Delimiter { get; set; }
        public char EscapeChar { get; set; }
        public int LineNo { get; private set; }

        public IList<string> ReadLine()
        {
            if (mReader.Peek() < 0)
            {
                return null;
            }
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool enclosed = false;
            int next;
            while ((next = mReader.Read()) >= 0)
            {
                char character = (char)next;
                if (enclosed)
                {
                    if (character != EscapeChar)
                    {
                        LineNo += character == '\n' ? 1 : 0;
                        cell.Append(character);
                    }
                    else if (mReader.Peek() == EscapeChar)
                    {
                        cell.Append((char)mReader.Read());
                    }
                    else
                    {
                        enclosed = false;
                    }
                }
                else if (character == EscapeChar && cell.Length == 0)
                {
                    enclosed = true;
                }
                else if (character == Delimiter)
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else if (character == '\n')
                {
                    break;
                }
                else if (character != '\r')
                {
                    cell.Append(character);
                }
            }
            cells.Add(cell.ToString());
            LineNo++;
            return cells;
        }

        public void Dispose()
        {
            mReader.Dispose();
        }
    }

    /// <summary>
    /// Writes delimited rows, enclosing a field that holds the delimiter, the escape character,
    /// a line break, or leading or trailing spaces; WriteLines closes the file itself.
    /// </summary>
    public class DelimitedFileWriter
    {
        private string mFilePath;
        private bool mAppend;

        public DelimitedFileWriter(string filePath, bool append)
        {
            mFilePath = filePath;
            mAppend = append;
        }

        public char Delimiter { get; set; }
        public char EscapeChar { get; set; }

        public void WriteLines(IEnumerable<List<CellData>> rows)
        {
            using (StreamWriter writer = new StreamWriter(mFilePath, mAppend))
            {
                foreach (List<CellData> row in rows)
                {
                    writer.WriteLine(string.Join(Delimiter.ToString(), row.Select(cell => Escape(cell.Text))));
                }
            }
        }

        private string Escape(string text)
        {
            if (text.IndexOfAny(new[] { Delimiter, EscapeChar, '\r', '\n' }) < 0 && text.Trim(' ') == text)
            {
                return text;
            }
            string escape = EscapeChar.ToString();
            return escape + text.Replace(escape, escape + escape) + escape;
        }
    }

    /// <summary>
    /// Interprets the records of a property file: comment rows (first cell beginning with //),
    /// a header row naming the columns, then one property a row.
    /// </summary>
    public class PropertyLoaderFileDataInterpreter
    {
        private static readonly string[] Columns = { "Sequence", "Category", "Name", "Alias", "Type", "Value" };

        private PropertyLoaderContext mPropertyLoaderContext;
        private SequenceFileLoader mSequenceFileLoader;
        private SourceContents mSourceContents;
        private NumberFormatInfo mNumberFormat;
        private bool mReadOnlyComments;
        private Dictionary<string, int> mColumns;
        private List<string> mComments = new List<string>();
        private List<KeyValuePair<PropertyItem, object>> mValues = new List<KeyValuePair<PropertyItem, object>>();
        private List<PropertyItem> mPreviewItems = new List<PropertyItem>();

        public PropertyLoaderFileDataInterpreter(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
            SourceContents sourceContents, ImportPluginOptions importOptions, bool readOnlyComments, bool unusedFlag, bool otherUnusedFlag,
            PropertyLoaderSource source)
        {
            mPropertyLoaderContext = propertyLoaderContext;
            mSequenceFileLoader = sequenceFileLoader;
            mSourceContents = sourceContents;
            mNumberFormat = new NumberFormatInfo { NumberDecimalSeparator = importOptions.DecimalPoint.ToString() };
            mReadOnlyComments = readOnlyComments;
        }

        public void InterpretLine(IList<string> cells, int lineNo)
        {
            if (cells.All(string.IsNullOrWhiteSpace))
            {
                return;
            }
            if (cells[0].TrimStart().StartsWith("//"))
            {
                mComments.Add(string.Join("\t", cells));
            }
            else if (mReadOnlyComments)
            {
                return;
            }
            else if (mColumns == null)
            {
                ReadHeader(cells);
            }
            else
            {
                PropertyItem row = new PropertyItem
                {
                    Sequence = Cell(cells, "Sequence"), Category = Cell(cells, "Category"), Name = Cell(cells, "Name"),
                    AliasName = Cell(cells, "Alias"), Type = Cell(cells, "Type"), Value = Cell(cells, "Value")
                };
                if (mSequenceFileLoader == null)
                {
                    mPreviewItems.Add(row);
                    return;
                }
                List<PropertyItem> properties = mSequenceFileLoader.Properties.Where(property => IsNamedBy(property, row)).ToList();
                if (properties.Count == 0)
                {
                    throw new InvalidDataException(Error("PROPERTY_NOT_FOUND", row.AliasName ?? row.Name));
                }
                foreach (PropertyItem property in properties)
                {
                    mValues.Add(new KeyValuePair<PropertyItem, object>(property, ConvertValue(property, (string)row.Value)));
                }
            }
        }

        public void ProcessEndOfSource()
        {
            if (mPropertyLoaderContext.Operation == Operation.Import)
            {
                foreach (KeyValuePair<PropertyItem, object> value in mValues)
                {
                    value.Key.Value = value.Value;
                }
            }
            mPreviewItems.ForEach(item => mSourceContents.Add(item));
        }

        public void ValidateEndOfFile()
        {
            if (!mReadOnlyComments && mColumns == null)
            {
                throw new InvalidDataException(Error("NO_HEADER_ROW"));
            }
        }

        public void HandleUnprocessedCommentsAtEndOfFile()
        {
            if (mReadOnlyComments)
            {
                mSequenceFileLoader.Comments = mComments;
            }
        }

        private void ReadHeader(IList<string> cells)
        {
            mColumns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int index = 0; index < cells.Count; index++)
            {
                if (!Columns.Contains(cells[index].Trim(), StringComparer.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(Error("UNKNOWN_COLUMN", cells[index]));
                }
                mColumns[cells[index].Trim()] = index;
            }
            if (!mColumns.ContainsKey("Value") || !(mColumns.ContainsKey("Name") || mColumns.ContainsKey("Alias")))
            {
                throw new InvalidDataException(Error("MISSING_COLUMNS"));
            }
        }

        private string Cell(IList<string> cells, string column)
        {
            if (!mColumns.TryGetValue(column, out int index))
            {
                return null;
            }
            return index < cells.Count ? cells[index] : "";
        }

        private bool IsNamedBy(PropertyItem property, PropertyItem row)
        {
            if (row.AliasName != null)
            {
                return MiscUtil.StringEqualsIgnoreCase(property.AliasName, row.AliasName);
            }
            return MiscUtil.StringEqualsIgnoreCase(property.Name, row.Name)
                && (row.Category == null || MiscUtil.StringEqualsIgnoreCase(property.Category, row.Category))
                && (row.Sequence == null || MiscUtil.StringEqualsIgnoreCase(property.Sequence, row.Sequence));
        }

        private object ConvertValue(PropertyItem property, string text)
        {
            if (property.Type == "Number" && double.TryParse(text, NumberStyles.Float, mNumberFormat, out double number))
            {
                return number;
            }
            if (property.Type == "Boolean" && bool.TryParse(text, out bool flag))
            {
                return flag;
            }
            if (property.Type == "String")
            {
                return text;
            }
            throw new InvalidDataException(Error("INVALID_VALUE", text, property.Type, property.Name));
        }

        private string Error(string errorCode, params object[] args)
        {
            return ErrorStringHelper.GetErrorDescription(mPropertyLoaderContext.Engine, errorCode, args);
        }
    }

    /// <summary>
    /// Creates the rows of a property file from a sequence file: its comments, the header, and a
    /// row for each property, all in one flat table.
    /// </summary>
    public class PropertyLoaderFileDataCreator
    {
        private SequenceFileLoader mSequenceFileLoader;
        private ExportPluginOptions mOptions;
        private NumberFormatInfo mNumberFormat;

        public PropertyLoaderFileDataCreator(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader, ExportPluginOptions exportOptions)
        {
            mSequenceFileLoader = sequenceFileLoader;
            mOptions = exportOptions;
            mNumberFormat = new NumberFormatInfo { NumberDecimalSeparator = exportOptions.DecimalPoint.ToString() };
        }

        public LinkedList<List<CellData>> GetDataToInsertInFile()
        {
            LinkedList<List<CellData>> rows = new LinkedList<List<CellData>>();
            mSequenceFileLoader.Comments.ForEach(comment => rows.AddLast(new List<CellData> { new CellData(comment) }));
            rows.AddLast(Row("Sequence", "Category", "Name", "Alias", "Type", "Value"));
            foreach (PropertyItem property in mSequenceFileLoader.Properties)
            {
                string value = property.Value is double number ? number.ToString(mNumberFormat) : Convert.ToString(property.Value, CultureInfo.InvariantCulture);
                rows.AddLast(Row(property.Sequence, property.Category, property.Name, property.AliasName, property.Type, value));
            }
            return rows;
        }

        private List<CellData> Row(string sequence, string category, string name, string alias, string type, string value)
        {
            List<CellData> cells = new List<CellData>();
            if (mOptions.AddSequenceInformation)
            {
                cells.Add(new CellData(sequence));
            }
            if (mOptions.AddCategoryInformation)
            {
                cells.Add(new CellData(category));
            }
            cells.Add(new CellData(mOptions.UseAliasNameColumn ? alias : name));
            if (mOptions.AddTypeInformation)
            {
                cells.Add(new CellData(type));
            }
            cells.Add(new CellData(value));
            return cells;
        }
    }
}
