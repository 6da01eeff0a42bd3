/*
 * Stores command models in blocks keyed by source line, kept in ascending line order, and reads
 * them back through a cursor made of the current line and an index within that line's block.
 * Enqueue appends to a line's block and moves the cursor line there. SetCurrentLine selects a
 * block and rewinds the index to 0. Dequeue then returns successive models until the block runs
 * out, at which point the cursor line becomes -1 and reads return null.
 */
using System.Collections.Generic;

namespace DalraDor.Command
{
    public class CommandQueue
    {
        public int CurrentSourceLine { get; protected set; }
        public int CurrentCommandIndex { get; protected set; }

        private SortedDictionary<int, CommandBlock> commandBlocks = new SortedDictionary<int, CommandBlock>();

        public CommandQueue()
        {
            // -1 means no current line, so the parameterless Enqueue and Peek do nothing until a
            // line is enqueued or set.
            CurrentSourceLine = -1;
        }

        public void Clear()
        {
            commandBlocks.Clear();
        }

        public void Enqueue(CommandModel model)
        {
            if (CurrentSourceLine >= 0)
            {
                Enqueue(CurrentSourceLine, model);
            }
        }

        public void Enqueue(int sourceLine, CommandModel model)
        {
            if (!commandBlocks.TryGetValue(sourceLine, out var queue))
            {
                queue = new CommandBlock();
                commandBlocks[sourceLine] = queue;
            }

            queue.Add(model);

            // Later calls to the parameterless Enqueue keep appending to this same line.
            CurrentSourceLine = sourceLine;
        }

        public bool SetCurrentLine(int sourceLine)
        {
            if (commandBlocks.TryGetValue(sourceLine, out _))
            {
                CurrentSourceLine = sourceLine;
                CurrentCommandIndex = 0;

                return true;
            }
            else
            {
                // A missing line also clears the cursor, so Peek returns null instead of reading a
                // stale line.
                CurrentSourceLine = -1;

                return false;
            }
        }

        public CommandModel Dequeue(int sourceLine)
        {
            if (SetCurrentLine(sourceLine))
            {
                return Dequeue();
            }

            return null;
        }

        public CommandModel Dequeue()
        {
            CommandModel model = Peek();
            if (model != null)
            {
                // The index advances only after a successful peek; for a block of two models,
                // reads return index 0, then 1, and the third finds index 2 equal to Count and
                // returns null.
                CurrentCommandIndex++;
                return model;
            }

            return null;
        }

        public bool Dequeue(out CommandModel model)
        {
            model = Dequeue();
            return model != null;
        }

        public CommandModel Peek()
        {
            if (CurrentSourceLine >= 0)
            {
                if (commandBlocks.TryGetValue(CurrentSourceLine, out CommandBlock block))
                {
                    if (CurrentCommandIndex < block.Models.Count)
                    {
                        return block.Models[CurrentCommandIndex];
                    }
                }

                // Reached when the block is missing or exhausted; later reads stay null until
                // SetCurrentLine picks a line again.
                CurrentSourceLine = -1;
            }

            return null;
        }

        public class CommandBlock
        {
            public List<CommandModel> Models { get; protected set; }

            public CommandBlock()
            {
                Models = new List<CommandModel>();
            }

            public void Add(CommandModel model)
            {
                Models.Add(model);
            }
        }
    }
}
