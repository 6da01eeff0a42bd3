/*
 * Holds the running state of a scene and novel player, and builds the planes, graphics, effect and
 * emote planes, cameras and sound slots that the script commands work on. The constructor binds a
 * Cs2Player and then runs Initialize. Initialize creates the command objects, modes and windows,
 * reads the VRAM layout, and creates the scene objects in a fixed order through singleton managers
 * and controllers. It then loads the lookup tables. The reset and clone methods rebuild single
 * planes from the VramData array captured at startup and relink any graphics that sat inside them.
 * Lip-sync tables are stored per PCM bank and, in "MPL" mode, attached to emote planes.
 * OnAfterLoad relinks faces and planes and replays page text, and Dispose saves global data and
 * removes what was created.
 */
using System;
using System.Collections.Generic;
using DalraDor;
using DalraDor.Config;
using DalraDor.Controller;
using DalraDor.File;
using DalraDor.Module.Setting;
using DalraDor.Script;
using DalraDor.Sound;
using DalraDor.Status;
using DalraDor.Value;
using UnityEngine;
using ConfigData = DalraDor.Config.ConfigData;
using InitializeNode = DalraDor.SceneRoutePathInformation.InitializeNode;
using RawPosition = DalraDor.SceneRoutePathInformation.RawPosition;

namespace DalraDor.Module.DalraDor2{
	/// <summary>
	/// One instance serves one Cs2Player at a time. SetPlayer can rebind it later and pushes the
	/// new player into whichever command objects already exist.
	/// </summary>
	public class Cs2Data {
		public	static	string	scriptConfig	= "config";
		public	static	string	scriptSaveLoad	= "saveload";

		public	Cs2Player		cs2Player		{ get; private set; }
		public	Cs2FlowManager	flowManager;
		public	NovelCommand	novelCommand;
		public	VramInfo		vramInfo		{ get; private set; }

		public LayerGroup layerGroup { get; private set; }
		public NovelMainCommand mainCommand { get; private set; }
		public NovelGraphicCommand graphicCommand { get; private set; }
		public NovelSoundCommand soundCommand { get; private set; }

		public int PlaneCount { get; private set; }
		public int GraphicCount { get; private set; }

		public SoundTag soundTag { get; private set; }

		public VariableSet localVariableSet { get; private set; }
		public GlobalMotionManager globalMotionManager { get; private set; }
		public RegidentScriptManager regidentScriptManager { get; private set; }

		bool debugFlag;
		public	bool			DebugFlag {
			set { debugFlag = value; }
			get { return debugFlag; }
		}

		public bool firstPcmPlay = true;

		public int parentBgButtonPriority = 1000;

		public	GlobalMode		GlobalMode;
		public	GlobalMode		NextGlobalMode;
		public	LocalMode		LocalMode;
		public	LocalMode		NextLocalMode;
		public	KeySkipStatus	KeySkip;

		int _nextPcmIndex;
		/// <summary>
		/// Reading this property has a side effect: it returns the current slot and advances the
		/// counter, which wraps after 9. Reads therefore yield 0,1,…,9,0,1…, and even a watch or
		/// debugger read uses up a slot.
		/// </summary>
		public int nextPcmIndex {
			get {
				int ret = _nextPcmIndex;
				_nextPcmIndex++;
				if(_nextPcmIndex >= 10) {
					_nextPcmIndex = 0;
				}
				return ret;
			}
		}

		//コマンドからアクセスできる環境変数ここから
		public	string			playMovieFileName;
		public	int				playMovieCancelFlag;

		public	string			playFesFileName;
		public	int				FexSelResult;

		public	List<SelectParam>	selectParam;

		public	string			waitPcmTagName;
		public	float			waitPcmTagTime;


		public	int				nDrawDefTime;
		public	int				nDrawDefPlane;
		public	int				nWipeDefTime;
		public	int				nWipeDefPlane;

		public RelativeStatus cs2Camera2D { get; private set; }

		//コマンドからアクセスできる環境変数ここまで

		public const int DesyncFesMaxCount = 4;
		/// <summary>
		/// Sized to DesyncFesMaxCount (4). Every entry is created and initialized against this data
		/// object in Initialize, and Dispose initializes each entry again rather than releasing it.
		/// </summary>
		public DesyncFes[] desyncFes;

		public Cs2MessageWindow	messageWindow;
		public Cs2MenuWindow	menuWindow;
		public float			timeFadeWindow;

		public ImageRegistTable	imageRegistTable;

		public bool enableToneTable;
		public BGToneTable bgToneTable;

		public bool playModeKaisou;

		public	CsColorPlane	planeTopMask;

		public	bool			modeReadSkip;
		public	bool			modeAutoNext;

		public	bool			setFace { get; set; }

		public	bool			ForceMesWndDel { get; set; }

		public	ForceAutoState	forceAutoState;

		public	float			remainAutoTime;
		public	int				calculatedAutoMessageLength;

		public	bool			autoFace;
		public	bool			autoFaceMode;

		public	bool			updateImage;

		public	string			currentMessageName;

		public	enum MesMode {
			Scene,
			Novel
		};
		public	MesMode		mesMode { get; set; }

		/// <summary>
		/// -1 means no novel page top has been recorded; in that case ShowDisplayedText only clears
		/// the text and replays nothing.
		/// </summary>
		public int novelPageTopIndex { get; set; } = -1;
		public bool mesDraw = true;

		public	NameTable		nameTable;

		public	int				loadDataNo;
		public	byte[]			saveThumbnail;

		public	Setting.WndInfo	wndInfo;

		public	IntMap			intMap { get; set; } = new IntMap();

		/// <summary>
		/// Components use a 0–100 scale where 100 means unchanged. GetCurrentTone divides by 100,
		/// so (100,100,100) becomes white.
		/// </summary>
		public	Color32			currentTone = new Color32(100, 100, 100, 255);
		public	Particle.Cs2Particle.EmotionInfo	emotionInfo = new Particle.Cs2Particle.EmotionInfo();

		public	SceneRoutePathInformation routePathInfo;
		public	Cs2LogInfo		logInfo;
		public	InitializeNode	logReturnInitializeNode;
		public	string			logReturnRouteFile;
		public	int				logReturnStep;
		public	int				logReturnCurrentIndex;
		public	int				logReturnTargetIndex;

		public	RawPosition		beforeSelInfo;

		public	bool			canQLoad;

		public	bool			pageNext;

		/// <summary>
		/// One entry per PCM sound slot. AttachLipSync uses only the first non-null table, checked
		/// in the order lpb, dbt, plv, csv.
		/// </summary>
		[Serializable()]
		class LipSyncInfo {
			public byte[] lpbTable { get; set; }
			public byte[] dbtTable { get; set; }
			public byte[] plvTable { get; set; }
			public string csvTable { get; set; }

			public string soundName { get; set; }

			public string fixAttachBank;
			public float playedTime;
			/// <summary>
			/// Converts seconds to frames at 60 per second, truncating: 1.25 s gives 75, and 0.999
			/// s gives 59.
			/// </summary>
			public int playedFrame {
				get {
					return (int)(playedTime * 60f);
				}
			}
			public bool enable;
		}
		/// <summary>
		/// Created in InitializeSound with one entry per Pcm slot. SetLipSyncInfo and
		/// FixAttachLipSync ignore bank numbers outside this range.
		/// </summary>
		LipSyncInfo[] lipSyncInfoTable;

