/*
 * Builds the flattened source of a script from its main file and any files included into it. Each
 * TextBlock is a window of consecutive lines in one TextFile. Including a file splits the current
 * block around the cursor and puts the new file's block between the two parts. Each included block
 * records the file and line it was included at. GetSourceFile and FindSourceLine map between
 * absolute lines of the flattened text and lines of the files.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Script
{
    public class IncludedSourceText : BlockedTextData<IncludedSourceText.TextBlock>
    {
        public TextBlock this[int index]
        {
            get { return (index >= 0 && index < textBlocks.Count) ? textBlocks[index] : null; }
        }

        public TextBlock CurrentBlock
        {
            get { return this[CurrentBlockIndex]; }
        }

        public TextFile CurrentTextFile
        {
            get
            {
                TextBlock Block = this[CurrentBlockIndex];
                return (Block == null) ? null : Block.SourceText;
            }
        }

        /// <summary>
        /// Gives a 0-based line in the current block's file, or -1 at the end position.
        /// </summary>
        public int CurrentSourceTextLine
        {
            get
            {
                TextBlock Block = this[CurrentBlockIndex];
                return (Block == null) ? -1 : Block.SourceTextLine + CurrentBlockLine;
            }
        }



        /// <summary>
        /// The existing list is emptied rather than replaced.
        /// </summary>
        public void Clear()
        {
            textBlocks.Clear();
            CurrentBlockIndex = 0;
            CurrentBlockLine = 0;
        }

        /// <summary>
        /// Moves the block line by arithmetic instead of recomputing from the absolute line. Going
        /// forward, the counts of the blocks passed are subtracted. Going backward, the previous
        /// blocks' counts are added. Stepping past either end leaves the cursor at the end
        /// position, with the block index equal to the block count, and returns false.
        /// </summary>
        public override bool StepLine(int stepLine = 1)
        {
            if (CurrentBlock == null)
                return false;
            CurrentBlockLine += stepLine;
            if(CurrentBlockLine < 0 || CurrentBlockLine >= CurrentBlock.TextCount)
            {
                if(stepLine > 0)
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
        /// The whole file becomes a single block, and the cursor starts on its first line.
        /// </summary>
        public IncludedSourceText(TextFile textFile)
        {
            textBlocks = new List<TextBlock>();
            TextBlock Block = new TextBlock(textFile, 0, textFile.TextCount);
            textBlocks.Add(Block);
            CurrentBlockIndex = 0;
            CurrentBlockLine = 0;
        }


        /// <summary>
        /// The include origin is read before IncludeSplit, because that call can move the current
        /// block's start line when the first line is overwritten.
        /// </summary>
        public void IncludeText(TextFile textFile, bool overwriteFlag = true)
        {
            int OriginalLine = textBlocks[CurrentBlockIndex].SourceTextLine + CurrentBlockLine;
            TextFile OriginalText = textBlocks[CurrentBlockIndex].SourceText;

            TextBlock Block2 = textBlocks[CurrentBlockIndex].IncludeSplit(CurrentBlockLine, overwriteFlag);
            TextBlock Block1 = new TextBlock(textFile, 0, textFile.TextCount, OriginalText, OriginalLine);
            if (Block2 == null)
            {
                if (CurrentBlockLine == 0)
                {
                    textBlocks.Insert(CurrentBlockIndex, Block1);
                }
                else
                {
                    // At the last line it goes after the block and becomes current.
                    textBlocks.Insert(++CurrentBlockIndex, Block1);
                }
            }
            else
            {
                ++CurrentBlockIndex;
                textBlocks.Insert(CurrentBlockIndex, Block2);
                textBlocks.Insert(CurrentBlockIndex, Block1);
            }

            // Every branch ends on the first line of the included text, so parsing continues
            // inside it.
            CurrentBlockLine = 0;
        }


        /// <summary>
        /// The new block goes in front of the whole current block, not at the current line. The
        /// index is advanced so the cursor stays on the same line it was on.
        /// </summary>
        public void InsertText(TextFile textFile)
        {
            int OriginalLine = textBlocks[CurrentBlockIndex].SourceTextLine + CurrentBlockLine;
            TextFile OriginalText = textBlocks[CurrentBlockIndex].SourceText;

            TextBlock InsertBlock = new TextBlock(textFile, 0, textFile.TextCount, OriginalText, OriginalLine);
            textBlocks.Insert(CurrentBlockIndex++, InsertBlock);
        }



        public bool GetSourceFile(int line, out TextFile textFile, out int textLine)
        {
            textFile = null;
            textLine = 0;
            if (GetSeekPosition(line, out int blockIndex, out int blockLine))
            {
                TextBlock block = textBlocks[blockIndex];
                textFile = block.SourceText;
                textLine = block.SourceTextLine + blockLine;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches blocks by file name with ordinary string equality and returns the absolute line
        /// of the first block whose range holds sourceLine, or -1 if none does. Lines of blocks
        /// that do not match still count toward the offset.
        /// </summary>
        public int FindSourceLine(TextFile text, int sourceLine)
        {
            int LineCount = 0;
            foreach (TextBlock Block in textBlocks)
            {
                if (Block.SourceText.FileName == text.FileName)
                {
                    int line = Block.SourceTextLine;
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


        /// <summary>
        /// A block does not copy lines; it reads them through SourceText, offset by SourceTextLine.
        /// </summary>
        public class TextBlock : ITextBlock
        {
            public TextFile SourceText { get; protected set; }
            public int SourceTextLine { get; protected set; }
            public int TextCount { get; protected set; }

            /// <summary>
            /// Included blocks hold the line and file they were included at; blocks of the main
            /// file have a null file here.
            /// </summary>
            public int IncludeTextIndex { get; private set; }
            public TextFile IncludeTextObject { get; private set; }

            public string this[int index]
            {
                get
                {
                    if (index < 0 || index >= TextCount)
                        return null;

                    return SourceText[SourceTextLine + index];
                }
            }

            public string Text(int line)
            {
                return this[line];
            }

            public TextBlock(TextFile text, int index, int count)
            {
                SourceText = text;
                SourceTextLine = index;
                TextCount = count;
            }

            public TextBlock(TextFile text, int index, int count, TextFile originalText, int originalLine)
            {
                SourceText = text;
                SourceTextLine = index;
                TextCount = count;
                IncludeTextObject = originalText;
                IncludeTextIndex = originalLine;
            }


            private TextBlock(TextBlock source)
            {
                SourceText = source.SourceText;
                SourceTextLine = source.SourceTextLine;
                TextCount = source.TextCount;
                IncludeTextObject = source.IncludeTextObject;
                IncludeTextIndex = source.IncludeTextIndex;
            }

            /**
                行を分離する.
                [line]行より前の行を残し、それ以降の行を新規作成したTextBlockオブジェクトに格納して返す。
                overwriteFlagが true の場合は[line]行を除く。
                [line]行が先頭行または末行の場合は分離せず null を返す。
                その際 overwriteFlagが true なら[line]行を除く。
             */
            public TextBlock IncludeSplit(int line, bool overwriteFlag)
            {
                if(line <= 0)
                {
                    if (overwriteFlag)
                    {
                        ++SourceTextLine;
                        --TextCount;
                    }
                    return null;
                }

                if(line >= TextCount - 1)
                {
                    if (overwriteFlag)
                        --TextCount;
                    return null;
                }

                int Shift = overwriteFlag ? 1 : 0;

                TextBlock Result = new TextBlock(
                    SourceText, SourceTextLine + line + Shift, TextCount - line - Shift);
                Result.IncludeTextObject = IncludeTextObject;
                Result.IncludeTextIndex = IncludeTextIndex;

                TextCount = line;

                return Result;
            }

            private TextBlock Clone()
            {
                return new TextBlock(this);
            }
        }
    }
}
