namespace Resolve_Monitor;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;

/// <summary>
/// Interaction logic for IndicatorOptionsEditorWindow.xaml
/// </summary>
public partial class IndicatorOptionsEditorWindow : Window
{
	private readonly MainWindow _main;

	/// <summary>
	/// Read-only list (built-in options list).
	/// </summary>
	public ObservableCollection<string> BuiltInOptions { get; } = new();

	/// <summary>
	/// Editable options list (custom options list).
	/// </summary>
	public ObservableCollection<OptionRow> CustomOptions { get; } = new();

	public IndicatorOptionsEditorWindow(MainWindow mainWindow, IEnumerable<string>? initialCustomOptions)
	{
		_main = mainWindow ?? throw new ArgumentNullException(nameof(mainWindow));

		InitializeComponent();
		// Fix: first-frame row selection/outline artifact (DataGrid internal paint-order quirk)
		this.OptionsGrid.LoadingRow += OptionsGrid_LoadingRow;
		// Fix: first-click edit arm + inactive caret visibility (TextBox template paint-order quirk)
		this.OptionsGrid.PreparingCellForEdit += OptionsGrid_PreparingCellForEdit;

		// If the built-in texts cannot be read, the list stays empty and the window still opens.
		try
		{
			foreach (var txt in MainWindow.GetBuiltInIndicatorOptionTextsForUi())
				BuiltInOptions.Add(txt);
		}
		catch {}

		// Seed editable rows from initial text.
		if (initialCustomOptions != null)
		{
			// Initial options are trimmed and blank ones are skipped, the same rules Save applies.
			foreach (var s in initialCustomOptions)
			{
				if (string.IsNullOrWhiteSpace(s))
					continue;
				CustomOptions.Add(new OptionRow { Text = s.Trim() });
			}
		}

		// Set before the placeholder row is added and before ItemsSource is assigned.
		DataContext = this;

		// Ensure there's always at least one editable row (when empty) so the user can type.
		if (CustomOptions.Count == 0)
			CustomOptions.Add(new OptionRow { Text = string.Empty });

		// Ensure the editable DataGrid is databound to CustomOptions (XAML does not bind ItemsSource
		// because CustomOptions does not exist until constructor-time).
		this.OptionsGrid.ItemsSource = CustomOptions;

	}

	private void DeleteSelected_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Takes a copy, because removing rows from CustomOptions changes SelectedItems while
			// it is being read.
			var selected = this.OptionsGrid.SelectedItems?.Cast<object>().ToList();
			if (selected == null)
				selected = new List<object>();
			if (selected.Count == 0)
				return;

			for (int i = selected.Count - 1; i >= 0; i--)
				if (selected[i] is OptionRow row)
					CustomOptions.Remove(row);

