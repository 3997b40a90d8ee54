/*
 * Keeps the last status bar to wake in a static field, so any code can set its user-name label;
 * calling SetUserName before any Awake throws.
 */
using UnityEngine;
using TMPro;

namespace Melvidex.CCC
{
    public class CCCStatusBar : MonoBehaviour
    {
        public static CCCStatusBar instance;
        public TextMeshProUGUI userName;

        private void Awake()
        {
            instance = this;
        }

        public static void SetUserName(string name)
        {
            instance.userName.text = name;
        }
    }
}
