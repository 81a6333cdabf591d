namespace NetSpeedMonitor.App.ViewModels;

/// <summary>One row of the Usage tab's totals table.</summary>
public sealed record UsageRow(string Date, string Down, string Up, string Sum);
