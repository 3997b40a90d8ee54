// Plays Unity's part: loads the scene as Unity would (every manager, the status bar, both recorders, the therapist
// window with its panel, banner prefab, dashboard, buttons and the inactive add-user panel), then turns each input
// line into the click, typing or glove event it stands for and runs a frame.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melvidex.CCC;
using Melvidex.CGlove;
using Melvidex.LocalDB;
using Melvidex.LocalDB.Force;
using Melvidex.LocalDB.Quaternions;
using Melvidex.OnlineDB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays one scene for the example and the tests. After construction every root object has had
/// Awake and then Start, so the static instance fields set in Awake are ready.
/// </summary>
public class Scene
{
    /// <summary>
    /// The main-thread queue. Run and Await make it current and pump it, so continuations of
    /// awaited work resume on the calling thread.
    /// </summary>
    public readonly UnitySynchronizationContext context = new UnitySynchronizationContext();
    public readonly TherapistHomeWindow window;
    public readonly AddUserPanel addUserPanel;
    public readonly RotationDataManager rotations;
    public readonly ForceDataManager forces;
    public readonly TextMeshProUGUI statusBarText;
    /// <summary>
    /// Null until an admin or login line runs, then that line's result; State prints none, accepted
    /// or refused.
    /// </summary>
    public bool? loggedIn;
    /// <summary>
    /// The root objects that get Awake, Start and each frame's Update, in this order; the banner
    /// prefab is left out, so it gets none of these.
    /// </summary>
    readonly GameObject[] objects;

    public Scene(string serverUrl)
    {
        var managers = new GameObject();
        managers.AddComponent<LocalDatabaseManager>();
        managers.AddComponent<OnlineDatabaseManager>().serverUrl = serverUrl;
        managers.AddComponent<LanguageManager>();
        rotations = managers.AddComponent<RotationDataManager>();
        rotations.shouldSaveEver = true;
        forces = managers.AddComponent<ForceDataManager>();
        forces.shouldSaveEver = true;
        var statusBar = new GameObject();
        // CCCStatusBar.SetUserName writes into this label, which State reads back as the status
        // bar.
        statusBar.AddComponent<CCCStatusBar>().userName = statusBarText = statusBar.AddComponent<TextMeshProUGUI>();

        var prefab = new GameObject();
        var banner = prefab.AddComponent<PatientBanner>();
        banner.textMesh = prefab.AddComponent<TextMeshProUGUI>();
        banner.mainButton = prefab.AddComponent<Button>();
        banner.deleteButton = prefab.AddComponent<Button>();
        // Banner height 60, on which the panel-height figure 2 * (60 + 20) in the tests rests.
        prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 60);

        var windowObject = new GameObject();
        window = windowObject.AddComponent<TherapistHomeWindow>();
        window.patientPanel = windowObject.AddComponent<RectTransform>();
        window.patientBannerPrefab = banner;
        window.dashboard = windowObject.AddComponent<TherapistPatientDashboard>();
        window.dashboard.notes = windowObject.AddComponent<TMP_InputField>();
        window.addPatientButton = windowObject.AddComponent<Button>();
        window.importUsersButton = windowObject.AddComponent<Button>();
        // Starts inactive; an accepted admin line opens it through Open, which activates it before
        // calling OnOpen.
        windowObject.SetActive(false);

        var panelObject = new GameObject();
        window.addUserPanel = addUserPanel = panelObject.AddComponent<AddUserPanel>();
        addUserPanel.username = panelObject.AddComponent<TMP_InputField>();
        addUserPanel.password = panelObject.AddComponent<TMP_InputField>();
        addUserPanel.cancelButton = panelObject.AddComponent<Button>();
        addUserPanel.confirmButton = panelObject.AddComponent<Button>();
        addUserPanel.therapistHome = window;
        panelObject.SetActive(false);

