/*
 * Drives the target's position (Motion_spline) or rotation (Motion_spline_r) along a cubic spline
 * through keyed points, as one-shot motions. Initialize builds ParamSpline nodes with
 * GetSplineDataForOneshot and makes every node after the first relative to the starting value. It
 * then passes the array to CsMotion.Spline and sets EndTime to the last node's time. Lerp finds
 * the segment that contains nowTime, evaluates y + b·t + c·t² + d·t³ per axis, adds the result to
 * the target and sums it into EndPosition or EndRotate. Both classes save through protobuf-net or
 * through a SerializeBuffer read in write order.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;

	[ProtoContract]
	[ProtoInclude(312, typeof(Motion_m2spline))]
	public class Motion_spline : CsMotionOneShot
	{
		/// <summary>
		/// In each node, x[0] is compared against time, and y, b, c and d give the per-axis
		/// polynomial that Lerp evaluates.
		/// </summary>
		[ProtoMember(1)] ParamSpline[] splineData;
		[ProtoMember(2)] Vector3 StartPosition;
		[ProtoMember(3)] Vector3 EndPosition;
		[ProtoMember(4)] Vector3 StartScale;

		public Motion_spline()
		{
		}

		public Motion_spline(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// モーション実効
			Int32 idx = 0;
			// The loop stops at the first node later than nowTime. With node times 0, 1 and 3 and
			// nowTime 2, it stops at idx 2, and the decrement below picks the segment that starts
			// at time 1.
			for(idx = 0; idx < splineData.Length; idx ++)
			{
				if(nowTime < splineData[idx].x[0])
				{
					break;
				}
			}
			// Past the last node, the time is clamped to that node's time. After the decrement,
			// this evaluates the last node at tx = 0, which is just its y value.
			if(idx >= splineData.Length)
			{
				idx = splineData.Length;
				nowTime = splineData[splineData.Length - 1].x[0];
			}
			// If nowTime is before the first node, idx stays 0 and the first segment is used with
			// a negative tx.
			if(idx > 0)
			{
				idx--;
			}
			Single tx = nowTime - splineData[idx].x[0];
			Single tx2 = tx * tx;
			Single tx3 = tx * tx * tx;
			Vector3 adjustVec;
			adjustVec.x = splineData[idx].y[0] + splineData[idx].b[0] * tx + splineData[idx].c[0] * tx2 + splineData[idx].d[0] * tx3;
			adjustVec.y = splineData[idx].y[1] + splineData[idx].b[1] * tx + splineData[idx].c[1] * tx2 + splineData[idx].d[1] * tx3;
			adjustVec.z = splineData[idx].y[2] + splineData[idx].b[2] * tx + splineData[idx].c[2] * tx2 + splineData[idx].d[2] * tx3;

			// Without 3D positioning, z is not added to the position. It is turned into a scale by
			// GetProjectionScale and applied to x and y of Scale relative to StartScale, so a
			// zScale of 1.2 adds (0.2,0.2,0).
			if(!TargetStatusSet.IsPosition3D)
			{
				Single zScale = GetProjectionScale(adjustVec.z);
				adjustVec.z = 0;
				TargetStatus.Position += adjustVec;
				EndPosition += adjustVec;
				Vector3 adjustScl = new Vector3(zScale - StartScale.x, zScale - StartScale.y, 0);
				TargetStatus.Scale += adjustScl;

			}else
			{
				TargetStatus.Position += adjustVec;
				EndPosition += adjustVec;
			}



		}
		protected override Boolean Initialize(string[] param)
		{
			if(param.Length == 0)
			{
				return false;
			}
			StartPosition = TargetStatus.Position;

			splineData = GetSplineDataForOneshot(param, TargetStatus.Position);
			// Subtracting the start makes nodes 1 and onward offsets from it, so Lerp adds only
			// the change; node 0 is left as GetSplineDataForOneshot returned it.
			for (Int32 i = 1; i < splineData.Length; i++)
			{
				splineData[i].y[0] -= StartPosition.x;
				splineData[i].y[1] -= StartPosition.y;
				splineData[i].y[2] -= StartPosition.z;
			}
			CsMotion.Spline(ref splineData);
			// The motion lasts until the spline's final key, and Lerp clamps any later time to it.
			EndTime = splineData[splineData.Length - 1].x[0];

			EndPosition = Vector3.zero;
			// StartScale is fixed at one, so the scale offset in Lerp is zScale - 1.
			StartScale = Vector3.one;
			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_spline>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			// StartScale is not written here. It only needs to hold its value of one, which
			// Initialize and Deserialize set.
			buffer.Write(splineData);
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			EndPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			// The node array is read after the two vectors, matching the write order.
			splineData = buffer.Read<ParamSpline[]>();
			StartScale = Vector3.one;
		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add( String.Format("{0} : {1}",strStartPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			// The array is read only to move the buffer past it.
			buffer.Read<ParamSpline[]>();
			text.Add("spline params");
		}
	}

	/// <summary>
	/// Evaluates the spline the same way as Motion_spline but adds the result to
	/// TargetStatus.Rotate, with no projection step and no scale handling.
	/// </summary>
	[ProtoContract]
	[ProtoInclude(313, typeof(Motion_m2spline_r))]
	public class Motion_spline_r : CsMotionOneShot
	{
		[ProtoMember(1)] ParamSpline[] splineData;
		[ProtoMember(2)] Vector3 StartRotate;
		[ProtoMember(3)] Vector3 EndRotate;

		public Motion_spline_r()
		{
		}

		public Motion_spline_r(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// モーション実効
			Int32 idx = 0;
			for(idx = 0; idx < splineData.Length; idx ++)
			{
				if(nowTime < splineData[idx].x[0])
				{
					break;
				}
			}
			// As in Motion_spline, a time past the last node evaluates that node at tx = 0.
			if(idx >= splineData.Length)
			{
				idx = splineData.Length;
				nowTime = splineData[splineData.Length - 1].x[0];
			}
			if(idx > 0)
			{
				idx--;
			}
			Single tx = nowTime - splineData[idx].x[0];
			Single tx2 = tx * tx;
			Single tx3 = tx * tx * tx;
			Vector3 adjustVec;
			adjustVec.x = splineData[idx].y[0] + splineData[idx].b[0] * tx + splineData[idx].c[0] * tx2 + splineData[idx].d[0] * tx3;
			adjustVec.y = splineData[idx].y[1] + splineData[idx].b[1] * tx + splineData[idx].c[1] * tx2 + splineData[idx].d[1] * tx3;
			adjustVec.z = splineData[idx].y[2] + splineData[idx].b[2] * tx + splineData[idx].c[2] * tx2 + splineData[idx].d[2] * tx3;

			TargetStatus.Rotate += adjustVec;
			EndRotate += adjustVec;
		}
		protected override Boolean Initialize(String[] param)
		{
			if(param.Length == 0)
			{
				return false;
			}
			StartRotate = TargetStatus.Rotate;

			splineData = GetSplineDataForOneshot(param, TargetStatus.Rotate);
			// Nodes after the first become offsets from the starting rotation.
			for (Int32 i = 1; i < splineData.Length; i++)
			{
				splineData[i].y[0] -= StartRotate.x;
				splineData[i].y[1] -= StartRotate.y;
				splineData[i].y[2] -= StartRotate.z;
			}
			CsMotion.Spline(ref splineData);
			EndTime = splineData[splineData.Length - 1].x[0];

			EndRotate = Vector3.zero;

			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_spline_r>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(StartRotate.ToArray());
			buffer.Write(EndRotate.ToArray());
			// The node array is written whole after the two vectors, and both readers take it in
			// that position.
			buffer.Write(splineData);
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartRotate = default(Vector3).FromArray(buffer.Read<float[]>());
			EndRotate = default(Vector3).FromArray(buffer.Read<float[]>());
			splineData = buffer.Read<ParamSpline[]>();
		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add( String.Format("{0} : {1}",strStartRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			buffer.Read<ParamSpline[]>();
			text.Add("spline params");
		}
	}
}
