using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;


namespace DalraDor
{
    /// <summary>
    /// シーンルートパス情報.
    /// </summary>
    public class SceneRoutePathInformation
    {
#if true
        private const UInt64 infoError = (UInt64)0x8000000080000000;
#endif

#if true
        /// <summary>
        /// ルートパスの series
        /// </summary>
        private List<RouteNode> RouteQueue = new List<RouteNode>();

        /// <summary>
        /// 初期化シーンを経由していない場合の初期化リスト
        /// </summary>
        private List<InitializeNode> InitializeList = new List<InitializeNode>();
#endif

#if true
        /////////////////////////////////////////////////////////
        // パスシリーズの更新

        /// <summary>
        /// 最上段のパス情報 (現在実行しているシーン情報) を更新する. 巻き戻しでは step<RouteNode.Step の為 push() しない
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="step"></param>
        public void UpdateStep(string scene, int step)
        {
            var n = GetTopRoute();
            if( n != null )
            {
                if( n.SceneName == scene )
                {
                    if( n.Step < step )
                    {
                        n.Step = step;

                        // 初期化情報を更新
                        var init_info = GetTopInitInfo();
                        if( GetInitIndex(init_info) != InitializeList.Count - 1 )// 最新のものでなかったら更新
                        {
                            n.IndexInitialize.Add(MakeInitInfo(0, InitializeList.Count - 1));
                        }
                    }
                    return;
                }
            }
            RouteNode new_node = new RouteNode();
            new_node.SceneName = scene;
            new_node.Step = step;
            new_node.IndexInitialize = new List<UInt64>();
            new_node.IndexInitialize.Add(MakeInitInfo(0, InitializeList.Count - 1));
            RouteQueue.Add(new_node);
        }

        /// <summary>
        /// 初期化シーンを通過した際の情報を残す. 
        /// シーンに復帰した際に再現する為に使用する.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="step"></param>
        public void AddInitInfo(String file, int step, List<int> vars, Dictionary<int, string> strvars)
        {
            InitializeNode new_node = new InitializeNode();
            new_node.SceneName = file;
            new_node.Step = step;
            new_node.VarInfo = vars;
            new_node.VarStrInfo = strvars;
            new_node.RootIndex = RouteQueue.Count-1;
            InitializeList.Add(new_node);
        }

        /// <summary>
        /// 初期化シーンの数
        /// </summary>
        /// <returns></returns>
        public int GetInitInfoCount()
        {
            return InitializeList.Count;
        }

        /// <summary>
        /// UpdateStep(), Pop(), MoveRoute(int index, int step) で作成したルートの先頭位置のノードを取得する. ルートが無い場合は null
        /// </summary>
        /// <returns></returns>
        private RouteNode GetTopRoute()
        {
            if( RouteQueue.Count == 0 ) { return null; }
            int idx = RouteQueue.Count - 1;
            return RouteQueue[idx];
        }

        /// <summary>
        /// ルート(成功でも失敗でも進行経路)をエクスポート.
        /// </summary>
        public List<RouteNode> ExportRoute()
        {
            var data = new List<RouteNode>(RouteQueue);
            return data;
        }

        /// <summary>
        /// ルート(成功でも失敗でも進行経路)をインポート.
        /// </summary>
        public void InportRoute(List<RouteNode> data)
        {
            if(data != null)
            {
                RouteQueue.Clear();
                RouteQueue = new List<RouteNode>(data);
            }
        }



        /// <summary>
        /// 初期化シーン一覧をエクスポート.
        /// </summary>
        public List<InitializeNode> ExportInitList()
        {
            var data = new List<InitializeNode>(InitializeList);
            return data;
        }

        /// <summary>
        /// 初期化シーン一覧をインポート.
        /// </summary>
        public void InportInitList(List<InitializeNode> data)
        {
            if(data != null)
            {
                InitializeList.Clear();
                InitializeList = new List<InitializeNode>(data);

                // 必要に応じて、文字列情報のテーブルを新規作成する
                foreach( var node in InitializeList )
                {
                    if( node.VarStrInfo == null )
                    {
                        node.VarStrInfo = new Dictionary<int, string>();
                    }
                }
            }
        }
#endif

#if true
        /////////////////////////////////////////////////////////
        // 位置情報取得

