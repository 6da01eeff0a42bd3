/*
 * Keeps an in-memory list of messages with severity levels and mirrors each new message to the
 * debugger output and an optional callback. Add stores every message regardless of level. It
 * writes to Debug only when IsOutputDebug is true and the level reaches OutputDebugLevel, then
 * invokes the callback. Print writes the stored list to the console in a colour per level, and
 * OutputFile writes only the message texts. Defining DEBUG at the top keeps the Debug.WriteLine
 * call active in this file even in builds without that symbol.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace DalraDor.Utility
{
    /// <summary>
    /// デバッグ情報
    /// </summary>
    public class DebugInfo
    {
        /// <summary>
        /// メッセージ
        /// </summary>
        public string Message { get; set; } = "";

        /// <summary>
        /// 情報のレベル
        /// </summary>
        public DebugInfoLevel Level { get; set; } = DebugInfoLevel.None;

        public DebugInfo(string message, DebugInfoLevel level = DebugInfoLevel.Info)
        {
            Message = message;
            Level = level;
        }
    }

    /// <summary>
    /// デバッグ用ログ
    /// </summary>
    public class DebugLog
    {
        // 記録済みのデバッグ情報一覧
        public List<DebugInfo> Infos { get; private set; } = new List<DebugInfo>();

        /// <summary>
        /// デバッグログに出力するかどうか
        /// </summary>
        public bool IsOutputDebug { get; set; } = true;

        /// <summary>
        /// デバックログに出力するレベル
        /// </summary>
        public DebugInfoLevel OutputDebugLevel { get; set; } = DebugInfoLevel.Info;

        // デバッグ用にログ追加時に実行するアクション
        private Action<DebugInfo> OutputDebugAction = null;

        public DebugLog()
        {
        }

        public void Clear()
        {
            Infos.Clear();
        }

        public void SetOutputAction(Action<DebugInfo> action)
        {
            // Replaces any earlier action, and null turns the callback off.
            OutputDebugAction = action;
        }

        // 情報を追加
        public void Add(string message, DebugInfoLevel level = DebugInfoLevel.Info)
        {
            var info = new DebugInfo(message, level);
            Infos.Add(info);

            // The >= compares DebugInfoLevel's underlying values, so the filter depends on the
            // order in which the enum is declared.
            if (IsOutputDebug && level >= OutputDebugLevel)
            {
                System.Diagnostics.Debug.WriteLine(message);
            }

            // Runs for every added message, including those filtered out of the Debug output.
            OutputDebugAction?.Invoke(info);
        }

        // コンソールに出力
        public void Print()
        {
            foreach (var info in Infos)
            {
                // Error prints in red, Warning in yellow and Info in white; any other level prints
                // in gray.
                switch (info.Level)
                {
                case DebugInfoLevel.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;
                case DebugInfoLevel.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
                case DebugInfoLevel.Info:
                    Console.ForegroundColor = ConsoleColor.White;
                    break;
                default:
                    Console.ForegroundColor = ConsoleColor.Gray;
                    break;
                }

                Console.WriteLine(info.Message);
            }
        }

        // ファイルに出力
        public void OutputFile(string path)
        {
            var str = new StringBuilder();
            foreach (var info in Infos)
            {
                str.AppendLine(info.Message);
            }

            // WriteAllText overwrites the file, and levels are not written.
            File.WriteAllText(path, str.ToString());
        }
    }
}