        objects = new[] { managers, statusBar, windowObject, panelObject };
        // Every object gets Awake before any gets Start, inactive ones too, so a Start can use any
        // instance set in an Awake.
        foreach (var o in objects) o.SendMessage("Awake");
        foreach (var o in objects) o.SendMessage("Start");
    }

    // One frame on the main thread, where Unity's context is current.
    public void Run(string line)
    {
        SynchronizationContext.SetSynchronizationContext(context);
        var words = line.Split(' ');
        // A first word with no case still runs the frame below; admin and login need two more
        // words, delete and select one.
        switch (words[0])
        {
            case "admin":
                // Waits for the login while pumping the queue; only an accepted admin login opens
                // the window.
                loggedIn = Await(LoginManager.TryLoginAdmin(words[1], words[2]));
                if (loggedIn == true) window.Open();
                break;
            case "login": loggedIn = Await(LoginManager.TryLoginUser(words[1], words[2])); break;
            case "add":
                window.addPatientButton.onClick.Invoke();
                // Without a name and password the line only presses the button, leaving the panel
                // open for a later cancel.
                if (words.Length < 3) break;
                addUserPanel.username.text = words[1];
                addUserPanel.password.text = words[2];
                addUserPanel.confirmButton.onClick.Invoke();
                break;
            case "cancel": addUserPanel.cancelButton.onClick.Invoke(); break;
            case "import": window.importUsersButton.onClick.Invoke(); break;
            case "delete": Banner(words[1])?.deleteButton.onClick.Invoke(); break;
            case "select": Banner(words[1])?.mainButton.onClick.Invoke(); break;
            case "notes": window.dashboard.notes.text = string.Join(' ', words.Skip(1)); break;
            case "close": window.Close(); break;
            case "open": window.Open(); break;
            case "start": rotations.StartSaving(); forces.StartSaving(); break;
            // The rotation manager's stop finishes before the force manager's stop begins.
            case "stop": Await(rotations.StopSaving()); Await(forces.StopSaving()); break;
            case "resetstart": rotations.StartCollectingResetData(); break;
            case "resetstop": rotations.StopCollectingResetData(); break;
            // For glove x y z w f, the first four numbers make one rotation used for the wrist and
            // every finger part, and the fifth sets every force; parsing is culture-invariant, so
            // 0.5 reads the same in any locale.
            case "glove": Glove.Any.Receive(Frame(words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray())); break;
            case "reset": Glove.Any.Reset(); break;
        }
        // After the command, each object gets Update, then EndFrame marks the objects destroyed
        // this frame, then the queue runs whatever was posted.
        foreach (var o in objects) o.SendMessage("Update");
        Object.EndFrame();
        context.Run();
    }

    // Runs the main thread's queue until the task is done, as frames would.
    public void Await(Task task)
    {
        SynchronizationContext.SetSynchronizationContext(context);
        Track(task);
        context.Run();
    }

    public T Await<T>(Task<T> task)
    {
        Await((Task)task);
        // The task is complete by now. If it faulted, Track's rethrow was posted and logged by
        // Run, and Result throws it again wrapped in an AggregateException.
        return task.Result;
    }

    /// <summary>
    /// Because this is async void, the context counts it as a started operation until the awaited
    /// task ends. While that count is above zero, Run keeps waiting for posted work, which is how
    /// Await blocks.
    /// </summary>
    async void Track(Task task) => await task;

    PatientBanner Banner(string name) => window.patientBanners?.Find(b => b.textMesh.text == name);

    /// <summary>
    /// Needs at least five numbers; the 15 entries, one per finger part, share one rotation and one
    /// force.
    /// </summary>
    static GloveData Frame(float[] v)
    {
        var rotation = new Rotation { absolute = new Quaternion(v[0], v[1], v[2], v[3]) };
        return new GloveData { wristRotation = rotation, rotations = Enumerable.Repeat(rotation, 15).ToArray(), forces = Enumerable.Repeat(v[4], 15).ToArray() };
    }

    public string State()
    {
        var lines = new List<string>
        {
            "last login: " + (loggedIn == null ? "none" : loggedIn.Value ? "accepted" : "refused") + "; status bar: " + statusBarText.text,
            $"patients: {string.Join(", ", window.patientBanners?.Select(b => b.textMesh.text) ?? [])} (panel height {window.patientPanel.sizeDelta.y})",
            "add-user panel: " + (addUserPanel.gameObject.activeSelf ? "shown" : "hidden"),
            "notes: " + window.dashboard.notes.text,
        };
        var database = LocalDatabaseManager.instance;
        // Row lines appear only while a user is current in the local database.
        if (database.currentUser != null)
        {
            var rotationRows = database.GetResettableRotationData();
            var forceRows = database.GetForceData();
            lines.Add($"rows of {database.currentUser.Name}: {rotationRows.Count} rotation, {forceRows.Count} force");
            if (rotationRows.Count > 0)
            {
                var wrist = rotationRows[^1].GetSaveData().wrist;
                lines.Add($"newest rotation: reset {rotationRows[^1].ResetRotationID}, wrist {wrist.x} {wrist.y} {wrist.z} {wrist.w}");
            }
            if (forceRows.Count > 0)
            {
                var f = forceRows[^1];
                lines.Add($"newest force: {f.Thumb} {f.Index} {f.Middle} {f.Ring} {f.Pinky}");
            }
        }
        return string.Join("\n", lines);
    }
}