        /// <summary>
        /// パスリストの index に存在するシーンとステップ状態を取得する.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public RouteNode GetRoute(int index)
        {
            if( RouteQueue.Count <= index ) { return null; }
            int idx = index;
            return RouteQueue[idx];
        }

        /// <summary>
        /// 初期化情報に存在するシーンステップ番号を取得する.
        /// </summary>
        /// <param name="initInfoPos"></param>
        /// <returns></returns>
        private int GetInitStep(UInt64 initInfoPos)
        {
            int init_index = GetInitIndex(initInfoPos);
            if(InitializeList.Count <= init_index) { return -1; }
            return InitializeList[init_index].Step;
        }

        /// <summary>
        /// 初期化情報から、添字リストではない、実際の初期化リストの index を取得する.
        /// </summary>
        /// <param name="initinfo"></param>
        /// <returns></returns>
        private int GetInitIndex(UInt64 initinfo)
        {
            return (int)(initinfo & 0x00000000FFFFFFFF);
        }

        /// <summary>
        /// 最上位のパスリストにある初期化情報を取得する. 存在しない場合は、 0x8000000080000000 を返す.
        /// </summary>
        /// <returns></returns>
        private UInt64 GetTopInitInfo()
        {
            var node = GetTopRoute();
            if( node == null ) { return infoError; }
            if( node.IndexInitialize.Count == 0 ) { return infoError; }

            return node.IndexInitialize[node.IndexInitialize.Count - 1];
        }
        /// <summary>
        /// ステップとインデックスからパック.
        /// </summary>
        /// <param name="step"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private UInt64 MakeInitInfo(int step, int index)
        {
            return (UInt64)((UInt32)step << 32) | (UInt32)index;
        }

        /// <summary>
        /// ルートパスの index 以前に存在する、ステップ番号が一致する初期化ノードを探す.
        /// 残されているルートは、そのルートを再生する為に必要な変数を再現する為に使用する.
        /// </summary>
        /// <param name="routeIndex"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public InitializeNode SearchInitNode(int routeIndex, int step)
        {
            int fit_init_node_index = SearchInitNodeIndex(routeIndex, step);
            if(fit_init_node_index == -1)
            {
                if(InitializeList.Count == 0)
                {
                    return null;
                }
                fit_init_node_index = 0;
            }
            return InitializeList[fit_init_node_index];
        }
        /// <summary>
        /// SearchInitNode() の途中.
        /// </summary>
        /// <param name="routeIndex"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        private int SearchInitNodeIndex(int routeIndex, int step)
        {
            var route_node = GetRoute(routeIndex);
            if(route_node.IndexInitialize.Count == 0) { return -1; }

            for (int i = route_node.IndexInitialize.Count - 1; 0 <= i; i--)
            {
                int init_index = GetInitIndex(route_node.IndexInitialize[i]);// List.Count を超えた・・・ ゴミデータが有る
                if (0 <= init_index && init_index < InitializeList.Count)
                {
                    if (InitializeList[init_index].RootIndex < routeIndex)
                    {
                        // ルート進行度より過去.
                        return init_index;
                    }
                    else if (InitializeList[init_index].RootIndex == routeIndex)
                    {
                        // ルートインデックスが同じで...
                        int route_step = GetInitStep(route_node.IndexInitialize[i]);
                        if (step >= route_step)
                        {
                            // ステップ番号以下なら採用
                            return init_index;
                        }
                    }
                }
            }

            // ルートが一致しない場合は、最後の項目のものを使用する
            if (0 < InitializeList.Count)
            {
                return InitializeList.Count - 1;
            }

            return 0;// 初期化の呼び出しがない場合は '0' 番目を採用する
        }

        /// <summary>
        /// ルート情報から初期化ノードのインデックスを取得.
        /// </summary>
        /// <param name="routeIndex"></param>
        /// <param name="step"></param>
        public int GetInitNodeIndex(int routeIndex, int step)
        {
            InitializeNode init_node = SearchInitNode(routeIndex, step);
            return init_node.RootIndex;
        }

