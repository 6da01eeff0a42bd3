using UnityEngine;

namespace DalraDor.AddOn
{
    /// <summary>
    /// Base for add-ons; exitCode stays -1 while running and is set when the add-on finishes.
    /// </summary>
    public class AddOnGameObject : MonoBehaviour
    {
        protected int exitCode = -1;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public int GetExitCode()
        {
            return exitCode;
        }


        public virtual void Initialize(string[] param) { }

        public virtual void Exit() { }
    }
}
