/*
 * Declares an internal PNG image cache class with an empty constructor.
 */
namespace DalraDor.File
{
    /// <summary>
    /// タスク用のPNGイメージ管理クラス
    /// </summary>
    internal class ImageCachePng
    {
        public ImageCachePng()
        {
        }
    }
}