		/// <summary>
		/// Filled by BackupParticle from the global motion manager's current particles, keyed by
		/// int.
		/// </summary>
		public Dictionary<int, GlobalMotionParticle.ParticleParam> saveStepParticle = new Dictionary<int, GlobalMotionParticle.ParticleParam>();

		/// <summary>
		/// Ended and set to null by ClearFexTask, which OnBeforeLoad calls, and by Dispose.
		/// </summary>
		public ScriptTask childFexScriptTask = null;

		public bool reserveAutoFace = false;
		public string reserveAutoFaceName;

		public int restartLinkAnimationCounter = 0;

		/// <summary>
		/// SetPlayer runs first so Initialize can read cs2Player. At that point the command fields
		/// are still null, so SetPlayer only stores the player.
		/// </summary>
		public Cs2Data(Cs2Player player) {
			SetPlayer(player);
			Initialize();
		}

		/// <summary>
		/// The null checks let this run both during construction, when nothing exists yet, and
		/// later, when it must hand the new player to every existing command object and move the
		/// flow manager to the player's task.
		/// </summary>
		public void SetPlayer(Cs2Player player) {
			cs2Player = player;

			if(novelCommand != null) {
				novelCommand.ChangePlayer(cs2Player);
			}
			if(mainCommand != null) {
				mainCommand.SetPlayer(cs2Player);
			}
			if(graphicCommand != null) {
				graphicCommand.SetPlayer(cs2Player);
			}
			if(soundCommand != null) {
				soundCommand.SetPlayer(cs2Player);
			}
			if(flowManager != null) {
				flowManager.ChangeTask(cs2Player.GetTask());
			}
		}

		/// <summary>
		/// Order matters here. messageWindow must exist before InitializeGraphic, which registers
		/// face graphics with it. ReadVramInfo must come before the plane, graphic and emote setup,
		/// which read its layout lists. InitializeCamera must come before the planes and emotes,
		/// which link to cs2Camera2D.
		/// </summary>
		void Initialize() {
			novelCommand = new NovelCommand(cs2Player);
			flowManager = new Cs2FlowManager(cs2Player.GetTask());

			layerGroup = new LayerGroup();
			soundTag = new SoundTag();

			wndInfo = new Setting.WndInfo("meswnd.xml");

			InitializeLocalVariable();

			nDrawDefTime = 30;
			nDrawDefPlane = 0;
			nWipeDefTime = 30;
			nWipeDefPlane = 0;

			KeySkip = KeySkipStatus.On;

			GlobalMode = new GlobalMode(null, true);
			NextGlobalMode = new GlobalMode(null, false);
			LocalMode = new LocalMode(null, true);
			NextLocalMode = new LocalMode(null, false);

			messageWindow = new Cs2MessageWindow(cs2Player, this);
			menuWindow = new Cs2MenuWindow(cs2Player, this);

			ReadVramInfo();

			InitializeCamera();
			InitializePlane();
			InitializeGraphic();
			InitializeEfkPlane();
			InitializeEmote();
			InitializeSound();
			InitializeInput();

			mainCommand = new NovelMainCommand();
			graphicCommand = new NovelGraphicCommand();
			soundCommand = new NovelSoundCommand();
			globalMotionManager = new GlobalMotionManager(this);
			regidentScriptManager = new RegidentScriptManager(this);
			// The resident script manager is booted at once, so it runs from construction onward.
			regidentScriptManager.Boot();

			desyncFes = new DesyncFes[DesyncFesMaxCount];
			for (int i = 0; i < DesyncFesMaxCount; i++) {
				desyncFes[i] = new DesyncFes();
				desyncFes[i].Initialize(this);
			}

			emotionInfo.Load("emodef.xml");

			imageRegistTable = new ImageRegistTable();
			imageRegistTable.LoadTable("cglist.lst");
			bgToneTable = new BGToneTable();
			bgToneTable.LoadTable("bgtone.tbl");
			enableToneTable = true;


			nameTable = new NameTable();
    		nameTable.LoadTable("nametable.csv");

			planeTopMask = ModuleDalraDor2.DalraDor2.planeTopMask;

			routePathInfo = new SceneRoutePathInformation();
			beforeSelInfo.Index = -1;
			beforeSelInfo.Step = -1;

			// Scene buttons are enabled here and disabled again in Dispose.
			global::DalraDor.Cs2InputManager.Instance.EnableSceneButton(true);
			global::DalraDor.Cs2InputManager.Instance.ResetVirtualCursorPosition();
			// Works out at startup whether any quick save slot already holds data.
			CheckCanQLoad();

			LoadBGMRegistTable();

			forceAutoState.Enable = false;

			ModuleDalraDor2.DalraDor2.saveInformation.CheckFavoriteVoiceSpace();
		}

		/// <summary>
		/// Global data is saved first, before anything is torn down. After that, graphics, planes,
		/// effect planes, emote planes and the two extra cameras are removed. The flow manager
		/// disposed here is the one reached through the player.
		/// </summary>
		public void Dispose() {
			ModuleDalraDor2.DalraDor2.SaveGlobalData();
			global::DalraDor.Cs2InputManager.Instance.EnableSceneButton(false);

			DestroyGraphic();
			DestroyPlane();
			DestroyEfkPlane();
			DestroyEmotePlane();
			DestroyCamera();

			if (globalMotionManager != null) {
				globalMotionManager.Dispose();
			}
			if (regidentScriptManager != null) {
				regidentScriptManager.Dispose();
			}

			// The desync entries are initialized again, not released, so the array stays usable.
			foreach (DesyncFes fes in desyncFes) {
				fes.Initialize(this);
			}
			if (messageWindow != null) {
				messageWindow.Dispose();
				messageWindow = null;
			}
			if (menuWindow != null) {
				menuWindow.Dispose();
				menuWindow = null;
			}
			cs2Player.flowManager.Dispose();
			if(childFexScriptTask != null) {
				childFexScriptTask.EndTask();
				childFexScriptTask = null;
			}
		}

		void InitializeLocalVariable() {
			//長年の謎だったが、ここで初期化しているのはローカル変数ではなくグローバル変数。
			//信じ難いが原作基盤にはローカル変数の初期化フローが無い。
			//ローカル変数を単に初期化しようとすると、前のシーンから残っているグローバル変数を初期化してしまうことが原作基盤では起こる。
			Variable<int> intVar = GlobalData.Instance.globalVariableSet.IntVariable;
			// Only the first 512 integer slots are zeroed. BackupValiable then copies the whole
			// set, so the backup starts equal to this cleared state.
			for (int i = 0; i < 512; i++)
				intVar[i] = 0;

			VariableData.Instance.Data.SetVariable(GlobalData.Instance.globalVariableSet);
			VariableData.Instance.Data.SetVariableFormatChars(global::Value.VariableFormatChar.GetDefaultList());

			BackupValiable();
		}

		/// <summary>
		/// Takes the layout the module holds, so plane, graphic and emote positions all come from
		/// that shared layout.
		/// </summary>
		void ReadVramInfo() {
			vramInfo = ModuleDalraDor2.DalraDor2.vramInfo;
		}

