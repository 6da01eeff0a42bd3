/*
 * Defines two protobuf records for a save slot. SaveDataCS2 holds the full game state, and
 * PreviewSaveDataCS2 holds what a slot listing shows. Each SetSaveInfo copies its values from the
 * live player's Cs2Data and global data. MakePreview drops the heavy position fields from a full
 * save. CreatePreview builds a preview from the thumbnail, message and current-variable bytes. The
 * ProtoMember numbers, not declaration order, identify fields on the wire, so changing a number
 * breaks reading existing saves.
 */
using System.Collections.Generic;
using ProtoBuf;
using DalraDor;
using DalraDor.Script;
using DalraDor.Value;
using DalraDor.File;
using DalraDor.Config;

namespace DalraDor.Module.DalraDor2
{
	/// <summary>
	/// データセーブ
	/// </summary>
	[ProtoContract]
	public class SaveDataCS2
	{
		/// <summary>セーブデータID</summary>
		[ProtoMember(1)]
		public string SaveDataID = "GameTitle";
		/// <summary>セーブデータバージョン</summary>
		[ProtoMember(2)]
		public int SaveDataVersion = 100;
		/// <summary>現在位置情報</summary>
		[ProtoMember(3)]
		public byte[] GameSaveData;
		[ProtoMember(4)]
		public uint GameSaveDataCheckSum;
		/// <summary>変数データ</summary>
		[ProtoMember(5)]
		public byte[] VariableData;
		[ProtoMember(6)]
		public byte[] ThumbnailData;
		[ProtoMember(7)]
		public string MessageText;
		/// <summary>プレビュー用の変数データ</summary>
		[ProtoMember(8)]
		public List<int> PreviewVariable;
		/// <summary>セーブ変数</summary>
		[ProtoMember(9)]
		public Dictionary<int, string> stringTable;
		[ProtoMember(10)]
		public List<SceneRoutePathInformation.RouteNode> routePathInfo;
		[ProtoMember(11)]
		public List<SceneRoutePathInformation.InitializeNode> initializePositionList;
		[ProtoMember(12)]
		public string MessageWindowName;
		[ProtoMember(13)]
		public bool enableAutoFace = false;
		[ProtoMember(14)]
		public int beforeSelPathIndex;
		[ProtoMember(17)]
		public int beforeSelStep = 0;
		[ProtoMember(15)]
		public Dictionary<int, int> intMap = null;
		[ProtoMember(16)]
		public byte[] currentTone = null;
		[ProtoMember(18)]
		public int novelPageTopIndex = 0;
		[ProtoMember(19)]
		public int mesMode = 0;
		[ProtoMember(20)]
		public bool mesDraw = true;
		[ProtoMember(21)]
		public Dictionary<int, GlobalMotionParticle.ParticleParam> Particle;
		[ProtoMember(22)]
		public bool ForceMesWndDel = false;
		[ProtoMember(23)]
		public byte[] VariableDataCurrent;
		[ProtoMember(24)]
		public bool enableToneTable = false;
		[ProtoMember(25)]
		public bool autoFaceMode = false;

		public SaveDataCS2()
		{
		}

		public void Dispose()
		{
		}

		public void SetSaveInfo()
		{
			var info = ConfigData.Instance.GameInformation;
			var cs2 = ModuleDalraDor2.DalraDor2.cs2Player.GetCs2Data();

			// For example, Brand "B", Title "T" and Package "P" give the ID "B-T-P".
			SaveDataID = info.Brand + "-" + info.Title + "-" + info.Package;
			SaveDataVersion = info.SaveVersion;

			stringTable = GlobalData.Instance.stringVariable.Export();
			routePathInfo = cs2.routePathInfo.ExportRoute();
			initializePositionList = cs2.routePathInfo.ExportInitList();
			MessageWindowName = cs2.wndInfo.currentSetName;
			enableAutoFace = cs2.autoFace;
			autoFaceMode = cs2.autoFaceMode;
			beforeSelPathIndex = cs2.beforeSelInfo.Index;
			beforeSelStep = cs2.beforeSelInfo.Step;
			// The copy keeps later changes to the live map out of the save.
			intMap = new Dictionary<int, int>(cs2.intMap.Collection);
			// Stored as three bytes in r, g, b order, which any reader must match.
			currentTone = new byte[3];
			currentTone[0] = cs2.currentTone.r;
			currentTone[1] = cs2.currentTone.g;
			currentTone[2] = cs2.currentTone.b;
			novelPageTopIndex = cs2.novelPageTopIndex;
			// The enum is stored as its int value.
			mesMode = (int)cs2.mesMode;
			mesDraw = cs2.mesDraw;
			// This is the live dictionary reference, not a copy.
			Particle = cs2.saveStepParticle;
			ForceMesWndDel = cs2.ForceMesWndDel;
			enableToneTable = cs2.enableToneTable;
		}

