/*
 * A SQLite row holding one sample of the five fingertip forces for a user, stamped with the time
 * it was processed; the database assigns Id on insert.
 */
using System;
using SqliteForUnity3D;

namespace Melvidex.LocalDB.Force {
	[System.Serializable]
	public class ForceSaveData {
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary> Not a channging id </summary>
		public int UserID { get; set; }
		public DateTime TimeStamp { get; set; }

		public float Thumb { get; set; }
		public float Index { get; set; }
		public float Middle { get; set; }
		public float Ring { get; set; }
		public float Pinky { get; set; }

		public ForceSaveData(int userID, DateTime timeStamp, float thumb, float index, float middle, float ring, float pinky) {
			UserID = userID;
			TimeStamp = timeStamp;
			Thumb = thumb;
			Index = index;
			Middle = middle;
			Ring = ring;
			Pinky = pinky;
		}

		/// <summary>
		/// The parameterless constructor lets the library create rows when it reads query results.
		/// </summary>
		public ForceSaveData() { }
	}
}
