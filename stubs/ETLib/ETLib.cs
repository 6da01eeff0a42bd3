// Stand-in for ETLib, the tag-file reader of the E-mote tool chain (not served; origin unknown),
// written from its caller Inertia.ReadInfo. A tag file is text: a line "[tag]" opens a block that runs
// to the next "[...]" line or the end of the file. Every other line is a row of nodes split by tabs or
// commas, each trimmed, trailing empty nodes dropped (a blank line has none). A row whose first node
// starts with '*' is a pattern row (it names a group; the caller drops that first character).
using System;
using System.Linq;

public class ETLib
{
	readonly string[] tags;
	readonly string[][] rows;

	public ETLib(string text)
	{
		var lines = text.Replace("\r\n", "\n").Split('\n', '\r');
		tags = new string[lines.Length];
		rows = new string[lines.Length][];
		for (int i = 0; i < lines.Length; i++)
		{
			var line = lines[i].Trim();
			if (line.Length >= 2 && line[0] == '[' && line[line.Length - 1] == ']')
			{
				tags[i] = line.Substring(1, line.Length - 2).Trim();
				rows[i] = Array.Empty<string>();
				continue;
			}
			var nodes = line.Split('\t', ',').Select(n => n.Trim()).ToArray();
			int count = nodes.Length;
			while (count > 0 && nodes[count - 1].Length == 0) count--;
			rows[i] = nodes.Take(count).ToArray();
		}
	}

	/// <summary>Line of the occurrence-th (from 0) "[tag]" line, or -1.</summary>
	public int SearchTag(string tag, int occurrence)
	{
		for (int i = 0; i < tags.Length; i++)
		{
			if (tags[i] == tag && occurrence-- == 0) return i;
		}
		return -1;
	}

	/// <summary>True at a tag line or past the last line.</summary>
	public bool IsBlockEnd(int line) => line < 0 || line >= rows.Length || tags[line] != null;

	public void GetNodeArray(int line, out string[] nodes) => nodes = rows[line];

	public bool IsPattern(int line) => rows[line].Length > 0 && rows[line][0].StartsWith('*');
}
