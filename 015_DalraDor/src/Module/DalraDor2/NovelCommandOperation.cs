/*
 * Concrete command table built on the shared NovelCommandTable base.
 */
namespace DalraDor.Module.DalraDor2
{
    public class NovelCommandOperation : NovelCommandTable<NovelCommandOperation>
    {
        public NovelCommandOperation()
        {
        }
    }
}
