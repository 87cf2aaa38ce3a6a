/*
 * xUnit tests drive the txt plug-in directly, taking the single plug-in NIPropertyLoaderPlugins
 * yields and running it against the Engine with the type palette loaded in the constructor. Each
 * test gets its own temporary folder, deleted in Dispose, which holds the files it writes and the
 * path of the sequence file in its context. Loader builds the same three properties every time,
 * and the Read and Export helpers set the option overrides before calling Import, ValidateImport
 * or Export. The tests then check the plug-in's information and options, values read by type and
 * decimal point, error messages, preview, and the files export writes or refuses.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.PropertyLoader;
using NationalInstruments.TestStand.PropertyLoader.ZALVENO;
using Xunit;

public class PluginTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh, uniquely named folder.
    /// </summary>
    private readonly string mFolder = Directory.CreateTempSubdirectory().FullName;
    private readonly Engine mEngine = new Engine();
    private readonly IPropertyLoaderPlugin mPlugin = new NIPropertyLoaderPlugins().Single();

    public PluginTests()
    {
        mEngine.LoadTypePaletteFile(Path.Combine(AppContext.BaseDirectory, "ZALVENOPropertyLoaderTypes.ini"));
    }

    public void Dispose()
    {
        Directory.Delete(mFolder, true);
    }

    private PropertyLoaderContext Context(Operation operation, string sourceLocation)
    {
        // The sequence file need not exist; its path only gives FindFile the folder in which to
        // look for relative names.
        SequenceFile sequenceFile = new SequenceFile { Path = Path.Combine(mFolder, "Test.seq") };
        return new PropertyLoaderContext { Engine = mEngine, Operation = operation, SourceLocation = sourceLocation, SequenceContext = new SequenceContext { SequenceFile = sequenceFile } };
    }

    /// <summary>
    /// Tests read these by position and compare values in this order: Limit, Text, Flag; with
    /// aliases each also gets its own alias.
    /// </summary>
    private static SequenceFileLoader Loader(bool aliases)
    {
        SequenceFileLoader loader = new SequenceFileLoader();
        loader.Properties.Add(new PropertyItem { Sequence = "MainSequence", Category = "Locals", Name = "Limit", AliasName = aliases ? "MainLimit" : null, Type = "Number", Value = 1.0 });
        loader.Properties.Add(new PropertyItem { Sequence = "MainSequence", Category = "Locals", Name = "Text", AliasName = aliases ? "MainText" : null, Type = "String", Value = "old" });
        loader.Properties.Add(new PropertyItem { Sequence = "Setup", Category = "FileGlobals", Name = "Flag", AliasName = aliases ? "SetupFlag" : null, Type = "Boolean", Value = false });
        return loader;
    }

    private string WriteFile(string name, params string[] lines)
    {
        string path = Path.Combine(mFolder, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// A null decimalPoint keeps the plug-in's default option, which falls back to the station's
    /// decimal point.
    /// </summary>
    private void Read(Operation operation, string sourceLocation, SequenceFileLoader loader, string decimalPoint = null)
    {
        PropertyLoaderContext context = Context(operation, sourceLocation);
        PropertyObject options = mPlugin.GetPluginSpecificOptions(context);
        if (decimalPoint != null)
        {
            options.SetValString("DecimalPoint", 0, decimalPoint);
        }
        if (operation == Operation.Import)
        {
            mPlugin.Import(context, loader, new ImportOptions(), options, out string summary);
        }
        else
        {
            mPlugin.ValidateImport(context, loader, new ImportOptions(), options);
        }
    }

    private void Export(string path, SequenceFileLoader loader, double columns, string decimalPoint = ".")
    {
        PropertyLoaderContext context = Context(Operation.Export, path);
        PropertyObject options = mPlugin.GetPluginSpecificOptions(context);
        options.SetValNumber("OptionalColumnsToExport", 0, columns);
        options.SetValString("DecimalPoint", 0, decimalPoint);
        mPlugin.Export(context, loader, new ExportOptions(), options, out string summary);
    }

    [Fact]
    public void MefFindsOneContainerWithTheTxtPlugin()
    {
        using CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(NIPropertyLoaderPlugins).Assembly));
        // Single fails unless the assembly yields exactly one IPropertyLoaderPlugins export, and
        // that one must hold one plug-in both by Count and by enumeration.
        IPropertyLoaderPlugins plugins = container.GetExportedValues<IPropertyLoaderPlugins>().Single();
        Assert.Equal(1, plugins.Count);
        Assert.Single(plugins);
    }

    [Fact]
    public void InformationAndOverrideOptions()
    {
        PropertyLoaderPluginInfo info = new PropertyLoaderPluginInfo();
        mPlugin.GetPluginInformation(info);
        // Compares the id, source type and extension as one tuple in a single assertion.
        Assert.Equal(("28EE5C36-0A80-4E4D-BFB9-19FE8A294614", SourceType.FileFormat, "txt"), (info.Id, info.Type, info.Extension));
        OverrideOptions overrideOptions = new OverrideOptions();
        mPlugin.GetOverrideOption(Context(Operation.Import, ""), overrideOptions);
        Assert.True(overrideOptions.SupportsAliases && overrideOptions.SupportsGroups);
    }

    [Theory]
    [InlineData(Operation.Import, false)]
    [InlineData(Operation.ValidateImport, false)]
    [InlineData(Operation.Export, true)]
    public void OptionsFollowTheOperation(Operation operation, bool export)
    {
        PropertyObject options = mPlugin.GetPluginSpecificOptions(Context(operation, ""));
        // Every operation gets the same DecimalPoint default; only Export adds
        // OptionalColumnsToExport, 7, and FileFormatType, 0.
        Assert.Equal("<StationOptionsDecimalPoint>", options.GetValString("DecimalPoint", 0));
        Assert.Equal(export, options.Exists("OptionalColumnsToExport", 0));
        if (export)
        {
            Assert.Equal((7.0, 0.0), (options.GetValNumber("OptionalColumnsToExport", 0), options.GetValNumber("FileFormatType", 0)));
        }
    }

    [Theory]
    [InlineData(",", ".")]
    [InlineData(null, ",")]
    public void ImportSetsValuesByTypeWithTheDecimalPoint(string decimalPoint, string stationDecimalPoint)
    {
        // In the first case the explicit "," overrides the station's "."; in the second none is
        // given and the station's "," applies, so 2,5 reads as 2.5 both times.
        mEngine.StationDecimalPoint = stationDecimalPoint;
        // The header has no Alias column, so rows find their property by name, category and
        // sequence; the line starting with // is a comment and holds no property.
        string file = WriteFile("Values.txt", "// values", "Sequence\tCategory\tName\tType\tValue",
            "MainSequence\tLocals\tLimit\tNumber\t2,5", "MainSequence\tLocals\tText\tString\thello world", "Setup\tFileGlobals\tFlag\tBoolean\tTrue");
        SequenceFileLoader loader = Loader(false);
        Read(Operation.Import, file, loader, decimalPoint);
        Assert.Equal(new object[] { 2.5, "hello world", true }, loader.Properties.Select(property => property.Value));
    }

    [Fact]
    public void ImportFindsARelativeNameBesideTheSequenceFile()
    {
        // The file holds only Alias and Value columns, so MainText names the second property by
        // its alias.
        WriteFile("Beside.txt", "Alias\tValue", "MainText\tfound");
        SequenceFileLoader loader = Loader(true);
        // A relative name, found beside the sequence file in the temporary folder.
        Read(Operation.Import, "Beside.txt", loader);
        Assert.Equal("found", loader.Properties[1].Value);
    }

    [Theory]
    [InlineData(Operation.Import)]
    [InlineData(Operation.ValidateImport)]
    public void ReadErrorsNameTheFileAndLine(Operation operation)
    {
        // A missing absolute path gives FileNotFoundException, and an empty location
        // InvalidDataException.
        Assert.Throws<FileNotFoundException>(() => Read(operation, Path.Combine(mFolder, "Missing.txt"), Loader(false)));
        Assert.Throws<InvalidDataException>(() => Read(operation, "", Loader(false)));
        string badValue = WriteFile("BadValue.txt", "// comment", "Name\tValue", "Limit\t3.5", "Limit\tabc");
        string unknown = WriteFile("Unknown.txt", "Name\tValue", "Nothing\t1");
        string noHeader = WriteFile("NoHeader.txt", "// only a comment");
        foreach ((string file, string line) in new[] { (badValue, "Line: 4"), (unknown, "Line: 2"), (noHeader, "Line: 2") })
        {
            SequenceFileLoader loader = Loader(false);
            InvalidDataException error = Assert.Throws<InvalidDataException>(() => Read(operation, file, loader));
            Assert.Contains(file, error.Message);
            // Requiring the line break right after the number keeps Line: 4 from matching a longer
            // number such as Line: 40.
            Assert.Contains(line + Environment.NewLine, error.Message);
            Assert.Equal(1.0, loader.Properties[0].Value);
        }
    }

    [Fact]
    public void ValidateReadsButLeavesValuesUnchanged()
    {
        // Validation parses both rows as an import would, but values are set only for
        // Operation.Import, so all three keep their old values.
        string file = WriteFile("Valid.txt", "Name\tValue", "Limit\t9", "Text\tnew");
        SequenceFileLoader loader = Loader(false);
        Read(Operation.ValidateImport, file, loader);
        Assert.Equal(new object[] { 1.0, "old", false }, loader.Properties.Select(property => property.Value));
    }

    [Fact]
    public void PreviewYieldsItemsAndGroupsWithoutALoader()
    {
        // No loader is given: values stay the raw strings, so Flag reads "True", and groups list
        // each sequence once, in the order first seen.
        string file = WriteFile("Preview.txt", "Sequence\tName\tValue", "MainSequence\tLimit\t1", "Setup\tFlag\tTrue", "MainSequence\tText\tx");
        ImportPropertyItems items = new ImportPropertyItems();
        PropertySourceGroups groups = new PropertySourceGroups();
        PropertyLoaderContext context = Context(Operation.Import, file);
        mPlugin.GetImportPropertyItems(context, items, groups, new Options(), mPlugin.GetPluginSpecificOptions(context));
        Assert.Equal(new[] { "Limit", "Flag", "Text" }, items.Select(item => item.Name));
        Assert.Equal("True", items[1].Value);
        Assert.Equal(new[] { "MainSequence", "Setup" }, groups);
    }

    /// <summary>
    /// With 7 and no aliases every column but Alias is written; with 0 and aliases only Alias and
    /// Value.
    /// </summary>
    [Theory]
    [InlineData(7, false, ",", "Sequence\tCategory\tName\tType\tValue|MainSequence\tLocals\tLimit\tNumber\t1,25|MainSequence\tLocals\tText\tString\told|Setup\tFileGlobals\tFlag\tBoolean\tFalse")]
    [InlineData(0, true, ".", "Alias\tValue|MainLimit\t1.25|MainText\told|SetupFlag\tFalse")]
    public void ExportWritesTheAskedColumnsIntoANewFolder(int columns, bool aliases, string decimalPoint, string expected)
    {
        // The New subfolder does not exist yet, so export has to create it.
        string path = Path.Combine(mFolder, "New", "Export.txt");
        SequenceFileLoader loader = Loader(aliases);
        // 1.25 shows the decimal point: it is written 1,25 with "," and 1.25 with ".".
        loader.Properties[0].Value = 1.25;
        Export(path, loader, columns, decimalPoint);
        // The expected text holds one file line between each pair of | signs.
        Assert.Equal(expected.Split('|'), File.ReadAllLines(path));
    }

    [Fact]
    public void ExportRefusesBadOptionsAndPaths()
    {
        // Columns 5 with properties that have no alias, a relative path and a .csv extension are
        // each refused.
        Assert.Throws<InvalidDataException>(() => Export(Path.Combine(mFolder, "NoCategory.txt"), Loader(false), 5));
        Assert.Throws<InvalidDataException>(() => Export("Relative.txt", Loader(false), 7));
        Assert.Throws<InvalidDataException>(() => Export(Path.Combine(mFolder, "Export.csv"), Loader(false), 7));
        // None of the refusals leaves a file in the folder, not even a backup.
        Assert.Empty(Directory.GetFiles(mFolder));
    }

    [Fact]
    public void ExportOverAFileBacksItUpAndKeepsItsComments()
    {
        string[] old = { "// kept comment", "Name\tValue", "Limit\t5" };
        string path = WriteFile("Existing.txt", old);
        // 2 writes the Category, Name and Value columns; the old comment row comes ahead of the
        // new header, and the double 1.0 is written as 1.
        Export(path, Loader(false), 2);
        // The old file is first copied unchanged to Existing.txt.bak.
        Assert.Equal(old, File.ReadAllLines(path + ".bak"));
        Assert.Equal(new[] { "// kept comment", "Category\tName\tValue", "Locals\tLimit\t1", "Locals\tText\told", "FileGlobals\tFlag\tFalse" }, File.ReadAllLines(path));
    }
}
