/*
 * Holds a visual status (position, rotation, scale) under a key. Motions animate it through
 * SetMotion, and Update advances them each frame. AddStatus applies this status to a caller's
 * transform values in place. The status set is saved and loaded as a nested buffer under the
 * "status" key.
 */
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Status;
using DalraDor.Motion;
using UnityEngine;

#nullable enable

namespace DalraDor
{
	/// <summary>
	/// 相対的な位置を保持、移動を行う。
	/// </summary>
	public class RelativeStatus : CsObject, IKeyName
	{
		//表示するもの。
		public string KeyName { get; private set; }

		private CommonVisualStatusSet _VisualStatusSet;
		public CommonVisualStatusSet VisualStatusSet
		{
			get
			{
				return _VisualStatusSet;
			}

			// Setting the set also makes this object its owner.
			protected set
			{
				value.OwnerObject = this;
				_VisualStatusSet = value;
			}
		}

		public CommonVisualStatus Status => VisualStatusSet.newVisualStatus;

		private const string strStatus = "status";

		public RelativeStatus()
		{
			VisualStatusSet = new CommonVisualStatusSet();
		}

		public override bool SetMotion(string[] param)
		{//カスタムコマンド[pmotion] ※Layerコマンドを使ってレイヤーを宣言して設備する必要性あり。
			return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
		}

        /// <summary>
        /// Example: position (100,50), Scale (2,2) and Position (10,20) give cp (100,50), so
        /// position becomes (100-10-100, 50+20+50) = (-10,120). Note that x subtracts
        /// status.Position while y adds it. Rotation is added, and scale is multiplied component by
        /// component.
        /// </summary>
        public void AddStatus(ref Vector3 position, ref Vector3 rotate, ref Vector3 scale)
        {
            CommonVisualStatus status = Status;
            {
                Vector2 cp = new Vector2();
                cp.x = position.x * status.Scale.x - position.x;
                cp.y = position.y * status.Scale.y - position.y;

                position.x = position.x - status.Position.x - cp.x;
                position.y = position.y + status.Position.y + cp.y;

                rotate = rotate + status.Rotate;

                float posz = scale.x * status.Scale.x;
                float posy = scale.y * status.Scale.y;
                float posx = scale.z * status.Scale.z;

                scale = new Vector3(posz, posy, posx);
            }
        }

		public virtual void Update()
		{
			UpdateMotion(DalraDor.Instance.DeltaTime);
        }

        //IKeyName。
        public void UpdateKeyName(string keyName)
		{
			KeyName = keyName;
		}
		
		public override void OnSaveData(SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);

			SaveBuffer statusBuffer = new SaveBuffer();
			statusBuffer.OnSaveDataProcess(VisualStatusSet, false);
			saveBuffer[strStatus] = statusBuffer.ToByteArray();
		}
		
		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			bool result = base.OnLoadData(saveBuffer);

			var statusBuffer = SaveBuffer.FromByteArray(saveBuffer[strStatus]);
			// When there is no status data, the status stays as it was, and the base result is
			// returned.
			if(statusBuffer == null)
			{
				return result;
			}
			statusBuffer.OnLoadDataProcess(VisualStatusSet);
			return result;
		}

		public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			base.OnDebugData(saveBuffer, text);

			text.Add($"[RelativeStatus]");
			var statusBuffer = SaveBuffer.FromByteArray(saveBuffer[strStatus]);
			if(statusBuffer != null)
			{
				statusBuffer.OnDebugDataProcess(VisualStatusSet, text);
			}
		}
		
		public override List<string>? GetSavePackKeys()
		{
			var list = base.GetSavePackKeys();
			// Adds the status key to the keys that the base class reports.
			list.Add(strStatus);
			return list;
		}
		
		public override bool OnAfterLoad()
		{
			return base.OnAfterLoad();
		}
	}
}
