/*
 * Cuts FeScript text into labelled blocks. LoadScript skips to the first label, then opens a block
 * for each label and stretches its start and end lines over the valid lines that follow. The block
 * is stored when the next label or the end of text arrives. IsEndBlock always returns false, so a
 * label is the only block boundary. InitializeBlock numbers repeated label names and attaches an
 * AttributeFeScript built from the rest of the label line.
 */
using System.Collections.Generic;

namespace DalraDor.Script
{
	public class FlowFeScript : Flow
	{
		public FlowFeScript()
		{

		}

		/// <summary>
		/// Occurrence counter per label name: the first block with a name is added with 0 and each
		/// repeat with the next number, so a third block with the same name gets 2.
		/// </summary>
		Dictionary<string, int> labelCount = new Dictionary<string, int>();

		protected override bool LoadScript()
		{
			List<string> labels = SkipToLabel();

			while (labels != null)
			{
				if (labels.Count == 0)
				{
					labels = SkipToLabel();
					continue;
				}

				InitializeBlock(labels);

				int line = Text.CurrentLine;

				labels = null;

				string text;
				while (Text.GetLine(out text))
				{
					labels = CheckLabel(text);
					if (labels != null)
						break;

					if (IsEndBlock(text))
					{
						StoreBlock();
						InitializeBlock();
						line = Text.CurrentLine;
					}

					if (IsValidityText(text))
					{
						// The first valid line sets both ends of the block, and later valid lines
						// only move the end, so invalid lines after the last valid one fall
						// outside the block.
						if (isBlockEmpty)
						{
							blockStartLine = line;
							blockEndLine = line;
							isBlockEmpty = false;
						}
						else
						{
							blockEndLine = line;
						}
					}
					Text.StepLine(1);
					line++;
				}

				StoreBlock();
			}

			return true;
		}

		protected override List<string> SkipToLabel()
		{
			string text;
			while (Text.GetLine(out text))
			{
				List<string> label = CheckLabel(text);
				if (label != null && label.Count > 0)
					return label;

				Text.StepLine(1);
			}

			return null;
		}

		protected override List<string> CheckLabel(string text)
		{
			string name = LabelManager.CheckLabel(text);
			if (name != null)
			{
				List<string> label = new List<string>();
				label.Add(name);
				return label;
			}
			else
			{
				return null;
			}
		}

		protected override void InitializeBlock(List<string> label = null)
		{
			if (label != null)
			{
				if (labelCount.ContainsKey(label[0]))
				{
					int count = labelCount[label[0]];
					count++;
					flowData.AddNameLast(label, count);
					labelCount[label[0]] = count;
				}
				else
				{
					labelCount.Add(label[0], 0);
					flowData.AddNameLast(label, 0);
				}
				labelName = label;
			}
			else
			{
				flowData.AddNameValue(labelName, 1, -1);
			}

			TextFile source;
			int line;
			Text.GetCurrentSourceFile(out source, out line);
			string file = source?.FileName;

			string attribute = Text.GetLine();

			string num;
			if (label != null)
				num = attribute.Substring(label[0].Length + 1);
			else
				num = attribute;

			AttributeFeScript attr = new AttributeFeScript(num);

			base.InitializeBlock(label);

			blockAttribute = attr;
		}

		protected override bool IsEndBlock(string text)
		{
			return false;
		}

		public void Reset()
		{
			labelCount.Clear();
		}
	}
}
