/*
 * Loop motion that fades the target's colour from the colour it had at initialization to a given
 * colour over one period, then jumps back to the start colour and fades again. Initialize records
 * both colours and the period; Lerp maps the wrapped elapsed time to a blend factor between them.
 */
using System.IO;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;
using ProtoBuf;

namespace DalraDor.Motion
{
	/// <summary>
	/// フェード動作
	/// </summary>
	[ProtoContract]
    public class Motion_mccfade : CsMotionLoop
    {
		[ProtoMember(1)]
        private Color32 StartColor;
		[ProtoMember(2)]
        private Color32 EndColor;

        public Motion_mccfade() : base()
        {
        }

        public Motion_mccfade(CommonVisualStatusSet status, string[] param)
            : base(status, param)
        { }

        protected override void Lerp(float nowTime)
        {
            // With EndTime 2 and a wrapped time of 1 the factor is 0.5, giving the midpoint
            // colour; Color32.Lerp clamps the factor to the 0 to 1 range.
            nowTime = CsMotion.Modulo(nowTime, EndTime);
            TargetStatus.Color = Color32.Lerp(StartColor, EndColor, nowTime / EndTime);
        }

        protected override bool Initialize(string[] param)
        {
            // Requires a time and at least one colour component; the end colour is read from up to
            // four parameters starting at index 1, with the start colour as the base.
            if (param.Length < 2)
                return false;

            if (!CalculateParamTime(param[0], out EndTime))
                return false;

            StartColor = TargetStatus.Color;
            EndColor = GetParamColor32(StartColor, param, 1, 4);

            return true;
        }

        protected override void Serialize(Stream stream)
        {
            ProtoBuf.Serializer.Serialize(stream, this);
        }

        protected override CsMotion Deserialize(Stream stream)
        {
            return ProtoBuf.Serializer.Deserialize<Motion_mccfade>(stream);
        }

        protected override void Serialize(SerializeBuffer buffer)
        {
            base.Serialize(buffer);
            // StartColor precedes EndColor; Deserialize and DebugDeserialize follow this order.
            buffer.Write(StartColor.ToArray());
            buffer.Write(EndColor.ToArray());
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            StartColor = ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>());
            EndColor = ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>());
        }

        protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);
            text.Add(string.Format("{0} : {1}", strStartColor, ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>())));
            text.Add(string.Format("{0} : {1}", strEndColor, ColorExtension.FromArray(default(Color32), buffer.Read<byte[]>())));
        }
    }
}
