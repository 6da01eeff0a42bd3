/*
 * Shows one "dif" picture as a stack of atx images, each in its own child AtxImageGameObject kept
 * in difList. LoadImage splits a comma-separated spec into per-layer file names. It keeps layers
 * whose name is unchanged, loads changed ones, and destroys layers that are dropped or failed.
 * Then it rebuilds rectangleList from the surviving children. Each entry's pri, which is its index
 * when created, sets the child's z offset. Most other overrides forward the call to every child
 * that exists. Initialize must run first, because MakeAtx hands OwnerGraphic to each new child.
 */
using System.Collections.Generic;
using DalraDor.File;
using UnityEngine;

namespace DalraDor
{
    public class Cs2DifImageGameObject : AtxImageBaseGameObject
    {
        /// <summary>
        /// Dif情報
        /// </summary>
        private class DifImageInfo
        {
            /// <summary>
            /// atxインスタンス
            /// </summary>
            public AtxImageGameObject atxImage;

            /// <summary>
            /// 表示しているdif名
            /// </summary>
            public string filename;

            /// <summary>
            /// プライオリティ
            /// </summary>
            public int pri;
        }

        /// <summary>
        /// Entries are added but never removed by LoadImage. Only DestroyObject empties the list,
        /// so an unused slot keeps its place and its pri.
        /// </summary>
        private List<DifImageInfo> difList = new List<DifImageInfo>();
        private CsGraphic OwnerGraphic;

        /// <summary>
        /// 初期化(CsGraphicBaseImp用）
        /// </summary>
        /// <param name="cg">対象に紐付けるCsGraphic</param>
        public override void Initialize(CsGraphic cg)
        {
            base.Initialize(cg);
            this.OwnerGraphic = cg;
            // Clearing here starts the owner with no rectangles, since LoadImage fills the list
            // only from loaded children.
            this.rectangleList.Clear();
        }

        /// <summary>
        /// オブジェクト破壊(CsImageBaseImp用)
        /// </summary>
        public override void DestroyObject()
        {
            // Destroys each child's contents and its GameObject, then empties difList. A later
            // LoadImage therefore rebuilds every slot from scratch.
            foreach (var difImage in this.difList)
            {
                if (difImage.atxImage != null)
                {
                    difImage.atxImage?.DestroyObject();
                    Component.Destroy(difImage.atxImage.gameObject);
                }

                difImage.filename = "";
            }

            this.difList.Clear();
            this.rectangleList.Clear();
        }

        /// <summary>
        /// 表示クリア(CsImageBaseImp用)
        /// </summary>
        public override void ClearObject()
        {
            // Unlike DestroyObject, this keeps the children and slots. Blanking every filename
            // forces the next LoadImage to reload each layer into the existing child.
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.ClearObject();
                difImage.filename = "";
            }

            this.rectangleList.Clear();
        }

