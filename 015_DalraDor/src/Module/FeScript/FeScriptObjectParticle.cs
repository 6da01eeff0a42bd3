/*
 * Declares a script object that only tags itself with the particle object type and leaves header
 * parsing, sleep and resume to the base class.
 */
namespace DalraDor.Module.FeScript
{
        internal class FeScriptObjectParticle : FeScriptObject
        {
                public FeScriptObjectParticle(FeScriptObjectManager manager, int id) : base(manager, id)
                {
                        objectType = ObjectType.PARTICLE;
                }

                public override void SetInitializeParam(System.Collections.Generic.List<InitializeHead> head, System.Collections.Generic.List<InitializeParam> param)
                {
                        base.SetInitializeParam(head, param);
                }

                /// <summary>
                /// Initialize is empty and does not call the base Initialize, so no setup happens
                /// beyond the constructor.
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
