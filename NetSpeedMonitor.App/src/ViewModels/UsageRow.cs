using System.Windows;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.Core.Storage;
using NetSpeedMonitor.Core.Formatting;
using NetSpeedMonitor.Core.Localization;
using NetSpeedMonitor.Core.Monitoring;

namespace NetSpeedMonitor.App.ViewModels;

/// <summary>One row of the Usage tab's totals table.</summary>
public sealed record UsageRow(string Date, string Down, string Up, string Sum);
