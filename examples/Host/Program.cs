// The host's part, and no more: it loads the options schema and the plug-in through MEF, holds the
// sequence file that a host would have open, and calls the plug-in for one command.
using System;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.PropertyLoader;

// With no arguments command is null; it then maps to Import below, the options are still read, and
// the switch ends in the usage error.
string command = args.FirstOrDefault();
string[] rest = args.Skip(1).ToArray();
// The file is the second argument unless that starts with "--", so "Host import --aliases" leaves
// it null.
string file = rest.Length > 0 && !rest[0].StartsWith("--") ? rest[0] : null;
// Gives the argument right after the first occurrence of name, or null when name is absent or
// last; for rest { "a.txt", "--columns", "3" }, Option("--columns") is "3".
string Option(string name) => rest.SkipWhile(arg => arg != name).Skip(1).FirstOrDefault();
// With --aliases each property's alias is its sequence and name joined, such as
// MainSequenceLowLimit.
bool aliases = rest.Contains("--aliases");
PropertyLoaderPluginInfo Info(IPropertyLoaderPlugin plugin)
{
    PropertyLoaderPluginInfo info = new PropertyLoaderPluginInfo();
    plugin.GetPluginInformation(info);
    return info;
}
// Fields are tab-separated, and the value is written with the invariant culture, so 1.5 prints as
// 1.5 whatever the machine's culture.
void Print(PropertyItem property) => Console.WriteLine(string.Join("\t", property.Sequence, property.Category, property.Name,
    property.AliasName, property.Type, Convert.ToString(property.Value, CultureInfo.InvariantCulture)));

try
{
    string folder = AppContext.BaseDirectory;
    Engine engine = new Engine();
    // Loaded before any plug-in call, since the Engine's NewPropertyObject knows only the types
    // read from this file and throws for any other.
    engine.LoadTypePaletteFile(Path.Combine(folder, "ZALVENOPropertyLoaderTypes.ini"));
    using CompositionContainer container = new CompositionContainer(new DirectoryCatalog(folder, "NationalInstruments.TestStand.PropertyLoader.ZALVENO.dll"));
    // Each export is itself a collection of plug-ins, so SelectMany flattens every collection the
    // one-assembly catalog yields into a single array.
    IPropertyLoaderPlugin[] plugins = container.GetExportedValues<IPropertyLoaderPlugins>().SelectMany(found => found).ToArray();

    // Five properties across two sequences, which import, validate and export then work on.
    SequenceFileLoader sequenceFile = new SequenceFileLoader();
    foreach ((string sequence, string category, string name, string type, object value) in new (string, string, string, string, object)[]
    {
        ("MainSequence", "Locals", "LowLimit", "Number", 1.5), ("MainSequence", "Locals", "HighLimit", "Number", 10.0),
        ("MainSequence", "Locals", "Units", "String", "V"), ("Setup", "FileGlobals", "Enabled", "Boolean", true),
        ("Setup", "Parameters", "Port", "String", "COM1"),
    })
    {
        sequenceFile.Properties.Add(new PropertyItem { Sequence = sequence, Category = category, Name = name, Type = type, Value = value, AliasName = aliases ? sequence + name : null });
    }

    // Every command other than export and validate runs under Operation.Import, including info,
    // preview and unknown ones.
    Operation operation = command == "export" ? Operation.Export : command == "validate" ? Operation.ValidateImport : Operation.Import;
    PropertyLoaderContext context = new PropertyLoaderContext
    {
        Engine = engine, Operation = operation,
        // A host's file dialog gives a full path, which export requires.
        SourceLocation = command == "export" && file != null ? Path.GetFullPath(file) : file,
        SequenceContext = new SequenceContext { SequenceFile = new SequenceFile { Path = Path.Combine(Directory.GetCurrentDirectory(), "Example.seq") } },
    };
    // First throws when no plug-in reports the txt extension; that exception, like any other here,
    // ends in the catch below with exit code 1.
    IPropertyLoaderPlugin plugin = plugins.First(candidate => Info(candidate).Extension == "txt");
    // Options are read for every command, after the context is complete, and the command-line
    // values then override the plug-in's defaults.
    PropertyObject options = plugin.GetPluginSpecificOptions(context);
    if (Option("--decimal-point") != null)
    {
        options.SetValString("DecimalPoint", 0, Option("--decimal-point"));
    }
    if (Option("--columns") != null)
    {
        // A non-numeric --columns value makes double.Parse throw a FormatException, reported by
        // the catch below.
        options.SetValNumber("OptionalColumnsToExport", 0, double.Parse(Option("--columns"), CultureInfo.InvariantCulture));
    }

    switch (command)
    {
        case "info":
            // Lists every plug-in found, not only the txt one, each with the override options it
            // gives for the same context.
            foreach (IPropertyLoaderPlugin found in plugins)
            {
                PropertyLoaderPluginInfo info = Info(found);
                OverrideOptions overrideOptions = new OverrideOptions();
                found.GetOverrideOption(context, overrideOptions);
                Console.WriteLine($"{info.Id}\t{info.Type}\t{info.Description}\t{info.FormatDescription}\t.{info.Extension}\t{info.IconName}");
                Console.WriteLine($"  supports aliases: {overrideOptions.SupportsAliases}, supports groups: {overrideOptions.SupportsGroups}");
            }
            break;
        case "import":
            // Import writes the file's values into the matching properties, which are then printed
            // with their new values.
            plugin.Import(context, sequenceFile, new ImportOptions(), options, out string importSummary);
            sequenceFile.Properties.ForEach(Print);
            break;
        case "validate":
            plugin.ValidateImport(context, sequenceFile, new ImportOptions(), options);
            // Reached only when validation throws nothing.
            Console.WriteLine($"{file} is valid.");
            break;
        case "preview":
            // Preview takes no sequence file: the plug-in fills these fresh lists with the rows
            // read and the sequence names seen.
            ImportPropertyItems items = new ImportPropertyItems();
            PropertySourceGroups groups = new PropertySourceGroups();
            plugin.GetImportPropertyItems(context, items, groups, new Options(), options);
            Console.WriteLine("Groups: " + string.Join(", ", groups));
            items.ForEach(Print);
            break;
        case "export":
            plugin.Export(context, sequenceFile, new ExportOptions(), options, out string exportSummary);
            Console.WriteLine($"Exported to {context.SourceLocation}");
            break;
        default:
            // An unknown command gets here only after the txt plug-in was found and its options
            // read, so an earlier failure is reported instead of this usage text.
            throw new ArgumentException("Usage: Host info|import|validate|preview|export [FILE] [--decimal-point C] [--columns N] [--aliases]");
    }
    // The top-level statements return the exit code: 0 on success, 1 after any exception.
    return 0;
}
catch (Exception error)
{
    Console.Error.WriteLine(error.Message);
    return 1;
}
