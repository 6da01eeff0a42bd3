/*
 * Moves the target along a circular arc over EndTime, sweeping from StartAngle to EndAngle in the
 * XZ plane. Initialize parses the duration, both angles and the radius from script parameters, and
 * it records the anchor at start. Lerp is then called with the elapsed time and adds the arc
 * offset to TargetStatus.Position. When the target is not 3D-positioned, the depth of the offset
 * becomes a projection scale. That scale drives scale, anchor depth and a brightness tint in place
 * of a z offset. The state is saved both as protobuf-net members and through SerializeBuffer
 * methods that read in the order they write.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// 円回転アニメーション
	/// </summary>
	[ProtoContract]
	public class Motion_archt : CsMotionOneShot
	{
		#region Members

		/// <summary>
		/// Stored data identifies these members by the protobuf-net numbers 1 to 7, so renumbering
		/// them stops existing streams from loading correctly.
		/// </summary>
		[ProtoMember(1)]
		Vector3 StartPosition;

		[ProtoMember(2)]
		Vector3 EndPosition;

		[ProtoMember(3)]
		Vector3 Radius;

		[ProtoMember(4)]
		float StartAngle;

		[ProtoMember(5)]
		float EndAngle;

		[ProtoMember(6)]
		float EndScale;

		[ProtoMember(7)]
		Vector3 Anchor;

		#endregion


		#region Constructor

		public Motion_archt()
		{
		}

		public Motion_archt(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		#endregion


		protected override void Lerp(float nowTime)
		{
			// t always equals nowTime, so rate is nowTime / EndTime, and nothing clamps it: a
			// nowTime past EndTime carries the angle beyond EndAngle.
			float t = EndTime - (EndTime - nowTime);

			float rate;
			// A zero EndTime yields rate 1, which places the target at EndAngle instead of
			// dividing by zero.
			if (EndTime == 0.0f)
			{
				rate = 1.0f;
			}
			else
			{
				rate = t / EndTime;
			}

			// The sweep is linear: StartAngle 0, EndAngle π and rate 0.5 give angle π/2.
			float angle = (EndAngle - StartAngle) * rate + StartAngle;

			// Copying Radius keeps Radius.y in p.y, so the y radius becomes a constant vertical
			// offset while x and z are rotated below.
			Vector3 p = Radius;

			// Rotates (Radius.x, Radius.z) by angle and negates x: with Radius.x 10 and Radius.z
			// 0, angle 0 gives p (-10, 0) and angle π/2 gives p (0, -10).
			p.x = -(Radius.x * Mathf.Cos( angle ) + Radius.z * Mathf.Sin(angle) );
			p.z = Radius.x * -Mathf.Sin(angle) + Radius.z * Mathf.Cos(angle);

			if (!TargetStatusSet.IsPosition3D)
			{
				// Depth is taken relative to Radius.z and then sign-flipped, so the π/2 example
				// above passes 10 to GetProjectionScale.
				float focusScale = GetProjectionScale(-(p.z - Radius.z));

				// Each frame starts from the Anchor captured in Initialize, so the z offset
				// replaces the previous frame's offset instead of accumulating.
				Vector3 anchor = Anchor;
				anchor.z += focusScale * 10.0f;
				TargetStatus.Anchor = anchor;

				// In this mode depth is shown through scale and anchor, so only x and y reach
				// Position.
				p.z = 0.0f;

				TargetStatus.Position += p;

				Vector3 scale = new Vector3(focusScale, focusScale, 1.0f);
				TargetStatus.Scale = scale;

				EndScale += focusScale;

				// Only RGB are replaced, each by focusScale squared, and the current alpha is
				// kept: focusScale 0.8 gives 0.64 per channel.
				Color32 c = TargetStatus.Color;
				Color fore = c;

				fore.r = focusScale * focusScale * 1.0f;
				fore.g = focusScale * focusScale * 1.0f;
				fore.b = focusScale * focusScale * 1.0f;

				TargetStatus.Color = fore;
			}
			else
			{
				// A 3D-positioned target takes the full offset, including depth in z.
				TargetStatus.Position += p;
			}
		}

		protected override bool Initialize(string[] param)
		{
			int len = param.Length;
			// Needs time, start angle, end angle and x radius; with fewer parameters the whole
			// motion fails.
			if (len < 4) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			// A zero duration becomes one frame at 60 per second, so Lerp always gets a nonzero
			// divisor from here.
			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			// The y and z radii default to zero and are overwritten only when the fifth or sixth
			// parameter is present.
			Radius.y = 0.0f;
			Radius.z = 0.0f;

			StartPosition = Vector3.zero;

			// Angles are scaled by ToRadian because Mathf.Cos and Mathf.Sin in Lerp take radians.
			StartAngle = CalculateParamFloatAt(0.0f, param[1]) * ToRadian;
			EndAngle = CalculateParamFloatAt(0.0f, param[2]) * ToRadian;

			Radius.x = CalculateParamFloatAt(0.0f, param[3]);

			if (len >= 5)
			{
				Radius.y = CalculateParamFloatAt(0.0f, param[4]);
			}

			if (len >= 6)
			{
				Radius.z = CalculateParamFloatAt(0.0f, param[5]);
			}

			EndPosition = new Vector3(0.0f, 0.0f, -Radius.z);

			EndScale = 1.0f;

			// This start anchor is the base that Lerp offsets in 2D mode.
			Anchor = TargetStatus.Anchor;

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_archt>(stream);
		}

		/// <summary>
		/// Field order here must match Deserialize and DebugDeserialize exactly; Anchor comes last,
		/// so the base anchor survives a load.
		/// </summary>
		protected override void Serialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(Radius.ToArray());

			buffer.Write(StartAngle);
			buffer.Write(EndAngle);
			buffer.Write(EndScale);
			buffer.Write(Anchor.ToArray());
		}

		protected override void Deserialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			EndPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			Radius = default(Vector3).FromArray(buffer.Read<float[]>());

			StartAngle = buffer.Read<float>();
			EndAngle = buffer.Read<float>();
			EndScale = buffer.Read<float>();
			Anchor = default(Vector3).FromArray(buffer.Read<float[]>());
		}

		protected override void DebugDeserialize(global::DalraDor.File.SerializeBuffer buffer, global::DalraDor.File.SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			// Consumes the buffer in the same sequence as Deserialize and only formats each value
			// into the debug text.
			text.Add(string.Format("{0} : {1}", strStartPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strRadius, default(Vector3).FromArray(buffer.Read<float[]>())));

			text.Add(string.Format("{0} : {1}", strStartAngle, buffer.Read<float>()));
			text.Add(string.Format("{0} : {1}", strEndAngle, buffer.Read<float>()));
			text.Add(string.Format("{0} : {1}", strEndScale, buffer.Read<float>()));
			text.Add(string.Format("{0} : {1}", "anchor", default(Vector3).FromArray(buffer.Read<float[]>())));
		}
	}
}
