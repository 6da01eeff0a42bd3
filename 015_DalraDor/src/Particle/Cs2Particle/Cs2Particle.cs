/*
 * Hosts one named particle effect as a Unity component and drives it each frame. Create builds the
 * GameObject and a material from a shader resource. Initialize picks the effect subclass by name,
 * loads its texture, builds one mesh per particle, gives the meshes' particle objects to the
 * effect and fills the init and exec parameter blocks. After Play, the first Update calls the
 * effect's Init; later Updates call Exec with elapsed time counted in 60-per-second frames, push
 * particle state into the meshes and draw them, either at once or from OnRenderObject when the
 * effect asks for late drawing. Dispose destroys the object and releases the texture.
 */
using DalraDor.File;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	class Cs2Particle : MonoBehaviour
	{
		/// <summary>
		/// Set by Play; while it is false, Update and OnRenderObject do nothing.
		/// </summary>
		public bool isExecute { get; set; } = false;

		/// <summary>
		/// Copy of the Initialize arguments; szPlugin selects the effect in Load and dwNum becomes
		/// the particle count passed to the effect.
		/// </summary>
		private struct INITPARAM
		{
			public string szPlugin;
			public string szTexture;
			public int dwNum;
			public float fPriority;
		}

		/// <summary>
		/// Set by LoadTexture; when false, Dispose unloads the texture through
		/// Resources.UnloadAsset instead of destroying it.
		/// </summary>
		private bool destroyTexture = true;

		private Cs2ParticleBase particleBase;
		private INITPARAM initParam;

		private float fWidth;
		private float fHeight;

		private Material material;
		private Texture2D particleTexture;
		private Cs2ParticleBase.INITPARAM ptInitParam;
		private Cs2ParticleBase.EXECPARAM ptExecParam;
		private Cs2ParticleMesh[] particleMeshes;
		/// <summary>
		/// Set by the first Update after Play once the effect's Init has run, and never cleared, so
		/// Init runs once per instance.
		/// </summary>
		private bool isInitialize = false;
		private bool isActive = true;
		/// <summary>
		/// Handed to every mesh on each Update; starts at 255 and is changed only by SetAlpha.
		/// </summary>
		private byte particleAlpha = 255;
		/// <summary>
		/// Seconds accumulated since Init, advanced only on frames where the component is executing
		/// and active.
		/// </summary>
		private double passTime = 0;
		private int frameBefore;
		private int frameNow;
		/// <summary>
		/// Camera position shifted by the resolution offset, with z taken from the priority; each
		/// mesh receives it when it is created.
		/// </summary>
		private Vector3 parentPosition;
		/// <summary>
		/// Callers must follow this with Initialize and then Play. The material is created here so
		/// that Initialize can put the texture on it.
		/// </summary>
		public static Cs2Particle Create()
		{
			var cs2Particle = new GameObject().AddComponent<Cs2Particle>();
			
			var shader = Resources.Load("Materials/Shader/Cs2ParticleShader") as Shader;
			cs2Particle.material = new Material(shader);

			return cs2Particle;
		}

		public void Dispose()
		{
			// Unity defers Destroy to the end of the frame, so the texture release below still
			// runs during this call.
			Destroy(gameObject);

			if (particleTexture != null)
			{
				if (destroyTexture)
				{
					Destroy(particleTexture);
				}
				else
				{
					Resources.UnloadAsset(particleTexture);
				}
				
				particleTexture = null;
			}
		}
	
		void Start()
		{
		}

		void Update()
		{	
			if (!isExecute || !isActive) return;
			if (particleBase == null)
			{
				return;
			}

			// On the first active frame the effect is only initialized, and Exec starts on the
			// next frame, so the frame numbers start from 0 right after Init.
			if (!isInitialize)
			{
				frameBefore = 0;
				frameNow = 0;
				passTime = 0;
				particleBase.Init(ptInitParam);
				isInitialize = true;
			}
			else
			{
				passTime += Time.deltaTime;
				// Elapsed time becomes a 60 fps frame count, so 0.05 s gives frame 3. At high
				// frame rates two calls can see the same count, and Exec then gets equal before
				// and frame values.
				frameNow = (int)(passTime * 60.0);

				particleBase.Exec(ptExecParam, frameBefore, frameNow);

				frameBefore = frameNow;
			}

			if (particleMeshes != null)
			{
				foreach (var particleMesh in particleMeshes)
				{
					// メッシュにデータを書き込む
					if (particleBase.updateMesh)
					{
						particleMesh.UpdateMesh();
					}

					// 描画セット設定
					particleMesh.UpdateParticle(particleBase, particleAlpha);

					// Effects with lateDraw set are drawn from OnRenderObject instead, using the
					// meshes updated here.
					if (!particleBase.lateDraw)
					{
						particleMesh.Draw();
					}
				}

				// Cleared only after every mesh has rebuilt, so the effect must set the flag again
				// to get another rebuild.
				particleBase.updateMesh = false;
			}

		}

		private void OnRenderObject()
		{
			if (particleBase == null)
			{
				return;
			}
			// Uses the same guards as Update, so late drawing happens only after Init has run and
			// while the effect is playing and active.
			if (!particleBase.lateDraw || !isInitialize || !isExecute || !isActive) return;

			if (particleMeshes != null)
			{
				foreach (var particleMesh in particleMeshes)
				{
					particleMesh.Draw();
				}
			}
		}


		/// <summary>
		/// Maps a particle name to a new effect instance. Matching is exact and case-sensitive; an
		/// unknown name gives null, which makes Initialize return false.
		/// </summary>
		private Cs2ParticleBase Load(string particleName)
		{
			Cs2ParticleBase cs2ParticleBase = null;
			switch (particleName)
			{
				case "sakura":
					cs2ParticleBase = new Sakura();
					break;
				case "em_question":
					cs2ParticleBase = new em_question();
					break;
				case "em_common":
					cs2ParticleBase = new em_common();
					break;
				case "em_exclamation":
					cs2ParticleBase = new em_exclamation();
					break;
				case "em_double":
					cs2ParticleBase = new em_double();
					break;
				case "em_note":
					cs2ParticleBase = new em_note();
					break;
				case "em_sweat":
					cs2ParticleBase = new em_sweat();
					break;
				case "em_angry":
					cs2ParticleBase = new em_angry();
					break;
				case "em_oko":
					cs2ParticleBase = new em_oko();
					break;
				case "em_suprise":
					cs2ParticleBase = new em_suprise();
					break;
				case "em_sigh":
					cs2ParticleBase = new em_sigh();
					break;
				case "em_dis":
					cs2ParticleBase = new em_dis();
					break;
				case "kirakira":
					cs2ParticleBase = new kirakira();
					break;
				case "ohanaburst":
					cs2ParticleBase = new ohanaburst();
					break;
				case "asease":
					cs2ParticleBase = new asease();
					break;
				case "warukira":
					cs2ParticleBase = new warukira();
					break;
				case "em_notice":
					cs2ParticleBase = new em_notice();
					break;
				case "em_kyupin":
					cs2ParticleBase = new em_kyupin();
					break;
				case "em_down":
					cs2ParticleBase = new em_down();
					break;
				case "em_shy":
					cs2ParticleBase = new em_shy();
					break;
				case "em_silent":
					cs2ParticleBase = new em_silent();
					break;
				case "o_150102":
					cs2ParticleBase = new o_150102();
					break;
				case "s_040101":
					cs2ParticleBase = new s_040101();
					break;
				case "steam":
					cs2ParticleBase = new steam();
					break;
				case "concent":
					cs2ParticleBase = new concent();
					break;
				case "rubble":
					cs2ParticleBase = new rubble();
					break;
				case "dark_tri":
					cs2ParticleBase = new dark_tri();
					break;
				case "paper":
					cs2ParticleBase = new paper();
					break;
				case "rain":
					cs2ParticleBase = new rain();
					break;
				case "exprode":
					cs2ParticleBase = new exprode();
					break;
				case "s_arrow":
					cs2ParticleBase = new s_arrow();
					break;
				case "rising3":
					cs2ParticleBase = new rising3();
					break;
				case "rising4":
					cs2ParticleBase = new rising4();
					break;
				case "snow":
					cs2ParticleBase = new Snow();
					break;
				case "a_080101":
					cs2ParticleBase = new a_080101();
					break;
				case "a_080102":
					cs2ParticleBase = new a_080102();
					break;
				case "a_light":
					cs2ParticleBase = new a_light();
					break;
				case "a_photon":
					cs2ParticleBase = new a_photon();
					break;
				case "a_spark":
					cs2ParticleBase = new a_spark();
					break;
				case "a_wind":
					cs2ParticleBase = new a_wind();
					break;
				case "dark":
					cs2ParticleBase = new dark();
					break;
				case "dust":
					cs2ParticleBase = new dust();
					break;
				case "erase":
					cs2ParticleBase = new erase();
					break;
				case "fall_spark":
					cs2ParticleBase = new fall_spark();
					break;
				case "happy":
					cs2ParticleBase = new happy();
					break;
				case "ice":
					cs2ParticleBase = new ice();
					break;
				case "ice2":
					cs2ParticleBase = new ice2();
					break;
				case "o_150101":
					cs2ParticleBase = new o_150101();
					break;
				case "rolling":
					cs2ParticleBase = new rolling();
					break;
				case "s_020402":
					cs2ParticleBase = new s_020402();
					break;
				case "s_040102":
					cs2ParticleBase = new s_040102();
					break;
				case "s_040103":
					cs2ParticleBase = new s_040103();
					break;
				case "s_080102":
					cs2ParticleBase = new s_080102();
					break;
				case "s_080103":
					cs2ParticleBase = new s_080103();
					break;
				case "s_080107":
					cs2ParticleBase = new s_080107();
					break;
				case "swordspark2":
					cs2ParticleBase = new swordspark2();
					break;
				case "burst03":
					cs2ParticleBase = new burst03();
					break;
			}

			return cs2ParticleBase;
		}

		/// <summary>
		/// The out argument overwrites pkgType. A texture from a Zip package whose format is not
		/// RGBA32 makes Dispose use Resources.UnloadAsset.
		/// </summary>
		private Texture2D LoadTexture(string name)
		{
			var pkgType = File.Package.PackageType.RawFile;
			var image = FileManager.Instance.ReadTexture2D("PARTICLETEX", name, out pkgType);
			if (pkgType == global::DalraDor.File.Package.PackageType.Zip && image.format != TextureFormat.RGBA32)
			{
				destroyTexture = false;
			}
			return image;
		}

		/// <summary>
		/// Call once after Create and before Play. The param array is stored by reference in both
		/// parameter blocks; an unknown effect name returns false before any texture or mesh is
		/// made.
		/// </summary>
		public bool Initialize(string nameParticle, string nameTexture, int particleCount, float priority, int attachPl, float[] param)
		{
			initParam.szPlugin = nameParticle;
			initParam.szTexture = nameTexture;
			initParam.dwNum = particleCount;
			initParam.fPriority = priority;
			ptInitParam.param = param;
			ptExecParam.param = param;

			var pDispPos2D = SingletonMonoBehaviour<global::DalraDor.DalraDor>.Instance.MainCamera.transform.position;
			pDispPos2D.x += SystemData.Instance.ResolutionOffset.x;
			pDispPos2D.y += SystemData.Instance.ResolutionOffset.y;
			pDispPos2D.z = PlanePriorityToZ(priority);

			parentPosition = pDispPos2D;

			particleBase = Load(initParam.szPlugin);
			if (particleBase == null)
			{
				return false;
			}

			gameObject.name = "Cs2Particle : " + nameParticle;

			// A 16x16 fallback size is used when no texture is loaded, and the material then gets
			// a null texture.
			fWidth = 16;
			fHeight = 16;

			particleTexture = LoadTexture(nameTexture);
			if (particleTexture != null)
			{
				fWidth = particleTexture.width;
				fHeight = particleTexture.height;
			}
			
			material.mainTexture = particleTexture;

			// One mesh per particle; a count of zero leaves the array empty, so nothing is drawn.
			particleMeshes = new Cs2ParticleMesh[particleCount];
			// 描画データを用意
			for (int i = 0; i < particleCount; i++)
			{
				particleMeshes[i] = new Cs2ParticleMesh(material, particleBase, parentPosition);
			}

			// 描画データの設定
			SetParticleBaseParam(attachPl);

			ptInitParam.count = initParam.dwNum;
			ptInitParam.width = (float)(fWidth);
			ptInitParam.height = (float)(fHeight);

			// The effect gets the resolution divided by ScreenMag, so 1920x1080 at a mag of 2
			// gives 960x540; the exec block then copies every value from the init block.
			var mag = ConfigData.Instance.SystemSetting.ScreenMag;
			ptInitParam.screen_width = SystemData.Instance.ScreenResolution.x / mag;
			ptInitParam.screen_height = SystemData.Instance.ScreenResolution.y / mag;

			ptExecParam.count = ptInitParam.count;
			ptExecParam.width = ptInitParam.width;
			ptExecParam.height = ptInitParam.height;
			ptExecParam.screen_width = ptInitParam.screen_width;
			ptExecParam.screen_height = ptInitParam.screen_height;

			return true;
		}

		/// <summary>
		/// ptInitParam is read only by the first Update after Play, so new values reach Init only
		/// if set before then; Exec sees them from the next frame. Always returns true.
		/// </summary>
		public bool ChangeParam(float[] param)
		{
			ptInitParam.param = param;
			ptExecParam.param = param;
			return true;
		}

		public void Play()
		{
			isExecute = true;
		}

		/// <summary>
		/// Pauses both updating and drawing; passTime stops advancing while inactive, so the effect
		/// resumes from where it stopped.
		/// </summary>
		public void Active(bool active)
		{
			this.isActive = active;
		}

		/// <summary>
		/// Gives the effect the meshes' own PARTICLE objects, so whatever Exec writes through
		/// lpParticle is what the meshes read. When the effect already has an lpParticle array, the
		/// whole step is skipped, including setting nAttachPL.
		/// </summary>
		private void SetParticleBaseParam(int attachPl)
		{
			if (particleBase.lpParticle == null)
			{
				particleBase.lpParticle = new Cs2ParticleBase.PARTICLE[particleMeshes.Length];

				for (int i = 0; i < particleMeshes.Length; i++)
				{
					particleBase.lpParticle[i] = particleMeshes[i].particle;
				}

				particleBase.nAttachPL = attachPl;
			}
		}

		/// <summary>
		/// A higher priority gives a smaller z; priority 1000 gives (65000 - 1000) / 100 = 640.
		/// </summary>
		private float PlanePriorityToZ(float pri) => (65000 - pri) / 100;

		/// <summary>
		/// Writes straight into particleBase, so Initialize must have succeeded first.
		/// </summary>
		public void UpdateAttachPlaneStatus(Vector3 anchor, Vector3 position, bool disp)
		{
			particleBase.vAttachPLBase = anchor;
			particleBase.vAttachPLPos = position;
			particleBase.bAttachPLDisp = disp;
		}

		public void SetAlpha(byte alpha) => particleAlpha = alpha;
	}
}
