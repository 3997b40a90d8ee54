// Stand-in for TextMesh Pro (TMPro): a text field and a text label hold their text.
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public string text;
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
