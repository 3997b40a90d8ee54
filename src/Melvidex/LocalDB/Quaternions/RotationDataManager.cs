/*
 * Records full hand rotations, each linked to an optional reset snapshot. StartCollectingResetData
 * opens a window in which each glove reset event, through OnReset, replaces resetRotation with the
 * current joint rotations. StopCollectingResetData inserts that snapshot and keeps its row id in
 * resetRotationID. Between StartSaving and StopSaving, each glove sample becomes a
 * ResettableRotationData row tagged with that id, buffered when saveAtTheEnd is set and inserted
 * at once otherwise. Both callbacks only queue closures that Update runs, and nothing is stored
 * while shouldSaveEver is off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Melvidex.CGlove;
using UnityEngine;

namespace Melvidex.LocalDB.Quaternions {
	public class RotationDataManager : MonoBehaviour {
		public static RotationDataManager instance;


		public int resetRotationID;


		public bool shouldSaveEver;
		public bool saveAtTheEnd;

		RotationData resetRotation;
		public bool ShouldSave { get; private set; }

		public bool ShouldSaveReset { get; private set; }	
	
		void Awake() {
			Init();
		}

		void Start() {
			Glove.Any.Subscribe(GloveDataCallback);
			Glove.Any.SubscribeOnReset(OnReset);
		}

		public void StartCollectingResetData() {
			ShouldSaveReset = true;
			resetRotation = new RotationData();
		}

		/// <summary>
		/// If no reset event arrived since StartCollectingResetData, the row inserted is the empty
		/// RotationData created there.
		/// </summary>
		public void StopCollectingResetData() {
			ShouldSaveReset = false;

			LocalDatabaseManager.instance.InsertRotationData(resetRotation, out var id);
			resetRotationID = id;
		}
		private void OnReset(Glove glove) {
			var data = glove.data;
			actions.Enqueue(() => {
				if (ShouldSaveReset && shouldSaveEver) {
					try {
						var rotations = GetRotations(data);
						resetRotation = new RotationData(LocalDatabaseManager.instance.currentUser.Id, DateTime.Now, rotations);
					} catch(Exception e) {
						Debug.LogError(e);
					}
				}
			});
		}

		private void GloveDataCallback(Glove glove) {
			var data = glove.data;
			actions.Enqueue(() => {
				if (ShouldSave && shouldSaveEver && Glove.AnyData != null) {
					try {
						var rotations = GetRotations(data);

						if (saveAtTheEnd) {
							saveDataBuffer.Add(GetResettableRotationData(rotations));
						} else {
							InsertRotationData(rotations);
						}
					} catch (Exception e) {
						Debug.LogError(e);
					}
				}
			});
		}

		/// <summary>
		/// Takes the absolute rotation of the same twelve joints that QuaternionSaveData holds; the
		/// wrist comes from wristRotation instead of the indexer.
		/// </summary>
		private static Quaternions.QuaternionSaveData GetRotations(GloveData data) {
			return new QuaternionSaveData {
				thumbBase = data[Fingerpart.thumbBase].absolute,
				thumbCenter = data[Fingerpart.thumbCenter].absolute,
				thumbTop = data[Fingerpart.thumbTop].absolute,
				indexBase = data[Fingerpart.indexBase].absolute,
				indexCenter = data[Fingerpart.indexCenter].absolute,
				middleBase = data[Fingerpart.middleBase].absolute,
				middleCenter = data[Fingerpart.middleCenter].absolute,
				ringBase = data[Fingerpart.ringBase].absolute,
				ringCenter = data[Fingerpart.ringCenter].absolute,
				pinkyBase = data[Fingerpart.pinkyBase].absolute,
				pinkyCenter = data[Fingerpart.pinkyCenter].absolute,
				wrist = data.wristRotation.absolute
			};
		}
		public void StartSaving() {
			ShouldSave = true;
			// Zeroing here means a reset snapshot must be stored after StartSaving for the samples
			// to reference it; otherwise they carry 0.
			resetRotationID = 0;
			saveDataBuffer = new List<ResettableRotationData>();
		}

		public async System.Threading.Tasks.Task StopSaving() {
			ShouldSave = false;
			resetRotationID = 0;
			if (saveAtTheEnd) {
				await LocalDatabaseManager.instance.InsertAllResettableRotationDataAsync(saveDataBuffer);
			}
		}

		private void Init() {
			resetRotationID = 0;
			instance = this;
		}
		private ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

		private void Update() {
			while(actions.Count > 0) {
				Action a;
				if(actions.TryDequeue(out a)) {
					a();
				}
			}
		}
		public void InsertRotationData(QuaternionSaveData quaternionSaveData)
		{
			var rotationData = GetResettableRotationData(quaternionSaveData);
			LocalDatabaseManager.instance.InsertResettableRotationData(rotationData);
		}

		private ResettableRotationData GetResettableRotationData(QuaternionSaveData quaternionSaveData) {
			// resetRotationID is read when the queued closure runs, so samples processed before
			// StopCollectingResetData keep the earlier value.
			return new ResettableRotationData(LocalDatabaseManager.instance.currentUser.Id, resetRotationID, DateTime.Now, quaternionSaveData);
		}
		public List<ResettableRotationData> saveDataBuffer = new List<ResettableRotationData>();
	}
}
