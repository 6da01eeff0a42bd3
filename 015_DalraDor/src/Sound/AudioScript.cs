/*
 * Holds a compiled audio script as a list of statements and a cursor; each While statement carries
 * its body as a nested AudioScript with its own cursor and repeat count. A player reads the
 * current statement with GetStatement and advances with MoveNext. GetStatement descends into While
 * bodies and is also where a finished body is repeated or left, so it must be called between
 * MoveNext calls. ResetCursor must run once the statements are in place, to prime a leading While.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor;
using DalraDor.Config;
using TMPro;

namespace DalraDor.Sound
{
    public class AudioScript
    {
        internal enum Command
        {
            Unknown = 0,
            Play,     // 再生 [再生完了後に次の命令を実行]
            Loop,     // ループ再生 [ループ再生を開始して次の命令を実行]
            While,    // ループ
            End,      // ループ終了
            Volume,   // ボリューム
            Fade,     // フェード
            Wait,     // 待機
            Stop,     // 停止
            Send,     // Global変数操作
            Join,     // 音楽再生停止待機
        }

        /// <summary>
        /// prm1 is the volume for Play, Loop and Volume, the count for While, and a time for Fade,
        /// Wait, Stop and Join; prm2 is the fade's end volume; script is a While's body.
        /// </summary>
        internal class Statement
        {
            internal Command command;
            internal int prm1;
            internal int prm2;
            internal string filename;
            internal AudioScript script;
        }

        List<Statement> StatementList = new List<Statement>();
        int Cursor = 0;
        /// <summary>
        /// Extra passes still due for the While at Cursor; each nested body script keeps its own
        /// count.
        /// </summary>
        int LoopCount = 0;
        string SoundLabel = null;

        internal void ApendStatement(Statement statement)
        {
            StatementList.Add(statement);
        }

        internal void ResetCursor()
        {
            Cursor = 0;
            // 先頭のwhileはMoveNextで踏まれないので、ここで回数を入れる
            if (!IsEnd() && StatementList[0].command == Command.While)
            {
                LoopCount = StatementList[0].prm1-1;
                StatementList[0].script?.ResetCursor();
            }
        }

        internal bool IsEnd()
        {
            // An empty list counts as ended, so GetStatement returns null and MoveNext does
            // nothing.
            return (Cursor < 0 || Cursor >= StatementList.Count);
        }

        internal void CreateOneshot(string filename, bool loop)
        {
            StatementList.Clear();
            Statement stmt;
            if (!loop)
            {
                stmt = new Statement();
                stmt.command = Command.Play;
            }
            else
            {
                stmt = new Statement();
                stmt.command = Command.Loop;
            }
            stmt.filename = filename;
            // 100 is full volume, the same default the compiler gives play and loop.
            stmt.prm1 = 100;
            ApendStatement(stmt);

            stmt = new Statement();
            stmt.command = Command.Wait;
            stmt.filename = null;
            stmt.prm1 = 0;
            ApendStatement(stmt);
        }

        internal Statement GetStatement()
        {
            if (IsEnd()) return null;
            Statement stmt = StatementList[Cursor];
            if (null == stmt) return null;

            // A While hands out statements from its own body script. LoopCount, set to prm1 - 1 by
            // MoveNext (at statement 0 by ResetCursor, after a While below), counts the extra passes,
            // so "while 3" runs the body three times.
            if (stmt.command == Command.While)
            {
                if (stmt.script != null)
                {
                    // A body that ends with a While reaches its end while it is asked; then this While counts its pass
                    Statement inner = stmt.script.IsEnd() ? null : stmt.script.GetStatement();
                    if (!stmt.script.IsEnd())
                    {
                        return inner;
                    }
                    else
                    {
                        // Only a positive count repeats, so a While with count 0, or with no count
                        // (prm1 -1), still runs its body once.
                        if (LoopCount > 0)
                        {
                            // ループ処理
                            LoopCount--;
                            stmt.script.ResetCursor();
                            return GetStatement();
                        }
                        else
                        {
                            // ループ終了
                            Cursor++;
                            // A While right after this one gets its count here, as MoveNext gives it
                            if (!IsEnd() && StatementList[Cursor].command == Command.While)
                            {
                                LoopCount = StatementList[Cursor].prm1-1;
                                StatementList[Cursor].script?.ResetCursor();
                            }
                            return GetStatement();
                        }
                    }
                }
                return null;
            }
            return stmt;
        }

        internal void MoveNext()
        {
            if(!IsEnd()) {
                Statement stmt = StatementList[Cursor];

                // For a While the step goes into the body; the While itself is left only in
                // GetStatement, once its body has ended.
                if (stmt.script != null)
                {
                    stmt.script.MoveNext();
                }
                else
                {
                    Cursor++;
                    if(!IsEnd())
                    {
                        stmt = StatementList[Cursor];  
                        // ループはwhileが来た所で
                        if (stmt.command == Command.While)
                        {
                            LoopCount = stmt.prm1-1;

                            if (stmt.script != null)
                            {
                                stmt.script.ResetCursor();
                            }
                        }
                    }
                }
            }
        }

        internal bool IsVoice()
        {
            SoundConfig config = SingletonClass<ConfigData>.Instance.Sound;
            foreach (Statement stmt in StatementList)
            {
                // While statements have no filename, so files inside a While body are not checked
                // here.
                if (stmt.filename == null) continue;
                if (config.IsVoice(SoundLabel, stmt.filename))
                {
                    return true;
                }
            }
            return false;
        }

        internal void SetSoundLabel(string label)
        {
            SoundLabel = label;
        }



    }
}
