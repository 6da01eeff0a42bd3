/*
 * Holds the macro-expanded form of an IncludedSourceText as blocks that own their lines, copied
 * when the block is built. Blocks are plain text, macro definitions or expanded macros.
 * SourceStartLine counts lines of the flattened included text, so a file and file line are reached
 * by passing it through IncludedText.GetSourceFile. The result can be saved as a "CSTX" chunk
 * followed by a Deflate-encoded payload. Only the line text is stored, so a loaded instance has no
 * IncludedText, and every block comes back as plain text with a start line of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalraDor.Utility;

namespace DalraDor.Script
{
    public class MacroExpandedText : SavableBlockedTextData<MacroExpandedText.TextBlock>
    {
        public IncludedSourceText IncludedText { get; private set; }


        public TextBlock this[int index]
        {
            get { return (index >= 0 && index < textBlocks.Count) ? textBlocks[index] : null; }
        }

        public TextBlock CurrentBlock
        {
            get { return this[CurrentBlockIndex]; }
        }

        /// <summary>
        /// Maps the cursor to a line of the included text as the block's start line plus the line
        /// within the block, or -1 at the end position.
        /// </summary>
        public int CurrentIncludedTextLine
        {
            get
            {
                TextBlock TB = CurrentBlock;
                if (TB != null)
                    return TB.SourceLine(CurrentBlockLine);
                return -1;
            }
        }

        public int CurrentSourceTextLine
        {
            get
            {
                if (IncludedText != null)
                {
                    int Line = CurrentIncludedTextLine;
                    if (IncludedText.GetSourceFile(Line, out TextFile TF, out int TL))
                        return TL;
                }

                return -1;
            }
        }

        public bool GetCurrentSourceFile(out TextFile textFile, out int textLine)
        {
            if(IncludedText == null)
            {
                textFile = null;
                textLine = -1;
                return false;
            }

            int Line = CurrentIncludedTextLine;
            return IncludedText.GetSourceFile(Line, out textFile, out textLine);
        }

        /// <summary>
        /// This applies only to expanded-macro blocks, where it returns the included-text line at
        /// the block's start line. With line numbers on, that line is returned untrimmed after a
        /// 5-digit 1-based file line, so index 41 gives "00042 : ...". Without them, spaces and
        /// tabs are trimmed from both ends.
        /// </summary>
        public string GetCurrentMacro(bool isAddLineNumber = false)
        {
            if (IncludedText == null)
                return null;

            TextBlock TB = CurrentBlock;
            if (TB != null)
            {
                if (TB.Type == BlockType.ExpandedMacro)
                {
                    int Line = TB.SourceStartLine;
                    string Str = IncludedText.GetLine(Line);
                    if (isAddLineNumber)
                    {
                        Line = CurrentSourceTextLine;
                        return (Line + 1).ToString().PadLeft(5, '0') + " : " + Str;
                    }
                    else
                        return Str.Trim(new char[] { ' ', '\t' });
                }
            }

            return null;
        }

        /// <summary>
        /// This is null for expanded-macro blocks and for lines that cannot be mapped; otherwise it
        /// has the same "00042 : " form as GetCurrentMacro.
        /// </summary>
        public string CurrentLineNumber
        {
            get
            {
                int Line = CurrentSourceTextLine;
                if (Line < 0 || CurrentBlock.Type == BlockType.ExpandedMacro)
                    return null;
                return (Line + 1).ToString().PadLeft(5, '0') + " : ";
            }
        }


        public MacroExpandedText(IncludedSourceText sourceText)
        {
            IncludedText = sourceText;
            textBlocks = new List<TextBlock>();
        }

        /// <summary>
        /// If loading fails, Clear runs, so the instance still has an empty block list and a null
        /// IncludedText.
        /// </summary>
        public MacroExpandedText(byte[] data)
        {
            if (!Load(data))
                Clear();
        }

        protected override void Clear()
        {
            base.Clear();
            IncludedText = null;
        }


        /// <summary>
        /// The lines are copied from IncludedText right away, so later changes to that text do not
        /// reach this block.
        /// </summary>
        public void AddPlainText(int line, int count)
        {
            TextBlock Block = new TextBlock(IncludedText, line, count, BlockType.PlainText);
            textBlocks.Add(Block);
        }

        /// <summary>
        /// The given lines are stored as a plain-text block tied to sourceLine.
        /// </summary>
        public void AddProcessingText(IList<string> text, int sourceLine)
        {
            TextBlock Block = new TextBlock(text, sourceLine);
            textBlocks.Add(Block);
        }

        public void AddDefineMacro(int line, int count)
        {
            TextBlock Block = new TextBlock(IncludedText, line, count, BlockType.DefineMacro);
            textBlocks.Add(Block);
        }

        public void AddMacroText(int sourceLine, int macroLine, IList<string> expandedMacro)
        {
            TextBlock Block = new TextBlock(IncludedText, sourceLine, macroLine, expandedMacro);
            textBlocks.Add(Block);
        }


        /// <summary>
        /// This repeats the block-walking step of IncludedSourceText: past either end the cursor is
        /// put at the end position, with the block index equal to the block count, and the method
        /// returns false.
        /// </summary>
        public override bool StepLine(int stepLine = 1)
        {
            if (CurrentBlock == null)
                return false;
            CurrentBlockLine += stepLine;
            if (CurrentBlockLine < 0 || CurrentBlockLine >= CurrentBlock.TextCount)
            {
                if (stepLine > 0)
                {
                    while (CurrentBlockLine >= CurrentBlock.TextCount)
                    {
                        CurrentBlockLine -= CurrentBlock.TextCount;
                        if (++CurrentBlockIndex >= textBlocks.Count)
                        {
                            CurrentBlockIndex = textBlocks.Count;
                            CurrentBlockLine = 0;
                            return false;
                        }
                    }
                }
                else
                {
                    while (CurrentBlockLine < 0)
                    {
                        if (--CurrentBlockIndex < 0)
                        {
                            CurrentBlockIndex = textBlocks.Count;
                            CurrentBlockLine = 0;
                            return false;
                        }
                        CurrentBlockLine += CurrentBlock.TextCount;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Expanded-macro blocks are never matched, because their line count is that of the
        /// expansion rather than a source range, but their lines still add to the offset. The
        /// result is an absolute line of this text, or -1.
        /// </summary>
        public int FindSourceLine(int sourceLine)
        {
            int LineCount = 0;
            foreach (TextBlock Block in textBlocks)
            {
                if (Block.Type != BlockType.ExpandedMacro)
                {
                    int line = Block.SourceStartLine;
                    int endLine = line + Block.TextCount;
                    if (line <= sourceLine && sourceLine < endLine)
                    {
                        LineCount += sourceLine - line;
                        return LineCount;
                    }
                }

                LineCount += Block.TextCount;
            }

            return -1;
        }

        public void RemoveBlock(int index, int count = 1)
        {
            textBlocks.RemoveRange(index, count);
            Seek(0);
        }


        public enum BlockType
        {
            PlainText,
            DefineMacro,
            ExpandedMacro,
        }


        public class TextBlock : ITextBlock
        {
            public BlockType Type { get; private set; }
            /// <summary>
            /// Holds -1 except for expanded-macro blocks, where it is the macroLine given at
            /// construction.
            /// </summary>
            public int MacroDefineLine { get; private set; }
            public int SourceStartLine { get; private set; }

            private List<string> ExpandedText;


            public int TextCount
            {
                get { return ExpandedText.Count; }
            }

            public string this[int index]
            {
                get
                {
                    if (index < 0 || index >= TextCount)
                        return null;
                    return ExpandedText[index];
                }
            }

            public string Text(int index)
            {
                return this[index];
            }

            public int SourceLine(int index)
            {
                if (index < 0 || index >= TextCount)
                    return -1;
                return SourceStartLine + index;
            }


            public TextBlock(IncludedSourceText source, int line, int count, BlockType type = BlockType.PlainText)
            {
                SourceStartLine = line;
                Type = type;
                MacroDefineLine = -1;
                ExpandedText = new List<string>();

                while(count > 0)
                {
                    if (!source.GetSeekPosition(line, out int BlockIndex, out int BlockLine))
                        return;

                    List<string> Lines = source.GetBlockLines(BlockIndex, BlockLine, count);
                    ExpandedText.AddRange(Lines);
                    int Num = Lines.Count;
                    count -= Num;
                    line += Num;
                }
            }


            public TextBlock(IList<string> text, int sourceLine)
            {
                SourceStartLine = sourceLine;
                Type = BlockType.PlainText;
                MacroDefineLine = -1;
                ExpandedText = new List<string>(text);
            }

            public TextBlock(IncludedSourceText source, int sourceLine, int macroLine, IList<string> expandedMacro)
            {
                SourceStartLine = sourceLine;
                Type = BlockType.ExpandedMacro;  // 必ずこうなる筈.
                MacroDefineLine = macroLine;
                ExpandedText = new List<string>(expandedMacro);
            }


            public TextBlock(BinaryBuffer buffer)
            {
                BinaryLoad(buffer);
            }

            /// <summary>
            /// Writes the line count and then each line; type, start line and macro line are not
            /// written.
            /// </summary>
            public void BinaryStore(BinaryBuffer buffer)
            {
                buffer.WriteLength(TextCount);
                foreach (string Line in ExpandedText)
                    buffer.Write(Line);
            }

            private void BinaryLoad(BinaryBuffer buffer)
            {
                ExpandedText = new List<string>();
                int Num = buffer.ReadLength();
                for(int i = 0; i < Num; ++i)
                {
                    string Line = buffer.ReadString();
                    ExpandedText.Add(Line);
                }

                Type = BlockType.PlainText;
                MacroDefineLine = -1;
                SourceStartLine = 0;
            }
        }





        /// <summary>
        /// This chunk marks the start of a packed file, and BinaryUnpack rejects input that does
        /// not begin with it.
        /// </summary>
        const String fileHeaderChunk = "CSTX";

        /// <summary>
        /// The blocks are serialised into a separate buffer first, so that it can be written
        /// compressed after the header chunk.
        /// </summary>
        protected override bool BinaryPack(BinaryBuffer fileBuffer)
        {
            BinaryBuffer Buffer = new BinaryBuffer();
            if (!BinaryStore(Buffer))
                return false;

            fileBuffer.WriteChunk(fileHeaderChunk);
            fileBuffer.WriteEncode(Buffer, BinaryBuffer.CompressionType.Deflate);

            return true;
        }

        protected override bool BinaryUnpack(BinaryBuffer fileBuffer)
        {
            if (!fileBuffer.CheckChunk(fileHeaderChunk))
                return false;

            if (!fileBuffer.ReadDecode())
                return false;

            return BinaryLoad(fileBuffer);
        }



        /// <summary>
        /// Writes the block count, then each block in list order; BinaryLoad reads them back in the
        /// same order.
        /// </summary>
        public override bool BinaryStore(BinaryBuffer buffer)
        {
            int Num = BlockCount;
            buffer.Write(Num);
            foreach (TextBlock Block in textBlocks)
                Block.BinaryStore(buffer);
            return true;
        }

        /// <summary>
        /// The count is read before Clear, and Clear resets the block list, the cursor and
        /// IncludedText.
        /// </summary>
        public override bool BinaryLoad(BinaryBuffer buffer)
        {
            int Num = buffer.ReadInt();

            Clear();
            for(int i = 0; i < Num; ++i)
            {
                textBlocks.Add(new TextBlock(buffer));
            }

            return true;
        }

        /// <summary>
        /// This reads the unpacked payload directly, with no header chunk and no decoding step.
        /// </summary>
        public MacroExpandedText(BinaryBuffer buffer)
        {
            BinaryLoad(buffer);
        }

        public MacroExpandedText()
        {
        }
    }
}
