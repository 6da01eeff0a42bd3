/*
 * Carries the objects just added to a BridgeBuffer to handlers of its AddQueueEvent, as an object
 * array set only by the constructors.
 */
using System.Collections.Generic;

namespace DalraDor.TaskUtility
{
    using System;

    public class AddQueueEventArgs : EventArgs
    {
        public object[] QueueObjects { get; private set; }

        public AddQueueEventArgs(object queueObject)
        {
            QueueObjects = new object[] {queueObject};
        }

        public AddQueueEventArgs(ICollection<object> queueObjects)
        {
            QueueObjects = new object[] {queueObjects};
        }
    }
}
