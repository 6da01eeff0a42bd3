/*
 * Declares a script object tagged with the RFMOS object type, whose header parsing, sleep and
 * resume defer to the base class.
 */
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
        internal class FeScriptObjectRFMos : FeScriptObject
        {
                public FeScriptObjectRFMos(FeScriptObjectManager manager, int id) : base(manager, id)
                {
                        objectType = ObjectType.RFMOS;
                }

                public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
                {
                        base.SetInitializeParam(head, param);
                }

                /// <summary>
                /// No initialization work happens here, and the base Initialize is not called.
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
