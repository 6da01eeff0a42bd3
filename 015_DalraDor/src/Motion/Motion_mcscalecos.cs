/*
 * Pulses the target's scale on each axis between a minimum and a maximum offset along a cosine
 * curve, with each axis on its own period. Initialize reads three integer periods, then three
 * minimums and three maximums as percentages of the current scale, and turns each of those into an
 * offset from the current scale. Lerp adds the offset for the current phase to TargetStatus.Scale
 * and to EndScale. Param, loopTime, StartScale and EndScale are inherited from
 * CsMotionLoop_mcscale.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	#region Proto node.
	[ProtoContract]
	public class Motion_mcscalecos : CsMotionLoop_mcscale
	{
		#region Constructor.
		public Motion_mcscalecos () {}
		public Motion_mcscalecos (CommonVisualStatusSet status, string[] param) : base (status, param)
		{
			// Both the constructor and Initialize allocate Param when it is null, so three entries
			// exist whichever of them runs first.
			if(Param == null)	Param = new ParamTimeMinMax[3];
		}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			nowTime = CsMotion.Modulo(nowTime, loopTime);
			Vector3 srcScale = TargetStatus.Scale;
			Vector3 deltaScale = Vector3.zero;
			for(int n = 0; n < 3; n ++)
			{
				// An axis with a time of 0 adds nothing.
				if (Param[n].time != 0)
				{
					// tt divided by the time is the fraction of this axis's cycle. A fraction of 0
					// gives phase π and cos -1, so the cycle starts at min; 0.5 gives phase 2π,
					// cos 1 and the max.
					float tt = CsMotion.Modulo(nowTime, Param[n].time);
					srcScale[n] = Mathf.Lerp(0, 2 * Mathf.PI, tt / Param[n].time) + Mathf.PI;	// 必ず元いた地点から始まるように補正
					srcScale[n] = (Mathf.Cos(srcScale[n]) + 1) / 2;								// 0 - 1 [ 上限-下限 / 2 ] + 下限
					// Example: 80% to 120% of scale 1 gives min -0.2, max 0.2; the mid phase adds 0.4*0.5-0.2, which is 0.
					srcScale[n] = (Param[n].max - Param[n].min) * srcScale[n] + Param[n].min;
					deltaScale[n] = srcScale[n];
				}
			}

			// Property
			TargetStatus.Scale += deltaScale;

			// Next Param
			EndScale += deltaScale;
		}

		protected override bool Initialize (string[] param)
		{
			if(Param == null)	Param = new ParamTimeMinMax[3];

			int length = param.Length;

			// Get Current Scale
			Vector3 oldScale = TargetStatus.Scale;

			// initialize
			for (int i = 0; i<3; i++)
			{
				Param[i].time = 0;
				// An axis with no min or max entries keeps 1.0 for both, so if it has a time it
				// adds a constant 1.
				Param[i].min = Param[i].max = 1.0f;
			}

			// Parse param[0] - param[2] : Time
			int[] parsed = new int[3];
			for (int i = 0; i<3; i++)
			{
				parsed[i] = 0;
				if (length > i)
				{
					parsed[i] = CalculateParamIntAt(0, param[i]);
				}
			}

			int lcm = CsMotion.GetLcm(parsed[0], parsed[1]);
			lcm = CsMotion.GetLcm(lcm, parsed[2]);
			// loopTime is the converted least common multiple of the three integer times.
			loopTime = ConvertTime(lcm);

			Param[0].time = ConvertTime(parsed[0]);
			Param[1].time = ConvertTime(parsed[1]);
			Param[2].time = ConvertTime(parsed[2]);

			//  Parse param[3] - param[5] : RelativeMin
			for (int i = 0; i<3; i++)
			{
				if (length > (i+3))
				{
					// Subtracting the current scale turns the percentage result into an offset
					// from that scale.
					Param[i].min = CalculateParamPercentAt(oldScale[i], param[i+3]) - oldScale[i];
				}
			}

			// Parse param[6] - param[8] : RelativeMax
			for (int i = 0; i<3; i++)
			{
				if (length > (i+6))
				{
					Param[i].max = CalculateParamPercentAt(oldScale[i], param[i+6]) - oldScale[i];
				}
			}

			StartScale = TargetStatus.Scale;
			// EndScale starts at the current scale, not at zero as EndPosition does in the
			// position motions.
			EndScale = TargetStatus.Scale;

			// Finish parse
			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		/// <summary>
		/// Deserialize names the concrete type, so the restored object is a Motion_mcscalesin's
		/// sibling Motion_mcscalecos and not the base type.
		/// </summary>
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcscalecos>(stream);
		#endregion
	}
	#endregion
}
