/*
 * Records, for each scene name, the highest step number reported, with names made case-insensitive
 * by lowercasing. UpdateInformation only ever raises the stored value. IsAlreadyRead compares
 * against that stored value. Export and Import copy the whole map out and back in.
 */
using System.Collections.Generic;

namespace DalraDor
{

    public class AlreadyReadInformation : SingletonClass<AlreadyReadInformation>
    {
        private Dictionary<string, int> ReadInfo = new Dictionary<string, int>();

        public AlreadyReadInformation()
        {
        }

        ~AlreadyReadInformation()
        {
        }

        public void UpdateInformation(string scene, int step)
        {
            string lowerScene = scene.ToLower();
            if (this.ReadInfo.ContainsKey(lowerScene))
            {
                if (this.ReadInfo[lowerScene] < step)
                {
                    this.ReadInfo[lowerScene] = step;
                }
            }
            else
            {
                this.ReadInfo.Add(lowerScene, step);
            }
        }

        public bool IsAlreadyRead(string scene, int step)
        {
            string lowerScene = scene.ToLower();
            if (this.ReadInfo.ContainsKey(lowerScene))
            {
                // The comparison is strict: after UpdateInformation("A", 5), step 4 counts as read
                // but step 5 does not.
                if (this.ReadInfo[lowerScene] > step)
                {
                    return true;
                }
            }

            return false;
        }

        public Dictionary<string, int> Export()
        {
            return new Dictionary<string, int>(this.ReadInfo);
        }

        public void Import(Dictionary<string, int> exportData)
        {
            this.ReadInfo.Clear();
            this.ReadInfo = new Dictionary<string, int>(exportData);
        }
    }

}
