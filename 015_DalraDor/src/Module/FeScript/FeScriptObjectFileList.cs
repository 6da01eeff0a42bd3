/*
 * Script object of the FILELIST type that adds no behaviour of its own: the constructor sets the
 * type tag, and the initialize-param, sleep and resume steps only call the FeScriptObject base.
 */
using System.Collections.Generic;
using DalraDor.Script;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
    internal class FeScriptObjectFileList : FeScriptObject
    {
        public FeScriptObjectFileList(FeScriptObjectManager manager, int id) : base(manager, id)
        {
            objectType = ObjectType.FILELIST;
        }

        public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
        {
            base.SetInitializeParam(head, param);
        }

        /// <summary>
        /// Does nothing and does not call the base Initialize.
        /// </summary>
        public override void Initialize()
        {
        }

        public override void Sleep()
        {
            base.Sleep();
        }

        public override void Resume()
        {
            base.Resume();
        }
    }
}
