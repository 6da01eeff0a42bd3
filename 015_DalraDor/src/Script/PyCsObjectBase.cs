using DalraDor;

namespace DalraDor.Script
{
    /// <summary>
    /// Gives script access to motion commands on Cs objects; all of them pass a text command to
    /// SetMotion.
    /// </summary>
    public abstract class PyCsObjectBase<T> : PyObjectBase<T> where T : CsObject, new()
    {
        public override string type() { return "PyCsObjectBase"; }

        /// <summary>
        /// Set the movement of a Cs object.
        /// </summary>
        public void motion(string param)
        {
            // Script errors in the motion text are swallowed so that a bad command does not stop
            // the script.
            try
            {
                PyObject.SetMotion(param);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Set the movement of a Cs object.
        /// </summary>
        public void motion(string[] param, int startIndex)
        {
            try
            {
                // Joins param[startIndex..] with spaces, e.g. ["x","move","1","2"] from index 1
                // gives "move 1 2".
                int lastIndex = param.Length;
                var motionText = string.Join(" ", param, startIndex, lastIndex - startIndex);
                PyObject.SetMotion(motionText);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Moves an object over a certain amount of time from (x, y).
        /// </summary>
        public void move(float time, float x, float y)
        {
            // Floats are formatted with the current culture when this string is built.
            PyObject.SetMotion($"move {time} {x} {y}");
        }

        /// <summary>
        /// Move an object over a certain amount of time from (x, y).
        /// </summary>
        public void amove(float time, float x, float y)
        {
            PyObject.SetMotion($"amove {time} {x} {y}");
        }

        /// <summary>
        /// Change the transparency of an object over a period of time.
        /// </summary>
        public void fade(float time, int start, int end)
        {
            PyObject.SetMotion($"fade {time} {start} {end}");
        }
    }
}
