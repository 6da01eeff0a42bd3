/*
 * Holds two voice helpers. VoiceSetting turns a serialized list of voice entries into a dictionary
 * by id, and the first entry wins on duplicates. VoiceCh plays voices on two alternating slots:
 * Play fades the slot used last, moves to the other slot, closes whatever is still there and opens
 * the new file. This lets an outgoing voice fade while the new one plays. Update must run every
 * frame to advance the fades and count down the minimum-wait timers.
 */
namespace DalraDor.AddOn.MiniGameLP02
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// ゲーム固有設定
	/// </summary>
	public class VoiceSetting : ISerializationCallbackReceiver
	{
		[System.Serializable]
		public class VoiceTable
		{
			[SerializeField]
			public int ID;
			public string Filename;
			public float Wait;
			public int Priority;
			public int Type;
			public float Fade;
		}

		[SerializeField]
		private List<VoiceTable> voiceTable;

		[NonSerialized]
		public Dictionary<int, VoiceTable> voiceMap;

		/// <summary>
		/// シリアライズ時の処理
		/// </summary>
		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// デシリアライズ時の処理
		/// </summary>
		public void OnAfterDeserialize()
		{
			voiceMap = new Dictionary<int, VoiceTable>();
			foreach( VoiceTable table in voiceTable ){
				if( voiceMap.ContainsKey( table.ID ) == false ){
					voiceMap.Add( table.ID, table );
				}
			}
		}
	}

	/// <summary>
	/// ボイスのチャンネル管理
	/// </summary>
	public class VoiceCh
	{
		/// <summary>
		/// Slot that holds the most recent voice; Play checks this slot's priority and wait time
		/// before switching.
		/// </summary>
		private int nextIndex = 0;
		private int Type;
		/// <summary>
		/// Per-slot state: channel id (-1 when closed), fade seconds left, fade length, priority
		/// and remaining minimum wait.
		/// </summary>
		private int[] chId = new int[2];
		private float[] Remain = new float[2];
		private float[] Time = new float[2];
		private int[] Priority  = new int[2];
		private float[] MinTime = new float[2];

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="type">チャンネルタイプ</param>
		public VoiceCh( int type )
		{
			Type = type;
			chId[0] = -1;
			chId[1] = -1;
			Remain[0] = 0.0f;
			Remain[1] = 0.0f;
		}

		/// <summary>
		/// 破棄
		/// </summary>
		public void Dispose()
		{
			for( int i=0 ; i<2 ; i++ ){
				if( chId[i] != -1 ){
					AudioManager.Instance.Stop( chId[i] );
					AudioManager.Instance.Close( chId[i] );
					chId[i] = -1;
				}
			}
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		public void Update( float deltaTime )
		{
			for( int i=0 ; i<2 ; i++ ){
				if( MinTime[i] > 0 ){
					MinTime[i] -= deltaTime;
				}
				if( Remain[i] > 0.0f ){
					Remain[i] -= deltaTime;
					// When a fade ends, the slot is closed, which also clears its priority.
					if( Remain[i] <= 0.0f ){
						Close( i );
						Remain[i] = 0;
					} else {
						// Volume is the fraction of the fade still left, clamped to 0..1 by Lerp;
						// with a 0.5 s fade, 0.25 s in gives 0.5.
						float volume = Mathf.Lerp( 0.0f, 1.0f, Remain[i]/Time[i] );
						AudioManager.Instance.SetVolume( chId[i], volume );
					}
				}
			}
		}

		/// <summary>
		/// 再生
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <param name="time">フェード時間</param>
		/// <param name="prioriy">プライオリティ</param>
		/// <param name="mintime">次の音声再生までの最低待機時間</param>
		public void Play( string filename, float time, int prioriy, float mintime )
		{
			// A new voice is dropped while the current slot holds a higher priority or its minimum
			// wait is still running; an equal priority replaces it. A closed slot has priority 0.
			if( Priority[nextIndex] > prioriy ){
				return;
			}
			if( MinTime[nextIndex] > 0 ){
				return;
			}
			// With a fade time of 0, the old voice stays at full volume until its slot is closed
			// on reuse.
			Fade( nextIndex );

			nextIndex++;
			if( nextIndex >=2 ){
				nextIndex = 0;
			}
			Close( nextIndex );

			// The track name combines slot and type: type 1 and slot 0 give "pcm 2".
			int channel = AudioManager.Instance.Open( "voice", filename, "pcm " + (nextIndex+Type*2), false );
			// A returned channel of 0 is treated as failure: the slot stays closed, but nextIndex
			// has already moved.
			if( channel != 0 ){
				AudioManager.Instance.Play( channel, false );
				AudioManager.Instance.SetVolume( channel, 1.0f );
				chId[nextIndex] = channel;
				Priority[nextIndex] = prioriy;
				Time[nextIndex] = time;
				MinTime[nextIndex] = mintime;
			}
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		/// <param name="index">インデックス</param>
		private void Close( int index )
		{
			if( chId[index] != -1 ){
				AudioManager.Instance.Stop( chId[index] );
				AudioManager.Instance.Close( chId[index] );
				chId[index] = -1;
				Remain[index] = 0.0f;
				Priority[index] = 0;
			}
		}

		/// <summary>
		/// FadeOut
		/// </summary>
		/// <param name="index">インデックス</param>
		private void Fade( int index )
		{
			if( chId[index] != -1 ){
				Remain[index] = Time[index];
			}
		}

		public void Fade()
		{
			for( int i=0 ; i<2 ; i++ ){
				if( chId[i] != -1 && Remain[i] <= 0 ){
					// Fades over 0.5 s but still divides by the slot's own Time in Update. With a
					// Time of 0.2 the ratio exceeds 1, so volume stays full until Remain drops
					// below 0.2. Clearing MinTime lets the next Play through.
					Remain[i] = 0.5f;
					MinTime[i] = 0;
				}
			}
		}

		public bool IsPlay()
		{
			// A fading slot still counts as playing until it closes.
			for( int i=0 ; i<2 ; i++ ){
				if( chId[i] != -1 ){
					return true;
				}
			}
			return false;
		}
	}
}
