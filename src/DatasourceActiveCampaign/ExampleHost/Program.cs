// Example of the Delphi host's part: creates the COM class "ActiveCampaign" and runs one import through it.
// Usage: ExampleHost SETTINGS.json
using BravaLor.Datasources.ActiveCampaign.DelphiComDll;
using BravaLor.Datasources.DelphiComDll.Interface;
using System;
using System.IO;

const int portion = 10;
var activeCampaign = new ActiveCampaignDelphiComDll();
activeCampaign.OnLog += (LogLevel, Message) => Console.WriteLine($"[{LogLevel}] {Message}");
activeCampaign.OnProgressInfo += (Message, Progress, TotalRecords) => Console.WriteLine($"{Message}: {Progress} of {TotalRecords}");
IDatasourceDelphiComDll datasource = activeCampaign;
try {
    Console.WriteLine($"Info: {datasource.GetInfo(null)}");
    // Reading args[0] happens inside try, so a missing argument or unreadable file is reported by
    // the handler and exits with 1. The settings string Initialize returns is printed.
    Console.WriteLine($"Settings: {datasource.Initialize(File.ReadAllText(args[0]), true)}");
    Console.WriteLine($"Fields: {datasource.AutoCreateFields()}");
    datasource.PrepareForRead();
    Console.WriteLine($"Total records: {datasource.GetTotalRecords()}");
    // Initialize and PrepareForRead must run first; the loop then requests portions until the
    // datasource marks reading finished.
    while (!datasource.FinishedReading) {
        Console.WriteLine($"Records: {datasource.ReadNextData(portion)}");
    }
    datasource.Finalize();
    return 0;
} catch (Exception e) {
    // Any exception during the run is printed here, and the process exits with 1.
    Console.Error.WriteLine($"Error: {e.Message}");
    return 1;
}
