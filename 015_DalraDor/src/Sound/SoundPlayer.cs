/*
 * Plays one sound file through a Unity AudioSource. Open asks the SoundFileManager to open the
 * file under a fresh ID, then either creates its own GameObject with an AudioSource or uses one
 * attached earlier through AttachGameObject, and applies the stored loop, volume and mixer
 * settings. Volume, Loop and the mixer may be set before or after Open; Dispose releases the file
 * and destroys only a GameObject this player created itself.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace DalraDor.Sound
{
	/// <summary>
	/// サウンド再生クラス
	/// </summary>
	internal class SoundPlayer
	{
		private SoundFileManager SoundFileManager = null;
		private string SoundName;

		private int SoundID;

		private SoundFile SoundFile;

		private bool ReferenceGameObject;
		private GameObject AudioGameObject;
		private AudioSource AudioSource = null;
		private AudioMixerGroup MixerGroup = null;
		private bool _Loop = false;
		private float _Volume = 1.0f;
		private float StopDelay;

		/// <summary>
		/// Shared by all players; Open advances it only after the manager accepts the ID, so a
		/// failed open reuses the same ID next time.
		/// </summary>
		static int NextSoundID = 1;

		/// <summary>
		/// 読み込みフラグ
		/// </summary>
		public bool LoadedAllData
		{
			get
			{
				if( SoundFile == null ) {
					return true;
				}
				return SoundFile.LoadedAllData;
			}
		}

		/// <summary>
		/// 曲の長さ
		/// </summary>
		public float TotalTime
		{
			get
			{
				if( SoundFile == null ) {
					return 0.0f;
				}
				return SoundFile.TotalTime;
			}
		}

		/// <summary>
		/// 再生した分
		/// </summary>
		public float PlayedTime
		{
			get
			{
				if( AudioSource == null ) {
					return 0.0f;
				}
				return AudioSource.time;
			}
			set
			{
				if( AudioSource != null ) {
					AudioSource.time = value;
				}
			}
		}

		public SoundPlayer( SoundFileManager manager )
		{
			SoundFileManager = manager;
		}

		~SoundPlayer()
		{
			Dispose();
		}

		public void Dispose()
		{
			if( SoundFile != null ) {
				SoundFile.Dispose();
				SoundFile = null;
			}
			// Destroy errors are swallowed and the references are cleared either way; an attached
			// GameObject is left alive because it was supplied from outside.
			try {
				if( AudioGameObject != null ) {
					if( !ReferenceGameObject ) {
						UnityEngine.Object.Destroy( AudioGameObject );
					}
					AudioGameObject = null;
				}
			} catch {
			}
			ReferenceGameObject = false;
			AudioSource = null;
		}

		/// <summary>
		/// ゲームオブジェクトアタッチ
		/// </summary>
		public void AttachGameObject( GameObject gameObject )
		{
			// Must be called before Open for Open to use this object instead of creating one; its
			// AudioSource is fetched here and again in Open if missing.
			ReferenceGameObject = true;
			AudioGameObject = gameObject;
			AudioSource = AudioGameObject.GetComponent<AudioSource>();
		}

		/// <summary>
		/// 音読み込み
		/// </summary>
		public bool Open( string soundLabel, string soundFile, float introTime, float loopingTime, int introSample, int loopingSample )
		{
			SoundID = NextSoundID;

			if( !SoundFileManager.Open( soundLabel, soundFile, SoundID, introTime, loopingTime, introSample, loopingSample, _Loop ) )
			{
				return false;
			}

			NextSoundID++;

			if( !ReferenceGameObject )
			{
				AudioGameObject = new GameObject();
				AudioSource = AudioGameObject.AddComponent<AudioSource>();
			}
			else
			{
				// In attached mode Open fails when the GameObject or its AudioSource is missing.
				if( AudioGameObject == null ) return false;
				if( AudioSource == null )
				{
					AudioSource = AudioGameObject.GetComponent<AudioSource>();
				}

				if( AudioSource == null ) return false;
			}

			// The file is looked up by name and ID; its IsLoop carries the requested loop setting,
			// while the AudioSource itself is always set to loop and to fully 2D sound.
			SoundFile = SoundFileManager.GetSound( soundFile, SoundID );
			SoundFile.IsLoop = _Loop;

			AudioSource.clip = SoundFile.AudioClip;
			AudioSource.volume = _Volume;
			if( MixerGroup != null )
			{
				AudioSource.outputAudioMixerGroup = MixerGroup;
			}

			AudioSource.loop = true;
			AudioSource.spatialBlend = 0;

			return true;
		}

		/// <summary>
		/// オブジェクト名設定
		/// </summary>
		public void SetGameObjectName( string newGameObjectName )
		{
			if( AudioGameObject != null )
			{
				AudioGameObject.name = newGameObjectName;
			}
		}

		/// <summary>
		/// 親変更
		/// </summary>
		public void SetParent( Transform parent )
		{
			if( AudioGameObject != null )
			{
				AudioGameObject.transform.SetParent( parent );
			}
		}

		/// <summary>
		/// ミキサー変更
		/// </summary>
		public void SetMixerGroup( AudioMixerGroup mixer )
		{
			if( AudioSource != null )
			{
				AudioSource.outputAudioMixerGroup = mixer;
			}
			// Stored so that Open applies it to a source created later.
			MixerGroup = mixer;
		}

		/// <summary>
		/// ループ設定
		/// </summary>
		public bool Loop
		{
			get
			{
				if( SoundFile != null )
				{
					return SoundFile.IsLoop;
				}
				return _Loop;
			}
			set
			{
				if( SoundFile != null )
				{
					SoundFile.IsLoop = value;
				}
				// Kept in _Loop as well so Open passes it to the manager and to the new SoundFile.
				_Loop = value;
			}
		}

		public void Play()
		{
			if( AudioSource != null )
			{
				AudioSource.Play();
				Debug.Log( string.Format( "Sound Play {0}", DateTime.Now.Ticks / 10000 ) );
			}
			// Restarts the one-second delay that Playing counts down once the file has loaded all
			// its data.
			StopDelay = 1.0f;
		}

		public void Pause()
		{
			if( AudioSource != null )
			{
				AudioSource.Pause();
			}
		}

		public void Stop()
		{
			if( AudioSource != null )
			{
				AudioSource.Stop();
			}
		}

		public bool Playing
		{
			get
			{
				if( AudioSource != null )
				{
					if( AudioSource.isPlaying )
					{
						// While playing and fully loaded, each read subtracts the frame's
						// deltaTime from StopDelay; at zero the source is stopped and false
						// returned, so reading this more than once per frame shortens the delay.
						if( SoundFile != null && SoundFile.LoadedAllData && StopDelay > 0.0f )
						{
							StopDelay -= Time.deltaTime;
							if( StopDelay <= 0.0f )
							{
								AudioSource.Stop();
								return false;
							}
						}
						return true;
					}
				}
				return false;
			}
		}

		public string SoundLabel
		{
			get
			{
				if( SoundFile != null )
				{
					return SoundFile.SoundLabel;
				}
				return null;
			}
		}

		public float Volume
		{
			get
			{
				return _Volume;
			}
			set
			{
				_Volume = value;
				if( AudioSource != null )
				{
					AudioSource.volume = _Volume;
				}
			}
		}
	}
}
