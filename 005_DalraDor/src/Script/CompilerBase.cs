/*
 * Base for compilers that collects error messages and prefixes each with the current source file
 * and line when a source text is set.
 */
using System;

namespace DalraDor.Script
{
    public abstract class CompilerBase : ErrorMessage
    {
        protected IncludedSourceText SourceText;

        protected string SourceFileExtension = ".txt";

        public CompilerBase()
        {
            ClearError();
        }


        /// <summary>
        /// The line comes from the 0-based CurrentSourceTextLine plus 1, and the extension is
        /// appended to the file name. A failure at index 9 of "main" is reported as "main.txt(10) :
        /// message". With no source text, the message is stored as it stands.
        /// </summary>
        public override void AddError(string message)
        {
            String FileName = null;
            int LineNumber = 0;
            if (SourceText != null)
            {
                FileName = SourceText.CurrentTextFile.FileName;
                LineNumber = SourceText.CurrentSourceTextLine + 1;
            }

            if (FileName != null)
            {
                FileName += SourceFileExtension;
                String Message = String.Format("{0}({1}) : {2}", FileName, LineNumber, message);
                Errors.Add(Message);
            }
            else
                Errors.Add(message);
        }
    }
}
