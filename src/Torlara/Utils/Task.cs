using System.Collections;

namespace Torlara.Utils
{
    internal class Task : CoRoutine
    {
        // A CoRoutine that starts only when Start() is called.
        internal Task(IEnumerator method) : base(method, false)
        {
        }
    }
}
