/*
 * Fades all four channels of the target's color, from its color at start to a color given by the
 * parameters, over EndTime. Initialize captures the current color as the start and builds the end
 * color from the parameters. Lerp then overwrites TargetStatus.Color on every call. Both colors
 * are saved as protobuf-net members and, as byte arrays, through the SerializeBuffer methods.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// フェードイン／フェードアウト
	/// </summary>
	[ProtoContract]
	[ProtoInclude(306, typeof(Motion_m2cfade))]
	public class Motion_cfade : CsMotionOneShot
	{
		#region Members

		[ProtoMember(1)]
		Color32 StartColor;

		[ProtoMember(2)]
		Color32 EndColor;

		#endregion


		#region Constructor

		public Motion_cfade()
		{
		}

		public Motion_cfade(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		#endregion


		protected override void Lerp(float nowTime)
		{
			// Color32.Lerp clamps the factor to 0..1, so the color holds at EndColor after
			// EndTime; channels truncate to bytes, so 0 to 255 at 0.5 gives 127.
			TargetStatus.Color = Color32.Lerp(StartColor, EndColor, nowTime / EndTime);
		}

		protected override bool Initialize(string[] param)
		{
			// Needs the duration plus at least one color parameter.
			if (param.Length < 2) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			StartColor = TargetStatus.Color;

			// GetParamColor32 receives StartColor together with the parameters that follow the
			// duration.
			EndColor = GetParamColor32(StartColor, param, 1, 4);

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_cfade>(stream);
		}

		protected override void Serialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// Colors are stored as byte arrays after the base state, and Deserialize reads them
			// back in this same order.
			buffer.Write(StartColor.ToArray());
			buffer.Write(EndColor.ToArray());
		}

		protected override void Deserialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartColor = default(Color32).FromArray(buffer.Read<byte[]>());
			EndColor = default(Color32).FromArray(buffer.Read<byte[]>());
		}

		protected override void DebugDeserialize(global::DalraDor.File.SerializeBuffer buffer, global::DalraDor.File.SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			// Consumes the buffer exactly as Deserialize does, so the two must change together.
			text.Add(string.Format("{0} : {1}", strStartColor, default(Color32).FromArray(buffer.Read<byte[]>())));
			text.Add(string.Format("{0} : {1}", strEndColor, default(Color32).FromArray(buffer.Read<byte[]>())));
		}
	}
}
