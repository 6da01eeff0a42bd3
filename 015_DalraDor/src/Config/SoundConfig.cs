/*
 * Keeps the player's sound settings as a tree of SoundConfigInfo nodes. The tree is built from
 * default values in the package file config/SoundConfig.json, overlaid by label with the values
 * saved in save data, and written back by Save. Nodes are found either by a label plus an optional
 * filename, which selects the descendant with the longest matching prefix, or by a path of ids
 * below the root. Plain getters and setters touch one node; the Final getters walk the parent
 * chain, so a muted or disabled group silences everything below it. Working tree and defaults are
 * separate copies, which lets the Reset methods restore values.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor;
using DalraDor.File;
using DalraDor.Save;

namespace DalraDor.Config
{
	public class SoundConfig
	{
		/// <summary>
		/// Working copy that the getters and setters read and change, and that Save writes.
		/// DefaultSoundConfigInfo stays as loaded and is only copied from.
		/// </summary>
		SoundConfigInfo SoundConfigInfo;
        SoundConfigInfo DefaultSoundConfigInfo;

		// ゲーム内からみたラベル一覧
		List<string> Labels = null;

		public SoundConfig(SaveIO saveIO)
		{
			Debug.Log("SoundConfig()");
			{
				// A missing file or null text leaves DefaultSoundConfigInfo null, which the check
				// below replaces with an empty SoundConfigInfo.
				using (File.File file = PackageManager.Instance.SearchFile("config/SoundConfig.json", true))
				{
					if (file != null)
					{
                        string text = file.ReadString();
                        if (text != null)
                        {
                            DefaultSoundConfigInfo = UnityEngine.JsonUtility.FromJson<SoundConfigInfo>(text);
                        }
					}
				}
			}
			//  見つからない場合はとりあえず適当な値にしておく
			if (DefaultSoundConfigInfo == null)
			{
				DefaultSoundConfigInfo = new SoundConfigInfo();
			}

			//  コンフィグの作成
			Reset();

			//  セーブファイルがあるかどうか
			string configName = "SoundConfig.json";
			// Reset above runs before this, so the merge has a working tree to write into. Without
			// a save file, the working tree stays a copy of the defaults.
			if (saveIO.IsExist(configName))
			{
				string json = saveIO.ReadString(configName, true);
                if (json != null)
                {
                    // FromJson runs OnAfterDeserialize on the loaded object, which builds the
                    // label map that MargeInfo looks labels up in.
                    SoundConfigInfo info = UnityEngine.JsonUtility.FromJson<SoundConfigInfo>(json);
                    MargeInfo(SoundConfigInfo, info);
                }
			}
		}

		public void Reset()
		{
			if (DefaultSoundConfigInfo!=null)
			{
				this.SoundConfigInfo = new SoundConfigInfo();
				// Deep copy, so later edits to the working tree never reach
				// DefaultSoundConfigInfo; the copy rebuilds its own parent links and label map.
				this.SoundConfigInfo.Copy(DefaultSoundConfigInfo);
			}
		}

		//-------------------------
		// 指定ラベルのみリセット
		public void Reset(string label)
		{
            // Restores play, volume, mute, voicemute and vpratio of the one node the label
            // resolves to; voice and the node's children are left unchanged. A label missing from
            // either tree does nothing.
            SoundConfigInfo.InfoTreeNode current = this.SoundConfigInfo.SearchFromFilename(label, null);
            SoundConfigInfo.InfoTreeNode def     = this.DefaultSoundConfigInfo.SearchFromFilename(label, null);
            if (current != null && def != null)
            {
                current.play			= def.play;
                current.volume			= def.volume;
                current.mute			= def.mute;
                current.voicemute		= def.voicemute;
                current.vpratio     	= def.vpratio;
            }
		}

        public void Reset(int[] ids)
        {
            // Same restore as Reset(string), with the node found by id path in both trees.
            SoundConfigInfo.InfoTreeNode current = this.SoundConfigInfo.SearchFromIds(ids);
            SoundConfigInfo.InfoTreeNode def     = this.DefaultSoundConfigInfo.SearchFromIds(ids);
            if (current != null && def != null)
            {
                current.play			= def.play;
                current.volume			= def.volume;
                current.mute			= def.mute;
                current.voicemute		= def.voicemute;
                current.vpratio     	= def.vpratio;
            }
        }


		private void ResetAttachMixer()
		{
		}


		public void Save( SaveIO saveIO)
		{
			if ( this.SoundConfigInfo==null)
			{
				return;
			}
            string json = JsonUtility.ToJson(SoundConfigInfo);
            // Only serialized fields are written, so parent links and the label map stay out of
            // the JSON and are rebuilt on load.
            saveIO.WriteString("SoundConfig.json", json, true);
		}


		//-------------------------
		// ファイル名からラベルを検索
		public string SearchLabelFromFilename(string filename)
		{
			if (DefaultSoundConfigInfo==null)
			{
				return "";
			}
            if (this.SoundConfigInfo==null)
            {
                Reset();
            }
            // A null label starts the search at the first root node. The result is the label of
            // the deepest node under that root whose prefix starts the lower-cased filename, or
            // the root's own label when none does, and "" when no node is found.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(null, filename);
			if ( result==null)
			{
				return "";
			}
			return result.label;
		}


		public string SearchMixerFromFilename(string label, string filename)
		{
            if (DefaultSoundConfigInfo == null)
            {
                return "";
            }
            if (this.SoundConfigInfo == null)
            {
                Reset();
            }
            // Same search with an explicit starting label; returns that node's mixer name, or ""
            // when the label is unknown.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
			if ( result==null)
			{
				return "";
			}
			return result.mixer;
		}

		public string SearchFileTagFromLabel(string label, string name = null)
		{
            if (DefaultSoundConfigInfo == null)
            {
                return "";
            }
            if (this.SoundConfigInfo == null)
            {
                Reset();
            }
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, name);
			if ( result==null)
			{
				return "";
			}
			return result.filetag;
		}

		//-------------------------
		// ラベルの一覧の配列を返却
		public List<string> GetLabelArray()
		{
			// Built once on the first call and cached, so later changes to the tree do not refresh
			// it. Returns null while no tree is loaded.
			if (Labels==null && this.SoundConfigInfo!=null && this.SoundConfigInfo.InfoList!=null)
			{
				Labels = new List<string>();
				_GetLabelArray( this.SoundConfigInfo.InfoList, Labels);
			}
			return Labels;
		}

		private void _GetLabelArray(List<SoundConfigInfo.InfoTreeNode> infoTreeList, List<string> labels)
		{
			foreach( SoundConfigInfo.InfoTreeNode infoTreeNode in infoTreeList)
			{
				// Depth-first, parents before children. A node with a null or empty label is
				// skipped together with all its children.
				if(string.IsNullOrEmpty(infoTreeNode.label)==false)
				{
					labels.Add(infoTreeNode.label);

					if (infoTreeNode.childs!=null)
					{
						_GetLabelArray( infoTreeNode.childs, labels);
					}
				}
			}
		}


		public float GetVolume(string label, string filename = null)
		{
            // Returns 1f when no node is found, so unknown sounds play at full volume.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result == null)
            {
                return 1f;
            }
            return result.volume;
		}

		public void SetVolume(string label, string filename, float volume)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result != null)
            {
                result.volume = volume;
            }
		}

        public float GetVolume(int[] ids)
        {
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result == null)
            {
                return 1f;
            }
            return result.volume;
        }

        public void SetVolume(int[] ids, float volume)
        {
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result != null)
            {
                result.volume = volume;
            }
        }

		public float GetFinalVolume(string label, string filename = null)
		{
            float volume = 1.0f;
            // Multiplies the volumes from the found node up to the root, and a muted node anywhere
            // on the way forces 0. Example: 0.5 under a parent at 0.8 under a root at 1.0 gives
            // 0.4. An unknown label gives 1.0.
            SoundConfigInfo.InfoTreeNode node = this.SoundConfigInfo.SearchFromFilename(label, filename);
            while (node != null)
            {
                if (node.mute == true)
                {
                    volume = 0f;
                    break;
                }
                volume *= node.volume;
                node = node.parent;
            }
            return volume;
		}


		public bool GetMute(string label, string filename = null)
		{
            // Checks only this node; GetFinalMute also checks its ancestors.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result == null)
            {
                return false;
            }
            return result.mute;
		}

		public bool GetFinalMute(string label, string filename)
		{
            // True when the node or any ancestor is muted; false when no node is found.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            while (result != null)
            {
                if (result.mute == true)
                {
                    return true;
                }
                result = result.parent;
            }
            return false;
		}

		public void SetMute(string label, string filename, bool mute)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result != null)
            {
                result.mute = mute;
            }
		}


        public bool GetMute(int[] ids)
        {
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result == null)
            {
                return false;
            }
            return result.mute;
        }

        public void SetMute(int[] ids, bool mute)
        {
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result != null)
            {
                result.mute = mute;
            }
        }

		public bool GetVoiceMute(string label, string filename)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result == null)
            {
                return false;
            }
            return result.voicemute;
		}

		public void SetVoiceMute(string label, string filename, bool mute)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result != null)
            {
                result.voicemute = mute;
            }
		}


        public bool GetVoiceMute(int[] ids)
        {
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result == null)
            {
                return false;
            }
            return result.voicemute;
        }

        public void SetVoiceMute(int[] ids, bool mute)
        {
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result != null)
            {
                result.voicemute = mute;
            }
        }

		public bool GetEnablePlay(string label, string filename)
		{
            // Unlike GetFinalEnablePlay, a missing node gives false here.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result == null)
            {
                return false;
            }
            return result.play;
		}

		public void SetEnablePlay(string label, string filename, bool play)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result != null)
            {
                result.play = play;
            }
		}

		public bool GetEnablePlay(int[] ids)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result == null)
            {
                return false;
            }
            return result.play;
		}

		public void SetEnablePlay(int[] ids, bool play)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromIds(ids);
            if (result != null)
            {
                result.play = play;
            }
		}

		public bool GetFinalEnablePlay(string label, string filename)
		{
            // Returns false as soon as the node or any ancestor has play off. When no node is
            // found the loop never runs and the result is true.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            while (result != null)
            {
                if (result.play == false)
                {
                    return false;
                }
                result = result.parent;
            }
			return true;
		}

		public float GetVoicePlayingRatio(string label, string filename)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result == null)
            {
                return 1f;
            }
            return result.vpratio;
		}

		public void SetVoicePlayingRatio(string label, string filename, float ratio)
		{
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result != null)
            {
                result.vpratio = ratio;
            }
		}
		public float GetFinalVoicePlayingRatio(string label, string filename)
		{
            // Product of vpratio from the node up to the root, and any voicemute on the way makes
            // it 0; multiplying on after that keeps 0. Example: 0.5 under 0.8 gives 0.4. No node
            // gives 1.0.
            float ret = 1.0f;
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            while (result != null)
            {
                ret *= result.vpratio;
                if (result.voicemute == true)
                {
                    ret = 0f;
                }
                result = result.parent;
            }
            return ret;
		}
        public bool IsVoice(string label, string filename)
		{
            // The voice flag is read from this node alone, not from its ancestors.
            SoundConfigInfo.InfoTreeNode result = this.SoundConfigInfo.SearchFromFilename(label, filename);
            if (result == null)
            {
                return false;
            }
            return result.voice;
		}

		//-------------------------
		// ツリーノードからの取得
		public SoundConfigInfo.InfoTreeNode SearchNode(string label, string filename = null)
		{
			// Returns the live node, not a copy, so changes made through it go into the working
			// tree and the next Save.
			return this.SoundConfigInfo.SearchFromFilename( label, filename);
		}


		//-------------------------
		// ２つの設定情報をマージする（現状DefaultとSaveの想定）
		private void MargeInfo( SoundConfigInfo to, SoundConfigInfo from)
		{
            // Copies volume, mute, play, voice, voicemute and vpratio. mixer, prefix and filetag
            // keep their default values.
            foreach (KeyValuePair<string, SoundConfigInfo.InfoTreeNode> current in to.InfoMap)
            {
                // Walks the working tree's label map, so only labels present in the defaults take
                // values from the save. Saved nodes with other labels are dropped, and labels
                // missing from the save keep their defaults.
                SoundConfigInfo.InfoTreeNode find = from.SearchFromFilename(current.Value.label, null);
                if (find != null)
                {
                    current.Value.volume    = find.volume;
                    current.Value.mute      = find.mute;
                    current.Value.play      = find.play;
                    current.Value.voice     = find.voice;
                    current.Value.vpratio   = find.vpratio;
                    current.Value.voicemute = find.voicemute;
                }
            }

		}
	}
}
