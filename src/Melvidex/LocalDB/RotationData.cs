/*
 * A SQLite row holding one snapshot of a user's joint rotations as a byte blob in Data, with an Id
 * the database assigns.
 */
using System;
using Melvidex.LocalDB.Quaternions;
using SqliteForUnity3D;

namespace Melvidex.LocalDB {
	[Serializable]
	public class RotationData {

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public long UserID { get; set; }

		public DateTime TimeStamp { get; set; }

		public byte[] Data { get; set; }

		public RotationData() { }

		public RotationData(int userID, DateTime timeStamp, byte[] data)
		{
			UserID = userID;
			TimeStamp = timeStamp;
			Data = data;
		}

		/// <summary>
		/// Wraps the rotations in SerializedQuaternionSaveData and serializes that with
		/// ByteConversion; GetSaveData reverses both steps.
		/// </summary>
		public RotationData(int userID, DateTime timeStamp, QuaternionSaveData quaternionSaveData) : this(userID, timeStamp, ByteConversion.ConvertToByteArray(new SerializedQuaternionSaveData(quaternionSaveData)))
		{	
		}

		public QuaternionSaveData GetSaveData() {
			return ByteConversion.ConvertToObject<SerializedQuaternionSaveData>(Data).ToQuaternionSaveData();
		}
	}
}
