using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Melvidex.CCC;
using Melvidex.LocalDB;
using Melvidex.OnlineDB;
using Melvidex.OnlineDB.Requests;
using OnlineDatabaseServer;
using SQLite;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's scene against a fresh server stand-in and a fresh data folder.
public class AppTests : IDisposable
{
    const string Admin = "admin superduperuserino secret";
    readonly Server server;
    readonly Scene scene;

    public AppTests()
    {
        // Port 0 lets the system pick a free port; the probe stops at once so the server can bind
        // that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        server = new Server(url, "superduperuserino", "secret");
        // A new folder per test, so no local database, settings or remembered login carries over.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        scene = new Scene(url);
    }

    public void Dispose() => server.Dispose();

    void Run(params string[] lines)
    {
        foreach (var line in lines) scene.Run(line);
    }

    /// <summary>
    /// Each account's password is its name plus -pw (anna gets anna-pw), which later logins rely
    /// on.
    /// </summary>
    void CreateAccounts(params string[] names)
    {
        foreach (var name in names) scene.Await(OnlineDatabaseManager.instance.CreateUser(name, name + "-pw"));
    }

    /// <summary>
    /// Asks the server directly, bypassing LoginManager, so only the server's accounts count.
    /// </summary>
    ResponseType Login(string name, string password) => scene.Await(OnlineDatabaseManager.instance.Login(name, password));

    string[] Banners() => scene.window.patientBanners.Select(b => b.textMesh.text).ToArray();

    [Fact]
    public void OpeningTheWindowListsThePatientsLessTheAdmin()
    {
        CreateAccounts("anna", "ben");
        Run(Admin);
        Assert.Equal(new[] { "anna", "ben" }, Banners());
        // Two banners give 2 * (60 + 20) = 160, with 60 the prefab height set in Scene.
        Assert.Equal(2 * (60 + 20), scene.window.patientPanel.sizeDelta.y);
    }

    [Fact]
    public void AddPatientCreatesTheAccountAndCancelOnlyHidesThePanel()
    {
        Run(Admin, "add");
        Assert.True(scene.addUserPanel.gameObject.activeSelf);
        Run("cancel");
        Assert.False(scene.addUserPanel.gameObject.activeSelf);
        Assert.Empty(Banners());
        // A name and password fill the panel and confirm it, which must hide the panel, add the
        // banner and create the server account.
        Run("add anna 1");
        Assert.False(scene.addUserPanel.gameObject.activeSelf);
        Assert.Equal(new[] { "anna" }, Banners());
        Assert.Equal(ResponseType.Success, Login("anna", "1"));
    }

    [Fact]
    public void ImportCreatesEachWellFormedEntryAndACancelledDialogNothing()
    {
        var file = Path.Combine(Application.persistentDataPath, "patients.txt");
        // The import should create anna/1 and ben/2 with spaces trimmed and skip the entry with no
        // comma, whether lines end in CRLF or LF.
        File.WriteAllText(file, "anna, 1;\r\nbroken;\n ben ,2;");
        Console.SetIn(new StringReader("\n" + file + "\n"));
        Run(Admin, "import");
        Assert.Empty(Banners());
        Run("import");
        Assert.Equal(new[] { "anna", "ben" }, Banners());
        Assert.Equal(ResponseType.Success, Login("ben", "2"));
    }

    [Fact]
    public void DeleteRemovesThatAccountAndItsBanner()
    {
        CreateAccounts("anna", "ben");
        Run(Admin, "delete anna");
        Assert.Equal(new[] { "ben" }, Banners());
        // The deleted account is refused with NAK, the 401 reply.
        Assert.Equal(ResponseType.NAK, Login("anna", "anna-pw"));
    }

    [Fact]
    public void NotesAreKeptAcrossSwitchingAndReopening()
    {
        CreateAccounts("anna", "ben");
        // Each patient's notes must survive selecting the other patient and closing and reopening
        // the window.
        Run(Admin, "select anna", "notes grip is weak", "select ben", "notes fine", "close", "open", "select anna");
        Assert.Equal("grip is weak", scene.window.dashboard.notes.text);
        Run("select ben");
        Assert.Equal("fine", scene.window.dashboard.notes.text);
    }

    [Fact]
    public void UserLoginRemembersTheUserAndFallsBackLocallyWhenOffline()
    {
        CreateAccounts("anna");
        // Written before login, so a successful login loads it and sets the UI culture to de.
        JsonFileManager.SaveEncrypted(new GeneralSettings { language = "de" }, "Settingsanna", JsonFileManager.EncryptionType.Aes);
        Run("login anna wrong");
        Assert.False(scene.loggedIn);
        Run("login anna anna-pw");
        Assert.True(scene.loggedIn);
        Assert.Equal("anna", scene.statusBarText.text);
        Assert.Equal("ANNA", LocalDatabaseManager.instance.currentUser.Name);
        Assert.Equal("de", CultureInfo.DefaultThreadCurrentUICulture.Name);
        Assert.True(LoginManager.TryGetLastUserdata(out var data));
        Assert.Equal(("anna", "anna-pw"), (data.username, data.password));
        // The remembered credentials file must not show the name in plain text.
        Assert.DoesNotContain("anna", File.ReadAllText(Path.Combine(Application.persistentDataPath, "encryptedUserdata.json")));

        // With the server gone, requests come back Offline, and login must check the locally
        // stored password instead.
        server.Dispose();
        Run("login anna wrong");
        Assert.False(scene.loggedIn);
        Run("login anna anna-pw");
        Assert.True(scene.loggedIn);
    }

