/*
 * Loop motion that makes the target blink: it is shown for EndTime seconds, hidden for EndTime2
 * seconds, and the cycle repeats for as long as the motion runs.
 */
using System.IO;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;
using ProtoBuf;

namespace DalraDor.Motion
{
    [ProtoContract]
    public class Motion_mcdisp : CsMotionLoop
    {
        [ProtoMember(1)]
        //表示終了後オフ時間
        private float EndTime2;

        public Motion_mcdisp() : base()
        {
        }

        public Motion_mcdisp(CommonVisualStatusSet status, string[] param)
            : base(status, param)
        { }

        protected override void Lerp(float nowTime)
        {
            // One cycle spans both phases: EndTime 1 and EndTime2 0.5 give 1.5 s, so time 1.2
            // falls in the hidden phase and 1.6 wraps to 0.1 and is shown.
            var endonly = EndTime + EndTime2;
            var nowresult = CsMotion.Modulo(nowTime, endonly);

            if (nowresult < EndTime)
                TargetStatus.IsDisplay = true;
            else
                TargetStatus.IsDisplay = false;
        }

        protected override bool Initialize(string[] param)
        {
            if (param.Length < 1)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            // When the second parameter is absent or CalculateParamTime rejects it, the off phase
            // is made as long as the on phase.
            if (param.Length < 2 || !CalculateParamTime(param[1], out EndTime2))
                EndTime2 = EndTime;

            return true;
        }

        protected override void Serialize(Stream stream)
        {
            ProtoBuf.Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return ProtoBuf.Serializer.Deserialize<Motion_mcdisp>(stream);
        }

        protected override void Serialize(SerializeBuffer buffer)
        {
            base.Serialize(buffer);
            // EndTime2 follows whatever the base class wrote; Deserialize reads it back at the
            // same position.
            buffer.Write(EndTime2);
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            EndTime2 = buffer.Read<float>();
        }

        protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);
        }
    }
}
