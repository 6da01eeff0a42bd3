using DalraDor.TaskUtility;
namespace DalraDor.TaskUtility
{
    /// <summary>
    /// 可取消任务
    /// </summary>
    public interface ICancellationTask
    {
        /// <summary>
        /// 取消任务
        /// </summary>
        /// <param name="isWait">是否等待任务运行完成后取消</param>
        /// <returns></returns>
        void Cancel(bool isWait);
        /// <summary>
        /// 消息桥的缓冲区
        /// </summary>
        BridgeBuffer BridgeBuffer { get; }
    }
    
    /// <summary>
    /// A callable step whose bool result reports its outcome to the caller.
    /// </summary>
    public interface IBridgeCall
    {
        bool Call();
    }
}
