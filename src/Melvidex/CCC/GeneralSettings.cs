using System;
using Sirenix.Utilities;

namespace Melvidex.CCC
{
    public class GeneralSettings : GlobalConfig<GeneralSettings>
    {
        public string language = "en";

        // Reads the logged-in user's settings; without a settings file the defaults stand.
        public void Init()
        {
            try
            {
                language = JsonFileManager.LoadEncrypted<GeneralSettings>("Settings" + LoginManager.Username, JsonFileManager.EncryptionType.Aes).language;
            }
            catch (Exception)
            {
                language = "en";
            }
        }
    }
}