		/// <summary>
		/// Key 0 of the relative status manager becomes cs2Camera2D, which planes and emote planes
		/// later link to. Camera keys 1 and 2 are created hidden with default status, and
		/// DestroyCamera removes the same two.
		/// </summary>
		void InitializeCamera() {
			RelativeStatusController statusController = RelativeStatusController.Instance;
			RelativeStatusManager manager = RelativeStatusManager.Instance;
			string cameraKey = manager.GetKeyString(0);
			statusController.CommandCreate(cameraKey);
			cs2Camera2D = manager[cameraKey];

			CameraController cameraController = CameraController.Instance;
			CameraManager cameraManager = CameraManager.Instance;
			for (int i = 1; i < 3; i++) {
				cameraKey = cameraManager.GetKeyString(i);
				cameraController.CommandCreate(cameraKey);
				cameraController.CommandDisp(cameraKey, false);
				cameraManager[cameraKey].SetStatusDefault();
			}
		}

		/// <summary>
		/// Runs its body only once per instance, because vramDatas is kept after the first build.
		/// Plane i gets priority i*1000+5000: plane 0 gives 5000, so z = -((65000-5000)/100) =
		/// -600, and plane 1 gives -590. A higher index therefore sits at a larger z.
		/// </summary>
		void InitializePlane() {
			if (vramDatas != null) { return; }
			vramDatas = new VramData[vramInfo.listPlane.Count];

			for (int i = 0; i < vramDatas.Length; i++) {
				Setting.VramInfo.Plane info = vramInfo.listPlane[i];
				vramDatas[i] = new VramData((int)info.vram.x, (int)info.vram.y, (int)info.size.x, (int)info.size.y, (int)info.posAnchor.x, (int)info.posAnchor.y, (int)info.posView.x, (int)info.posView.y);
				vramDatas[i].Base.z = (int)PlanePriorityToZ(i * 1000 + 5000);
			}


			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			PlaneManager manager = PlaneManager.Instance;
			PlaneController controller = PlaneController.Instance;

			// The first vramDatas.Length keys get real VRAM-backed planes. Each one records its
			// manager key back into vramDatas so the reset and lookup methods can find it.
			int index = 0;
			foreach (VramData info in vramDatas) {
				string key = manager.GetKeyString(index);
				vramDatas[index].key = key;
				controller.CommandCreate(key, info.VramPosition, info.VramSize, ConfigData.Instance.SystemSetting.ScreenMag);
				controller.CommandBase(key, info.Base);
				controller.CommandPosition(key, info.Position);
				bool disp = (index < 6);//VRAM0~5だけやで
				controller.CommandDisp(key, disp);
				CsPlane plane = manager[key] as CsPlane;
				plane.SetParentLayer(layer);
				plane.SetVram(DalraDor.Instance.SystemData.CurrentVram, info.VramPosition, info.VramSize);
				plane.SetStatusDefault();
				plane.LinkRelativeStatus(cs2Camera2D);
				layerGroup.Add(plane);
				index++;
			}

			// Keys after the VRAM-backed ones, up to 32, become empty planes. If the layout
			// already has 32 or more planes, this loop adds none and PlaneCount is still 32.
			PlaneCount = 32;
			for (; index < PlaneCount; index++) {
				string key = manager.GetKeyString(index);
				controller.CommandCreateEmpty(key);
				CsPlaneBase p = manager[key];
				p.SetParentLayer(layer);
				p.SetStatusDefault();
				layerGroup.Add(p);
			}
		}

		/// <summary>
		/// The keys are copied first because each per-key reset removes and re-creates manager
		/// entries, which would alter a collection still being enumerated.
		/// </summary>
		public void ResetPlane() {
			PlaneManager manager = PlaneManager.Instance;
			string[] keys = new string[manager.Keys.Count];
			manager.Keys.CopyTo(keys, 0);
			ResetPlane(keys);
		}

		public void ResetPlane(string[] keys) {
			foreach (string key in keys) {
				ResetPlane(key);
			}
		}

		/// <summary>
		/// Linear search by key. A key not in the VRAM layout gets a default VramData with zero
		/// size, which IsValid reports as invalid.
		/// </summary>
		public VramData GetPlaneVramData(string key) {
			foreach (VramData info in vramDatas) {
				if(info.key == key) {
					return info;
				}
			}
			return new VramData();
		}

		/// <summary>
		/// A CsPlane is kept when its VRAM rectangle still matches the startup layout; otherwise it
		/// is disposed and created again. Either way its base, position, visibility, scale 1,
		/// rotation 0, normal blend and color mode, white color, reset motion and camera link are
		/// applied again. Keys that are not in the layout come back as empty planes.
		/// </summary>
		public void ResetPlane(string key) {
			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			PlaneManager manager = PlaneManager.Instance;
			PlaneController controller = PlaneController.Instance;


			bool dispose = true;

			VramData info = GetPlaneVramData(key);
			if(info.IsValid()) {
				CsPlane p1 = manager[key] as CsPlane;
				if(p1 != null) {
					p1.Raster(false);
					if (p1.VramRect.position == info.VramPosition)
						if (p1.VramRect.size == info.VramSize)
							dispose = false;
				}
			}

			// The inner layers are copied before the old plane is disposed, so graphics that sat
			// in it can be linked to the new plane afterward.
			CsLayerBase[] innerLayers = null;
			if (dispose) {
				CsPlaneBase p = manager[key];
				if (p != null && p.InnerLayers.Count > 0) {
					innerLayers = new CsLayerBase[p.InnerLayers.Count];
					p.InnerLayers.CopyTo(innerLayers);
				}

				if (p != null) {
					p.Dispose();
					manager.Remove(key);
					layerGroup.Remove(p);
				}
			}
			controller.CommandStop(key);

			bool foundPlane = false;
			int index = 0;
			foreach (VramData dt in vramDatas) {
				if (dt.key == key) {
					if (dispose) {
						controller.CommandCreate(key, dt.VramPosition, dt.VramSize, ConfigData.Instance.SystemSetting.ScreenMag);
					}
					controller.CommandBase(key, dt.Base);
					controller.CommandPosition(key, dt.Position);
					// index counts the position in vramDatas, so visibility follows the same rule
					// as in InitializePlane.
					bool disp = (index < 6);//VRAM0~5だけやで
					controller.CommandDisp(key, disp);
					CsPlane p = manager[key] as CsPlane;
					if (dispose) {
						p.SetParentLayer(layer);
						p.SetVram(DalraDor.Instance.SystemData.CurrentVram, dt.VramPosition, dt.VramSize);
					}
					controller.CommandScale(key, Vector3.one);
					controller.CommandRotate(key, Vector3.zero);
					controller.CommandBlendMode(key, CsPlaneBase.BlendMode.Normal);
					controller.CommandMode(key, CsGraphic.ColorMode.Normal);
					p.SetStatusColor(Color.white);
					p.ResetMotion();
					p.LinkRelativeStatus(cs2Camera2D);
					// When the plane was kept, it is still registered, so default status and
					// layer-group membership are left as they were.
					if (dispose) {
						p.SetStatusDefault();
						layerGroup.Add(p);

						if (innerLayers != null) {
							foreach (CsLayerBase cge in innerLayers) {
								CsGraphic cg = cge as CsGraphic;
								if (cg != null) {
									cg.SetLinkPlane(p);
								}
							}
						}
					}
					p.Invalidate();
					foundPlane = true;

					break;
				}
				index++;
			}
			// This is reached only for keys outside the layout. Those were invalid and so already
			// disposed above, and an empty plane takes their place.
			if (!foundPlane) {
				controller.CommandCreateEmpty(key);
				CsPlaneBase p = manager[key];
				p.SetParentLayer(layer);
				p.SetStatusDefault();
				layerGroup.Add(p);
			}
		}

