/*
 * Reads named time markers for a sound from a binary tag file and looks them up by name. LoadTag
 * replaces any earlier markers, and FindTag falls back to a default given in seconds or in frames.
 */
using System.Collections.Generic;
using DalraDor.File;

namespace DalraDor.Sound
{
	/// <summary>
	/// サウンドタグ
	/// </summary>
	public class SoundTag
	{
		public string Key {
			get;
			private set;
		}
		private Dictionary<string, float> SoundTagCollection = new Dictionary<string, float>();


		/// <summary>
		/// サウンドファイルからタグを読み出す
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns>読み込めたか</returns>
		public bool LoadTag( string key, string fileName )
		{
			bool firstLoad = false;

			Key = key;
			SoundTagCollection.Clear();
			byte[] binary = FileManager.Instance.ReadBytes( "SOUNDTAG", fileName );
			if( binary != null ) {
				// Each record is 24 bytes: a zero-terminated UTF-8 name from the record start and
				// an unsigned 32-bit millisecond value at offset 20, so a stored 1500 becomes 1.5
				// seconds.
				for( int i = 0, n = binary.Length; i < n; i += 24 ) {
					int nameLength = i;
					for( ; binary[nameLength] != '\0'; ++nameLength ) {
					}
					string name = System.Text.Encoding.UTF8.GetString( binary, i, nameLength - i );
					float time = System.BitConverter.ToUInt32( binary, i + 20 ) * 0.001f;

					// The first record with a given name wins; later duplicates are ignored.
					if( !SoundTagCollection.ContainsKey( name ) ) {
						SoundTagCollection.Add( name, time );
					}
					// Set once any record is read, so an empty or unreadable file returns false
					// with Key still updated and the old tags cleared.
					firstLoad = true;
				}
			}
			return firstLoad;
		}

		/// <summary>
		/// サウンドタグを探す
		/// </summary>
		/// <param name="tagName">サウンドタグ</param>
		/// <returns>サウンドタグの位置</returns>
		public float FindTag( string tagName, float defaultValue )
		{
			float time;
			if( !SoundTagCollection.TryGetValue( tagName, out time ) ) {
				time = defaultValue;
			}
			return time;
		}


		/// <summary>
		/// サウンドタグを探す
		/// </summary>
		/// <param name="tagName">サウンドタグ</param>
		/// <returns>サウンドタグの位置</returns>
		public float FindTag( string tagName, int defaultFrameCount )
		{
			float time;
			if( !SoundTagCollection.TryGetValue( tagName, out time ) ) {
				// Frame defaults are converted at 60 per second, so 90 gives 1.5 seconds.
				time = defaultFrameCount / 60.0f;
			}
			return time;
		}
	}
}