    [Fact]
    public void AdminLoginShowsTheNameAndRemembersNothing()
    {
        Run(Admin);
        Assert.Equal("superduperuserino", scene.statusBarText.text);
        Assert.Equal("SUPERDUPERUSERINO", LocalDatabaseManager.instance.currentUser.Name);
        // An admin login leaves no remembered credentials.
        Assert.False(LoginManager.TryGetLastUserdata(out _));
    }

    [Fact]
    public void LocalPasswordIsCheckedAndChanged()
    {
        Assert.False(LoginManager.TryGetLastUserdata(out _));
        CreateAccounts("anna");
        Run("login anna anna-pw");
        Assert.NotEqual("anna-pw", LocalDatabaseManager.instance.GetUser("anna").Password);
        Assert.True(LoginManager.CheckPasswordLocally("anna-pw"));
        Assert.False(LoginManager.CheckPasswordLocally("new"));
        // After the change, both the local check and the remembered password use the new one.
        LoginManager.ChangePasswordLocally("anna", "new", true);
        Assert.NotEqual("new", LocalDatabaseManager.instance.GetUser("anna").Password);
        Assert.True(LoginManager.CheckPasswordLocally("new"));
        LoginManager.TryGetLastUserdata(out var data);
        Assert.Equal("new", data.password);
    }

    [Fact]
    public void LocalDatabaseKeepsUsersAndTrainingsData()
    {
        var database = LocalDatabaseManager.instance;
        database.InsertUser("anna", "1");
        // Names are stored upper-cased, so Anna after anna adds no second user, and GetUsers shows
        // ANNA and BEN only.
        database.InsertUser("Anna", "2");
        database.InsertUser("ben", "3");
        // A raw insert of BEN must fail with a constraint error.
        Assert.Equal(SQLite3.Result.Constraint, database.UserDatabaseConnection.TryInsert(new User { Name = "BEN" }));
        var user = database.GetUser("anna");
        Assert.Equal("ANNA", user.Name);
        Assert.NotEqual("1", user.Password);
        user.Email = "anna@example.org";
        database.UpdateUser(user);
        Assert.Equal("anna@example.org", database.GetUser("ANNA").Email);
        Assert.Equal(new[] { "ANNA", "BEN" }, database.GetUsers().Select(u => u.Name));

        database.Login("anna", "1");
        database.InsertTrainingsData(new TrainingsData { UserID = user.Id }, out var id);
        database.InsertTrainingsData(new TrainingsData { UserID = user.Id + 1 });
        // Only rows of the logged-in user come back: anna's one row, not the one for user.Id + 1.
        Assert.Equal(id, Assert.Single(database.GetTrainingsData()).Id);
        database.ClearTrainingsData();
        Assert.Empty(database.GetTrainingsData());

        database.InsertTrainingsData(new TrainingsData { UserID = user.Id });
        // DeleteAllUserData must clear both the trainings row and the rotation rows recorded by
        // this run.
        Run("start", "glove 0 0 0 1 1", "stop");
        database.DeleteAllUserData();
        Assert.Empty(database.GetTrainingsData());
        Assert.Empty(database.GetResettableRotationData());
    }

    [Fact]
    public void RotationFramesBecomeRowsTaggedWithTheReset()
    {
        CreateAccounts("anna");
        Run("login anna anna-pw", "glove 0 1 0 0 1");
        Assert.Empty(LocalDatabaseManager.instance.GetResettableRotationData());
        // The reset's row is expected to hold the frame current at the reset (wrist y = 1), and
        // the later frame becomes a resettable row pointing at it.
        Run("start", "resetstart", "reset", "resetstop", "glove 0.5 0 0 0.5 1", "stop");
        var reset = Assert.Single(LocalDatabaseManager.instance.GetRotationData());
        Assert.Equal(1, reset.GetSaveData().wrist.y);
        var row = Assert.Single(LocalDatabaseManager.instance.GetResettableRotationData());
        Assert.Equal(reset.Id, row.ResetRotationID);
        Assert.Equal(0.5f, row.GetSaveData().pinkyCenter.w);

        scene.rotations.saveAtTheEnd = true;
        Run("start", "glove 0 0 1 0 1");
        // With saveAtTheEnd, frames are held until stop; the new row then comes second, with
        // thumbBase z = 1 from 0 0 1 0.
        Assert.Single(LocalDatabaseManager.instance.GetResettableRotationData());
        Run("stop");
        Assert.Equal(1, LocalDatabaseManager.instance.GetResettableRotationData()[1].GetSaveData().thumbBase.z);
    }

    [Fact]
    public void ForceFramesBecomeRowsAtOnceOrAtTheEnd()
    {
        CreateAccounts("anna");
        Run("login anna anna-pw", "start", "glove 0 0 0 1 2.5");
        // Without saveAtTheEnd, a force row is written for each frame before any stop; 2.5 is the
        // fifth number.
        Assert.Equal(2.5f, Assert.Single(LocalDatabaseManager.instance.GetForceData()).Pinky);

        scene.forces.saveAtTheEnd = true;
        Run("start", "glove 0 0 0 1 3");
        // Held until stop, then written as the second row.
        Assert.Single(LocalDatabaseManager.instance.GetForceData());
        Run("stop");
        Assert.Equal(3f, LocalDatabaseManager.instance.GetForceData()[1].Thumb);
    }
}
