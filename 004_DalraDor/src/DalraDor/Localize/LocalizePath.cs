/*
 * Keeps a sorted table that maps an original name to its localized replacement for one language,
 * filled by AddPath or by parsing a definition text. In that text, an unindented name starts a
 * group, and each indented name below it becomes the replacement for the group's name. Keys and
 * values are lowercased on entry and on lookup. Parse errors are collected in ErrorMessage along
 * with their line and column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalraDor.Utility;

namespace DalraDor.Localize
{
    public class LocalizePath
    {
        public SortedDictionary<string, string> ConvertPaths { get; private set; } = new SortedDictionary<string, string>();
        public LanguageType LanguageType { get; set; }
        public ErrorMessage ErrorMessage { get; private set; }
        private char[] spaces = new char[] { ' ', '\t' };

        public LocalizePath(LanguageType languageType)
        {
            LanguageType = languageType;
        }

        public bool SetupFromFile(string fileText)
        {
            var reader = new TextReadHelper(fileText);
            if (reader == null) return false;

            return ParseFile(reader);
        }

        public void AddPath(string originalPath, string localizePath)
        {
            originalPath = NormalizePath(originalPath);
            localizePath = NormalizePath(localizePath);
            // An existing key is overwritten, so when a group has several indented lines under it,
            // the last one wins.
            ConvertPaths[originalPath] = localizePath;
        }

        public string ConvertPath(string originalPath)
        {
            originalPath = NormalizePath(originalPath);
            if (ConvertPaths.TryGetValue(originalPath, out var result) == true) return result;
            // A name without an entry is returned lowercased rather than unchanged.
            return originalPath;
        }

        public IEnumerable<string> GetDifferencePaths(LocalizePath other)
        {
            return CreateDifferencePaths(other);
        }

        string NormalizePath(string path)
        {
            return path.ToLower();
        }

        /// <summary>
        /// Walks both sorted key lists at once and returns, in key order, the keys found only in
        /// other, the keys found only here, and shared keys whose values differ. For example, this
        /// {a:x, c:y, d:z} compared with other {b, c:y, d:w, e} gives a, b, d, e.
        /// </summary>
        IEnumerable<string> CreateDifferencePaths(LocalizePath other)
        {
            List<string> result = new List<string>();

            var otherPaths = other.ConvertPaths.Keys.ToArray();

            int index = 0;
            foreach (var path in ConvertPaths)
            {
                var andThisPath = path.Key;

                // String.Compare uses the same culture-sensitive ordering as the default comparer
                // of SortedDictionary, which keeps the two lists in step during the merge.
                while (index < otherPaths.Length && String.Compare(andThisPath, otherPaths[index]) > 0)
                {
                    // 比較対象にキーが存在しないのでキー追加（何か別のファイルが追加で定義されたなど）
                    result.Add(otherPaths[index++]);
                }

                var andOtherPath = otherPaths.ElementAtOrDefault(index);
                if (andThisPath == andOtherPath)
                {
                    // 同じならそのまま終了（比較対象キーも進める）
                    if (path.Value == other.ConvertPaths[andThisPath]) { index++; continue; }

                    // キーが同じでも検索結果が異なっていたら、比較対象キーをスキップ（リソース側ですでに更新されている。オーバーライドの解除など）
                    index++;
                }

                // 似ても似つかないキー（ファイルが削除されたなど）
                result.Add(andThisPath);
            }

            if (index < otherPaths.Length)
            {
                // 比較対象にキーが存在しないのでキー追加（何か別のファイルが追加で定義されたなど）
                result.AddRange(otherPaths[index..]);
            }

            return result;
        }

        bool ParseFile(TextReadHelper reader)
        {
            // Both the error list and the table are replaced at the start, so a parse replaces
            // earlier entries rather than merging with them.
            ErrorMessage = new ErrorMessage();

            ConvertPaths.Clear();
            string groupName = null;

            while (reader.ReadNextLine())
            {
                var isGroup = false;
                do
                {
                    // Indentation must be checked before GetPath skips it, because it decides
                    // whether the line is a group or an entry.
                    var isSpaceFirst = reader.IsSpace;

                    // ファイルパスを取得
                    isGroup = GetPath(reader, out var path1);
                    if (isGroup == false) break;

                    if (isSpaceFirst == false)
                    {
                        // 行頭にパスが定義されていたらグループパスを更新
                        groupName = NormalizePath(path1.ToString());
                        break;
                    }

                    if (string.IsNullOrEmpty(groupName))
                    {
                        AddError(reader, "元ファイル名が定義されていません");
                        reader.ReadLine();
                        break;
                    }

                    // ファイルパスの定義
                    var path2 = NormalizePath(path1.ToString());
                    AddPath(groupName, path2);
                    break;
                }
                while (false);

                // 行末の空白は除去
                reader.SkipSpace();

                var remains = reader.RemainLineText;
                // 行がすべて消費されていなければエラー
                if (remains.Length == 0 || remains.StartsWith("//"))
                {
                    // 空行、またはコメント行なら次の行へ
                    continue;
                }
                else if (!isGroup)
                {
                    AddError(reader, "定義エラーがあります");
                }
                else
                {
                    AddError(reader, "行末に余分な文字があります : " + remains.ToString());
                }
            }

            // Returns true only when no line produced an error; entries from valid lines stay in
            // the table even when it returns false.
            return !ErrorMessage.IsError;
        }

        void AddError(TextReadHelper reader, string msg)
        {
            var line = reader.CurrentLineNumber;
            var column = reader.CurrentColumn;

            ErrorMessage?.AddError($"({line},{column}) : {msg}");
        }

        bool GetPath(TextReadHelper reader, out ReadOnlySpan<char> path)
        {
            reader.SkipSpace();
            path = reader.ReadString(
                ch => (char.IsLetterOrDigit(ch) || "_".Contains(ch)) || "-".Contains(ch)
            );
            return path.Length > 0;
        }
    }
}
