/*
 * Keeps the set of image names recorded as viewed, each normalized by lowercasing and dropping
 * trailing ",0" fields. Regist stores a name only when ConfigData's SystemSetting accepts it
 * through IsRegistrationImage. IsRegist checks the normalized form against the set. Import clears
 * the set and replays each entry through Regist, so loaded data passes the same filter and
 * normalization. Export returns a new list.
 */
using System;
using System.Collections.Generic;
using DalraDor.Config;

namespace DalraDor
{

    public class AlreadyViewedImageList : SingletonClass<AlreadyViewedImageList>
    {
        private HashSet<string> ListViewed = new HashSet<string>();

        public void Regist(string imageName)
        {
            string normalizedImageName = this.Normalize(imageName);
            
            if (!ConfigData.Instance.SystemSetting.IsRegistrationImage(normalizedImageName))
            {
                return;
            }
            
            if (ListViewed.Contains(normalizedImageName))
            {
                return;
            }
            
            ListViewed.Add(normalizedImageName);
        }

        public bool IsRegist(string imageName)
        {
            string normalizedImageName = this.Normalize(imageName);
            return ListViewed.Contains(normalizedImageName);
        }

        public void Import(List<string> importData)
        {
            ListViewed.Clear();
            foreach (var importDataString in importData)
            {
                Regist(importDataString);
            }
        }

        public List<string> Export()
        {
            List<string> exportData = new List<string>();
            foreach (var n in ListViewed)
            {
                exportData.Add(n);
            }
            return exportData;
        }

        private string Normalize(string name)
        {
            name = name.ToLower();
            if (name.IndexOf(',') == -1)
            {
                return name;
            }
            
            // Trailing fields equal to "0" are dropped, but the first field always stays:
            // "Img,1,0,0" becomes "img,1", "img,0" becomes "img", and "img,0,1" is kept whole.
            string[] names = name.Split(',');
            int index = names.Length - 1;
            for (; index > 0; --index)
            {
                if (names[index] != "0")
                {
                    break;
                }
            }

            string result = names[0];
            for (int i = 1; i <= index; ++i)
            {
                result += ",";
                result += names[i];
            }

            return result;
        }
    }

}
