/*
 * Joins a list of text blocks into one line-addressable text and keeps a cursor as a pair of block
 * index and line within block. Absolute line numbers are turned into that pair by GetSeekPosition,
 * which walks the block counts; CurrentLine turns the pair back into an absolute line. The cursor
 * is at its end when the block index equals the block count. Failed seeks leave the cursor there
 * as well. Derived classes fill textBlocks, and WriteFile reads through the virtual StepLine.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalraDor.Script
{
    public class BlockedTextData<TBlock> : IBlockedTextData where TBlock : class, ITextBlock
    {
        protected List<TBlock> textBlocks;


        protected bool isValidBlockIndex(int index)
        {
            return (index >= 0 && index < textBlocks.Count);
        }

        protected ITextBlock CurrentTextBlock
        {
            get
            {
                return isValidBlockIndex(CurrentBlockIndex) ? textBlocks[CurrentBlockIndex] : null;
            }
        }


        /// <summary>
        /// Sums every block's line count, so the result changes whenever a block grows or shrinks.
        /// </summary>
        public int TextCount
        {
            get
            {
                int Count = 0;
                foreach(TBlock b in textBlocks)
                {
                    Count += b.TextCount;
                }
                return Count;
            }
        }


        public int CurrentLine
        {
            get
            {
                int BlockIndex = CurrentBlockIndex;
                int Line = CurrentBlockLine;
                while(--BlockIndex >= 0)
                    Line += textBlocks[BlockIndex].TextCount;
                return Line;
            }
        }


        public bool IsEnd
        {
            get { return (CurrentBlockIndex >= textBlocks.Count); }
        }

        public string GetLine()
        {
            return CurrentTextBlock?.Text(CurrentBlockLine);
        }


        public string GetLine(int line)
        {
            if (GetSeekPosition(line, out int BlockIndex, out int BlockLine))
                return textBlocks[BlockIndex].Text(BlockLine);
            else
                return null;
        }

        public bool GetLine(out string text)
        {
            text = GetLine();
            return (text != null);
        }

        /// <summary>
        /// A count of 0 means every line from this point to the end. Lines are copied block by
        /// block and stop when the blocks run out, so a count that is too large is clipped. A
        /// negative count gives an empty list.
        /// </summary>
        public List<string> GetLines(int line, int count = 0)
        {
            if (!GetSeekPosition(line, out int BlockIndex, out int BlockLine))
                return null;

            List<string> Result = new List<string>();

            if (count == 0)
                count = TextCount - line;

            while(count > 0 && BlockIndex < textBlocks.Count)
            {
                TBlock Block = textBlocks[BlockIndex];

                int LineCount = Math.Min(count, Block.TextCount - BlockLine);
                count -= LineCount;
                while (LineCount-- > 0)
                    Result.Add(Block.Text(BlockLine++));

                ++BlockIndex;
                BlockLine = 0;
            }

            return Result;
        }


        /// <summary>
        /// Recomputes the absolute target line and seeks to it, so a step that goes out of range
        /// puts the cursor at the end.
        /// </summary>
        public virtual bool StepLine(int stepLine = 1)
        {
            return Seek(CurrentLine + stepLine);
        }

        /// <summary>
        /// The cursor is updated even when the seek fails. In that case GetSeekPosition has already
        /// set it to the end position.
        /// </summary>
        public bool Seek(int line)
        {
            bool Result = GetSeekPosition(line, out int BlockIndex, out int BlockLine);
            CurrentBlockIndex = BlockIndex;
            CurrentBlockLine = BlockLine;
            return Result;
        }



        public int BlockCount
        {
            get { return textBlocks.Count; }
        }

        public int CurrentBlockIndex { get; protected set; }
        public int CurrentBlockLine { get; protected set; }

        public string GetLine(int blockIndex, int blockLine)
        {
            if (!isValidBlockIndex(blockIndex))
                return null;

            TBlock Block = textBlocks[blockIndex];
            return Block.Text(blockLine);
        }

        /// <summary>
        /// Reads only inside one block. A count of 0 or less takes the rest of that block, and a
        /// larger count is cut at the block's end.
        /// </summary>
        public List<string> GetBlockLines(int blockIndex, int blockLine, int count = 0)
        {
            if (!isValidBlockIndex(blockIndex))
                return null;

            TBlock Block = textBlocks[blockIndex];
            if (blockLine < 0 || blockLine >= Block.TextCount)
                return null;

            int Count = Block.TextCount - blockLine;
            List<string> Result = new List<string>();
            if (count <= 0)
                count = Count;
            else
                count = Math.Min(count, Count);
            while (count-- > 0)
                Result.Add(Block.Text(blockLine++));

            return Result;
        }

        /// <summary>
        /// The cursor is set to the end first, so any rejected index or line leaves it there.
        /// </summary>
        public bool Seek(int blockIndex, int blockLine)
        {
            CurrentBlockIndex = textBlocks.Count;
            CurrentBlockLine = 0;
            if (!isValidBlockIndex(blockIndex))
                return false;

            if (blockLine < 0 || blockLine >= textBlocks[blockIndex].TextCount)
                return false;

            CurrentBlockIndex = blockIndex;
            CurrentBlockLine = blockLine;

            return true;
        }

        public bool GetSeekPosition(int line, out int blockIndex, out int blockLine)
        {
            blockIndex = textBlocks.Count;
            blockLine = 0;

            if (line < 0 || textBlocks.Count == 0)
                return false;

            blockIndex = 0;
            while(line >= textBlocks[blockIndex].TextCount)
            {
                line -= textBlocks[blockIndex++].TextCount;
                if (blockIndex >= textBlocks.Count)
                {
                    blockLine = 0;
                    return false;
                }
            }

            blockLine = line;

            return true;
        }

        protected virtual void Clear()
        {
            textBlocks = new List<TBlock>();
            CurrentBlockIndex = 0;
            CurrentBlockLine = 0;
        }

        public void WriteFile(String fileName)
        {
            if (!Seek(0))
                return;

            using (StreamWriter Sw = System.IO.File.CreateText(fileName))
            {
                while(true)
                {
                    if (!GetLine(out string Text))
                        break;

                    Sw.WriteLine(Text);
                    StepLine();
                }
            }
        }
    }
}
