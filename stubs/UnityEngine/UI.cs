// Stand-in for Unity's UI package (UnityEngine.UI): a Button is its click event.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
