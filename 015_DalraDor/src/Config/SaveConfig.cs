/*
 * Stores save-location, thumbnail size and save-slot range settings read from JSON.
 */
using System;
using UnityEngine;

namespace DalraDor.Config
{
    public class SaveConfig : ISerializationCallbackReceiver
    {
		[SerializeField]
		public string SavePath;
		public string SwitchMountName;

		public int ThumbnailWidth;
		public int ThumbnailHeight;

		public int QuickSaveNo;
		public int QuickSaveCount;

		public int AutoSaveNo;
		public int AutoSaveCount;

        public int FavoriteVoiceSaveNo;
		public int FavoriteVoiceSaveCount;

		public string IconPath;	// システムで使用するサムネイルアイコンのパス

        
        public void OnBeforeSerialize()
        {
            
        }
        public void OnAfterDeserialize()
        {
            if (String.IsNullOrEmpty(this.SavePath))
            {
                // デフォルトセーブパスは置いとく
            }
        }
        
        /// <summary>
        /// Fills only the thumbnail size, 640 × 360; every other field keeps its current value.
        /// </summary>
        public void Default()
        {
            ThumbnailWidth = 640;
            ThumbnailHeight = 360;
        }
    }
}
