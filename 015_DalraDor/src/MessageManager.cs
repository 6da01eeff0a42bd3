/*
 * MonoBehaviour singleton whose Start and Update methods are both empty.
 */
using Cysharp.Threading.Tasks;

namespace DalraDor
{
    public class MessageManager : SingletonMonoBehaviour<MessageManager>
    {
        void Start()
        {

        }

        void Update()
        {

        }


    }
}
