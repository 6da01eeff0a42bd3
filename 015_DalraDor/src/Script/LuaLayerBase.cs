using DalraDor;
using MoonSharp.Interpreter;
using UnityEngine;

namespace DalraDor.Script
{
    /// <summary>
    /// [Lua] CsLayerを操作するためのクラス。
    /// </summary>
    public class LuaLayerBase<T> : LuaCsObjectBase<T> where T : CsLayerBase, new()
    {
        private global::DalraDor.Status.CommonVisualStatus Status => LuaObject.Status;
        /// <summary>
        /// このオブジェクトを解放する。
        /// </summary>
        public override void ReleaseObject()
        {
            // Static layers are shared and must outlive this wrapper, so only their ID is
            // released.
            if (!IsStatic) LuaObject?.Dispose();
            base.ReleaseObject();
        }

        /// <summary>
        /// [Lua] クラス名を返す。
        /// </summary>
        /// <returns>クラス名文字列</returns>
        public override string type()
        {
            return "LuaLayerBase";
        }

        /// <summary>
        /// [Lua] 親に設定
        /// </summary>
        /// <param name="parentLayer">親となるレイヤーのインスタンス</param>
        public void parent(LuaLayer parentLayer)
        {
            LuaObject.SetParentLayer(parentLayer.LuaObject);
        }

        /// <summary>
        /// [Lua] オン。
        /// </summary>
        public void on()
        {
            Status.IsDisplay = true;
            DalraDor.Log("lua on");
        }


        /// <summary>
        /// [Lua] オフ。
        /// </summary>
        public void off()
        {
            Status.IsDisplay = false;
        }


        /// <summary>
        /// [Lua] 座標。
        /// </summary>
        public (float, float, float) pos()
        {
            var t = Status.Position;
            return (t.x, t.y, t.z);
        }


        /// <summary>
        /// [Lua] x,y座標。
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        public void pos(float x, float y)
        {
            // Keeps the current depth so a 2D move does not change draw order.
            var p = new Vector3(x, y, Status.Position.z);
            Status.Position = p;
        }

        /// <summary>
        /// [Lua] x,y,z座標。
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        public void pos(float x, float y, float z)
        {
            var p = new Vector3(x, y, z);
            Status.Position = p;
            // The anchor depth follows z so the layer turns about its own plane.
            var a = Status.Anchor;
            a.z = z;
            Status.Anchor = a;
        }

        /// <summary>
        /// [Lua] スケール。
        /// </summary>
        /// <param name="scale">x,y</param>
        public void scale(float scale)
        {
            // Z scale stays 1 so only the 2D size changes.
            var p = new Vector3(scale, scale, 1.0f);
            Status.Scale = p;
        }

        /// <summary>
        /// [Lua] スケール。
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        public void scale(float x, float y)
        {
            var p = new Vector3(x, y, 1.0f);
            Status.Scale = p;
        }

        /// <summary>
        /// [Lua] 色。
        /// </summary>
        /// <param name="r">赤</param>
        /// <param name="g">緑</param>
        /// <param name="b">青</param>
        /// <param name="a">アルファ</param>
        public void color(float r, float g, float b, float a = 1.0f)
        {
            // Components are 0..1 floats, converted to 0..255 bytes by Color32.
            Color32 c = new Color(r, g, b, a);
            Status.Color = c;
        }

        /// <summary>
        /// [Lua] 不透明度。
        /// </summary>
        /// <param name="a">アルファ</param>
        public void blend(float a = 1.0f)
        {
            // Multiplies by 256 and clamps, so 1.0 gives 256, clamped to 255, and 0.5 gives 128.
            int alpha = System.Math.Max(0, System.Math.Min(255, (int)(a * 0x100)));
            var c = Status.Color;
            c.a = (byte)alpha;
            Status.Color = c;
        }


    }

}
