/*
 * Records fingertip forces from a glove into the local database while a saving session is open.
 * Start subscribes GloveDataCallback, which only queues a closure; Update runs the queued
 * closures, and that is where each record is built and stored. Samples are kept only between
 * StartSaving and StopSaving, and only while shouldSaveEver is set. With saveAtTheEnd set, they
 * collect in saveDataBuffer and StopSaving writes them in one batch; otherwise each is inserted at
 * once.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using UnityEngine;

using System.Collections.Generic;
using Melvidex.CGlove;

namespace Melvidex.LocalDB.Force {

	public class ForceDataManager : MonoBehaviour {
		public static ForceDataManager instance;


		public bool shouldSaveEver;
		public bool saveAtTheEnd;
		public bool ShouldSave { get; private set; }
	
        void Awake() {
			instance = this;
		}

		void Start() {
			Glove.Any.Subscribe(GloveDataCallback);
		}

		public void StartSaving() {
			ShouldSave = true;
			saveDataBuffer = new List<ForceSaveData>();
        }

		public async Task StopSaving() {
			ShouldSave = false;

			if (saveAtTheEnd) {
				await LocalDatabaseManager.instance.InsertAllForceDataAsync(saveDataBuffer);
			}
		}

		private void GloveDataCallback(Glove glove) {
			var data = glove.data;
			actions.Enqueue(() => {
				// The flags are read when Update runs the closure, not when the glove reported, so
				// a sample still queued when StopSaving runs is dropped.
				if (shouldSaveEver && ShouldSave) {
					try {
						if (Glove.AnyData != null) {
							var dataSave = new ForceSaveData(LocalDatabaseManager.instance.currentUser.Id, DateTime.Now,
								data.GetForce(Fingerpart.thumbTop),
								data.GetForce(Fingerpart.indexTop),
								data.GetForce(Fingerpart.middleTop),
								data.GetForce(Fingerpart.ringTop),
								data.GetForce(Fingerpart.pinkyTop));

							if (saveAtTheEnd) {
								saveDataBuffer.Add(dataSave);
							} else {
								InsertForceData(dataSave);
							}
						}
					} catch (Exception e) {
						Debug.LogError(e);
					}
				}
			});
		}

		public void InsertForceData(ForceSaveData data) {
			LocalDatabaseManager.instance.InsertForceData(data);
		}

		private ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

		private void Update() {
			while (actions.Count > 0) {
				Action a;
				if (actions.TryDequeue(out a)) {
					a();
				}
			}
		}

		public List<ForceSaveData> saveDataBuffer = new List<ForceSaveData>();
	}
}