		/// <summary>
		/// Rebuilds plane key with src's VRAM rectangle and full status. It keeps the destination's
		/// own anchor z, its default visual status and the graphics inside it. If src is not
		/// registered, nothing changes.
		/// </summary>
		public void ClonePlane(string key, string src) {
			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			PlaneManager manager = PlaneManager.Instance;
			PlaneController controller = PlaneController.Instance;

			if(!manager.ContainsKey(src)) { return; }

			CsPlane src_plane = manager[src] as CsPlane;
			CsPlane dst_plane = manager[key] as CsPlane;
			// Taken from an existing destination CsPlane. It stays 0 when there is none, and also
			// when the existing z was exactly 0.
			float z = 0;
			if(dst_plane != null) {
				z = dst_plane.Status.Anchor.z;
			}
	
			CsLayerBase[] innerLayers = null;
			CommonVisualStatus defaultVisual = null;
			CsPlaneBase p = manager[key];
			if (p != null) {
				defaultVisual = new CommonVisualStatus();
				defaultVisual.Copy(p.VisualStatusSet.defaultVisualStatus);

				if (p.InnerLayers.Count > 0) {
					innerLayers = new CsLayerBase[p.InnerLayers.Count];
					p.InnerLayers.CopyTo(innerLayers);
				}

				p.Dispose();
				manager.Remove(key);
				layerGroup.Remove(p);
			}
			controller.CommandStop(key);

			controller.CommandCreate(key, src_plane.VramRect.position.FlipY(), src_plane.VramRect.size, ConfigData.Instance.SystemSetting.ScreenMag);

			// By this point the old destination plane has already been removed. If creation
			// registered nothing, the method leaves the key without a plane.
			if (!manager.ContainsKey(key)) { return; }

			dst_plane = manager[key] as CsPlane;

			if(z == 0f) {
				// Derives z from the number after the first space, as in InitializePlane. For
				// example, 3 gives priority 8000 and z = -570. A key with no space keeps z at 0,
				// and a non-numeric second part makes int.Parse throw.
				string[] keys = key.Split(' ');
				if (keys.Length >= 2) {
					int index = int.Parse(keys[1]);
					z = PlanePriorityToZ(index * 1000 + 5000);
				}
			}

			dst_plane.SetParentLayer(layer);
			dst_plane.SetVram(DalraDor.Instance.SystemData.CurrentVram, src_plane.VramRect.position.FlipY(), src_plane.VramRect.size);
			dst_plane.Status.Copy(src_plane.Status);
			// The full status of src is copied, then the anchor z is put back so the clone keeps
			// the destination's depth.
			dst_plane.Status.Anchor = new Vector3(dst_plane.Status.Anchor.x, dst_plane.Status.Anchor.y, z);
			dst_plane.Status.SetUpdate();
			dst_plane.LinkRelativeStatus(cs2Camera2D);
			layerGroup.Add(dst_plane);


			if (innerLayers != null) {
				foreach (CsLayerBase cge in innerLayers) {
					CsGraphic cg = cge as CsGraphic;
					if (cg != null) {
						cg.SetLinkPlane(dst_plane);
					}
				}
			}
			if(defaultVisual != null) {
				dst_plane.VisualStatusSet.defaultVisualStatus.Copy(defaultVisual);
			}
			dst_plane.Invalidate();

		}

		/// <summary>
		/// Removes every registered plane, including the empty ones. The keys are copied first
		/// because each removal changes the manager's collection.
		/// </summary>
		void DestroyPlane() {
			PlaneManager manager = PlaneManager.Instance;
			PlaneController controller = PlaneController.Instance;
			string[] keys = new string[manager.Keys.Count];
			manager.Keys.CopyTo(keys, 0);

			foreach (string key in keys) {
				controller.CommandRemove(key);
			}
		}

		void DestroyCamera() {
			CameraController cameraController = CameraController.Instance;
			CameraManager cameraManager = CameraManager.Instance;
			for (int i = 1; i < 3; i++) {
				string cameraKey = cameraManager.GetKeyString(i);
				cameraController.CommandRemove(cameraKey);
			}
		}

		/// <summary>
		/// Walks GraphicType in declaration order and stops at the first type that is not a
		/// graphic, so only the leading graphic types are created. Each slot links to plane 0 by
		/// default, or to the layout's attachPlane when the layout has an entry for that index.
		/// Face types are also registered with the message window.
		/// </summary>
		void InitializeGraphic() {
			GraphicManager manager = GraphicManager.Instance;
			GraphicController controller = GraphicController.Instance;

			string temp = "";
			temp = PlaneManager.Instance.GetKeyString(0);

			foreach (GraphicType type in Enum.GetValues(typeof(GraphicType))) {
				if (!type.IsGraphic()) { break; }

				var imageArray = default(List<Setting.VramInfo.Image>);
				switch (type) {
				case GraphicType.Bg:
					imageArray = vramInfo.listImageBG;
					break;
				case GraphicType.Cg:
					imageArray = vramInfo.listImageCG;
					break;
				case GraphicType.Eg:
					imageArray = vramInfo.listImageEG;
					break;
				case GraphicType.Fg:
					imageArray = vramInfo.listImageFG;
					break;
				}

				for (int i = 0; i < type.MaxCount(); i++) {
					string key = manager.GetKeyString(type, i);
					controller.CommandCreate(key, ConfigData.Instance.SystemSetting.ScreenMag);
					CsGraphic graphic = manager[key];
					graphic.SetDefaultLinkPlane(temp);
					// Slots past the end of the layout list keep their default position and stay
					// linked to plane 0.
					if(imageArray != null && imageArray.Count > i) {
						graphic.Status.Position = imageArray[i].posView;
						graphic.Status.Anchor = imageArray[i].posAnchor;
						// Only the shift is scaled by ScreenMag; the position and anchor come from
						// the layout unchanged.
						graphic.Status.Shift = imageArray[i].shift * ConfigData.Instance.SystemSetting.ScreenMag;

						graphic.SetDefaultLinkPlane(PlaneManager.Instance.GetKeyString(imageArray[i].attachPlane));
					}
					if (type.IsFace()) {
						graphic.referenceId = i;
						messageWindow.SetReferenceGraphic(graphic);
					}
					float pri = GetPriority(type, i);
					Vector3 anc = graphic.Status.Anchor;
					anc.z = pri;
					graphic.Status.Anchor = anc;
					// GetPriority returns 500 minus the raw priority, so the rendering order
					// equals the raw priority. For example, Bg slot 2 has raw priority 20, so z is
					// 480 and the order is 20.
					graphic.SetRenderingOrder(500-(int)pri);
					graphic.SetStatusDefault();
					layerGroup.Add(graphic);
				}
			}
			// The count comes from Bg alone, not from the sum of all types.
			GraphicCount = GraphicType.Bg.MaxCount();
		}
		
