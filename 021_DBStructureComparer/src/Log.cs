using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace DBStructureComparer;

/// <summary>
/// The report of a comparison: lines with a colour, indented inside sub-paragraphs, saved as plain
/// text or as RTF (where errors are red).
/// </summary>
public class Log
{
    private readonly List<(string Text, Color Color)> _lines = new List<(string Text, Color Color)>();

    private int _indent;

    /// <summary>
    /// Text as given, without indentation.
    /// </summary>
    public void AddPlain(string text) => _lines.Add((text, Color.Black));

    /// <summary>
    /// A heading after an empty line.
    /// </summary>
    public void AddParagraph(string text)
    {
        _lines.Add((string.Empty, Color.Black));
        _lines.Add((text, Color.Black));
    }

    /// <summary>
    /// A heading whose following lines are indented until the matching end.
    /// </summary>
    public void AddSubParagraphBegin(string text)
    {
        Add(text);
        _indent++;
    }

    public void AddSubParagraphEnd(string text) => _indent = Math.Max(0, _indent - 1);

    public void Add(string text) => Add(text, Color.Black);

    public void Add(string text, bool isError) => Add(text, isError ? Color.Red : Color.Black);

    public void Add(string text, Color color) => _lines.Add((new string(' ', 2 * _indent) + text, color));

    /// <summary>
    /// False when the file exists and may not be overwritten, or cannot be written.
    /// </summary>
    public bool SaveToTextFile(ref string path, bool overwrite)
        => Save(path, overwrite, string.Join(Environment.NewLine, _lines.Select(line => line.Text)) + Environment.NewLine);

    public bool SaveToRtfFile(ref string path, bool overwrite)
    {
        List<Color> colors = _lines.Select(line => line.Color).Distinct().ToList();
        StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Consolas;}}{\colortbl;");
        foreach (Color color in colors)
        {
            rtf.Append($@"\red{color.R}\green{color.G}\blue{color.B};");
        }

        rtf.Append(@"}\f0\fs18 ");
        foreach ((string text, Color color) in _lines)
        {
            rtf.Append($@"\cf{colors.IndexOf(color) + 1} ");
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c == '\n')
                    rtf.Append(@"\line ");
                else if (c > 127)
                    rtf.Append($@"\u{(short)c}?");
                else if (c != '\r')
                    rtf.Append(c);
            }

            rtf.Append(@"\par" + Environment.NewLine);
        }

        rtf.Append('}');
        return Save(path, overwrite, rtf.ToString());
    }

    private static bool Save(string path, bool overwrite, string content)
    {
        if (File.Exists(path) && !overwrite)
            return false;

        try
        {
            File.WriteAllText(path, content, Encoding.UTF8);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
