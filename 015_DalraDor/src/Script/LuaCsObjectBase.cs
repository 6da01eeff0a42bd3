using DalraDor;
using MoonSharp.Interpreter;
using System;
using System.Linq;


namespace DalraDor.Script
{
    /// <summary>
    /// [Lua] CsObjectのアニメーションを操作するためのクラス。
    /// </summary>
    /// <typeparam name="T">対象のCsObject</typeparam>
    public abstract class LuaCsObjectBase<T> : LuaObjectBase<T> where T : CsObject, new()
    {
        /// <summary>
        /// [Lua] クラス名を返す。
        /// </summary>
        /// <returns>クラス名文字列</returns>
        public override string type()
        {
            return "LuaCsObjectBase";
        }

        /// <summary>
        /// [Lua] 操作を記述。
        /// </summary>
        /// <param name="param">対象の操作</param>
        public void motion(string param)
        {
            // Errors from malformed motion text are swallowed so a script line cannot stop the
            // caller.
            try
            {
                LuaObject.SetMotion(param);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// [Lua] 操作を記述。
        /// </summary>
        /// <param name="param">対象の操作</param>
        /// <param name="startIndex">操作部分が始まるインデクス</param>
        public void motion(string[] param, int startIndex)
        {
            try
            {
                int len = param.Length;
                // Joins the tokens from startIndex onward with spaces; for {"a","move","1","2"}
                // and startIndex 1 the text is "move 1 2". A bad startIndex throws and is
                // swallowed.
                var text = string.Join(" ", param, startIndex, len - startIndex);
                LuaObject.SetMotion(text);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// [Lua] 座標の移動。
        /// </summary>
        /// <param name="time">時間</param>
        /// <param name="x">目標X</param>
        /// <param name="y"> 目標Y</param>
        public void move(float time, float x, float y)
        {
            // Numbers are formatted with the current culture, so the motion text depends on it.
            LuaObject.SetMotion($"move {time} {x} {y}");
        }

        /// <summary>
        /// [Lua] 座標の移行(小数点)。
        /// </summary>
        /// <param name="time">時間</param>
        /// <param name="x">目標X</param>
        /// <param name="y"> 目標Y</param>
		public void amove(float time, float x, float y)
        {
            LuaObject.SetMotion($"amove {time} {x} {y}");
        }

        /// <summary>
        /// [Lua] 透明度の移行。
        /// </summary>
        /// <param name="time">時間</param>
        /// <param name="start">開始</param>
        /// <param name="end">終了</param>
        public void fade(float time, int start, int end)
        {
            // start and end are whole alpha values, unlike blend, which takes a 0..1 float.
            LuaObject.SetMotion($"fade {time} {start} {end}");
        }


    }

}
