/*
 * Rotates a visual status along a looping cubic spline whose knots are stored relative to the
 * starting rotation. Lerp wraps time past EndTime into the loop, locates the segment and evaluates
 * the cubic for all three axes. It adds the result to the rotation and to EndRotate. Binary
 * serialization writes start, end and the spline array, and both readers must follow that order.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcspline_r : CsMotionLoop
	{
		[ProtoMember(1)]
		ParamSpline[] splineData;
		[ProtoMember(2)]
		Vector3 StartRotate;
		[ProtoMember(3)]
		Vector3 EndRotate;

		// -------------------------------------------------
		// コンストラクタ
		// -------------------------------------------------
		public Motion_mcspline_r()
		{
		}
		public Motion_mcspline_r(CommonVisualStatusSet status, string[] param) : base(status, param)
		{
		}
		protected override void Lerp(float nowTime)
		{
			int SPLNNUM = splineData.Length;
			// The wrap uses the middle knot, index (SPLNNUM - 1) / 2; for example, 7 knots give
			// index 3.
			if (nowTime >= this.EndTime) {
				nowTime = CsMotion.Modulo(nowTime, this.splineData[(SPLNNUM - 1) / 2].x[0]);
				nowTime += this.splineData[(SPLNNUM - 1) / 2].x[0];
			}
			int i;
			// Stops at the first knot later than the time; the step back below selects the segment
			// it closes.
			for (i = 0; i < splineData.Length; i++) {
				if (nowTime < splineData[i].x[0]) {
					break;
				}
			}
			// A time at or past the last knot is evaluated exactly at that knot, with X = 0.
			if (i >= splineData.Length) {
				i = splineData.Length;
				nowTime = splineData[splineData.Length - 1].x[0];
			}

			if (i > 0) {
				i--;
			}

			float X = nowTime - this.splineData[i].x[0];
			float XX = X * X;
			float XXX = X * X * X;

			Vector3 vector;
			// 座標
			vector.x = this.splineData[i].y[0] + this.splineData[i].b[0] * X + this.splineData[i].c[0] * XX + this.splineData[i].d[0] * XXX;
			vector.y = this.splineData[i].y[1] + this.splineData[i].b[1] * X + this.splineData[i].c[1] * XX + this.splineData[i].d[1] * XXX;
			vector.z = this.splineData[i].y[2] + this.splineData[i].b[2] * X + this.splineData[i].c[2] * XX + this.splineData[i].d[2] * XXX;

			Vector3 rotate = vector;

			// All three axes are added, unlike the position spline, which drops z.
			TargetStatus.Rotate += rotate;
			this.EndRotate += rotate;
		}
		protected override bool Initialize(string[] param)
		{
			if (param.Length == 0) {
				return false;
			}
			this.StartRotate = TargetStatus.Rotate;
			// 引数を取得する
			splineData = this.GetSplineDataForLoop(param, TargetStatus.Rotate);
			// Knots from index 1 on become offsets from the starting rotation, which the target
			// already holds after MotionPlayer's reset.
			for (int i = 1; i < splineData.Length; i++) {
				splineData[i].y[0] -= this.StartRotate.x;
				splineData[i].y[1] -= this.StartRotate.y;
				splineData[i].y[2] -= this.StartRotate.z;
			}

			CsMotion.Spline(ref splineData);

			// EndTime is the last knot's time and is set after Spline, so the wrap only starts
			// once the whole curve has run.
			this.EndTime = splineData[splineData.Length - 1].x[0];
			this.EndRotate = Vector3.zero;

			return true;
		}
		protected override void Serialize (Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize (Stream stream)
		{
			return Serializer.Deserialize<Motion_mcspline_r>(stream);
		}

		// バイナリシリアイズ
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(StartRotate.ToArray());
			buffer.Write(EndRotate.ToArray());
			buffer.Write(splineData);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartRotate = new Vector3().FromArray(buffer.Read<float[]>());
			EndRotate = new Vector3().FromArray(buffer.Read<float[]>());
			splineData = buffer.Read<ParamSpline[]>();
		}

		//デバッグ用デシリアライズ
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strStartRotate, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndRotate, new Vector3().FromArray(buffer.Read<float[]>())));
			// The spline array must still be read to keep the buffer aligned, though only a label
			// is logged.
			buffer.Read<ParamSpline[]>();
			text.Add("spline params");
		}
	}
}
