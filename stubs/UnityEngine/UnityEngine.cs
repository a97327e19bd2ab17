// Stand-in for Unity's UnityEngine outside the engine: only what the scripts and the example use.
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public void SendMessage( string methodName )
        {
            // A missing method throws here; Unity only logs an error.
            GetType().GetMethod( methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ).Invoke( this, null );
        }
    }
}

namespace UnityEngine.Networking
{
}
