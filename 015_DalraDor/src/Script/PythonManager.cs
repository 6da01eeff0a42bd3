/*
 * Named registry of PythonTask objects that scene code loads, releases and sends commands to by
 * name. As written, AddTask returns null, so LoadFromScene reports false. RemoveTask and
 * CommandFromScene report true without changing anything. The indexer returns null for names not
 * in Tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using DalraDor;
using DalraDor.File;
using DalraDor.Develop;
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Script
{
    public class PythonManager : SingletonClass<PythonManager>
    {
        private Dictionary<string, PythonTask> Tasks = new Dictionary<string, PythonTask>();

        protected override void _Initialize()
        {
        }

        private PythonTask AddTask(string name, string fileName)
        {
            return null;
        }

        private bool RemoveTask(string name)
        {
            return true;
        }


        public PythonTask this[string name]
        {
            get
            {
                // Unknown names give null instead of throwing.
                if (Tasks.TryGetValue(name, out PythonTask value))
                {
                    return value;
                }
                return null;
            }
        }

        public bool LoadFromScene(string name, string fileName)
        {
            if (AddTask(name, fileName) != null)
            {
                return true;
            }
            return false;
        }


        public bool ReleaseFromScene(string name)
        {
            return RemoveTask(name);
        }


        public bool CommandFromScene(string name, string[] command)
        {
            return true;
        }

        public void OnReleaseSceneTask()
        {
            // Keys are copied so that removing tasks cannot disturb the loop over the dictionary.
            var keys = Tasks.Keys.ToArray();
            foreach(var key in keys)
            {
                RemoveTask(key);
            }
        }
    }
}
