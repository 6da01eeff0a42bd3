/*
 * Exposes a CsGraphicMeshPacking to Lua and fills it with images through a private mesh container.
 * When the manager initializes the object, OnUpdateObject creates the container, attaches the
 * packing to the default 2D root layer and names it by ID; load and image then read a file into
 * that container and add it as a mesh under a graphic ID. Images loaded by file name are owned
 * here and disposed on replacement or release, whereas images passed in as a LuaImage stay owned
 * by that LuaImage.
 */
using DalraDor;
using MoonSharp.Interpreter;
using DalraDor.File;

namespace DalraDor.Script
{
    /// <summary>
    /// [Lua] CsGraphicMeshPackingを操作するためのクラス。
    /// </summary>
    [MoonSharpUserData]
    public class LuaGraphic : LuaLayerBase<CsGraphicMeshPacking>
    {
        /// <summary>
        /// Image read by LoadImage; owned by this object and disposed when replaced or released.
        /// </summary>
        private AtxImage currentImage = null;
        /// <summary>
        /// Created in OnUpdateObject, so load and image work only after the object has been
        /// initialized.
        /// </summary>
        private CsGraphicMeshContainer currentContainer = null;

        /// <summary>
        /// [Lua] コンストラクタ
        /// </summary>
        public LuaGraphic() : base() { }

        /// <summary>
        /// このオブジェクトを解放する。
        /// </summary>
        public override void ReleaseObject()
        {
            // The packing, the owned image and the container are disposed before the base release
            // clears LuaObject and frees the ID.
            LuaObject?.Dispose();
            if (currentImage != null)
            {
                currentImage?.Dispose();
                currentImage = null;
            }
            if (currentContainer != null)
            {
                currentContainer.Dispose();
                currentContainer = null;
            }
            base.ReleaseObject();
        }

        /// <summary>
        /// オブジェクトをセットして更新する。
        /// </summary>
        /// <param name="obj">インスタンスに用いるオブジェクト。</param>
        protected override void OnUpdateObject(CsGraphicMeshPacking obj)
        {
            //見えない親
            currentContainer = new CsGraphicMeshContainer();
            // Stencil is turned off and the status applied before any file is read into the
            // container.
            currentContainer.enableStencil = false;
            currentContainer.UpdateStatus();

            //見えているかもしれない親
            CsLayer dLayer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
            // The packing is parented to the root layer of the default 2D visual layer set.
            obj.SetParentLayer(dLayer);

            //適当に設定しておく
            var name = $"LuaGraphic[{ID}]";
            // Example: an object with ID 5 is named "LuaGraphic[5]".
            obj.UpdateKeyName(name);
        }


        private bool LoadImage(string fileName, int id = 0)
        {
            // Reads from the "IMAGE" file category; null means the file could not be read.
            var image = SingletonClass<FileManager>.Instance.ReadAtxImage("IMAGE", fileName, true);
            if (image != null)
            {
                if (currentContainer.ReadFile(image, fileName, id))
                {
                    // The previous image is disposed only after the new one has been read into the
                    // container successfully.
                    currentImage?.Dispose();
                    currentImage = image;
                    // Priority is fixed at 10 here, matching the default of SetImage.
                    LuaObject.AddMesh(id, 10.0f, currentContainer);
                    return true;
                }
            }
            return false;
        }


        internal bool SetImage(LuaImage image, string fileName, int id, int pri = 10)
        {
            // The AtxImage still belongs to the LuaImage, so currentImage is not replaced and
            // releasing this graphic does not dispose it.
            if (currentContainer.ReadFile(image.LuaObject, fileName, id))
            {
                LuaObject.AddMesh(id, pri, currentContainer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// [Lua] クラス名を返す。
        /// </summary>
        /// <returns>クラス名文字列</returns>
        public override string type()
        {
            return "LuaGraphic";
        }

        /// <summary>
        /// [Lua] 画像をセットする
        /// </summary>
        /// <param name="fileName">対象のファイル。</param>
        /// <param name="id">グラフィックのID。</param>
        /// <returns>処理の成否。</returns>
        public bool load(string fileName, int id = 0)
        {
            return LoadImage(fileName, id);
        }

        /// <summary>
        /// [Lua] 画像をセットする
        /// </summary>
        /// <param name="pyImage">対象の画像。</param>
        /// <param name="fileName">対象のファイル。</param>
        /// <returns>処理の成否。</returns>
        public bool image(LuaImage pyImage, string fileName)
        {
            // Uses graphic ID 0 and the default priority 10.
            return image(pyImage, fileName, 0);
        }

        /// <summary>
        /// [Lua] 画像をセットする
        /// </summary>
        /// <param name="pyImage">対象の画像。</param>
        /// <param name="fileName">対象のファイル。</param>
        /// <param name="id">グラフィックのID。</param>
        /// <param name="pri">優先。</param>
        /// <returns>処理の成否。</returns>
        public bool image(LuaImage pyImage, string fileName, int id, int pri = 10)
        {
            return SetImage(pyImage, fileName, id, pri);
        }
    }

}
