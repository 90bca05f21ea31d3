using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using ComboBox = System.Windows.Controls.ComboBox;
using Panel = System.Windows.Controls.Panel;
using TextBlock = System.Windows.Controls.TextBlock;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace Resolve_Monitor;

/// <summary>
/// Slices a log message at its Nth pipe (1-based) so the caller can drop the leading metadata
/// fields. A pipeIndex of 0 means "don't slice".
/// Values: (string fullMessage, int pipeIndex). A single space right after the cut is skipped
/// so the displayed text doesn't start with a stray space.
///
/// Display-only — does NOT mutate the underlying log record, so switching the index back to 0
/// reveals every field again with no data loss.
/// </summary>
public sealed class PipeStartConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // A non-string first value is treated as empty text.
        var text = values.Length > 0 ? (values[0] as string ?? string.Empty) : string.Empty;
        int pipeIndex = 0;
        // A missing, null or unparseable index leaves pipeIndex at 0, so the message shows whole.
        if (values.Length > 1 && values[1] != null)
        {
            // The bound value may arrive as an int or as a string; check int first,
            // fall back to string parse.
            if (values[1] is int direct) pipeIndex = direct;
            else if (values[1] is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
                pipeIndex = parsed;
        }
        return ApplyPipeStart(text, pipeIndex);
    }

    /// <summary>True when at least pipeIndex pipe characters appear in text. Also true for
    /// "[ui]" harness lines, empty text, or a pipeIndex of 0 or less.</summary>
    public static bool HasNthPipe(string text, int pipeIndex)
    {
        // Harness JSON ({"user":"ui",...}) embeds many pipes; a prefix match would slice it whole.
        if (!string.IsNullOrEmpty(text) && text.StartsWith("[ui]", StringComparison.OrdinalIgnoreCase))
            return true;
        // These early-outs match ApplyPipeStart, so this returns false only when that method would
        // hand back the text unchanged because it has too few pipes.
        if (string.IsNullOrEmpty(text) || pipeIndex <= 0) return true;
        int seen = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '|')
            {
                seen++;
                if (seen == pipeIndex) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Display-only conversion; nothing is written back to the source.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    /// <summary>Actual pipe-cut logic. pipeIndex is 1-based — pipeIndex=1 means cut right
    /// after the first pipe; pipeIndex=3 means cut after the third. Pipeless / pipeIndex=0
    /// returns the input unchanged.</summary>
    public static string ApplyPipeStart(string text, int pipeIndex)
    {
        // Harness sentinel — never slice ([ui] json would cut at the first embedded pipe).
        if (!string.IsNullOrEmpty(text) && text.StartsWith("[ui]", StringComparison.OrdinalIgnoreCase))
            return text;
        // Null text comes back as an empty string, so the binding never receives null.
        if (string.IsNullOrEmpty(text) || pipeIndex <= 0) return text ?? string.Empty;
        int seen = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] != '|') continue;
            seen++;
            if (seen == pipeIndex)
            {
                // If the pipe is the last character, start equals the length and Substring returns
                // an empty string. The bounds check keeps text[start] from reading past the end.
                int start = i + 1;
                // Only one space is skipped. With "INFO|db| query ok" and pipeIndex 2, the cut
                // lands after the second pipe and gives "query ok". With two spaces, one is kept.
                if (start < text.Length && text[start] == ' ') start++;
                return text.Substring(start);
            }
        }
        return text; // fewer pipes than pipeIndex → unchanged
    }
}
