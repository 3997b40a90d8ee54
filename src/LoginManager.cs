/*
 * Logs users in by asking the online database first and falling back to the local database when
 * the server is offline or returns an error. A caller-supplied success callback then records the
 * username and logs into the local database. The normal user callback also saves the credentials
 * AES-encrypted through JsonFileManager so they can be reloaded with TryGetLastUserdata. Username
 * is shared state, set only on success and later used by CheckPasswordLocally.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System;
using Melvidex.OnlineDB;
using Melvidex.OnlineDB.Requests;
using Melvidex.CCC;
using Melvidex.LocalDB;
using System.Threading.Tasks;
using System.Security;
using Sirenix.Utilities;

public static class LoginManager
{
    /// <summary>
    /// Null until a success callback runs, so CheckPasswordLocally checks against a null username
    /// before any login.
    /// </summary>
    public static string Username { get; private set; }

    public static bool TryGetLastUserdata(out UnhashedLoginData data)
    {
        try 
        {
            // Any exception, such as a missing file or a failed decryption, is caught below and
            // reported as false with null data.
            data = JsonFileManager.LoadEncrypted<UnhashedLoginData>("encryptedUserdata", JsonFileManager.EncryptionType.Aes);
            return true;
        }
        catch (Exception)
        {
            data = null;
            return false;
        }
    }
    public static void SaveLastUserData(string username, string password)
    {
        SaveLastUserData(new UnhashedLoginData(username, password));
    }
    public static void SaveLastUserData(UnhashedLoginData data)
    {
        JsonFileManager.SaveEncrypted(data, "encryptedUserdata", JsonFileManager.EncryptionType.Aes);
    }
    public static bool CheckPasswordLocally(string password)
    {
        return TryLoginLocally(Username, password);
    }
    /// <summary>
    /// The local record gets the hashed password, while the saved last-user data stores the new
    /// password as given, so a later reload matches it.
    /// </summary>
    public static void ChangePasswordLocally(string username, string newPassword, bool changeLastUser)
    {
        var user = LocalDatabaseManager.instance.GetUser(username);
        user.Password = LocalDatabaseManager.HashPassword(newPassword);
        LocalDatabaseManager.instance.UpdateUser(user);
        if(changeLastUser) SaveLastUserData(username, newPassword);
    }

    public static async Task<bool> TryLoginUser(string username, string password)
    {
        return await TryLogin(username, password, OnSuccess);
    }
    public static async Task<bool> TryLoginAdmin(string username, string password)
    {
        return await TryLogin(username, password, OnAdminSuccess);
    }
    /// <summary>
    /// Success runs onSuccess and returns true. NAK returns false without a local check, so a
    /// server rejection is never overridden by local data. Offline and Error both try the local
    /// database and call onSuccess only if that passes; for example, an Offline response with a
    /// locally matching password still logs in. Any other response returns false.
    /// </summary>
    public static async Task<bool> TryLogin(string username, string password, System.Action<string, string> onSuccess)
    {
        switch (await OnlineDatabaseManager.instance.Login(username, password))
        {
            case ResponseType.Success:
                onSuccess(username, password);
                return true;
            case ResponseType.NAK:
                return false;
            case ResponseType.Offline:
                var loggedInOffline = TryLoginLocally(username, password);
                if (loggedInOffline) onSuccess(username, password);
                return loggedInOffline;
            case ResponseType.Error:
                var loggedInAfterError = TryLoginLocally(username, password);
                if (loggedInAfterError) onSuccess(username, password);
                return loggedInAfterError;
            default:
                return false;
        }
    }
    private static bool TryLoginLocally(string username, string password)
    {
        var user = LocalDatabaseManager.instance.GetUser(username);
        if (LocalDatabaseManager.CheckPassword(user, password)) return true;
        else return false;
    }
    /// <summary>
    /// The full user path also saves the credentials, initialises general settings and refreshes
    /// the language, none of which the admin path does.
    /// </summary>
    private static void OnSuccess(string username, string password)
    {
        Username = username;
        SaveLastUserData(username, password);
        LocalDatabaseManager.instance.Login(username, password);
        CCCStatusBar.SetUserName(username);
        GeneralSettings.Instance.Init();
        LanguageManager.instance.UpdateLanguage();
    }
    /// <summary>
    /// The admin path sets the name and logs into the local database but does not save the
    /// credentials.
    /// </summary>
    private static void OnAdminSuccess(string username, string password)
    {
        Username = username;
        CCCStatusBar.SetUserName(username);
        LocalDatabaseManager.instance.Login(username, password);
    }

    /// <summary>
    /// Serializable so JsonFileManager can write it to the encrypted last-user file.
    /// </summary>
    [Serializable]
    public class UnhashedLoginData
    {
        public string username;
        public string password;
        public UnhashedLoginData(string username, string password)
        {
            this.username = username; this.password = password;
        }
    }
}
