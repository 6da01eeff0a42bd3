/*
 * Changes only the target's alpha from a start value to an end value over EndTime and keeps the
 * current RGB. Initialize reads the duration and both alphas. Lerp writes the interpolated alpha
 * back into TargetStatus.Color. StartAlpha and EndAlpha are protected and are also read by
 * Motion_fade2. They are saved as protobuf-net members and through the SerializeBuffer methods.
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
	[ProtoInclude(208, typeof(Motion_fade2))]
	[ProtoInclude(307, typeof(Motion_m2fade))]
	public class Motion_fade : CsMotionOneShot
	{
		#region Members

		[ProtoMember(1)]
		protected byte StartAlpha;

		[ProtoMember(2)]
		protected byte EndAlpha;

		#endregion


		#region Constructor

		public Motion_fade()
		{
		}

		public Motion_fade(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		#endregion


		protected override void Lerp(float nowTime)
		{
			Color32 color = TargetStatus.Color;

			// Once time is up or the motion is terminating, alpha snaps to EndAlpha, so the final
			// value is exact instead of a truncated interpolation.
			if (nowTime >= EndTime || IsTerminate)
			{
				color.a = (byte)EndAlpha;
			}
			else
			{
				// The byte cast truncates the Mathf.Lerp result: 0 to 255 at rate 0.5 gives 127.5,
				// which is stored as 127.
				color.a = (byte)Mathf.Lerp(StartAlpha, EndAlpha, nowTime / EndTime);
			}

			TargetStatus.Color = color;
		}

		protected override bool Initialize(string[] param)
		{
			// Needs the duration, the start alpha and the end alpha.
			if (param.Length < 3) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			// Both fields start from the current alpha, which is then passed to
			// CalculateParamByteAt with each parameter.
			StartAlpha = TargetStatus.Color.a;
			EndAlpha = TargetStatus.Color.a;

			StartAlpha = CalculateParamByteAt(StartAlpha, param[1]);
			EndAlpha = CalculateParamByteAt(EndAlpha, param[2]);

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_fade>(stream);
		}

		protected override void Serialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// Stored as single bytes after the base state, and read back in this order by
			// Deserialize and DebugDeserialize.
			buffer.Write(StartAlpha);
			buffer.Write(EndAlpha);
		}

		protected override void Deserialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartAlpha = buffer.Read<byte>();
			EndAlpha = buffer.Read<byte>();
		}

		protected override void DebugDeserialize(global::DalraDor.File.SerializeBuffer buffer, global::DalraDor.File.SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartAlpha, buffer.Read<byte>()));
			text.Add(string.Format("{0} : {1}", strEndAlpha, buffer.Read<byte>()));
		}
	}
}
