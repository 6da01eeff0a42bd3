/*
 * Turns sound script lines into NovelCommandModel objects whose Action later runs against
 * SoundController. QueueCommand reads the channel keys from the second element: none means clear
 * all, a command word means every channel, a lone Pcm argument means the next Pcm channel, and
 * anything else is a key spec. The remaining elements become this.param and are dispatched to a
 * base command, a sound subcommand, or a file load. Keys are turned into "<type name> <index>"
 * strings by GetSoundKeyParam. soundType, keys and param are overwritten on every call, so
 * builders copy what they need into locals before creating the deferred Action.
 */
using System;
using System.Collections.Generic;
using DalraDor.Controller;

#nullable enable
namespace DalraDor.Module.DalraDor2;

public class NovelSoundCommand : NovelCommandTable<NovelSoundCommand>
{
    private SoundController soundController = SoundController.Instance;
    protected SoundType soundType;
    /// <summary>
    /// Channel indices as strings for the command being parsed; QueueCommand rebuilds them on every
    /// call.
    /// </summary>
    private string[] keys;

    /// <summary>
    /// Searches only the sound table built in _Initialize and leaves the match in commandDelegate
    /// for CallCommand.
    /// </summary>
    private bool TryGetSoundCommand(string command)
    {
        commandDelegate = null;
        return NovelCommands.TryGetValue(command, out commandDelegate);
    }

    protected override void _Initialize()
    {
        base._Initialize();
        // Both vol and fade go to CommandMotion, which passes the whole parameter string on as a
        // motion.
        NovelCommands = new Dictionary<string, NovelCommandDelegate>
        {
            { "vol", CommandMotion },
            { "pause", CommandPause },
            { "replay", CommandReplay },
            { "loop", CommandLoop },
            { "noloop", CommandNoloop },
            { "fade", CommandMotion },
            { "end", CommandEnd },
            { "join", CommandJoin },
            { "lipbank", CommandLipbank },
        };
    }

    public string? GetSoundKeyParam(SoundType soundType, int index)
    {
        // An index outside keys gives null.
        if (index < 0 || index >= keys.Length)
        {
            return null;
        }
        return GetSoundKeyParam(soundType, keys[index]);
    }

    /// <summary>
    /// Only integer keys in the range [0, MaxCount) are accepted. For example, "2" with MaxCount 4
    /// gives NameString() + " 2", while "x" or "4" gives null.
    /// </summary>
    public string? GetSoundKeyParam(SoundType soundType, string? key)
    {
        // キーはInt型のみ
        if (!int.TryParse(key, out var index))
        {
            return null;
        }

        if (index < 0 || index >= soundType.MaxCount())
        {
            return null;
        }

        if (key == null)
        {
            return soundType.NameString() + " ";
        }
        var intString = index < 0 ? null : index.ToString();
        return soundType.NameString() + " " + intString;
    }

    private List<string> GetConvertKeyList()
    {
        var retList = new List<string>();
        foreach(var k in keys)
        {
            // A key that fails conversion adds a null entry.
            retList.Add(GetSoundKeyParam(soundType, k));
        }
        return retList;
    }