        /// <summary>
        /// 所属するPlaneを変更する
        /// </summary>
        /// <param name="pl"></param>
        public override void ChangePlane(CsPlane pl)
        {
            // Children are parented under this object, and each one is also moved to the new
            // plane.
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.ChangePlane(pl);
            }
        }

        /// <summary>
        /// 画像読み込み(CsImageBaseImp用)
        /// </summary>
        /// <param name="dif">dif名</param>
        /// <param name="flip">反転情報</param>
        /// <returns>読み込みが成功したかを返す</returns>
        public override bool LoadImage(string dif, ImageFlipAttribute flip = null)
        {
            base.gameObject.name = "cs2DifGraphic : " + dif;

            //rectの初期化
            this.rectangleList.Clear();

            //ファイル名に変更が無ければなにもしない
            var names = dif.Split(',');
            // The comparison reads slot 0, so it needs at least one slot. With forceReload set,
            // every layer is reloaded even if its name is unchanged.
            if (this.difList.Count > 0)
            {
                if (names[0] != this.difList[0].filename || this.forceReload)
                {
                    //最初のファイル名が異なれば強制ロードする
                    ClearObject();
                }
            }

            //テクスチャ名を作成
            string[] filename;
            // A spec without commas is used whole as the single layer name.
            if (names.Length == 1)
            {
                filename = new string[1];
                filename[0] = dif;
            }
            else
            {
                // Each suffix after the base name becomes one layer, padded with i zeros. For
                // example, "base,1,0,3" gives "base_1", then null because the suffix is "0", then
                // "base_003". A null name means that layer should be empty.
                filename = new string[names.Length - 1];
                for (var i = 0; i < filename.Length; ++i)
                {
                    if (names[i + 1] != "0")
                    {
                        filename[i] = names[0] + "_";
                        for (var j = 0; j < i; ++j)
                        {
                            filename[i] += "0";
                        }

                        filename[i] += names[i + 1];
                    }
                    else
                    {
                        filename[i] = null;
                    }
                }
            }

            //画像情報を開く領域をresolveの数だけ確保する
            while (this.difList.Count < filename.Length)
            {
                var info = new DifImageInfo();
                info.atxImage = null;
                info.filename = "";
                // The slot's index at creation becomes its pri, so slot 2 always sits at z = -2.
                info.pri = this.difList.Count;
                this.difList.Add(info);
            }

            // Becomes true once any named layer is loaded or already current. It stays false when
            // every name is null or every load fails.
            var retVal = false;

            //オブジェクトを作成ロード
            int index;
            for (index = 0; index < filename.Length; ++index)
            {
                if (filename[index] != null)
                {
                    //ファイル名に変更があれば破棄して作り直し
                    if (filename[index] != this.difList[index].filename)
                    {
                        //オブジェクトを作成
                        if (this.difList[index].atxImage == null)
                        {
                            // A new child is created only for an empty slot and is otherwise
                            // reused. It is parented below only after a successful load.
                            this.difList[index].atxImage = MakeAtx();
                        }

                        //atxをロード
                        if (this.difList[index].atxImage.LoadImage(filename[index], flip))
                        {
                            var parent = this.difList[index].atxImage.transform;
                            parent.SetParent(this.transform, false);
                            var pos = Vector3.zero;
                            // Z = -pri keeps the layers of a stack at distinct depths: 0, -1, -2,
                            // and so on.
                            pos.z = -this.difList[index].pri * 1f;
                            parent.localPosition = pos;
                            parent.localScale = Vector3.one;
                            parent.rotation = Quaternion.identity;

                            //最後にロードしたファイル名を記録
                            this.difList[index].filename = filename[index];
                            retVal = true;
                        }
                    }
                    else
                    {
                        // An unchanged name counts as success without reloading.
                        retVal = true;
                    }
                }
                else
                {
                    //nullが指定されていれば破棄する
                    if (this.difList[index].atxImage != null)
                    {
                        this.difList[index].atxImage.DestroyObject();
                        Component.Destroy(this.difList[index].atxImage.gameObject);
                        this.difList[index].atxImage = null;
                        this.difList[index].filename = "";
                    }
                }
            }

            //resolve数減っていればクリアしておく
            for (; index < this.difList.Count; ++index)
            {
                // Slots beyond the new layer count are blanked, so the next pass destroys their
                // children.
                this.difList[index].filename = "";
            }

            // Destroys the child of every slot whose filename is empty. This covers dropped and
            // trailing slots, and also slots whose load failed, whose child was created but never
            // given a name.
            for (index = 0; index < this.difList.Count; ++index)
            {
                if (string.IsNullOrEmpty(this.difList[index].filename))
                {
                    if (this.difList[index].atxImage != null)
                    {
                        this.difList[index].atxImage.DestroyObject();
                        Component.Destroy(this.difList[index].atxImage.gameObject);
                    }

                    this.difList[index].atxImage = null;
                }
            }

            // Rectangles are gathered in slot order from the children that survive.
            foreach (var difImage in this.difList)
            {
                if (difImage.atxImage != null)
                {
                    this.rectangleList?.AddRange(difImage.atxImage.RectangleList);
                }
            }

            // Resetting here limits forceReload to a single load.
            this.forceReload = false;
            return retVal;
        }

        /// <summary>
        /// AtxImageGameObject作成
        /// </summary>
        /// <returns>作成したAtxImageGameObject</returns>
        private AtxImageGameObject MakeAtx()
        {
            // The new GameObject has no parent until a successful load or color box attaches it
            // under this object.
            var gameObject = new GameObject();
            var atxGameObject = gameObject.AddComponent<AtxImageGameObject>();
            atxGameObject.Initialize(this.OwnerGraphic);

            return atxGameObject;
        }

        /// <summary>
        /// 画像読み込み(未サポート)(CsImageBaseImp用）
        /// </summary>
        /// <param name="atxImage">AtxImage</param>
        /// <param name="filename">ファイル名</param>
        /// <param name="id">id</param>
        /// <param name="flip">反転情報</param>
        /// <returns>読み込みが成功したかを返す</returns>
        public override bool LoadImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
        {
            // This overload is not supported; it only renames the object and reports failure.
            base.gameObject.name = string.Format("cs2DifGraphic : {0}", id);
            return false;
        }

        /// <summary>
        /// イメージパターン表示読み込み(未サポート)（CsImageBaseImp用)
        /// </summary>
        /// <param name="atxImage">AtxImage</param>
        /// <param name="filename">ファイル名</param>
        /// <param name="id">id</param>
        /// <param name="flip">反転情報</param>
        /// <returns>読み込みが成功したかを返す</returns>
        public override bool LoadPatternImage(AtxImage atxImage, string filename, int id, ImageFlipAttribute flip = null)
        {
            // Like the overload above, this only renames the object and returns false.
            base.gameObject.name = string.Format("cs2DifGraphic : {0}", id);
            return false;
        }

        /// <summary>
        /// マテリアルのリロード
        /// </summary>
        /// <param name="materials">マテリアル配列</param>
        public override void ReloadMaterials(Material[] materials = null)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.ReloadMaterials(materials);
            }
        }

        /// <summary>
        /// ブラーの変更
        /// </summary>
        public override void ChangeBlur()
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.ChangeBlur();
            }
        }

        /// <summary>
        /// 色付きボックスを作成
        /// </summary>
        /// <param name="color">色</param>
        /// <param name="size">サイズ</param>
        /// <returns>作成できたかどうか</returns>
        public override bool CreateColorBox(Color32 color, Vector2 size)
        {
            // Clearing blanks every slot, and the box then reuses slot 0, or creates it if the
            // list is empty.
            ClearObject();

            //色付きボックス画像は1枚で十分
            DifImageInfo info;
            if (this.difList.Count < 1)
            {
                info = new DifImageInfo();
                info.atxImage = null;
                info.filename = "";
                info.pri = this.difList.Count;
                this.difList.Add(info);
            }
            else
            {
                info = this.difList[0];
            }

            //オブジェクトを作成
            if (info.atxImage == null)
            {
                info.atxImage = MakeAtx();
            }

            //色付きボックスを作成
            if (info.atxImage.CreateColorBox(color, size))
            {
                var parent = info.atxImage.transform;
                parent.SetParent(this.transform, false);
                var pos = Vector3.zero;
                pos.z = -info.pri * 1f;
                parent.localPosition = pos;
                parent.localScale = Vector3.one;
                parent.rotation = Quaternion.identity;
            }

            // The empty name marks the slot as not holding a dif layer. GetRealAnchor skips it,
            // and the next LoadImage reloads or destroys it.
            info.filename = "";

            // Returns true even when the child fails to create the box.
            return true;
        }

        /// <summary>
        /// 強制的な再描画要求
        /// </summary>
        public override void Invalidate()
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.Invalidate();
            }
        }

        /// <summary>
        /// 有効/無効切り替え
        /// </summary>
        public override void Enable(bool enable)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.Enable(enable);
            }
        }

        /// <summary>
        /// 色設定
        /// </summary>
        /// <param name="col">設定する色</param>
        public override void SetColor(Color col)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.SetColor(col);
            }
        }

        /// <summary>
        /// ステンシル値設定
        /// </summary>
        public override void SetStencil(int stencil)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.SetStencil(stencil);
            }
        }

        /// <summary>
        /// ステンシル値適用有効化
        /// </summary>
        public override void EnableStencil(bool enable)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.EnableStencil(enable);
            }
        }

        /// <summary>
        /// 描画順の設定
        /// </summary>
        public override void SetRenderingOrder(int order)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.SetRenderingOrder(order);
            }
        }

        /// <summary>
        /// シェーダーの変更
        /// </summary>
        public override void ChangeShader(Shader shader)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.ChangeShader(shader);
            }
        }

        /// <summary>
        /// マテリアルの変更
        /// </summary>
        public override void ChangeMaterial(Material mat)
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.ChangeMaterial(mat);
            }
        }

        /// <summary>
        /// Uses the first slot, in order, that has a child and a loaded file name. It returns zero
        /// when there is none, for example after CreateColorBox.
        /// </summary>
        public override Vector2 GetRealAnchor()
        {
            foreach (var difImage in this.difList)
            {
                if (difImage.atxImage != null)
                {
                    if (difImage.filename != "")
                    {
                        return difImage.atxImage.GetRealAnchor();
                    }
                }
            }

            return Vector2.zero;
        }

        public override bool TryGetPixelByOffset(Vector2 pos, out Color32 color32, byte limitAlpha = 128)
        {
            // Pixel lookups use the base implementation, and the children are not consulted.
            return base.TryGetPixelByOffset(pos, out color32, limitAlpha);
        }

        public override bool TryGetPixel(Vector2 pos, out Color32 color32, byte limitAlpha = 128)
        {
            return base.TryGetPixel(pos, out color32, limitAlpha);
        }

        /// <summary>
        /// Sleep and Resume are forwarded to each existing child, like the other state changes.
        /// </summary>
        public override void Sleep()
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.Sleep();
            }
        }

        public override void Resume()
        {
            foreach (var difImage in this.difList)
            {
                difImage.atxImage?.Resume();
            }
        }
    }
}
