/*
 * Wraps an AtxImage for Lua as a managed object; releasing it disposes the image and then lets the
 * base class free its manager ID.
 */
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
    /// <summary>
    /// [Lua] AtxImageを操作するためのクラス。
    /// </summary>
    [MoonSharpUserData]
    public class LuaImage : LuaObjectBase<AtxImage>
    {
        public override void ReleaseObject()
        {
            LuaObject?.Dispose();
            base.ReleaseObject();
        }

        /// <summary>
        /// [Lua] クラス名を返す。
        /// </summary>
        /// <returns>クラス名文字列</returns>
        public override string type()
        {
            return "LuaImage";
        }
    }

}