		/// <summary>
		/// Expects "&lt;type&gt; &lt;index&gt;" with type bg, cg, eg or fg; other prefixes or
		/// one-word keys return without change. The default visual status is restored, then the
		/// layout position is applied, using posView3D when the graphic targets 3D.
		/// </summary>
		public void ResetDefaultGraphicStatus(string key){
			GraphicManager manager = GraphicManager.Instance;
			var keys = key.Split(' ');
			if(keys.Length < 2){ return; }
			List<Setting.VramInfo.Image> imageArray;
			switch(keys[0]){
				case "bg": imageArray = vramInfo.listImageBG; break;
				case "cg": imageArray = vramInfo.listImageCG; break;
				case "eg": imageArray = vramInfo.listImageEG; break;
				case "fg": imageArray = vramInfo.listImageFG; break;
				default: return;
			}
			var index = int.Parse(keys[1]);
			var graphic = manager[key];
			graphic.Status.Copy(graphic.VisualStatusSet.defaultVisualStatus);
			if(imageArray != null && imageArray.Count > index) {
				if(graphic.IsTarget3D){
					graphic.Status.Position = imageArray[index].posView3D;
				} else {
					graphic.Status.Position = imageArray[index].posView;
				}
			}
			graphic.SetStatusDefault();
		}

		/// <summary>
		/// Same as ResetDefaultGraphicStatus but for "pl" keys. Here both position and anchor are
		/// restored, from the 3D fields when the plane is positioned in 3D.
		/// </summary>
		public void ResetDefaultPlaneStatus(string key){
			PlaneManager manager = PlaneManager.Instance;
			var keys = key.Split(' ');
			if(keys.Length < 2){ return; }
			List<Setting.VramInfo.Plane> planeArray;
			switch(keys[0]){
				case "pl": planeArray = vramInfo.listPlane; break;
				default: return;
			}
			var index = int.Parse(keys[1]);
			var graphic = manager[key];
			graphic.Status.Copy(graphic.Status.GetDefaultStatus());
			if(planeArray != null && planeArray.Count > index) {
				if(graphic.VisualStatusSet.IsPosition3D){
					graphic.Status.Position = planeArray[index].posView3D;
					graphic.Status.Anchor = planeArray[index].posAnchor3D;
				} else {
					graphic.Status.Position = planeArray[index].posView;
					graphic.Status.Anchor = planeArray[index].posAnchor;
				}
			}
			graphic.SetStatusDefault();
		}

		/// <summary>
		/// Maps a priority to a negative z: 65000 gives 0, 25000 gives -400 and 5000 gives -600. A
		/// higher priority gives a z closer to zero.
		/// </summary>
		public float PlanePriorityToZ(float pri){
			return -((65000f - pri)/100f);
		}

		/// <summary>
		/// Four empty effect planes. Plane i uses priority (i+19)*1000+5500: i=0 gives 24500, so z
		/// = -405, while VRAM plane 19 sits at -410. Effect plane i therefore lies 500 priority
		/// above VRAM-indexed plane 19+i.
		/// </summary>
		void InitializeEfkPlane() {
			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			EplPlaneManager manager = EplPlaneManager.Instance;
			EplPlaneController controller = EplPlaneController.Instance;

			for (int i = 0; i < 4; i++) {
				string key = manager.GetKeyString(i);
				controller.CommandCreateEmpty(key);
				CsEplPlane plane = manager[key];
				plane.SetParentLayer(layer);
				Vector3 anc = Vector3.zero;
				anc.z = PlanePriorityToZ((i + 19) * 1000 + 5500);
				plane.Status.Anchor = anc;
				plane.SetStatusDefault();
				layerGroup.Add(plane);
			}
		}

		public void ResetEfkPlane() {
			EplPlaneManager manager = EplPlaneManager.Instance;
			string[] keys = new string[manager.Keys.Count];
			manager.Keys.CopyTo(keys, 0);
			ResetEfkPlane(keys);
		}

		public void ResetEfkPlane(string[] keys) {
			foreach (string key in keys) {
				ResetEfkPlane(key);
			}
		}

		/// <summary>
		/// Only stops and clears the plane's content; the plane object, its anchor and its layer
		/// membership stay.
		/// </summary>
		public void ResetEfkPlane(string key) {
			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			EplPlaneManager manager = EplPlaneManager.Instance;
			EplPlaneController controller = EplPlaneController.Instance;

			CsEplPlane p = manager[key];

			controller.CommandStop(key);
			controller.CommandClear(key);
		}

		/// <summary>
		/// Copies the keys before removing, for the same enumeration reason as DestroyPlane.
		/// </summary>
		void DestroyEfkPlane() {
			EplPlaneManager manager = EplPlaneManager.Instance;
			EplPlaneController controller = EplPlaneController.Instance;
			string[] keys = new string[manager.Keys.Count];
			manager.Keys.CopyTo(keys, 0);

			foreach (string key in keys) {
				controller.CommandRemove(key);
			}
		}

		/// <summary>
		/// bg_max is the MaxCount of the type passed in, so each of Cg, Eg and Fg is offset by its
		/// own slot count. Within a type, slot k of Cg, Fg and Eg use 3k, 3k+1 and 3k+2. If
		/// MaxCount were 5, Cg 1 would give (3+5)*10=80, so 420 is returned. Unlisted types get -1,
		/// which becomes 501.
		/// </summary>
		float GetPriority(GraphicType type, int index) {
			float priority;
			int bg_max = type.MaxCount();
			switch (type) {
			case GraphicType.Bg: priority = index * 10; break;
			case GraphicType.Cg: priority = (index * 3 + bg_max) * 10; break;
			case GraphicType.Eg: priority = (index * 3 + 2 + bg_max) * 10; break;
			case GraphicType.Fg: priority = (index * 3 + 1 + bg_max) * 10; break;
			case GraphicType.Fw: priority = (index + 40) * 10; break;
			default: priority = -1; break;
			}

			return 500f - priority;
		}

		void DestroyGraphic() {

			GraphicManager manager = GraphicManager.Instance;
			GraphicController controller = GraphicController.Instance;

			controller.CommandRemoveAll();
		}

		/// <summary>
		/// Ordinary emote planes use priority index*1000+4500, 500 below the VRAM plane with the
		/// same index; index 0 gives z = -605. They are linked to the 2D camera. Face emote planes
		/// take their priority from the layout's posView.z, have that z removed from their
		/// position, and are not camera-linked.
		/// </summary>
		void InitializeEmote() {
			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			EmotePlaneManager manager = EmotePlaneManager.Instance;
			EmotePlaneController controller = EmotePlaneController.Instance;

			int index = 0;
			foreach (Setting.VramInfo.Emote info in vramInfo.listEmote) {
				string key = manager.GetKeyString(index, false);
				controller.CommandCreate(key, ConfigData.Instance.SystemSetting.ScreenMag);
				controller.CommandPosition(key, info.posView);
				controller.CommandDisp(key, true);
				CsEmotePlane t = manager[key];
				t.SetParentLayer(layer);
				Vector3 anc = Vector3.zero;
				anc.z = PlanePriorityToZ(index * 1000 + 5000 - 500);
				t.Status.Anchor = anc;
				t.SetStatusDefault();
				t.LinkRelativeStatus(cs2Camera2D);
				layerGroup.Add(t);
				index++;
			}

			index = 0;
			foreach (Setting.VramInfo.Emote info in vramInfo.listEmoteFace) {
				string key = manager.GetKeyString(index, true);
				float z = info.posView.z;
				Vector3 temp = info.posView;
				temp.z = 0;
				controller.CommandCreate(key, ConfigData.Instance.SystemSetting.ScreenMag);
				controller.CommandPosition(key, temp);
				controller.CommandDisp(key, true);
				CsEmotePlane p = manager[key];
				p.SetParentLayer(layer);
				Vector3 anc = Vector3.zero;
				anc.z = PlanePriorityToZ(z);
				p.Status.Anchor = anc;
				p.SetStatusDefault();
				layerGroup.Add(p);
				index++;
			}
		}

