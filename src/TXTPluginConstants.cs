/*
 * Names the entries read from the plugin-specific options object and the file extension that both
 * the reader and the writer check paths against.
 */
namespace NationalInstruments.TestStand.PropertyLoader.ZALVENO
{
    public static class TxtPluginConstants
    {
        internal const string DecimalPointLookup = "DecimalPoint";
        internal const string OptionalInformationsToExportLookup = "OptionalColumnsToExport";
        internal const string FileFormatTypeLookup = "FileFormatType";
        internal const string FileExtension = ".txt";
    }
}
