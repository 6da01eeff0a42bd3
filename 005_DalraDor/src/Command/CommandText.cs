/*
 * A command that holds an integer index into text, exposed through Value, with factories for the
 * Name and Message command types.
 */
using System;

namespace DalraDor.Command
{
    public class CommandText : CommandModel
    {
        protected int textIndex;

        public override int Value
        {
            get { return textIndex; }
        }

        /// <summary>
        /// The base constructor is given Command, and Type is then overwritten with the requested
        /// type.
        /// </summary>
        public CommandText(CommandType type, int index) : base(CommandType.Command)
        {
            Type = type;
            textIndex = index;
        }

        public override CommandModel Clone()
        {
            CommandText Result = new CommandText(Type, textIndex);
            return Result;
        }

        /// <summary>
        /// The index is copied only when the source is also a CommandText; otherwise only the base
        /// fields are taken.
        /// </summary>
        protected override void CopyMember(CommandModel _src)
        {
            base.CopyMember(_src);
            if (_src is CommandText src)
            {
                textIndex = src.textIndex;
            }
        }


        public static CommandText Name(int index)
        {
            return new CommandText(CommandType.Name, index);
        }

        public static CommandText Message(int index)
        {
            return new CommandText(CommandType.Message, index);
        }
    }
}