		public void ResetEmotePlane() {
			EmotePlaneManager manager = EmotePlaneManager.Instance;
			string[] keys = new string[manager.Keys.Count];
			manager.Keys.CopyTo(keys, 0);
			ResetEmotePlane(keys);
		}

		/// <summary>
		/// Removes every emote plane, ordinary and face alike, in one call.
		/// </summary>
		public void DestroyEmotePlane() {
			EmotePlaneController controller = EmotePlaneController.Instance;
			controller.CommandRemoveAll();
		}

		public void ResetEmotePlane(string[] keys) {
			foreach (string key in keys) {
				ResetEmotePlane(key);
			}
		}

		/// <summary>
		/// Stops and clears the content only; the emote plane itself stays registered.
		/// </summary>
		public void ResetEmotePlane(string key) {
			CsLayer layer = LayerSetManager.Instance.DefaultVisual2DLayerSet.RootLayer;

			EmotePlaneManager manager = EmotePlaneManager.Instance;
			EmotePlaneController controller = EmotePlaneController.Instance;

			CsEmotePlane p = manager[key];

			controller.CommandStop(key);
			controller.CommandClear(key);
		}

		/// <summary>
		/// Creates MaxCount slots for every SoundType. The lip-sync table is sized to the Pcm count
		/// once, and the null check keeps an existing table when this runs again.
		/// </summary>
		void InitializeSound() {
			SoundManager manager = SoundManager.Instance;
			SoundController controller = SoundController.Instance;

			foreach (SoundType type in Enum.GetValues(typeof(SoundType))) {
				if(lipSyncInfoTable == null && type == SoundType.Pcm) {
					lipSyncInfoTable = new LipSyncInfo[type.MaxCount()];
					for (int n = 0; n < type.MaxCount(); n++) {
						lipSyncInfoTable[n] = new LipSyncInfo();
					}
				}
				for (int i = 0; i < type.MaxCount(); i++) {
					string key = manager.GetKeyString(type, i);
					controller.CommandCreate(key);
				}
			}
		}

		void InitializeInput() {
			global::DalraDor.Cs2InputManager input = global::DalraDor.Cs2InputManager.Instance;
		}

		public void ClearFexTask() {
			if(childFexScriptTask != null) {
				childFexScriptTask.EndTask();
				childFexScriptTask = null;
			}
		}

		public void OnBeforeLoad() {
			ClearFexTask();
		}

		/// <summary>
		/// Clears the face references and lip sync, and turns read skip and auto advance off. It
		/// then re-registers face graphics whose referenceId is not -1, and reattaches the current
		/// VRAM to planes left without one, relinking their inner graphics by key. The visible text
		/// is rebuilt last.
		/// </summary>
		public void OnAfterLoad() {
			GraphicManager manager = GraphicManager.Instance;
			GraphicController controller = GraphicController.Instance;

			messageWindow.ClearReferenceGraphic();
			StopLipSync();
			cs2Player.GetCs2Data().modeReadSkip = false;
			cs2Player.GetCs2Data().modeAutoNext = false;
			planeTopMask = ModuleDalraDor2.DalraDor2.planeTopMask;

			foreach (GraphicType type in Enum.GetValues(typeof(GraphicType))) {
				if (!type.IsFace()) { continue; }
				for (int i = 0; i < type.MaxCount(); i++) {
					string key = manager.GetKeyString(type, i);
					CsGraphic graphic = manager[key];
					if (graphic.referenceId != -1) {
						messageWindow.SetReferenceGraphic(graphic);
						messageWindow.SetFace(i, graphic, true);
					}
				}
			}

			PlaneManager planeManager = PlaneManager.Instance;
			for (int i = 0; i < PlaneCount; i++) {
				string key = planeManager.GetKeyString(i);
				CsPlane plane = planeManager[key] as CsPlane;
				if (plane != null && plane.linkVram == null) {
					plane.SetVram(DalraDor.Instance.SystemData.CurrentVram);
					plane.SetVramPosition(plane.VramRect.position, plane.VramRect.size);
					foreach (CsLayerBase cge in plane.InnerLayers) {
						CsGraphic cg = cge as CsGraphic;
						if (cg != null) {
							cg.SetLinkPlane(key);
						}
					}
				}
			}
			ShowDisplayedText();
		}

		/// <summary>
		/// In Novel mode with a page top, this replays steps from novelPageTopIndex up to, but not
		/// including, the current step. It moves the label cursor to "&lt;first label
		/// part&gt;.&lt;step&gt;", for example "main.12", and restores the cursor at the end. In
		/// Scene mode it only clears the message text.
		/// </summary>
		public void ShowDisplayedText() {
			novelCommand.ClearMessageText();
			if (mesMode == MesMode.Novel && novelPageTopIndex != -1) {
				LabelBlocks labelBlocks = cs2Player.GetLabelBlocks();
				LabelBlocks.CurrentStock stock = labelBlocks.ExportCurrent();
				int currentStep = cs2Player.GetCurrentStepNo();
				List<string> label = labelBlocks.GetLabel(currentStep);
				labelBlocks.SetLabel(string.Format("{0}.{1}", label[0], novelPageTopIndex));
				MessageTextCsScene messageText = new MessageTextCsScene();
				Flow flow = cs2Player.GetScriptModel().FlowModel;
				for (int step = novelPageTopIndex; step < currentStep; step++) {
					// A pending page break clears the shown text before the step. Otherwise only
					// the window's saved message is cleared, so steps on one page stack up.
					if (pageNext) {
						novelCommand.ClearMessageText();
						messageWindow.Clear();
						pageNext = false;
					} else {
						messageWindow.ClearSaveMessage();
					}
					// Reads every line of the step's label; only lines that, after comment
					// removal, are message text are displayed, as a name or as body text.
					while (!labelBlocks.IsEnd) {
						string line = labelBlocks.GetLine();
						flow.CutComment(ref line);
						if (!string.IsNullOrWhiteSpace(line) && flow.IsMessageText(line, messageText)) {
							if (messageText.IsSetName) {
								novelCommand.DisplayMessageName(messageText.NameText, true);
							} else {
								novelCommand.DisplayMessageText(messageText.GetLine());
							}
						}
						labelBlocks.StepLine(1);
					}
					// Skip and Input finish each replayed step as if it had been read, before the
					// cursor moves to the next label.
					messageWindow.Skip();
					messageWindow.Input();
					cs2Player.CurrentText = "";
					labelBlocks.StepLabel(1);
				}
				labelBlocks.ImportCurrent(stock);
			}
			cs2Player.CurrentText = "";
		}

