/*
 * Defines the serializable tree behind the sound settings: nodes carry volume, mute, play and
 * voice options plus a filename prefix, and may nest children. Only InfoList is stored in JSON.
 * After each load, and after Copy, OnAfterDeserialize sets every node's parent link and maps
 * labels to nodes, and the searches depend on both. SearchFromFilename starts at a labelled node
 * and descends to the node with the longest prefix of the filename, while SearchFromIds follows a
 * path of ids downward from the first root node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Config
{
    [System.Serializable]
    public class SoundConfigInfo : ISerializationCallbackReceiver
    {
        [System.Serializable]
        public class InfoTreeNode
        {
            [SerializeField]
            public string label; // ラベル（内部で覚えがある） > 必須値
            public int id;	// コンフィグ情報アクセス用ID
            public float volume;	// 音量（0〜1.0）
            public bool mute;	// サイレント（Trueのとき聞こえない）
            public bool voicemute; // ボイスのミュート
            public bool play; // 再生できるか
            public bool voice; // ボイスとして鳴らすか
            public float vpratio;	// ボイスが読み上げられる間隔の倍率（0〜1.0）（デフォルト1.0 = vpourationの設定値の時間かかる。小さな数字の時は短い時間で読み上げを開始する）
            public string mixer;    // オーディオミキサー名
            public string prefix; // ファイルプレフィックス
            public string filetag; // 全部回収のための判定仕様が違うラベルにする場合の識別タグ

            //　ネスティング用
            public List<InfoTreeNode> childs;

            /// <summary>
            /// Not serialized; set by MakeTree, so nodes built by Copy have no parent until the
            /// owning SoundConfigInfo rebuilds the tree.
            /// </summary>
            [System.NonSerialized]
            public InfoTreeNode parent;

            /// <summary>
            /// Deep copy of the subtree: children are new nodes, while parent is left for the owner
            /// to rebuild.
            /// </summary>
            public void Copy(InfoTreeNode from)
            {
                label		= from.label;
                id			= from.id;
                volume		= from.volume;
                mute		= from.mute;
                voicemute	= from.voicemute;
                play		= from.play;
                voice		= from.voice;
                vpratio		= from.vpratio;
                mixer		= from.mixer;
                prefix		= from.prefix;
                filetag     = from.filetag;
                
                childs      = null;
                if (from.childs != null)
                {
                    childs = new List<InfoTreeNode>();
                    foreach(var childSrc in from.childs)
                    {
                        var child = new InfoTreeNode();
                        child.Copy(childSrc);
                        childs.Add(child);
                    }
                }
            }

            /// <summary>
            /// Copies mixer names only, matching children by label. Children present on one side
            /// only are skipped, and a duplicate label matches the first child that has it.
            /// </summary>
            public void CopyMixer(InfoTreeNode from)
            {
                this.mixer		= from.mixer;
                
                if (from.childs != null)
                {
                    foreach(var childSrc in from.childs)
                    {
                        var child = (childs != null) ? childs.Find(c => c.label == childSrc.label) : null;
                        if (child != null)
                        {
                            child.CopyMixer(childSrc);
                        }
                    }
                }
            }

            public InfoTreeNode FindChildFromPrefix(string falename)
            {
                // Starting at -1 lets even an empty prefix, of length 0, win when nothing longer
                // matches.
                int LongestMatch = -1;
                return FindChildFromPrefix(this.childs, falename, ref LongestMatch);
            }
            private InfoTreeNode FindChildFromPrefix(List<InfoTreeNode> list, string filename, ref int prefixLength)
            {
                if (list == null)
                {
                    return null;
                }
                InfoTreeNode result = null;
                foreach (var child in list)
                {
                    
                    // Descendants are searched before the child itself, and a replacement needs a
                    // strictly longer prefix, so on equal lengths the node visited first is kept.
                    // Example: for "voice/ch01_001", a child with "voice/" whose own child has
                    // "voice/ch01" yields that deeper node. Each prefix has to be non-null,
                    // because its Length is read.
                    if (child.childs != null)
                    {
                        var child_result =  FindChildFromPrefix(child.childs, filename, ref prefixLength);
                        if (child_result != null)
                        {
                            result = child_result;
                        }
                    }
                    if (filename.StartsWith(child.prefix) || string.IsNullOrEmpty(child.prefix))
                    {
                        if (prefixLength < child.prefix.Length)
                        {
                            result = child;
                            prefixLength = child.prefix.Length;
                        }
                    }
                }
                return result;
            }
        }


        // ツリー情報
        [SerializeField]
        public List<InfoTreeNode> InfoList;

        // ラベルルックアップ用
        [System.NonSerialized]
        public Dictionary<string, InfoTreeNode> InfoMap;

        public void OnBeforeSerialize()
        {
            // Dicitionaryは書き出し対象にしない
        }
        public void OnAfterDeserialize()
        {
            if(InfoMap == null)
            {
                InfoMap = new Dictionary<string, InfoTreeNode>();
            }
            // Cleared first so a repeated call, as from Copy, leaves no stale entries.
            InfoMap.Clear();
			MakeTree( InfoList, null);
			foreach( var infoNode in InfoList)
			{
                // When a label appears more than once, only the first node registered keeps it,
                // and the later node's subtree is not mapped. A node with a null label is skipped
                // along with its children.
                if (infoNode.label != null)
                {
                    if (InfoMap.ContainsKey(infoNode.label) == false)
                    {
                        InfoMap.Add(infoNode.label, infoNode);
                        // 自分の子供のリストも追加しておく
                        RegistChildToInfoMap(infoNode);
                    }
                }
            }
        }

        private void MakeTree(List<InfoTreeNode> infoList, InfoTreeNode parent)
        {
			foreach( InfoTreeNode infoNode in infoList)
			{
				infoNode.parent = parent;
				if (infoNode.childs!=null && infoNode.childs.Count>0)
				{
					MakeTree( infoNode.childs, infoNode);
				}
			}
        }
        // 自分の子供のリストも追加しておく
        private void RegistChildToInfoMap(InfoTreeNode infoNode)
        {
            if(infoNode.childs != null)
            {
                foreach(var child in infoNode.childs)
                {
                    if (child.label != null)
                    {
                        if (InfoMap.ContainsKey(child.label) == false)
                        {
                            InfoMap.Add(child.label, child);
                            // これ以下に何かあれば広げていく
                            RegistChildToInfoMap(child);
                        }
                    }
                }
            }
        }

		public InfoTreeNode SearchFromFilename(string label, string filename)
		{
			if ( this.InfoList==null)
			{
				return null;
			}
			if (InfoList.Count == 0)
			{
				return null;
			}
            if (filename != null)
            {
                // Only the filename is lower-cased, so prefixes in the config must be lower-case
                // to match.
                filename = filename.ToLower();
            }

			// A null label means the first root node; a label missing from InfoMap gives null.
			string path = this.InfoList[0].label;

            // ラベル指定を検索
			if ( label!=null)
			{
				path = label;
			}
			if ( InfoMap.ContainsKey(path)==false)
			{
				return null;
			}

            // 該当のノードから一番深いプレフィックスを持ったノードを取得
			InfoTreeNode infoTreeNode = InfoMap[path];
            int longestMatch = 0;
            
			// With no filename, or no descendant whose prefix matches, the labelled node itself is
			// returned.
			if (infoTreeNode!=null && filename != null)
			{
				InfoTreeNode result = infoTreeNode.FindChildFromPrefix( filename);
				if (result != null)
				{
					if (longestMatch <= result.prefix.Length)
					{
						infoTreeNode = result;
						longestMatch = result.prefix.Length;
					}
				}
			}

			return infoTreeNode;
		}

		public InfoTreeNode SearchFromIds(int[] ids)
		{
			if ( this.InfoList==null)
			{
				return null;
			}
			if (InfoList.Count == 0)
			{
				return null;
			}
			return _SearchFromId( ids, 0, this.InfoList[0].childs);
		}

		/// <summary>
		/// ids[depth] is matched against one level of nodes. Example: {2, 1} finds the root's child
		/// with id 2, then that node's child with id 1. Empty ids or an id with no match give null.
		/// </summary>
		private InfoTreeNode _SearchFromId( int[] ids, int depth, List<InfoTreeNode> infoList)
		{
			if ( ids.Length<=depth)
			{
				return null;
			}
			foreach( InfoTreeNode infoNode in infoList)
			{
				if ( infoNode.id==ids[depth])
				{
					depth++;
					if ( ids.Length<=depth)
					{
						return infoNode;
					}
					return _SearchFromId( ids, depth, infoNode.childs);
				}
			}
			return null;
		}


        public void Copy(SoundConfigInfo from)
		{
			if (this.InfoList==null)
			{
				this.InfoList = new List<InfoTreeNode>();
			}
			// Existing nodes are dropped and replaced by deep copies, then OnAfterDeserialize
			// rebuilds parents and the label map for them.
			this.InfoList.Clear();
			if (from.InfoList!=null)
			{
				foreach(var infoListSrc in from.InfoList)
				{
					InfoTreeNode infoNode = new InfoTreeNode();
					infoNode.Copy(infoListSrc);
					InfoList.Add( infoNode);
				}
			}
			OnAfterDeserialize();
		}
    }
}
