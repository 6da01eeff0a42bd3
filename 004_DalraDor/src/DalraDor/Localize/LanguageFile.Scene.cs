/*
 * Reads and writes one scene's text for one language as a plain-text file of steps. SetPath stores
 * the language and the working folder, and with isSave it also creates that folder. The base
 * class's public Load or Save then stores the scene name and calls the overrides here, which build
 * the file name from the language and the scene. Load reads through a FileTag and parses the text
 * into a LanguageScene. Save writes CurrentScene back in the same layout: a comment line, an
 * unindented name line, tab-indented text lines, then a blank line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DalraDor.File;
using DalraDor.Utility;

namespace DalraDor.Localize
{
    public class LanguageFileScene : LanguageFile
    {
        /// <summary>
        /// Folder the Save override writes into; it is reset to empty at the start of every SetPath
        /// call and set again only when that call succeeds.
        /// </summary>
        public string CurrentDirPath { get; private set; } = "";
        public string LangPath { get; private set; } = "";

        private FileTag Tag;
        private string FilePath = "";
        private char[] SpaceChars = new char[] { ' ', '\t' };

        public LanguageFileScene() : base()
        {
            Tag = new FileTag("LOCALIZE", "");
        }

        public override string[] EnumerateFiles()
        {
            List<string> list = Tag.GetFiles();
            return list.ToArray();
        }

        private bool CreatePath()
        {
            if (!languageType.HasValue)
            {
                AddError("言語が指定されていません");
                return false;
            }

            LangPath = languageType.Value.ToText();
            // For English and scene name "OPENING" (already uppercased by the base class), this
            // gives "EN_OPENING".
            FilePath = LangPath + "_" + SceneName;

            return true;
        }

        public override bool SetPath(string scenePath, LanguageType? languageType = null, bool isSave = false)
        {
            CurrentDirPath = "";

            // A null argument keeps the language already stored, so the call fails only when no
            // language has ever been given.
            if (languageType != null) this.languageType = languageType;
            if (this.languageType == null) return false;

            LangPath = this.languageType.Value.ToText() ?? "";
            // For scenePath "Scenes" and English, this yields "Scenes/../Localize/EN", a Localize
            // folder beside the scene folder.
            var workPath = Path.Combine(scenePath, "../Localize", LangPath);
            if (isSave == true)
            {
                if (DalraDor.File.Utility.CreateDir(workPath, true) == false)
                {
                    // Clearing the language after a failed folder creation makes later CreatePath
                    // calls fail until a language is set again.
                    this.languageType = null;
                    return false;
                }
            }

            CurrentDirPath = workPath;

            return true;
        }

        protected override bool Load()
        {
            CurrentScene = null;
            ClearError();

            if (CreatePath() == false) return false;
            // The name is lowercased before the lookup, so "EN_OPENING" is requested as
            // "en_opening".
            var text = Tag.ReadFile(FilePath.ToLower());
            if ( text == null )
            {
                AddError($"言語テキスト {FilePath} がロード出来ませんでした");
                return false;
            }

            var reader = new TextReadHelper(text);
            // A file without any step still counts as loaded, but CurrentScene stays null, so the
            // base Load returns null.
            CurrentScene = ParseScene(reader);

            return true;
        }

        LanguageScene ParseScene(TextReadHelper reader)
        {
            var scene = new LanguageScene( languageType.Value );

            // Parsing stops at the first step that yields no text line, which includes reaching
            // the end of the input.
            while (ParseStep(reader, out StepTexts textStep) == true)
            {
                scene.AddText(textStep);
            }

            return scene.TextsCount == 0 ? null : scene;
        }

        /// <summary>
        /// Returns true only when the step gathered at least one indented text line; a step with
        /// only a name line returns false.
        /// </summary>
        bool ParseStep(TextReadHelper reader, out StepTexts textSteps)
        {
            textSteps = new StepTexts();

            while (reader.ReadNextLine() == true)
            {
                // 行頭の空白は除去
                reader.SkipSpace();

                // 空行を検出したらその行を読まずに終了
                if (!reader.IsLineEnd) break;
            }

            while (!reader.IsEnd)
            {
                // Indentation must be read before SkipSpace consumes it, since it decides name
                // versus text; on a step's first line the loop above has already skipped it.
                var isSpace = reader.IsSpace || reader.CurrentColumn > 0;
                if (reader.SkipSpace() == false) break;

                var remains = reader.RemainLineText;
                if (remains.StartsWith("//"))
                {
                    // コメント行だった場合はその行を読まずに終了
                    reader.ReadNextLine();
                }
                else
                {
                    // 行末の空白は除去
                    string text = remains.TrimEnd(SpaceChars).ToString();
                    reader.ReadNextLine();

                    // Indented lines are texts; an unindented line sets the name, and a later
                    // unindented line replaces an earlier one.
                    if (isSpace == true)
                    {
                        textSteps.AddText(text);
                    }
                    else textSteps.SetName(text);
                }
            }
            return textSteps.TextCount > 0;
        }

        protected override bool Save()
        {
            ClearError();

            if (CreatePath() == false) return false;

            var table = CurrentScene;
            if (table == null)
            {
                AddError("シーンデータが指定されていません");
                return false;
            }
            if (table.TextsCount == 0)
            {
                AddError("シーンデータが空です");
                return false;
            }

            string filePath = Path.Combine(CurrentDirPath, FilePath);
            // With the folder from SetPath this gives, for example,
            // ".../Localize/EN/EN_OPENING.txt".
            filePath = Path.ChangeExtension(filePath, ".txt");

            try
            {
                using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    int stepCount = 0;
                    foreach (var text in table.Texts)
                    {
                        // The step counter is written as a comment line, which ParseStep skips
                        // when the file is read back.
                        writer.WriteLine($"// {++stepCount}");

                        if (string.IsNullOrEmpty(text.NameText) == false)
                        {
                            writer.WriteLine(text.NameText);
                        }

                        foreach (var step in text.Texts)
                        {
                            // The tab marks each line as text for ParseStep, while the name line
                            // above is written unindented.
                            writer.WriteLine($"\t{step}");
                        }
                        writer.WriteLine();
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                // The exception itself is dropped, and only the path is recorded in the error.
                AddError($"ファイルの作成に失敗しました : {filePath}");
                return false;
            }
        }
    }
}
