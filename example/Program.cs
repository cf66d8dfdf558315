// What a host program does with the library: start it, edit a label, save, preview and print it.
using System;
using System.IO;
using System.Linq;
using BrareRel;
using BrareRel.Implementations;

App.Init();

// The shared instance is cast to DymoLabel to reach its load and edit methods, and the cast throws
// if it is some other type; the label file is found through AppContext.BaseDirectory, beside the
// program's binaries, not in the current directory.
var label = (DymoLabel)DymoLabel.LabelSharedInstance;
label.LoadLabelFromFilePath(Path.Combine(AppContext.BaseDirectory, "shipping.label"));
Console.WriteLine($"Loaded label on stock {label.GetLabelSku()}");
foreach (var labelObject in label.GetLabelObjects())
{
    Console.WriteLine($"  object {labelObject.Name}: {labelObject.Type}");
}

// Each edit prints whatever its call returns, so a failed lookup or update shows in the output
// instead of stopping the script.
Console.WriteLine($"UpdateLabelObject(Title): {label.UpdateLabelObject(label.GetLabelObject("Title"), "Fragile parcel")}");
Console.WriteLine($"SetImageFromBase64(Logo): {label.SetImageFromBase64("Logo", "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAAAAADhZOFXAAAAEElEQVR4nGNg+I8GGcgSAQB8BB/hEhcEHgAAAABJRU5ErkJggg==")}");

// Output goes to a folder under the system temp folder; CreateDirectory does nothing if it already
// exists, so each run overwrites the saved label and the preview.
string output = Path.Combine(Path.GetTempPath(), "brarerel-example");
Directory.CreateDirectory(output);
string saved = Path.Combine(output, "shipping.label");
Console.WriteLine($"Save: {label.Save(saved)} -> {saved}");
string preview = Path.Combine(output, "preview.png");
File.WriteAllBytes(preview, label.GetPreviewLabel());
Console.WriteLine($"Preview: {new FileInfo(preview).Length} bytes -> {preview}");

// ToList enumerates the printers once, so the same list can be listed, counted and indexed below.
var printers = DymoPrinter.Instance.GetPrinters().ToList();
foreach (var printer in printers)
{
    Console.WriteLine($"  printer {printer.Name}: driver {printer.DriverName}, {printer.PrinterType}, connected {printer.IsConnected}, local {printer.IsLocal}, twin turbo {printer.IsTwinTurbo}, auto cut {printer.IsAutoCutSupported}");
}

if (printers.Count == 0)
{
    Console.WriteLine("No printers: set BRAREREL_PRINTERS to a printers file such as stubs/printers.xml");
    return;
}

// An exact, case-sensitive match on "Status 300" wins; otherwise the first printer found is used,
// and printers[0] exists because an empty list returned above.
string printerName = printers.Any(p => p.Name == "Status 300") ? "Status 300" : printers[0].Name;
Console.WriteLine($"PrintLabel on {printerName}: {await DymoPrinter.Instance.PrintLabel(label, printerName, copies: 2)}");
string spool = Environment.GetEnvironmentVariable("BRAREREL_SPOOL");
Console.WriteLine($"Print job written to {(string.IsNullOrEmpty(spool) ? Path.Combine(Path.GetTempPath(), "brarerel-spool") : spool)}");

var roll = await DymoPrinter.Instance.GetRollStatusInPrinter(printerName);
// A null roll status gets its own line, so its properties are read only when a status was
// returned.
Console.WriteLine(roll == null ? "No roll status" : $"Roll status: {roll.RollStatus} SKU {roll.SKU} ({roll.Name}), {roll.LabelsRemaining} labels remaining");