		string MakeCurrentMessage()
		{
			var mw = ModuleDalraDor2.DalraDor2.cs2Player.GetCs2Data().messageWindow;
			string name = mw.currentName;
			string message = mw.currentMessage;
			string text = string.IsNullOrEmpty(name) ? message : name + message;
			return text;
		}

		/// <summary>
		/// プレビューの作成
		/// </summary>
		public void MakePreview()
		{
			// Only position and presentation fields are dropped. ThumbnailData, MessageText and
			// VariableDataCurrent stay, which are the fields CreatePreview reads.
			GameSaveData = null;
			routePathInfo?.Clear();
			routePathInfo = null;
			initializePositionList?.Clear();
			initializePositionList = null;
			MessageWindowName = null;

			intMap?.Clear();
			// intMap is a private copy made in SetSaveInfo, so clearing it does not touch the live
			// map.
			intMap = null;
			currentTone = null;
		}

		public PreviewSaveDataCS2 CreatePreview()
		{
			// Arrays are shared, not cloned. SaveDataID and SaveDataVersion keep their defaults,
			// and LanguageText and Voices stay null.
			return new PreviewSaveDataCS2() { ThumbnailData = ThumbnailData, MessageText = MessageText,VariableDataCurrent = VariableDataCurrent };
		}
	}

	[ProtoContract]
	public class PreviewSaveDataCS2
	{
		/// <summary>セーブデータID</summary>
		[ProtoMember(1)]
		public string SaveDataID = "GameTitle";
		/// <summary>セーブデータバージョン</summary>
		[ProtoMember(2)]
		public int SaveDataVersion = 100;
		[ProtoMember(3)]
		public byte[] ThumbnailData;
		[ProtoMember(4)]
		public string MessageText;
		[ProtoMember(5)]
		public byte[] VariableDataCurrent;
		[ProtoMember(6)]
		public Dictionary<int, string> LanguageText;
		[ProtoMember(7)]
		public List<string> Voices;
		/// <summary>
		/// A runtime texture outside the protobuf contract, since it has no ProtoMember. This
		/// object owns it and Dispose destroys it.
		/// </summary>
		[System.NonSerialized]
		public UnityEngine.Texture2D expandThumbnail;
		public PreviewSaveDataCS2()
		{
		}

		public void Dispose()
		{
			if (expandThumbnail != null)
				UnityEngine.Object.Destroy(expandThumbnail);
		}

		public void SetSaveInfo()
		{
			var info = ConfigData.Instance.GameInformation;
			var cs2 = ModuleDalraDor2.DalraDor2.cs2Player;
			var cs2Data = cs2.GetCs2Data();

			SaveDataID = info.Brand + "-" + info.Title + "-" + info.Package;
			SaveDataVersion = info.SaveVersion;

			ThumbnailData = ModuleDalraDor2.DalraDor2.cs2Player.GetCs2Data().saveThumbnail;
			MessageText = MakeCurrentMessage();
			var varNow = GlobalData.Instance.globalVariableSet;
			// Serializes a snapshot of the global variable set as it is at save time.
			VariableDataCurrent = File.SaveBuffer.ObjectToByteArray(varNow);

			LanguageText = new Dictionary<int, string>();
			// Fills the fresh dictionary passed in, so earlier contents are never merged.
			cs2.GetCurrentTextForSave(LanguageText);

			var nc = ModuleDalraDor2.DalraDor2.cs2Player.novelCommand;
			Voices = new List<string>();
			// The voice names are copied one by one, so later changes to the player's list do not
			// alter this preview.
			for (int i = 0; i < nc.currentVoiceList.Count; i++)
			{
				Voices.Add(nc.currentVoiceList[i]);
			}
		}

		string MakeCurrentMessage()
		{
			var mw = ModuleDalraDor2.DalraDor2.cs2Player.GetCs2Data().messageWindow;
			string name = mw.currentName;
			string message = mw.currentMessage;
			// Name and message are joined with no separator, so "A" and "B" give "AB". A null or
			// empty name yields the message alone.
			string text = string.IsNullOrEmpty(name) ? message : name + message;
			return text;
		}
	}
}