		/// <summary>
		/// Replays the earlier steps first, then draws the current step's lines into novelCommand's
		/// own MessageText. It ends with Skip but without the Input call used for earlier steps.
		/// </summary>
		public void RedrawText() {
			ShowDisplayedText();
			LabelBlocks labelBlocks = cs2Player.GetLabelBlocks();
			LabelBlocks.CurrentStock stock = labelBlocks.ExportCurrent();
			int currentStep = cs2Player.GetCurrentStepNo();
			List<string> label = labelBlocks.GetLabel(currentStep);
			labelBlocks.SetLabel(string.Format("{0}.{1}", label[0], currentStep));
			MessageTextCsScene messageText = novelCommand.MessageText;
			Flow flow = cs2Player.GetScriptModel().FlowModel;
			while (!labelBlocks.IsEnd) {
				string line = labelBlocks.GetLine();
				flow.CutComment(ref line);
				if (!string.IsNullOrWhiteSpace(line) && flow.IsMessageText(line, messageText)) {
					if (messageText.IsSetName) {
						novelCommand.DisplayMessageName(messageText.NameText, false);
					} else {
						novelCommand.DisplayMessageText(messageText.GetLine());
					}
				}
				labelBlocks.StepLine(1);
			}
			messageWindow.Skip();
			labelBlocks.ImportCurrent(stock);
		}

		/// <summary>
		/// Checks QuickSaveCount slots starting at QuickSaveNo and stops at the first that exists.
		/// For example, start 100 with count 3 checks 100, 101 and 102. A count of 0 leaves
		/// canQLoad false.
		/// </summary>
		public void CheckCanQLoad() {
			canQLoad = false;
			SaveConfig saveConfig = ConfigData.Instance.SaveInfo;
			for (int i = 0; i < saveConfig.QuickSaveCount; i++) {
				if (FeScript.SaveData.IsExistSaveData(i + saveConfig.QuickSaveNo)) {
					canQLoad = true;
					return;
				}
			}
		}

		/// <summary>
		/// Out-of-range banks are ignored. The sound name is stored in lower case for the prefix
		/// test in IsLipSyncTargetImage, and the bank is marked enabled.
		/// </summary>
		public void SetLipSyncInfo(int bank, string soundName, byte[] lpb, byte[] dbt, byte[] plv, string csv, float time) {
			if(bank < 0 || bank >= lipSyncInfoTable.Length) { return; }
			lipSyncInfoTable[bank].soundName = soundName.ToLower();
			lipSyncInfoTable[bank].lpbTable = lpb;
			lipSyncInfoTable[bank].dbtTable = dbt;
			lipSyncInfoTable[bank].plvTable = plv;
			lipSyncInfoTable[bank].csvTable = csv;
			lipSyncInfoTable[bank].playedTime = time;
			lipSyncInfoTable[bank].enable = true;
		}

