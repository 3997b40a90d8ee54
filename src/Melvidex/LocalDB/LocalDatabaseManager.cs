/*
 * Owns the app's single SQLite connection and every read and write made through it. Awake runs
 * Init, which opens the database file under Application.persistentDataPath, creates the five row
 * tables and publishes the component through the static instance that the force and rotation
 * managers call. Login sets currentUser, and the per-user queries and deletes filter on its Id, so
 * they need a prior login and throw on a null currentUser. OnDestroy closes the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using SqliteForUnity3D;
using UnityEngine;

// UserName : ToUpper()

namespace Melvidex.LocalDB {
    public class LocalDatabaseManager : MonoBehaviour {
        public ISQLiteConnection UserDatabaseConnection { get; private set; }

        public void Init() {
            instance = this;
            SqliteForUnity3D.ConnectionFactory connectionFactory = new SqliteForUnity3D.ConnectionFactory();
            UserDatabaseConnection = connectionFactory.Create(Application.persistentDataPath + "/UserDatabase");
            UserDatabaseConnection.Key("<database-key>");

            // Each type later passed to Insert, InsertAll or Query needs its table created here,
            // on every start, before its first use.
            UserDatabaseConnection.CreateTable<User>();
            UserDatabaseConnection.CreateTable<TrainingsData>();
            UserDatabaseConnection.CreateTable<RotationData>();
            UserDatabaseConnection.CreateTable<ResettableRotationData>();
            UserDatabaseConnection.CreateTable<Force.ForceSaveData>();
        }

        /// <summary>
        /// Removes the current user's rows from the four data tables; the User row itself stays, so
        /// the account still exists.
        /// </summary>
        public void DeleteAllUserData() {
            UserDatabaseConnection.Execute($"DELETE FROM TrainingsData WHERE UserID={currentUser.Id}");
            UserDatabaseConnection.Execute($"DELETE FROM RotationData WHERE UserID={currentUser.Id}");
            UserDatabaseConnection.Execute($"DELETE FROM ResettableRotationData WHERE UserID={currentUser.Id}");
            UserDatabaseConnection.Execute("DELETE FROM ForceSaveData WHERE UserID=?", currentUser.Id);
        }

        public void InsertUser(String username, String password) {
            // Upper-casing makes names case-insensitive: "alice" and "Alice" both become "ALICE",
            // as in Login and GetUser.
            username = username.ToUpper();
            password = HashPassword(password);
            UserDatabaseConnection.TryInsert(new User { Name = username, Password = password });
        }

        /// <summary>
        /// Tries to insert the account, then loads the row by upper-cased name and stores a freshly
        /// salted hash of the given password on it; the row becomes currentUser.
        /// </summary>
        public void Login(String username, String password) {
            username = username.ToUpper();
            password = HashPassword(password);
            UserDatabaseConnection.TryInsert(new User { Name = username, Password = password });
            currentUser = UserDatabaseConnection.Table<User>().Where(x => (x.Name == username)).First();
            currentUser.Password = password;
            UserDatabaseConnection.Update(currentUser);
        }

        // Passwords are kept as "salt:hash" (PBKDF2); a password stored before that is compared as it is and
        // hashed at the user's next login.
        public static String HashPassword(String password) {
            // A new random 16-byte salt on each call means the same password hashes to a different
            // string every time, so a stored value can only be checked by rehashing with its own
            // salt.
            return HashPassword(password, RandomNumberGenerator.GetBytes(16));
        }
        private static String HashPassword(String password, byte[] salt) {
            // PBKDF2 with SHA-256, 600000 iterations and a 32-byte key; the result is 24 Base64
            // characters of salt, a colon and 44 of hash, 69 characters in all.
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 600000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }
        public static bool CheckPassword(User user, String password) {
            String[] parts = user?.Password?.Split(':');
            byte[] salt = new byte[16];
            // The hashed form needs exactly two colon-separated parts whose first decodes to
            // exactly 16 bytes. A stored "abc" splits into one part, so the plain comparison runs;
            // a longer salt fails to decode into the 16-byte buffer. A null user gives false for
            // any non-null password.
            if (parts?.Length != 2 || !Convert.TryFromBase64String(parts[0], salt, out int length) || length != 16) {
                return user?.Password == password;
            }
            // Rehashing with the stored salt reproduces the whole stored string only for the right
            // password.
            return HashPassword(password, salt) == user.Password;
        }

        /// <summary>
        /// Returns null for a null or empty name and when no row matches; otherwise the first
        /// matching row.
        /// </summary>
        public User GetUser(string username) {
            if (username == null || username == "") {
                return null;
            }
            username = username.ToUpper();
            String query = "select * from User WHERE Name=?";
            List<User> users = UserDatabaseConnection.Query<User>(query, username);
            if (users.Count > 0) {
                return users[0];
            }
            return null;
        }
        public void UpdateUser(User user) {
            UserDatabaseConnection.Update(user);
        }

        public List<User> GetUsers() {
            String query = "select * from User";
            return UserDatabaseConnection.Query<User>(query);
        }

        #region Trainingsdata
        public void InsertTrainingsData(TrainingsData trainingsData) {
            UserDatabaseConnection.Insert(trainingsData);
        }
        /// <summary>
        /// Reads the row id straight after Insert on the same connection; the id belongs to this
        /// row as long as no other insert runs on the connection in between.
        /// </summary>
        public void InsertTrainingsData(TrainingsData trainingsData, out int id) {
            UserDatabaseConnection.Insert(trainingsData);
            id = GetLastInsertedRowID();
        }
        public void ClearTrainingsData() {
            UserDatabaseConnection.Execute($"DELETE FROM TrainingsData WHERE UserID={currentUser.Id}");
        }
        public List<TrainingsData> GetTrainingsData() {
            String query = $"SELECT * from TrainingsData WHERE UserID={currentUser.Id}";
            return UserDatabaseConnection.Query<TrainingsData>(query);
        }
        #endregion
        #region Rotationdata
        public void InsertRotationData(RotationData rotationData) {
            UserDatabaseConnection.Insert(rotationData);
        }
        public void InsertRotationData(RotationData rotationData, out int id) {
            UserDatabaseConnection.Insert(rotationData);
            id = GetLastInsertedRowID();
        }
        public void DropRotationData(int resetRotationID) {
            UserDatabaseConnection.Execute($"DELETE FROM RotationData WHERE Id={resetRotationID}");
        }
        public List<RotationData> GetRotationData() {
            String query = $"SELECT * from RotationData WHERE UserID={currentUser.Id}";
            return UserDatabaseConnection.Query<RotationData>(query);
        }
        public void InsertResettableRotationData(ResettableRotationData rotationData) {
            UserDatabaseConnection.Insert(rotationData);
        }

        public void InsertAllResettableRotationData(System.Collections.Generic.IEnumerable<ResettableRotationData> rotationData) {
            UserDatabaseConnection.InsertAll(rotationData);
        }
        public System.Threading.Tasks.Task<bool> InsertAllResettableRotationDataAsync(System.Collections.Generic.IEnumerable<ResettableRotationData> data) {
            System.Threading.Tasks.TaskCompletionSource<bool> task = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // InsertAll runs in a task started by Task.Factory.StartNew, and the returned task
            // completes with true after InsertAll returns, so StopSaving in RotationDataManager
            // resumes only after the whole batch has been written.
            System.Threading.Tasks.Task.Factory.StartNew(async () => {
                UserDatabaseConnection.InsertAll(data);
                task.SetResult(true);
            });
            return task.Task;
        }

        public void InsertResettableRotationData(ResettableRotationData rotationData, out int id) {
            UserDatabaseConnection.Insert(rotationData);
            id = GetLastInsertedRowID();
        }
        public List<ResettableRotationData> GetResettableRotationData() {
            String query = $"SELECT * from ResettableRotationData WHERE UserID={currentUser.Id}";
            return UserDatabaseConnection.Query<ResettableRotationData>(query);
        }
        #endregion
        #region Force

        public void InsertForceData(Force.ForceSaveData data) {
            UserDatabaseConnection.Insert(data);
        }
        public void InsertAllForceData(System.Collections.Generic.IEnumerable<Force.ForceSaveData> data) {
            UserDatabaseConnection.InsertAll(data);
        }
        /// <summary>
        /// Same pattern as the rotation batch, used by ForceDataManager.StopSaving.
        /// </summary>
        public System.Threading.Tasks.Task<bool> InsertAllForceDataAsync(System.Collections.Generic.IEnumerable<Force.ForceSaveData> data) {
            System.Threading.Tasks.TaskCompletionSource<bool> task = new System.Threading.Tasks.TaskCompletionSource<bool>();
            System.Threading.Tasks.Task.Factory.StartNew(async () => {
                UserDatabaseConnection.InsertAll(data);
                task.SetResult(true);
            });
            return task.Task;
        }
        public List<Force.ForceSaveData> GetForceData() {
            String query = $"SELECT * from ForceSaveData WHERE UserID={currentUser.Id}";
            return UserDatabaseConnection.Query<Force.ForceSaveData>(query);
        }
        #endregion

        /// <summary>
        /// last_insert_rowid() gives the rowid of the most recent insert on this connection.
        /// </summary>
        private int GetLastInsertedRowID() {
            return UserDatabaseConnection.ExecuteScalar<int>("select last_insert_rowid()");
        }
        /// <summary>
        /// Guards against a connection that was never opened.
        /// </summary>
        public void Close() {
            if (UserDatabaseConnection != null) {
                UserDatabaseConnection.Close();
            }
        }

        private void OnDestroy() {
            Close();
        }
        /// <summary>
        /// Null until Login runs; the data managers also read its Id when they tag new rows.
        /// </summary>
        public User currentUser;
        public static LocalDatabaseManager instance;
        /// <summary>
        /// Opening the connection in Awake lets other components use instance from their Start and
        /// glove callbacks.
        /// </summary>
        private void Awake() {
            Init();
        }
    }
}