			// Always keep at least one editable row so the user can type immediately.
			if (CustomOptions.Count == 0)
				CustomOptions.Add(new OptionRow { Text = string.Empty });
		}
		catch {}
	}

	private List<int> GetSelectedOptionRowIndices()
	{
		try
		{
			// Prefer SelectedItems (supports multi-selection); fall back to single SelectedItem.
			var selected = this.OptionsGrid.SelectedItems?
				.OfType<OptionRow>()
				.ToList();

			if ((selected == null || selected.Count == 0) && this.OptionsGrid.SelectedItem is OptionRow single)
				selected = new List<OptionRow> { single };

			if (selected == null || selected.Count == 0)
				return new List<int>();

			// MoveUp and MoveDown rely on this list being distinct and ascending. Rows no longer
			// in CustomOptions give -1 and are dropped.
			return selected
				.Select(r => CustomOptions.IndexOf(r))
				.Where(i => i >= 0)
				.Distinct()
				.OrderBy(i => i)
				.ToList();
		}
		catch
		{
			return new List<int>();
		}
	}

	/// <summary>
	/// Indices outside the current collection are ignored. Selection is applied once now and again
	/// at DataBind priority, after the grid has handled the moves.
	/// </summary>
	private void ReselectByIndices(IEnumerable<int> indices)
	{
		try
		{
			if (indices == null)
				return;

			// Compute the target rows once, then re-assert selection after layout
			// so DataGrid doesn't wipe selection during ItemsSource updates.
			var toSelect = indices
				.Where(idx => idx >= 0 && idx < CustomOptions.Count)
				.Distinct()
				.OrderBy(idx => idx)
				.Select(idx => CustomOptions[idx])
				.ToList();

			if (toSelect.Count == 0)
				return;

			void ApplySelection()
			{
				this.OptionsGrid.SelectedItems.Clear();

				foreach (var row in toSelect)
					this.OptionsGrid.SelectedItems.Add(row);

				// Keep the first moved row in-view and ensure the DataGrid has keyboard focus.
				this.OptionsGrid.ScrollIntoView(toSelect[0]);
				this.OptionsGrid.Focus();
			}

			// Apply immediately (best-effort) ...
			try { ApplySelection(); } catch {}

			// And once more after layout/binding has settled.
			this.OptionsGrid.Dispatcher.BeginInvoke(new Action(() =>
			{
				try { ApplySelection(); } catch {}
			}), System.Windows.Threading.DispatcherPriority.DataBind);
		}
		catch {}
	}

	private void MoveUp_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Commit any in-cell edit so an active TextBox editor cannot
			// write stale content back over the moved row's Text binding
			// (DataGridTextColumn default is lostFocus binding with
			// UpdateSourceTrigger=Default). Without the commit, the move
			// can visibly end up reverted when the in-flight edit binds
			// back to the original row object after the collection move.
			try
			{
				this.OptionsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
				this.OptionsGrid.CommitEdit(DataGridEditingUnit.Row, true);
			}
			catch {}

			// Move ALL selected rows (preserving relative order).
			var indices = GetSelectedOptionRowIndices();
			if (indices.Count == 0)
				return;
			// If the top selected row is already at index 0, nothing moves, so every Move target
			// stays at 0 or above.
			if (indices[0] <= 0)
				return; // top-most selection at top

			// Indices arrive in ascending order, so moving them in that order keeps a block
			// together: with rows 2 and 3 selected, Move(2,1) then Move(3,2) puts them at 1 and 2.
			for (int k = 0; k < indices.Count; k++)
			{
				int i = indices[k];
				// Move in ascending order so each block shifts up intact (multi-block precision).
				CustomOptions.Move(i, i - 1);
			}

			// Re-select the moved rows by shifted indices.
			ReselectByIndices(indices.Select(i => i - 1));
		}
		catch {}
	}

	private void MoveDown_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Commit any in-cell edit so an active TextBox editor cannot
			// write stale content back over the moved row's Text binding
			// (DataGridTextColumn default is lostFocus binding with
			// UpdateSourceTrigger=Default). Without the commit, the move
			// can visibly end up reverted when the in-flight edit binds
			// back to the original row object after the collection move.
			try
			{
				this.OptionsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
				this.OptionsGrid.CommitEdit(DataGridEditingUnit.Row, true);
			}
			catch {}

			// Move ALL selected rows (preserving relative order).
			var indices = GetSelectedOptionRowIndices();
			if (indices.Count == 0)
				return;
			// If the bottom selected row is already the last row, nothing moves, so every Move
			// target stays within the collection.
			if (indices[indices.Count - 1] >= CustomOptions.Count - 1)
				return; // bottom-most selection at bottom

			// Going from the last index down keeps a block together: with rows 2 and 3 selected in
			// five rows, Move(3,4) then Move(2,3) puts them at 3 and 4.
			for (int k = indices.Count - 1; k >= 0; k--)
			{
				int i = indices[k];
				// Move in descending order so each block shifts down intact.
				CustomOptions.Move(i, i + 1);
			}

			// Re-select the moved rows by shifted indices.
			ReselectByIndices(indices.Select(i => i + 1));
		}
		catch {}
	}

	/// <summary>
	/// The INI path comes from a private static method found by name. If that lookup fails, ini is
	/// null and nothing is opened.
	/// </summary>
	private void OpenIni_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Use the same INI path function MainWindow uses (static private method on MainWindow).
			var ini = typeof(MainWindow).GetMethod("GetIniPathInHome", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.Invoke(null, null) as string;
			// An existing file opens through the shell with its associated program. Otherwise the
			// folder is opened, but only if it exists.
			if (!string.IsNullOrWhiteSpace(ini) && File.Exists(ini))
			{
				var psi = new ProcessStartInfo { FileName = ini, UseShellExecute = true };
				Process.Start(psi);
			}
			else if (!string.IsNullOrWhiteSpace(ini))
			{
				// If the file doesn't exist yet, open the folder so the user can find it.
				var dir = Path.GetDirectoryName(ini);
				if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
				{
					var psi = new ProcessStartInfo { FileName = dir, UseShellExecute = true };
					Process.Start(psi);
				}
			}
		}
		catch {}
	}

	private void Cancel_Click(object sender, RoutedEventArgs e)
	{
		this.DialogResult = false;
		Close();
	}

	private void Save_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// Commit any in-cell edit first (otherwise the focused TextBox may not have written to the binding).
			try
			{
				this.OptionsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
				this.OptionsGrid.CommitEdit(DataGridEditingUnit.Row, true);
			}
			catch {}

			// Blank rows are dropped and the rest are trimmed. Duplicates are kept. If every row
			// is blank, an empty list is passed on.
			var editable = new List<string>();
			foreach (var row in CustomOptions)
			{
				var t = row?.Text;
				if (!string.IsNullOrWhiteSpace(t))
					editable.Add(t.Trim());
			}

			// Whole-list replace so deleted custom options are really removed.
			_main.ReplaceCustomIndicatorOptionsFromUi(editable);

			// Reached only when the replace did not throw. If it throws, the window stays open and
			// shows the error.
			this.DialogResult = true;
			Close();
		}
		catch (Exception ex)
		{
			try { MessageBox.Show(this, ex.Message, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error); } catch {}
		}
	}

	/// <summary>
	/// Prevents the two known visual glitches for the Indicator Options editor:
	/// - Row record edge/selection visible in the first frame.
	/// - Cell edit TextBox caret hidden until the second click.
	/// </summary>
	private void OptionsGrid_LoadingRow(object? sender, DataGridRowEventArgs e)
	{
		try
		{
			// Initialize row visuals cleanly before first paint.
			e.Row.SnapsToDevicePixels = true;
			e.Row.UseLayoutRounding = true;
			e.Row.BorderThickness = new Thickness(0);
			e.Row.Margin = new Thickness(0);
			e.Row.Padding = new Thickness(0);
		}
		catch {}
	}

	private void OptionsGrid_PreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
	{
		try
		{
			if (e.EditingElement is TextBox tb)
			{
				tb.BorderThickness = new Thickness(0);
				tb.Margin = new Thickness(0);
				tb.Padding = new Thickness(0);
				tb.SnapsToDevicePixels = true;
				tb.UseLayoutRounding = true;
				tb.VerticalAlignment = VerticalAlignment.Stretch;
				tb.HorizontalAlignment = HorizontalAlignment.Stretch;
				tb.VerticalContentAlignment = VerticalAlignment.Center;
				tb.FocusVisualStyle = null;
			}
		}
		catch {}
	}

	/// <summary>
	/// Editable row model ("Text" required by compiled XAML bindings).
	/// </summary>
	public sealed class OptionRow : INotifyPropertyChanged
	{
		private string _text = string.Empty;

		public string Text
		{
			get => _text;
			set
			{
				// Ordinal comparison, so a change in case alone still counts as a change and
				// raises PropertyChanged.
				if (string.Equals(_text, value, StringComparison.Ordinal))
					return;
				// A null value is stored as an empty string, so Text is never null.
				_text = value ?? string.Empty;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;
	}

	private void OptionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
	}


}