    public NovelCommandModel? QueueCommand(SoundType soundType, string[] param)
    {
        NovelCommandModel? model = null;
        // Takes the player's current NovelCommand on each call, so it is set before any builder
        // reads it.
        this.NovelCommand = cs2Player.novelCommand;
        this.soundType = soundType;
        int parseStartIndex;

        // キー指定がない場合、全てクリアする
        if (param.Length <= 1)
        {
            // Nothing follows the first element, so every channel of this type is cleared.
            model = CommandSoundAllClear();
            return model;
        }
        else if(TryGetCommand(param[1]))
        {
            // The second element is already a command, so it applies to every channel. For
            // example, MaxCount 3 gives keys "0", "1" and "2".
            var max = soundType.MaxCount();
            keys = new string[max];
            for (int i = 0; i < max; i++)
            {
                keys[i] = i.ToString();
            }
            parseStartIndex = 1;
        }
        else if(soundType == SoundType.Pcm && param.Length == 2)
        {
            // A Pcm line with only one argument plays on the channel in cs2Data.nextPcmIndex.
            keys = new string[1];
            keys[0] = cs2Data.nextPcmIndex.ToString();
            parseStartIndex = 1;
        }
        else
        {
            // The second element is taken as the key spec, and the command itself starts at the
            // third.
            keys = NormalizeKey(param[1]).ToArray();

            // キー指定のみなら指定キーをクリアして抜ける
            if (param.Length <= 2)
            {
                return CommandSoundClear();
            }
            parseStartIndex = 2;
        }

        // コマンドパラメータを抽出する
        this.param = new string[param.Length - parseStartIndex];
        paramLength = this.param.Length;
        Array.Copy(param, parseStartIndex, this.param, 0, paramLength);

        // メソッドとして登録されているコマンドかどうかの検索
        if (TryGetCommand(param[parseStartIndex]))
        {
            CallCommand(this.NovelCommand, this.param, out model);
            return model;
        }
        else
        {
            return CommandSound();
        }
    }

    private NovelCommandModel CommandSoundAllClear()
    {
        var model = CreateModel();
        // The type is copied into a local so the deferred action uses this call's type, not one
        // set by a later QueueCommand.
        var type = soundType;
        model.Action = delegate
        {
            soundController.CommandClearAll(type);
        };
        return model;
    }

    private NovelCommandModel CommandSoundClear()
    {
        var model = CreateModel();
        // Keys are converted now, since the keys field is replaced by the next QueueCommand.
        var keys = GetConvertKeyList().ToArray();
        model.Action = delegate
        {
            soundController.CommandClear(keys);
        };
        return model;
    }

    private NovelCommandModel? CommandSound()
    {
        NovelCommandModel? model = null;

        var commandString = param[0];

        // メソッドとして登録されているコマンドかどうかの検索
        if (TryGetSoundCommand(commandString))
        {
            CallCommand(NovelCommand, param, out model);
            return model;
        }
        else if (TryGetCommand(commandString))
        {
            CallCommand(NovelCommand, param, out model);
            return model;
        }
        else
        {
            // 再生処理
            return CommandLoad();
        }
    }

    public NovelCommandModel? CommandMotion()
    {
        if (paramLength < 1) 
        {
            return null;
        }
        var model = CreateModel();
        var keys = GetConvertKeyList().ToArray();
        // The command word itself is included, so ["fade", "500"] sends "fade 500" to each key.
        var motionParam = string.Join(' ', param, 0, paramLength);
        model.Action = delegate
        {
            foreach(var k in keys)
            {
                soundController.CommandMotion(k, motionParam);
            }
        };
        return model;
    }

