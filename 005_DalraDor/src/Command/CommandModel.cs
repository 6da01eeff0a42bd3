/*
 * A script command is a type tag and an optional list of file references; each subclass supplies
 * its own Value, Play and copy behaviour. Clone builds a fresh base instance and lets CopyMember
 * carry the fields over, so subclasses extend CopyMember for their own fields. File references are
 * kept as "tag:name" strings and taken apart again by SplitFileName. End, BlockOpen and BlockClose
 * are marker commands and return a new instance on every access.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Command
{
    public class CommandModel
    {
        public CommandType Type { get; protected set; }
        /// <summary>
        /// The base command has no value and reports 0; subclasses override this.
        /// </summary>
        public virtual int Value
        {
            get { return 0; }
        }


        public CommandModel(CommandType type = CommandType.Command)
        {
            Type = type;
        }


        public virtual bool Play()
        {
            return false;
        }

        /// <summary>
        /// CopyMember carries over Type only, so the file list does not reach the clone.
        /// </summary>
        public virtual CommandModel Clone()
        {
            CommandModel Result = new CommandModel(CommandType.Command);
            Result.CopyMember(this);
            return Result;
        }

        protected virtual void CopyMember(CommandModel src)
        {
            Type = src.Type;
        }


        /* --------- Fileに関する記述------------------------- */

        private List<string> files;

        /// <summary>
        /// This is null until the first AddFile call creates the list.
        /// </summary>
        public IReadOnlyList<string> Files
        {
            get { return files; }
        }


        public void AddFile(string fileName)
        {
            if (files == null)
                files = new List<string>();
            files.Add(fileName);
        }

        public void AddFile(string tagName, string fileName)
        {
            AddFile(tagName + ":" + fileName);
        }


        /// <summary>
        /// The part before the first ':' is the tag and the part after it is the name, so
        /// "bgm:title" gives ("bgm", "title"). A string with no colon gives a null tag, and any
        /// pieces after a second colon are dropped.
        /// </summary>
        public static (string tagName, string filename) SplitFileName(string _fileName)
        {
            string[] SS = _fileName.Split(':');
            switch (SS.Length)
            {
                case 0: return (null, null);
                case 1: return ((string)null, SS[0]);
                default: return (SS[0], SS[1]);
            }
        }




        /* --------- Specific function ------------------------- */


        public static CommandModel End
        {
            get { return new CommandModel(CommandType.End); }
        }

        // Block Open に　Start(name) Text(message) はあり得るから　BlockOpen　固定値としとく。
        public static CommandModel BlockOpen
        {
            get { return new CommandModel(CommandType.BlockOpen); }
        }

        // Block Open に　End はあり得るから　BlockClose　固定値としとく。
        public static CommandModel BlockClose
        {
            get { return new CommandModel(CommandType.BlockClose); }
        }
    }
}
