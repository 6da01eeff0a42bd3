using DalraDor;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
    /// <summary>
    /// [Lua] CsLayerを操作するためのクラス。
    /// </summary>
    [MoonSharpUserData]
    public class LuaLayer : LuaLayerBase<CsLayer>
    {
        private bool Is2D;
        /// <summary>
        /// [Lua] コンストラクタ
        /// </summary>
        public LuaLayer() : base() { Is2D = true; }

        /// <summary>
        /// オブジェクトをセットして更新する。
        /// </summary>
        /// <param name="obj">インスタンスに用いるオブジェクト。</param>
        protected override void OnUpdateObject(CsLayer obj)
        {
            // Static layers keep the name they were created with.
            if (IsStatic) { return; }
            //適当に設定しておく
            var name = $"LuaLayer[{ID}]";
            obj.BaseGameObject.name = name;
        }


        private void SetParent(bool is2D)
        {
            // Without a LuaLayerManager there are no 2D/3D roots, so the call does nothing and
            // Is2D stays unchanged.
            if (!(Manager is LuaLayerManager lm)) return;

            var layer = is2D ? lm.VISUAL2D : lm.VISUAL3D;
            LuaObject.SetParentLayer(layer.LuaObject);
            // Is2D changes only after the reparent succeeds.
            Is2D = is2D;
        }

        /// <summary>
        /// [Lua] クラス名を返す。
        /// </summary>
        /// <returns>クラス名文字列</returns>
        public override string type()
        {
            return "LuaLayer";
        }


        /// <summary>
        /// [Lua] 2Dに設定
        /// </summary>
        public void set2D()
        {
            SetParent(true);
        }

        /// <summary>
        /// [Lua] 3Dに設定
        /// </summary>
        public void set3D()
        {
            SetParent(false);
        }

        /// <summary>
        /// [Lua] 2Dモード
        /// </summary>
        public bool is2D => Is2D;
        /// <summary>
        /// [Lua] 3Dモード
        /// </summary>
        public bool is3D => !Is2D;
    }

}
