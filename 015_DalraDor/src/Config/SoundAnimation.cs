/*
 * Links sprite animation names to sound file names through a list of prefix pairs, so either side
 * can be found from the other, along with a numeric limit per pair. Every search lower-cases the
 * given name but not the stored prefixes, so stored image and sound prefixes must be lower-case to
 * match. The first matching entry in list order wins, not the longest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Config
{
    [Serializable]
    public class SoundAnimation
    {
        /// <summary> スプライトアニメーション名称 </summary>
        [SerializeField]
        public string mode;
        [Serializable]
        public class Prefix
        {
            /// <summary> アニメーションのプレフィックス </summary>
            [SerializeField]
            public string image;
            /// <summary> プレイするサウンドファイル名(フルパス指定で) </summary>
            public string sound;
            /// <summary> ファイルの番号上限 </summary>
            public int limit;
        }
        [SerializeField]
        public List<Prefix> ch;

        /// <summary>
        /// サウンドから再生する予定のスプライトアニメーション名を探す
        /// </summary>
        public string SearchImagePrefix(string soundName)
        {
            // Returns null when no entry's sound prefix starts the name.
            string soundPath = soundName.ToLower();
            foreach (var value in ch)
            {
                if (soundPath.StartsWith(value.sound))
                {
                    return value.image;
                }
            }
            return null;
        }

        /// <summary>
        /// スプライトアニメーションから再生する予定のサウンド名を探す
        /// </summary>
        public string SearchSoundPrefix(string imageName)
        {
            string imagePath = imageName.ToLower();
            foreach (var value in ch)
            {
                if (imagePath.StartsWith(value.image))
                {
                    return value.sound;
                }
            }
            return null;
        }


        public int SearchLimitFromImage(string imageName)
        {
            string imagePath = imageName.ToLower();
            foreach (var value in ch)
            {
                if (imagePath.StartsWith(value.image))
                {
                    return value.limit;
                }
            }
            // A name matching no entry gives 0, the same result as an entry whose limit is 0.
            return 0;
        }
        public int SearchLimitFromSound(string soundName)
        {
            string soundPath = soundName.ToLower();

            foreach (var value in ch)
            {
                if (soundPath.StartsWith(value.sound))
                {
                    return value.limit;
                }
            }
            return 0;
        }
    }
}
