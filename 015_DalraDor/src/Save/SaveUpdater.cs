/*
 * Singleton MonoBehaviour for the save system whose per-frame Update does nothing.
 */
using DalraDor;
using DalraDor.Save;
using UnityEngine;

namespace DalraDor.Save
{
    internal class SaveUpdater : SingletonMonoBehaviour<SaveUpdater>
    {
        void Update()
        {

        }
    }
}