        /// <summary>
        /// ルートを router 時点に後戻りした場合に、対応する初期化情報でそれ以前の情報を消去する.
        /// </summary>
        /// <param name="routeIndex"></param>
        /// <param name="step"></param>
        public void EraseInitNode(int routeIndex, int step)
        {
            int fit_node_index = SearchInitNodeIndex(routeIndex, step);
            if(fit_node_index == -1 || InitializeList.Count == 0)
            {
                return;
            }

            // 初期化ノードのステップ番号が step 以下の場合は、次から消す必要があるので+1する
            if(InitializeList[fit_node_index].Step <= step)
            {
                fit_node_index = fit_node_index + 1;
            }

            if(fit_node_index < InitializeList.Count)
            {
                InitializeList.RemoveRange(fit_node_index, InitializeList.Count - fit_node_index);
            }
        }

        /// <summary>
        /// 巻き戻しする為のシーンパスリスト削除.
        /// </summary>
        public void EraseRoute(int index, int step)
        {
            ++index;
            if (0 <= index && index < RouteQueue.Count)
            {
                RouteQueue.RemoveRange(index, RouteQueue.Count - index);
            }

            --index;
            if (0 <= index && index < RouteQueue.Count)
            {
                RouteQueue[index].Step = step;
            }
        }

        /// <summary>
        /// パスリストから、現在位置のシナリオインデックスとそのステップを取得する.
        /// </summary>
        /// <returns></returns>
        public RawPosition GetCurrentRawPosition()
        {
            RawPosition pos;
            pos.Index = RouteQueue.Count - 1;
            pos.Step = (0 <= pos.Index) ? RouteQueue[pos.Index].Step : -1;
            return pos;
        }
        public struct RawPosition
        {
            public int Index;
            public int Step;
        }
        /// <summary>
        /// シナリオインデックス取得.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int GetIndexFromRawPosition(RawPosition pos)
        {
            return pos.Index;
        }
        /// <summary>
        /// ステップ取得.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int GetStepFromRawPosition(RawPosition pos)
        {
            return pos.Step;
        }
        /// <summary>
        /// 有効なポジションであるかどうかを取得.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsValidRawPosition(RawPosition pos)
        {
            if (pos.Index < 0) { return false; }
            if (pos.Index >= RouteQueue.Count) { return false; }
            return true;
        }
        /// <summary>
        /// ルートの最後尾のインデックスを取得.
        /// </summary>
        /// <returns></returns>
        public int GetEndRouteIndex()
        {
            return RouteQueue.Count - 1;
        }
#endif

#if true
        /////////////////////////////////////////////////////////
        // 初期化

        /// <summary>
        /// クリア.
        /// </summary>
        public void Clear()
        {
            RouteQueue.Clear();
        }
#endif

        ////////////////////////////////////////////////////////////////////////////////
#if true
        /// <summary>
        /// ルート経路の記録情報.
        /// </summary>
        [ProtoContract]
        public class RouteNode
        {
            /// <summary>
            /// シーンID名
            /// </summary>
            [ProtoMember(1)]
            public String SceneName;

            /// <summary>
            /// シーンでの行動ステップ番号
            /// </summary>
            [ProtoMember(2)]
            public int Step;

            /// <summary>
            /// ルートパス内の数字をキーに、初期化処理に回った際の情報が格納されている InitializeNode のインデックスが格納されている.
            /// セーブデータに組み込む為に、ストアしておく.
            /// ステップ番号とインデックスを32bitずつ詰め込んでいる.
            /// </summary>
            [ProtoMember(3)]
            public List<UInt64> IndexInitialize;
        }
#endif

#if true
        /// <summary>
        /// 初期化情報記録.
        /// </summary>
        [ProtoContract]
        public class InitializeNode
        {
            /// <summary>
            /// シーンID名
            /// </summary>
            [ProtoMember(1)]
            public String SceneName;

            /// <summary>
            /// シーンでの行動ステップ番号
            /// </summary>
            [ProtoMember(2)]
            public int Step;

            /// <summary>
            /// 初期化した際の変数情報.
            /// 各ルートが再生される際に評価する為に格納しておく.
            /// ただし、余分な情報を排除するためにシーンのステップ番号に対して、
            /// 対応する情報のみ格納する.
            /// </summary>
            [ProtoMember(3)]
            public List<int> VarInfo;

            /// <summary>
            /// 文字列変数版
            /// </summary>
            [ProtoMember(4)]
            public Dictionary<int, string> VarStrInfo;

            /// <summary>
            /// 検索し易いようにルートパスリストの末端位置のインデックスを記録する.
            /// </summary>
            [ProtoMember(5)]
            public int RootIndex;
        }
#endif
    }
}
