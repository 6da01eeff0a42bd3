/*
 * Collects error lines in a list that is created only when first needed, and turns them into a
 * file or a string. Errors stays null until ClearError or AddError runs, so every reader checks
 * for null; ErrorCount counts null as zero and IsError is derived from it. Both the sequence
 * overload and AddErrorWithIndent add each line through the virtual single-string AddError, so an
 * override there sees every line added.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalraDor
{
    /// <summary>
    /// エラー情報を保管するクラス
    /// </summary>
    public class ErrorMessage
    {
        public List<string> Errors { get; protected set; }
        public int ErrorCount
        {
            get
            {
                // A null list counts as zero, so IsError is false before any error has been added.
                return Errors?.Count ?? 0;
            }
        }
        public bool IsError
        {
            get
            {
                return ErrorCount > 0;
            }
        }

        public void ClearError()
        {
            if (Errors == null)
            {
                Errors = new List<string>();
            }
            else
            {
                Errors.Clear();
            }
        }

        public virtual void AddError(string message)
        {
            if (Errors == null)
            {
                Errors = new List<string>();
            }

            Errors.Add(message);
        }

        /// <summary>
        /// Enumerates messages directly, so a null sequence throws here, while AddErrorWithIndent
        /// returns early on null.
        /// </summary>
        public virtual void AddError(IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                AddError(message);
            }
        }

        /// <summary>
        /// エラー情報をインデントを下げて登録
        /// </summary>
        public void AddErrorWithIndent(IEnumerable<string> messages)
        {
            if (messages == null)
            {
                return;
            }
            foreach (var message in messages)
            {
                // Prefixes one space per line, e.g. "bad tag" is stored as " bad tag".
                AddError(" " + message);
            }
        }

        public void OutputFile(string path)
        {
            // CreateText overwrites an existing file, and an empty file is still written when
            // there are no errors.
            using (var stream = File.CreateText(path))
            {
                if (Errors != null)
                {
                    foreach (var error in Errors)
                    {
                        stream.WriteLine(error);
                    }
                }
            }
        }

        public string CreateErrorMessage(string firstMessage)
        {
            var text = new StringBuilder();

            // The header line is added only when it is non-empty; each stored error then follows
            // on its own line.
            if (!string.IsNullOrEmpty(firstMessage))
            {
                text.AppendLine(firstMessage);
            }

            if (Errors != null)
            {
                foreach (string error in Errors)
                {
                    text.AppendLine(error);
                }
            }

            return text.ToString();
        }

        public override string ToString()
        {
            // With no errors this returns a fixed text instead of an empty string, whereas
            // CreateErrorMessage(null) returns "" in that case.
            if (ErrorCount == 0)
            {
                return "No error";
            }
            var text = new StringBuilder();

            foreach (string error in Errors)
            {
                text.AppendLine(error);
            }

            return text.ToString();
        }
    }
}
