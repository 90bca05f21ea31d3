namespace Resolve_Monitor;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
	private const string IniSectionLine = "[IndicatorOptions]";
	private const string CustomOptionPrefix = "Custom=";

	private static readonly string[] _builtInIndicatorOptions = { "error", "warning", "failed", "exception" };

	private List<string> _customIndicatorOptions = new();

	/// <summary>
	/// Lines of the open log, shown through PipeStartConverter.
	/// </summary>
	public ObservableCollection<string> LogLines { get; } = new();

	public MainWindow()
	{
		InitializeComponent();

		// Read back the custom options saved by an earlier run.
		var ini = GetIniPathInHome();
		if (File.Exists(ini))
		{
			// Only lines starting with the exact, case-sensitive prefix count; everything else in
			// the file is ignored.
			_customIndicatorOptions = File.ReadLines(ini)
				.Where(line => line.StartsWith(CustomOptionPrefix, StringComparison.Ordinal))
				.Select(line => line.Substring(CustomOptionPrefix.Length))
				.ToList();
		}

		DataContext = this;
	}

	/// <summary>
	/// Built-in indicator options, shown read-only in the Indicator Options editor.
	/// </summary>
	public static IEnumerable<string> GetBuiltInIndicatorOptionTextsForUi() => _builtInIndicatorOptions;

	/// <summary>
	/// The INI that keeps the custom indicator options (the editor's Open INI finds this by reflection).
	/// </summary>
	private static string GetIniPathInHome() =>
		Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Resolve_Monitor.ini");

	/// <summary>
	/// Replaces the whole list of custom indicator options and writes it to the INI.
	/// </summary>
	public void ReplaceCustomIndicatorOptionsFromUi(IEnumerable<string> options)
	{
		var replaced = options.ToList();
		// The file is written before the field is replaced, so a failed write keeps the old list
		// in memory. The section line is skipped on load because it lacks the prefix.
		File.WriteAllLines(GetIniPathInHome(), replaced.Select(option => CustomOptionPrefix + option).Prepend(IniSectionLine));
		_customIndicatorOptions = replaced;
	}

	private void OpenLog_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new OpenFileDialog();
		if (dialog.ShowDialog(this) != true)
			return;

		try
		{
			// The program that writes the log keeps it open.
			var lines = new List<string>();
			// FileShare.ReadWrite lets this open succeed while the writer still holds the file for
			// writing; a narrower share mode fails with a sharing violation.
			using (var reader = new StreamReader(new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string? line;
				while ((line = reader.ReadLine()) != null)
					lines.Add(line);
			}

			// The whole file is read before the shown lines are cleared, so a read that throws
			// leaves the previous log on screen.
			LogLines.Clear();
			foreach (var line in lines)
				LogLines.Add(line);
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, ex.Message, "Open Failed", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	private void IndicatorOptions_Click(object sender, RoutedEventArgs e)
	{
		new IndicatorOptionsEditorWindow(this, _customIndicatorOptions) { Owner = this }.ShowDialog();
	}
}
