/*
 * Sets the default UI culture of all threads from GeneralSettings.language, which stays "en"
 * unless GeneralSettings.Init loaded another code first.
 */
using System.Globalization;
using UnityEngine;

namespace Melvidex.CCC
{
    public class LanguageManager : MonoBehaviour
    {
        public static LanguageManager instance;

        private void Awake()
        {
            instance = this;
        }

        public void UpdateLanguage()
        {
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(GeneralSettings.Instance.language);
        }
    }
}