    public NovelCommandModel CommandLoad()
    {
        var soundType = this.soundType;
        // Always uses the first key, so a load targets a single channel.
        var key = GetSoundKeyParam(this.soundType, 0);
        var fileName = param[0];

        var bank = -1;
        if (keys.Length != 0)
        {
            // The first key is parsed as the lip-sync bank; it stays -1 when keys is empty.
            bank = int.Parse(keys[0]);
        }

        var model = CreateModel();

        model.Action = delegate
        {
            // 初めてのpcm再生のタイミングで全pcmトラックをクリアする
            if (soundType == SoundType.Pcm && cs2Data.firstPcmPlay)
            {
                soundController.CommandClearAll(SoundType.Pcm);
                cs2Data.firstPcmPlay = false;
            }
            // Bgm,Se,Pcmに限りスキップモードの場合の挙動を適用する
            var execLoad = false;
            var execAttach = false;
            switch (soundType)
            {
                // Bgm always loads and attaches, and in jump mode it is only preloaded.
                case SoundType.Bgm:
                    execLoad = true;
                    execAttach = true;
                    break;
                case SoundType.Se:
                    // Se is skipped entirely in jump mode.
                    if (!NovelCommand.IsPlayModeJump)
                    {
                        execLoad = true;
                    }
                    break;
                case SoundType.Pcm:
                    // Outside jump mode, a Pcm voice is recorded in the voice lists even when skip
                    // status blocks its playback.
                    if (!NovelCommand.IsPlayModeJump)
                    {
                        if (!cs2Player.GetSkipStatus())
                        {
                            execLoad = true;
                        }

                        NovelCommand.IncludingVoice = true;
                        NovelCommand.currentVoiceList.Add(fileName);

                        cs2Player.CurrentPcmList.Add(fileName);
                    }

                    break;
            }

            // The channel is cleared even when nothing will load, so a skipped Se or Pcm still
            // stops what was playing.
            soundController.CommandClear(key);
            if (execLoad)
            {
                if (!NovelCommand.IsPlayModeJump)
                {
                    // 通常処理
                    soundController.CommandLoad(key, fileName, execAttach, true);
                    soundController.CommandPlay(key);
                    // Called for every type that reaches this point, not only Bgm.
                    cs2Data.RegistBGM(fileName);

                    // Pcmに登録された音声からリップシンク情報を取得して設定する
                    if (soundType == SoundType.Pcm)
                    {
                        var currentMilliSec = soundController.GetPlayedTime(key);
                        byte[]? lpb = null;
                        byte[]? dbt = null;
                        byte[]? plv = null;
                        string? csv = null;
                        // Tables are tried in the order LPB, DBT, PLV, CSV, and the first one
                        // found ends the search, so at most one is non-null.
                        lpb = soundController.GetLPBTable(key);
                        if (lpb == null)
                        {
                            dbt = soundController.GetDBTTable(key);
                            if (dbt == null)
                            {
                                plv = soundController.GetPLVTable(key);
                                if (plv == null)
                                {
                                    csv = soundController.GetCSVTable(key);
                                }
                            }
                        }

                        // The info is stored even when no table was found; the lip-sync is
                        // attached only if one was.
                        cs2Data.SetLipSyncInfo(bank, fileName, lpb, dbt, plv, csv, currentMilliSec);
                        if (lpb != null || dbt != null || plv != null || csv != null)
                        {
                            cs2Data.AttachLipSync(key);
                        }
                    }
                }
                else
                {
                    // スキップ中はロードのみ
                    soundController.CommandPreLoad(key, fileName, execAttach, true);
                }
            }

            // The Pcm tag is loaded whether or not the sound itself was loaded.
            if (soundType == SoundType.Pcm && cs2Data.soundTag.LoadTag(key, fileName))
            {
                soundController.SetTag(key, cs2Data.soundTag);
            }
        };
        return model;
    }


    public NovelCommandModel CommandVol()
    {
        var key = GetSoundKeyParam(soundType, 0);
        var volume = GetIntParam(0, 100);

        var model = CreateModel();
        model.Action = () =>
        {
            // Converts a percentage to a 0..1 scale, so 50 becomes 0.5.
            soundController.CommandVol(key, volume * 0.01f);
        };
        return model;
    }

    public NovelCommandModel CommandPause()
    {
        var keys = GetConvertKeyList().ToArray();
        var model = CreateModel();
        model.Action = () =>
        {
            foreach (var k in keys)
            {
                soundController.CommandPause(k);
            }
        };
        return model;
    }

    public NovelCommandModel CommandReplay()
    {
        var keys = GetConvertKeyList().ToArray();
        var model = CreateModel();
        model.Action = () =>
        {
            foreach (var k in keys)
            {
                soundController.CommandReplay(k);
            }
        };
        return model;
    }