		/// <summary>
		/// The config maps the image name to a sound prefix. The result is true when any enabled
		/// bank's sound name starts with that prefix, and false when there is no prefix.
		/// </summary>
		public bool IsLipSyncTargetImage(string imageName) {
			string soundPrefix = ConfigData.Instance.SoundAnimation.SearchSoundPrefix(imageName);
			if(string.IsNullOrEmpty(soundPrefix)) { return false; }
			foreach (LipSyncInfo info in lipSyncInfoTable) {
				if (!info.enable) { continue; }
				if(info.soundName.StartsWith(soundPrefix)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Acts only in "MPL" mode. For each enabled bank, it first searches ordinary emote planes
		/// whose name starts with the image prefix, ignoring case, and then face emote planes if
		/// none matched. A fixed attach key limits the search to that one plane. The first
		/// displayed, targeted plane receives the table, time offset and sound ID.
		/// </summary>
		public void AttachLipSync(string soundKey) {
			CsSound sc = SoundManager.Instance[soundKey];
			var imageNameEx = ConfigData.Instance.SoundAnimation.SearchImagePrefix(sc.soundFile);
			if(imageNameEx == null) { return; }

			if (ConfigData.Instance.SoundAnimation.mode == "MPL") {
				var manager = EmotePlaneManager.Instance;

				foreach (LipSyncInfo info in lipSyncInfoTable) {
					if (!info.enable) { continue; }

					bool foundPlane = false;
					int endIndex = GraphicType.Mpl.MaxCount();
					for (int i = 0; i < endIndex; i++) {
						string key = manager.GetKeyString(i, false);
						if(info.fixAttachBank != null) {
							if(info.fixAttachBank != key) { continue; }
						}
						var anim = manager[key];
						if(!anim.emoteName.StartsWith(imageNameEx, StringComparison.OrdinalIgnoreCase)) { continue; }
						//なにもアタッチしていない状態にリセットする		例：re_tige_***.dat・se_re_***.dat
						anim.AttachSoundID(-1);
						anim.PlayLPB(null);
						anim.PlayDBT(null);
						anim.PlayPLV(null);
						anim.PlayCSV(null);

						if(!string.IsNullOrEmpty(anim.emoteName) && anim.Status.IsDisplay
							&& IsLipSyncTargetImage(anim.emoteName)){
							if (info.lpbTable != null) {
								anim.PlayLPB(info.lpbTable);
							} else if (info.dbtTable != null) {
								anim.PlayDBT(info.dbtTable);
							} else if (info.plvTable != null) {
								anim.PlayPLV(info.plvTable);
							} else if(info.csvTable != null) {
								anim.PlayCSV(info.csvTable);
							}
							// Starts the animation at the sound's elapsed time: 0.5 s played gives
							// frame 30.
							anim.SetAnmPassTime(info.playedFrame);
							anim.attachSoundKey = soundKey;
							anim.AttachSoundID(sc.soundID);
							foundPlane = true;
							break;
						}
					}
					// Face planes skip the name-prefix, display and sound-ID reset checks; they
					// only need a non-empty name that passes IsLipSyncTargetImage.
					if(!foundPlane)
					{
						endIndex = GraphicType.Fmpl.MaxCount();
						for (int f = 0; f < endIndex; f++)
						{
							string key = manager.GetKeyString(f, true);

							if(info.fixAttachBank != null)
							{
								if(info.fixAttachBank != key)
								{
									continue;
								}
							}

							var anim = manager[key];

							if(anim == null)
							{
								continue;
							}

							anim.PlayLPB(null);
							anim.PlayDBT(null);
							anim.PlayPLV(null);
							anim.PlayCSV(null);

							if(!string.IsNullOrEmpty(anim.emoteName) && IsLipSyncTargetImage(anim.emoteName))
							{
								if ( info.lpbTable != null )
								{
									anim.PlayLPB(info.lpbTable);
								}
								else if (info.dbtTable != null)
								{
									anim.PlayDBT(info.dbtTable);
								}
								else if (info.plvTable != null)
								{
									anim.PlayPLV(info.plvTable);
								}
								else if(info.csvTable != null)
								{
									anim.PlayCSV(info.csvTable);
								}
								anim.SetAnmPassTime(info.playedFrame);
								anim.attachSoundKey = soundKey;
								anim.AttachSoundID(sc.soundID);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Re-syncs attached emote planes to their sounds. A negative played time stops the plane's
		/// voice; otherwise the animation seeks to that time. playedTime is overwritten per plane,
		/// so the last plane checked leaves its time in the bank.
		/// </summary>
		public void ResetAttachAnmPassTime() {
			if (ConfigData.Instance.SoundAnimation.mode == "MPL") {
				var manager = EmotePlaneManager.Instance;
				foreach (LipSyncInfo info in lipSyncInfoTable) {
					if (!info.enable) { continue; }
					foreach (string key in manager.Keys) {
						if(info.fixAttachBank != null) {
							if(info.fixAttachBank != key) { continue; }
						}
						var anim = manager[key];
						if(!string.IsNullOrEmpty(anim.attachSoundKey)) {
							info.playedTime = SoundController.Instance.GetPlayedTime(anim.attachSoundKey);
							if(info.playedTime < 0) {
								anim.StopVoice();
							} else {
								anim.SetAnmPassTime(info.playedFrame);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// In "MPL" mode, clears every emote plane's tables and stops its voice. Then every bank is
		/// disabled and its fixed attach key dropped, whatever the mode.
		/// </summary>
		public void StopLipSync() {
			if (ConfigData.Instance.SoundAnimation != null &&  ConfigData.Instance.SoundAnimation.mode == "MPL"){
				var manager = EmotePlaneManager.Instance;
				foreach (string key in manager.Keys) {
					var anim = manager[key];
					anim. PlayLPB (null);
					anim. PlayDBT (null);
					anim. PlayPLV (null);
					anim. PlayCSV (null);
					anim.StopVoice();
				}
			}
			foreach (LipSyncInfo info in lipSyncInfoTable) {
				info. enable = false;
				info. lpbTable = null ;
				info. dbtTable = null ;  
				info. plvTable = null ;
				info. fixAttachBank = null;
			}
		}

		/// <summary>
		/// Ties a bank to one emote plane key for AttachLipSync and ResetAttachAnmPassTime. A null
		/// key lifts the limit, and StopLipSync clears it.
		/// </summary>
		public void FixAttachLipSync(int bank, string attachkey) {
			if(bank<0 || bank >= lipSyncInfoTable.Length) { return; }
			lipSyncInfoTable[bank].fixAttachBank = attachkey;
		}

		[Serializable()]
		public struct SelectParam {
			public int no;
			public string next;
			public string str;
			public string strorg;
			public int line;
		}

		/// <summary>
		/// Built once in InitializePlane with one entry per layout plane, and used afterward as the
		/// startup layout for resets.
		/// </summary>
		VramData[] vramDatas;

		/// <summary>
		/// Base.z is filled in after construction from the plane's priority. A default instance has
		/// zero size and a null key.
		/// </summary>
		public struct VramData {
			public string key;
			public Vector2Int VramPosition;
			public Vector2Int VramSize;
			public Vector3Int Base;
			public Vector3Int Position;
			public VramData(int x, int y, int w, int h, int bx, int by, int px, int py) {
				key = "";
				this.VramPosition = new Vector2Int(x, y);
				this.VramSize = new Vector2Int(w, h);
				this.Base = new Vector3Int(bx, by, 0);
				this.Position = new Vector3Int(px, py, 0);
			}
			/// <summary>
			/// Both dimensions must be non-zero. A default instance, which GetPlaneVramData returns
			/// on a miss, is invalid.
			/// </summary>
			public bool IsValid() {
				return this.VramSize.x != 0 && this.VramSize.y != 0;
			}
		};

		/// <summary>
		/// Only Enable is set here, to false in Initialize.
		/// </summary>
		public struct ForceAutoState{
			public bool Enable;
			public int SpeedBase;
			public int SpeedOneChar;
			public bool EnableKey;
			public int TextScrollSpeed;
		}
		public void ErrorVideoCounter() {
		}

		public BgmRegistList bgmRegistList { get; private set; }
		/// <summary>
		/// Reads table/bgmlist.json from the package. If the file is missing or parsing yields
		/// null, an empty list is used, so bgmRegistList is non-null after Initialize.
		/// </summary>
		void LoadBGMRegistTable() {
			string json = null;
			using(var file = PackageManager.Instance.SearchFile("table/bgmlist.json", true)) {
				if(file != null) {
					json = file.ReadString();
				}
			}
			if(json != null) {
				bgmRegistList = JsonUtility.FromJson<BgmRegistList>(json);
			}
			if(bgmRegistList == null) {
				bgmRegistList = new BgmRegistList();
			}
		}

		/// <summary>
		/// Sets the BGM's flag variable to 1 in the variable set InitializeLocalVariable installed;
		/// unknown names are ignored.
		/// </summary>
		public void RegistBGM(string bgmname) {
			var bgm = bgmRegistList.Search(bgmname);
			if(bgm != null) {
				VariableData.Instance.Data.IntVariable[bgm.flag] = 1;
			}
		}

		/// <summary>
		/// Copies every integer of the global set into the backup set. InitializeLocalVariable
		/// calls this right after clearing, so both start equal.
		/// </summary>
		public void BackupValiable() {
			Variable<int> src = GlobalData.Instance.globalVariableSet.IntVariable;
			Variable<int> dst = GlobalData.Instance.globalVariableSetBackup.IntVariable;
			for (int i = 0; i < src.Count; i++) {
				dst[i] = src[i];
			}
		}

		public void BackupParticle() {
			globalMotionManager.ExportParticleList(saveStepParticle);
		}

		/// <summary>
		/// Each 0–100 component is divided by 100, so (50,100,150) gives (0.5,1,1.5); values above
		/// 100 go past 1. Alpha is always 1.
		/// </summary>
		public Color GetCurrentTone() {
			return new Color(currentTone.r/100.0f, currentTone.g/100.0f, currentTone.b/100.0f, 1);
		}

		/// <summary>
		/// Resets the tone to neutral, then applies the tone-table entry of each Bg atlas graphic
		/// that has a file name. When several match, the last one in key order wins.
		/// </summary>
		public void ResetCurrentTone() {
			currentTone.r = 100;
			currentTone.g = 100;
			currentTone.b = 100;
			var manager = GraphicManager.Instance;
			foreach (string key in manager.GetTypeKeys(GraphicType.Bg)) {
				var bg = manager[key] as CsGraphicAtrasTexture;
				if(bg != null) {
					var filename = bg.GetFilename();
					if(!string.IsNullOrEmpty(filename)) {
						Color32 col = new Color32();
						if (bgToneTable.GetFromFile(filename, out col)) {
							currentTone = col;
						}
					}
				}
			}
		}

		/// <summary>
		/// True for strings starting "0x" or "$" that are at least two characters long. "0X" is not
		/// accepted, "$" alone fails the length check, and the digits after the prefix are not
		/// checked, so "0xZZ" returns true.
		/// </summary>
		public bool IsHex(string str) {
			if(str.Length < 2) {
				return false;
			}
			if (str[0] == '0'){
				if(str[1] == 'x') { return true; }
			}else if(str[0] =='$') {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each log is cleared only if it exists, so this works before either has been set.
		/// </summary>
		public void ClearLog() {
			if (routePathInfo != null) routePathInfo.Clear();
			if (logInfo != null) logInfo.Clear();
		}
	}
}
