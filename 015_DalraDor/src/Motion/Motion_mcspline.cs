/*
 * Moves a visual status along a looping cubic spline built from command parameters, with each knot
 * stored relative to the starting position. Each Lerp wraps time past EndTime back into the loop,
 * finds the segment that holds the time and evaluates the cubic per axis. It adds x and y to the
 * position and turns the curve's z into a scale offset through GetProjectionScale. The state is
 * saved either through protobuf-net or through a binary buffer whose write and read order must
 * match.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcspline : CsMotionLoop
	{
		[ProtoMember(1)]
		ParamSpline[] splineData;
		[ProtoMember(2)]
		Vector3 StartPosition;
		[ProtoMember(3)]
		Vector3 EndPosition;
		[ProtoMember(4)]
		Vector3 StartScale;

		// -------------------------------------------------
		// コンストラクタ
		// -------------------------------------------------
		public Motion_mcspline()
		{
		}
		public Motion_mcspline(CommonVisualStatusSet status, string[] param) : base(status, param)
		{
		}
		protected override void Lerp(float nowTime)
		{
			// Past EndTime, the time is wrapped with CsMotion.Modulo against the middle knot's
			// time and then shifted by that time. With 5 knots, the middle index is (5-1)/2 = 2.
			int SPLNNUM = splineData.Length;
			if (nowTime >= this.EndTime) {
				nowTime = CsMotion.Modulo(nowTime, this.splineData[(SPLNNUM - 1) / 2].x[0]);
				nowTime += this.splineData[(SPLNNUM - 1) / 2].x[0];
			}
			int i;
			// Finds the first knot later than the time; stepping back one gives the start of its
			// segment. A time before the first knot stays on segment 0.
			for (i = 0; i < splineData.Length; i++) {
				if (nowTime < splineData[i].x[0]) {
					break;
				}
			}
			// A time at or beyond the last knot is clamped to it, so i becomes Length then
			// Length-1 and X is 0.
			if (i >= splineData.Length) {
				i = splineData.Length;
				nowTime = splineData[splineData.Length - 1].x[0];
			}

			if (i > 0) {
				i--;
			}

			// X is the offset into the segment, and each axis is y + b·X + c·X² + d·X³. For
			// example, y 1, b 2, c and d 0 at X 0.5 gives 2.
			float X = nowTime - this.splineData[i].x[0];
			float XX = X * X;
			float XXX = X * X * X;

			Vector3 vector;
			// 座標
			vector.x = this.splineData[i].y[0] + this.splineData[i].b[0] * X + this.splineData[i].c[0] * XX + this.splineData[i].d[0] * XXX;
			vector.y = this.splineData[i].y[1] + this.splineData[i].b[1] * X + this.splineData[i].c[1] * XX + this.splineData[i].d[1] * XXX;
			vector.z = this.splineData[i].y[2] + this.splineData[i].b[2] * X + this.splineData[i].c[2] * XX + this.splineData[i].d[2] * XXX;
			// The curve's z only drives the projection scale and is then zeroed, so the position
			// changes only in x and y.
			float scale = this.GetProjectionScale(vector.z);
			vector.z = 0;
			Vector3 post = vector;

			// Added rather than assigned, because MotionPlayer resets the target to its start
			// state before each frame.
			TargetStatus.Position += post;
			this.EndPosition += post;

			// Applied as a difference from the starting scale: a projection scale of 1.2 with
			// StartScale 1 adds 0.2 on x and y.
			Vector3 scl = new Vector3(scale - this.StartScale.x, scale -this.StartScale.y, 0 );
			TargetStatus.Scale += scl;
		}
		protected override bool Initialize(string[] param)
		{
			if (param.Length == 0) {
				return false;
			}
			this.StartPosition = TargetStatus.Position;

			// 引数を取得する
			splineData = this.GetSplineDataForLoop(param, TargetStatus.Position);
			// Knots from index 1 on are made relative to the start position; index 0 is left as
			// returned.
			for (int i = 1; i < splineData.Length; i++) {
				splineData[i].y[0] -= this.StartPosition.x;
				splineData[i].y[1] -= this.StartPosition.y;
				splineData[i].y[2] -= this.StartPosition.z;
			}
			// EndTime is the second-to-last knot's time, read before Spline runs.
			this.EndTime =  splineData[splineData.Length-2].x[0];

			// Runs after the offsets, so whatever it derives in splineData is based on the
			// relative values.
			CsMotion.Spline(ref splineData);

			this.EndPosition = Vector3.zero;
			this.StartScale = TargetStatus.Scale;

			return true;
		}
		protected override void Serialize (Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize (Stream stream)
		{
			return Serializer.Deserialize<Motion_mcspline>(stream);
		}

		// バイナリシリアイズ
		protected override void Serialize(SerializeBuffer buffer)
		{
			// StartScale is written last, so after a binary load the scale offset keeps its base.
			base.Serialize(buffer);
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(splineData);
			buffer.Write(StartScale.ToArray());
		}

		/// <summary>
		/// Reads must match Serialize in order and type: start, end, spline array, start scale.
		/// </summary>
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartPosition = new Vector3().FromArray(buffer.Read<float[]>());
			EndPosition = new Vector3().FromArray(buffer.Read<float[]>());
			splineData = buffer.Read<ParamSpline[]>();
			StartScale = new Vector3().FromArray(buffer.Read<float[]>());
		}

		//デバッグ用デシリアライズ
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			// Reads follow the binary order; the spline array is consumed but logged only as a
			// label.
			text.Add(string.Format("{0} : {1}", strStartPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			buffer.Read<ParamSpline[]>();
			text.Add("spline params");
			text.Add(string.Format("{0} : {1}", strStartScale, new Vector3().FromArray(buffer.Read<float[]>())));
		}
	}
}
