/*
 * Base for motions that run over time until told to stop, plus a scale variant whose fields are
 * carried by both protobuf-net and SerializeBuffer. Update starts the motion on its first call,
 * adds each frame's elapsed seconds to NowTime and hands the running total to Lerp, which
 * subclasses override to apply their effect. Update never ends the loop by elapsed time; it stops
 * only when a caller passes terminate, End runs, or Initialize fails at construction. The
 * ProtoInclude tags and ProtoMember numbers identify types and fields in stored streams, so
 * changing them stops existing data from reading back correctly.
 */
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;
using ProtoBuf;

namespace DalraDor.Motion
{
    //一定時間ループする
    [ProtoContract]
    [ProtoInclude(401, typeof(Motion_mcmove))]
    [ProtoInclude(402, typeof(Motion_mcarc))]
    [ProtoInclude(450, typeof(CsMotionLoop_mcscale))]
    [ProtoInclude(404, typeof(Motion_mcrot))]
    [ProtoInclude(405, typeof(Motion_mcpend))]
    [ProtoInclude(406, typeof(Motion_mccfade))]
    [ProtoInclude(407, typeof(Motion_mcfade))]
    [ProtoInclude(410, typeof(Motion_mcquake))]
    [ProtoInclude(411, typeof(Motion_mcshake))]
    [ProtoInclude(412, typeof(Motion_mcspline))]
    [ProtoInclude(413, typeof(Motion_mcspline_r))]
    [ProtoInclude(414, typeof(Motion_mcspline_s))]
    public class CsMotionLoop : CsMotion
    {
        /// <summary>
        /// The parameterless constructor, which protobuf-net uses when rebuilding an instance, sets
        /// only Type and leaves the rest to the stream.
        /// </summary>
        public CsMotionLoop()
        {
            Type = MotionType.Loop;
        }

        public CsMotionLoop(CommonVisualStatusSet status, string[] param)
        {
            Type = MotionType.Loop;
            TargetStatusSet = status;
            // Initialize is a virtual call made from this base constructor, so an override runs
            // before the subclass constructor body; a false result marks the motion terminated at
            // once, and its first Update still calls Start and Lerp but returns false.
            if (!Initialize(param))
                IsTerminate = true;
        }

        public override bool Update(float timeSecond, bool terminate = false)
        {
            if (!IsStart)
            {
                Start();
                IsStart = true;
                // The first call's elapsed seconds are discarded so the motion begins from the
                // NowTime it already holds instead of jumping ahead by one frame.
                timeSecond = 0;
            }

            NowTime += timeSecond;
            // OR-ing keeps the motion terminated once any call or End has set the flag; passing
            // false later never revives it.
            IsTerminate |= terminate;

            // Lerp receives the accumulated total, not the frame delta: with NowTime starting at
            // 0, deltas of 0.016, 0.016 and 0.016 give Lerp 0, 0.016 and 0.032 because the first
            // is dropped.
            Lerp(NowTime);

            // True asks the owner to keep calling; false reports that the motion has finished.
            return !IsTerminate;
        }

        protected virtual void Lerp(float nowTime)
        {
        }
        protected virtual void Start()
        {
        }
        /// <summary>
        /// Subclasses can call End to stop themselves; the next Update then returns false.
        /// </summary>
        protected virtual void End()
        {
            IsTerminate = true;
        }

        /// <summary>
        /// The default accepts any parameter list; overrides return false to reject their
        /// parameters, which makes the constructor terminate the motion.
        /// </summary>
        protected virtual bool Initialize(string[] param)
        {
            return true;
        }

        /// <summary>
        /// Drops the reference to the status set, but only when TargetStatus is non-null.
        /// </summary>
        public override void Dispose()
        {
            if (null != TargetStatus)
                TargetStatusSet = null;
        }
    }

    [ProtoContract]
    [ProtoInclude(451, typeof(Motion_mcscalecos))]
    [ProtoInclude(452, typeof(Motion_mcscalesin))]
    public class CsMotionLoop_mcscale : CsMotionLoop
    {
        [ProtoMember(1)]
        protected ParamTimeMinMax[] Param = null;
        [ProtoMember(2)]
        protected Vector3 StartScale;

        [ProtoMember(3)]
        protected Vector3 EndScale;
        [ProtoMember(4)]
        protected float loopTime;

        public CsMotionLoop_mcscale() : base()
        {
        }

        public CsMotionLoop_mcscale(global::DalraDor.Status.CommonVisualStatusSet status, string[] param)
            : base(status, param)
        { }

        /// <summary>
        /// Values go out as StartScale, EndScale, loopTime, Param; Deserialize and DebugDeserialize
        /// consume them in the same sequence, so any change here must be mirrored in both.
        /// </summary>
        protected override void Serialize(SerializeBuffer buffer)
        {
            base.Serialize(buffer);
            buffer.Write(StartScale.ToArray());
            buffer.Write(EndScale.ToArray());
            buffer.Write(loopTime);
            buffer.Write(Param);
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            StartScale = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
            EndScale = VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>());
            loopTime = buffer.Read<float>();
            Param = buffer.Read<ParamTimeMinMax[]>();
        }

        /// <summary>
        /// Reads the same four values as Deserialize so the buffer position stays in step for later
        /// readers, but only the first three are printed; the Param array is read and replaced by a
        /// fixed label.
        /// </summary>
        protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);
            text.Add(string.Format("{0} : {1}", strStartScale, VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())));
            text.Add(string.Format("{0} : {1}", strPosition, VectorExtention.FromArray(default(Vector3), buffer.Read<float[]>())));
            text.Add(string.Format("{0} : {1}", strLoopTime, buffer.Read<float>()));
            buffer.Read<ParamTimeMinMax[]>();
            text.Add("mcscale params");
        }
    }
}
