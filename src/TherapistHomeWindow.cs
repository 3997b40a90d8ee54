/*
 * Therapist window that lists patient accounts fetched from the online database as banners and
 * shows each patient's notes in a dashboard. Notes are kept in a list of name/data pairs saved to
 * an AES-encrypted local file. Opening loads that file and fetches the list. Adding, importing or
 * deleting a patient calls the online database and then rebuilds every banner. Switching patients
 * or closing the window saves the current notes first.
 */
using UnityEngine;
using Melvidex.CCC;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melvidex.OnlineDB;
using System.IO;
using System.Text.RegularExpressions;
using Melvidex.OnlineDB.Requests;
using System;
using SimpleFileBrowser;

public class TherapistHomeWindow : CCCWindow
{
    public static readonly string fileName = "PatientData";

    public RectTransform patientPanel;
    public List<PatientBanner> patientBanners;
    public PatientBanner patientBannerPrefab;

    public List<string> patients;
    public TherapistPatientDashboard dashboard;
    private string currentPatient;
    /// <summary>
    /// Filled only by Load; entries are created on demand by GetPatientData.
    /// </summary>
    private List<PatientNameDataPair> patientData;

    public Button addPatientButton;
    public Button importUsersButton;
    public AddUserPanel addUserPanel;
    /// <summary>
    /// Prevents OnClose from saving before OnOpen has ever loaded patientData.
    /// </summary>
    bool opened = false;

    protected override void OnClose(bool wasDestroyed)
    {
        if (opened) Save();
        ClosePatientBanners();
        patientBanners = null;
    }

    private void ClosePatientBanners()
    {
        if (patientBanners != null)
        {
            foreach (var item in patientBanners)
            {
                Destroy(item.gameObject);
            }
        }
        patientBanners = new List<PatientBanner>();
    }

    private void Save()
    {
        // Copies the dashboard text into the current patient's entry before writing, so edits made
        // since the last switch are kept.
        if (currentPatient != null) GetPatientData(currentPatient).data.notes = dashboard.notes.text;
        JsonFileManager.SaveEncrypted(patientData, fileName, JsonFileManager.EncryptionType.Aes);
    }

    protected override void OnInit()
    {
        addPatientButton.onClick.AddListener(() => this.addUserPanel.gameObject.SetActive(true));
        importUsersButton.onClick.AddListener(() => this.ImportUserList());
    }

    protected override void OnOpen()
    {
        opened = true;
        Load();
        patientBanners = new List<PatientBanner>();
        GetPatientsAsync();
    }

    private async void GetPatientsAsync()
    {
        await GetPatientsTask();
    }

    private void AddPatientsToSideBar()
    {

        // Panel height is count × (banner height + 20); for example, 5 patients with 80-unit
        // banners gives 500.
        patientPanel.sizeDelta = new Vector2(patientPanel.sizeDelta.x, patients.Count * (patientBannerPrefab.gameObject.GetComponent<RectTransform>().rect.height + 20));
        foreach (var patient in patients)
        {

            var banner = Instantiate(patientBannerPrefab, patientPanel);
            banner.mainButton.onClick.RemoveAllListeners();
            banner.SetName(patient);
            // Each foreach iteration has its own patient variable, so every banner's lambdas refer
            // to their own patient.
            banner.mainButton.onClick.AddListener(() => DisplayPatient(patient));
            banner.deleteButton.onClick.RemoveAllListeners();
            banner.deleteButton.onClick.AddListener(() => RemovePatient(patient));
            banner.deleteButton.onClick.AddListener(() => patientBanners.Remove(banner));
            banner.deleteButton.onClick.AddListener(() => Destroy(banner.gameObject));
            patientBanners.Add(banner);
        }
    }

    public void ImportUserList()
    {
        // Multi-select is off and only the first chosen path is imported.
        FileBrowser.ShowLoadDialog((paths) => ImportUserList(paths[0]), () => Debug.Log("Canceled"), FileBrowser.PickMode.Files, false);

        
    }

    /// <summary>
    /// The file's line breaks and spaces are removed, then entries are split on ';' and each is
    /// split on ','. For example, "anna, pw1;\nben,pw2" becomes "anna,pw1;ben,pw2". An entry
    /// without a comma, including the empty one after a trailing ';', throws inside the inner try
    /// and is skipped, as is a failed CreateUser.
    /// </summary>
    public async void ImportUserList(string path)
    {
        var text = File.ReadAllText(path);
        text = Regex.Replace(text, @"\r\n?|\n", "");
        text = text.Replace(" ", "");

        try
        {
            var users = text.Split(';');
            foreach (var user in users)
            {
                try
                {
                    var credentials = user.Split(',');
                    var username = credentials[0];
                    var password = credentials[1];
                    await OnlineDatabaseManager.instance.CreateUser(username, password);
                }
                catch { }
            }
        }
        catch { }
        // The banners are rebuilt once, after all entries have been tried.
        ClosePatientBanners();
        await GetPatientsTask();
    }

    private void DisplayPatient(string name)
    {
        Save();
        currentPatient = name;
        dashboard.DisplayPatient(GetPatientData(name));
    }

    private PatientNameDataPair GetPatientData(string name)
    {
        // Find-or-create, so a patient with no saved notes still gets an entry that will be saved.
        var pair = patientData.Find(p => p.name == name);
        if (pair == null) patientData.Add(pair = new PatientNameDataPair { name = name });
        return pair;
    }

    public async void AddPatient(string username, string password)
    {
        await OnlineDatabaseManager.instance.CreateUser(username, password);
        ClosePatientBanners();
        await GetPatientsTask();
    }

    public async void RemovePatient(string username)
    {
        await OnlineDatabaseManager.instance.DeleteUser(username);
        
        ClosePatientBanners();
        await GetPatientsTask();
    }

    private async Task GetPatientsTask()
    {
        var recieveData = await OnlineDatabaseManager.instance.GetUserListAsync();
        // This account name is removed before the list is stored and shown.
        recieveData.users.Remove("superduperuserino");
        patients = recieveData.users;
        AddPatientsToSideBar();
    }

    private void Load()
    {
        try
        {
            patientData = JsonFileManager.LoadEncrypted<List<PatientNameDataPair>>(fileName, JsonFileManager.EncryptionType.Aes);
        }
        catch (Exception)
        {
            // Any load failure starts with an empty notes list.
            patientData = new List<PatientNameDataPair>();
        }
    }
}
