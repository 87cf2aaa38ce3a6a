// Stand-in for the host's property loader contract (NationalInstruments.TestStand.PropertyLoader):
// the types the plug-in implements, receives and fills, written here from its calls.
using System.Collections.Generic;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.PropertyLoader
{
    public interface IPropertyLoaderPlugins : IEnumerable<IPropertyLoaderPlugin>
    {
        int Count { get; }
    }

    public interface IPropertyLoaderPlugin
    {
        void GetPluginInformation(PropertyLoaderPluginInfo pluginInformation);
        PropertyObject GetPluginSpecificOptions(PropertyLoaderContext propertyLoaderContext);
        string GetPluginSpecificOptionsSummary(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions);
        void DisplayPluginSpecificOptionsHelp(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions);
        void GetOverrideOption(PropertyLoaderContext propertyLoaderContext, OverrideOptions propertyLoaderOverrideOptions);
        void ConfigurePluginSpecificOptions(PropertyLoaderContext propertyLoaderContext, PropertyObject options, SequenceFileLoader sequenceFileLoader);
        void ImportAlias(PropertyLoaderContext propertyLoaderContext, AliasNames aliasNames);
        void ExportAlias(PropertyLoaderContext propertyLoaderContext, AliasNames aliasNames);
        void Import(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
                ImportOptions importOptions, PropertyObject pluginSpecificOptions, out string importSummary);
        void Export(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
                ExportOptions exportOptions, PropertyObject pluginSpecificOptions, out string exportSummary);
        void ValidateImport(PropertyLoaderContext propertyLoaderContext, SequenceFileLoader sequenceFileLoader,
            ImportOptions importOptions, PropertyObject pluginSpecificOptions);
        void GetImportPropertyItems(PropertyLoaderContext propertyLoaderContext, ImportPropertyItems importPropertyItems, PropertySourceGroups propertySourceGroups, Options options, PropertyObject pluginSpecificOptions);
        void ViewPropertyLoaderSource(PropertyLoaderContext propertyLoaderContext, PropertyObject pluginSpecificOptions);
        string BrowsePropertyLoaderSource(PropertyLoaderContext propertyLoaderContext, string sourceLocation, PropertyObject pluginSpecificOptions);
    }

    public enum SourceType { FileFormat }
    public enum Operation { Import, ValidateImport, Export }
    public enum FlattenPropertyLoaderFile { FlattenAllLoops = 0 }

    public class PropertyLoaderPluginInfo
    {
        public string Id { get; set; }
        public SourceType Type { get; set; }
        public string Description { get; set; }
        public string FormatDescription { get; set; }
        public string Extension { get; set; }
        public string IconName { get; set; }
    }

    public class OverrideOptions
    {
        public bool SupportsAliases { get; set; }
        public bool SupportsGroups { get; set; }
    }

    public class PropertyLoaderContext
    {
        public Engine Engine { get; set; }
        public Operation Operation { get; set; }
        public string SourceLocation { get; set; }
        public SequenceContext SequenceContext { get; set; }
    }

    /// <summary>
    /// One property of a sequence file: Type is "Number", "String" or "Boolean", and Value a double, string or bool.
    /// </summary>
    public class PropertyItem
    {
        public string Sequence { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string AliasName { get; set; }
        public string Type { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The host's intermediate structure of a sequence file.
    /// </summary>
    public class SequenceFileLoader
    {
        public List<PropertyItem> Properties { get; } = new List<PropertyItem>();
        public List<string> Comments { get; set; } = new List<string>();
    }

    public class ImportPropertyItems : List<PropertyItem> { }
    public class PropertySourceGroups : List<string> { }
    public class AliasNames { }
    public class Options { }
    public class ImportOptions { }
    public class ExportOptions { }
}
