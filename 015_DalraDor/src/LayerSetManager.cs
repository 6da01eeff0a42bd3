/*
 * Registers layer sets under their GameObject names, picks one default set for each layer set
 * type, and sends a screen-space world map area to every registered set. Initialize must run
 * first. It fills the keyed store, which the base exposes as objectList, ContainsKey and Add, and
 * also hands each new set to WorldMapManager. It then chooses defaults through GetLayerSets and
 * finally calls ChangeResolution with the configured screen size. SetDefaultLayerSet can later
 * replace or fill in a default, registering the set if its name is new. ChangeResolution stores
 * the size, derives the top-left offset and notifies each registered set through OnChangeWorldMap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// KeyManager<string, LayerSet>を使用したレイヤーセットを管理するクラス
    /// </summary>
    public class LayerSetManager : KeyManager<LayerSetManager, CsLayerSet>
    {

        /// <summary>
        /// 画面サイズを保持する
        /// </summary>
        private Vector2 ScreenResolution;
        /// <summary>
        /// 現在のスクリーンサイズからのオフセット座標を保持する
        /// </summary>
        private Vector3 ResolutionOffset;

        /// <summary>
        /// デフォルトのVisual2DLayerSetを取得が可能。<br />
        /// LayerSetManagerでの初期化が完了すると取得可能。<br />
        /// 管理用Dictionaryは名前が被っていないと登録するLayerSetの数だけあるので、それを判定する。<br />
        /// 複数存在しているなら、一番初めに作成されたLayerSetをデフォルトとして設定する。
        /// </summary>
        public Visual2DLayerSet DefaultVisual2DLayerSet { get; private set; }
        /// <summary>
        /// デフォルトのVisual3DLayerSetを取得が可能。<br />
        /// LayerSetManagerでの初期化が完了すると取得可能。<br />
        /// 管理用Dictionaryは名前が被っていないと登録するLayerSetの数だけあるので、それを判定する。<br />
        /// 複数存在しているなら、一番初めに作成されたLayerSetをデフォルトとして設定する。
        /// </summary>
        public Visual3DLayerSet DefaultVisual3DLayerSet { get; private set; }
        /// <summary>
        /// デフォルトのNovelLayerSetを取得が可能。<br />
        /// LayerSetManagerでの初期化が完了すると取得可能。<br />
        /// 管理用Dictionaryは名前が被っていないと登録するLayerSetの数だけあるので、それを判定する。<br />
        /// 複数存在しているなら、一番初めに作成されたLayerSetをデフォルトとして設定する。
        /// </summary>
        public NovelLayerSet DefaultNovelLayerSet { get; private set; }
        /// <summary>
        /// デフォルトのUILayerSetを取得が可能。<br />
        /// LayerSetManagerでの初期化が完了すると取得可能。<br />
        /// 管理用Dictionaryは名前が被っていないと登録するLayerSetの数だけあるので、それを判定する。<br />
        /// 複数存在しているなら、一番初めに作成されたLayerSetをデフォルトとして設定する。
        /// </summary>
        public UILayerSet DefaultUILayerSet { get; private set; }
        /// <summary>
        /// デフォルトのFesLayerSetを取得が可能。<br />
        /// LayerSetManagerでの初期化が完了すると取得可能。<br />
        /// 管理用Dictionaryは名前が被っていないと登録するLayerSetの数だけあるので、それを判定する。<br />
        /// 複数存在しているなら、一番初めに作成されたLayerSetをデフォルトとして設定する。
        /// </summary>
        public FesLayerSet DefaultFesLayerSet { get; private set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LayerSetManager() { }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize(CsLayerSet[] layerSets)
        {
            // A set whose GameObject name is already registered is skipped entirely, so with
            // duplicate names the first set wins and WorldMapManager does not receive the set a
            // second time.
            foreach (var layerSet in layerSets)
            {
                var name = layerSet.gameObject.name;
                if (!ContainsKey(name))
                {
                    Add(name, layerSet);
                    WorldMapManager.Instance.LayerSet.Add(layerSet);
                }
            }

            //Visual2DLayerSetが1つでも作成されていたらデフォルトとして登録
            var ns = GetLayerSets(LayerSetType.Visual2D);
            // ns[0] is the first matching set that GetLayerSets meets while enumerating
            // objectList. With no match the property keeps its previous value, which is null on
            // the first run. The as-cast yields null if a set reports this type but is another
            // class.
            if (ns.Count is > 0) DefaultVisual2DLayerSet = ns[0] as Visual2DLayerSet;

            //Visual3DLayerSetが1つでも作成されていたらデフォルトとして登録
            ns = GetLayerSets(LayerSetType.Visual3D);
            if (ns.Count is > 0) DefaultVisual3DLayerSet = ns[0] as Visual3DLayerSet;

            //NovelLayerSetが1つでも作成されていたらデフォルトとして登録
            ns = GetLayerSets(LayerSetType.Novel);
            if (ns.Count is > 0) DefaultNovelLayerSet = ns[0] as NovelLayerSet;

            //UILayerSetが1つでも作成されていたらデフォルトとして登録
            ns = GetLayerSets(LayerSetType.UI);
            if (ns.Count is > 0) DefaultUILayerSet = ns[0] as UILayerSet;

            //FesLayerSetが1つでも作成されていたらデフォルトとして登録
            ns = GetLayerSets(LayerSetType.Fes);
            if (ns.Count is > 0) DefaultFesLayerSet = ns[0] as FesLayerSet;

            //初回登録
            ChangeResolution(DalraDor.Instance.ConfigData.SystemSetting.ScreenSize);
        }

        /// <summary>
        /// 指定したレイヤーセットを取得
        /// </summary>
        public IReadOnlyList<CsLayerSet> GetLayerSets(LayerSetType type)
        {
            // A new list is built on every call by scanning all registered sets, so callers can't
            // change the stored collection through the result. An unmatched type gives an empty
            // list, not null.
            var layerSets = new List<CsLayerSet>();
            foreach (var item in objectList)
            {
                var layerSet = item.Value;
                if (layerSet.LayerSetType == type)
                {
                    layerSets.Add(layerSet);
                }
            }
            return layerSets;
        }

        /// <summary>
        /// デフォルトのLayerSetを設定
        /// </summary>
        public void SetDefaultLayerSet(CsLayerSet layerSet, bool isOverWrite = true)
        {
            //名前が未登録なら登録する
            var key = layerSet.gameObject.name;
            // Registering here does not hand the set to WorldMapManager, unlike Initialize.
            if (!ContainsKey(key)) Add(key, layerSet);

            // The type tests run in this order and each branch returns, so only one default can
            // change per call, and a set matching none of them is only registered. With
            // isOverWrite false a default is filled only while it is still null.
            if (layerSet is FesLayerSet)
            {
                if (isOverWrite || DefaultFesLayerSet is null)
                {
                    DefaultFesLayerSet = layerSet as FesLayerSet;
                }

                return;
            }

            if (layerSet is UILayerSet)
            {
                if (isOverWrite || DefaultUILayerSet is null)
                {
                    DefaultUILayerSet = layerSet as UILayerSet;
                }

                return;
            }

            if (layerSet is NovelLayerSet)
            {
                if (isOverWrite || DefaultNovelLayerSet is null)
                {
                    DefaultNovelLayerSet = layerSet as NovelLayerSet;
                }

                return;
            }

            if (layerSet is Visual2DLayerSet)
            {
                if (isOverWrite || DefaultVisual2DLayerSet is null)
                {
                    DefaultVisual2DLayerSet = layerSet as Visual2DLayerSet;
                }

                return;
            }

            if (layerSet is Visual3DLayerSet)
            {
                if (isOverWrite || DefaultVisual3DLayerSet is null)
                {
                    DefaultVisual3DLayerSet = layerSet as Visual3DLayerSet;
                }

                return;
            }
        }

        /// <summary>
        /// 画面の解像度が変更された時は、WorldMap情報に沿って全てのLayerObjectのRectTransformを更新する必要がある
        /// </summary>
        public void ChangeResolution(Vector2 resolution)
        {
            // Example: a 1920x1080 resolution gives ResolutionOffset (-960, 540, 0), the top-left
            // corner when the origin is the screen centre.
            ScreenResolution = resolution;

            //真ん中から始まるので、左上をオフセットとする
            ResolutionOffset.Set( -ScreenResolution.x / 2f, ScreenResolution.y / 2f, 0);

            //WorldMap情報を計算
            var map = new WorldMapArea();
            map.Min = ResolutionOffset;
            // Max is the offset moved by the FlipY-converted resolution, so both corners come from
            // the single resolution argument stored above.
            map.Max = ResolutionOffset + (Vector3)resolution.FlipY();

            //レイヤーセットが保持している全てのオブジェクトに対して通知
            foreach (var item in objectList)
            {
                // Every registered set receives the same map. A set registered later through
                // SetDefaultLayerSet gets it only on the next ChangeResolution call.
                item.Value.OnChangeWorldMap(map);
            }
        }
    }
}