    public NovelCommandModel CommandLoop()
    {
        var soundType = this.soundType;
        var key = GetSoundKeyParam(this.soundType, 0);
        // The file name is at index 1 because index 0 holds the word "loop". Loop passes true as
        // the third argument, and Noloop passes false.
        var fileName = param[1];
        var model = CreateModel();
        model.Action = delegate
        {
            // 初めてのpcm再生のタイミングで全pcmトラックをクリアする
            if (soundType == SoundType.Pcm && cs2Data.firstPcmPlay)
            {
                soundController.CommandClearAll(SoundType.Pcm);
                cs2Data.firstPcmPlay = false;
            }
            // スキップ中のPcmは除外
            if (soundType != SoundType.Pcm
                || soundType == SoundType.Pcm && !cs2Player.GetSkipStatus())
            {
                soundController.CommandClear(key);
                if (!NovelCommand.IsPlayModeJump)
                {
                    // 通常処理
                    soundController.CommandLoad(key, fileName, true, true);
                    soundController.CommandPlay(key);
                }
                else
                {
                    // スキップ中はロードのみ
                    soundController.CommandPreLoad(key, fileName, true, true);
                }
            }
            // Unlike CommandLoad, the tag is loaded for every type, and SetTag runs whatever
            // LoadTag returns.
            cs2Data.soundTag.LoadTag(key, fileName);
            soundController.SetTag(key, cs2Data.soundTag);
        };
        return model;
    }

    public NovelCommandModel CommandNoloop()
    {
        var soundType = this.soundType;
        var key = GetSoundKeyParam(this.soundType, 0);
        var fileName = param[1];
        var model = CreateModel();
        model.Action = delegate
        {
            // 初めてのpcm再生のタイミングで全pcmトラックをクリアする
            if (soundType == SoundType.Pcm && cs2Data.firstPcmPlay)
            {
                soundController.CommandClearAll(SoundType.Pcm);
                cs2Data.firstPcmPlay = false;
            }

            // スキップ中のPcmは除外
            if (soundType != SoundType.Pcm
                || soundType == SoundType.Pcm && !cs2Player.GetSkipStatus())
            {
                soundController.CommandClear(key);
                if (!NovelCommand.IsPlayModeJump)
                {
                    // 通常再生
                    soundController.CommandLoad(key, fileName, false, true);
                    soundController.CommandPlay(key);
                }
                else
                {
                    // スキップ中はロードのみ
                    soundController.CommandPreLoad(key, fileName, false, true);
                }
            }
            cs2Data.soundTag.LoadTag(key, fileName);
            soundController.SetTag(key, cs2Data.soundTag);
        };
        return model;
    }

    public NovelCommandModel CommandEnd()
    {
        var keys = GetConvertKeyList().ToArray();
        // The joined text starts with "end" itself, for example "end 300".
        var motionParam = string.Join(' ', param, 0, paramLength);
        var model = CreateModel();
        model.Action = delegate
        {
            foreach (var k in keys)
            {
                // スキップ中は動作をコールしない
                if (!NovelCommand.IsPlayModeJump)
                {
                    soundController.CommandMotion(k, motionParam);
                }
                else
                {
                    // クリア処理
                    soundController.CommandClear(k);
                }
            }
        };
        return model;
    }

    public NovelCommandModel CommandJoin()
    {
        var keys = GetConvertKeyList().ToArray();
        var model = CreateModel();
        model.Action = delegate
        {
            foreach (var k in keys)
            {
                // スキップ中は動作をコールしない
                if (!NovelCommand.IsPlayModeJump)
                {
                    // In jump mode nothing is joined.
                    soundController.CommandJoin(k);
                }
            }
        };
        return model;
    }

    public NovelCommandModel CommandLipbank()
    {
        var keys = GetConvertKeyList().ToArray();
        string? attach = null;
        // Takes the words after the command word, and only when there are at least 3 elements. For
        // example, ["lipbank", "a", "b"] gives "a b"; with 2 elements attach stays null.
        if (paramLength >= 3)
        {
            attach = string.Join(' ', param, 1, paramLength - 1);
        }
        var model = CreateModel();
        model.Action = delegate
        {
            foreach (var k in keys)
            {
                // A converted key reads "<type name> <index>", so tk[1] is the channel number used
                // as the bank.
                var tk = k.Split(" ");
                if (tk.Length >= 2)
                {
                    var bank = int.Parse(tk[1]);
                    cs2Data.FixAttachLipSync(bank, attach);
                }
            }
        };
        return model;
    }

}
