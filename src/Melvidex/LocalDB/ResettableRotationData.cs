using System;
using Melvidex.LocalDB.Quaternions;
using UnityEngine;
using UnityEngine.UI;

namespace Melvidex.LocalDB {
	/// <summary>
	/// A rotation row that also points to the RotationData row of the reset it belongs to.
	/// </summary>
	public class ResettableRotationData : RotationData {

		/// The forreign key for this row. References a perticular reset
		public int ResetRotationID { get; set; }
		public ResettableRotationData(int userID, int resetRotationID, DateTime timeStamp, QuaternionSaveData quaternionSaveData) : base(userID, timeStamp, quaternionSaveData)
		{
			// 0 when saved without a reset link.
			ResetRotationID = resetRotationID;
		}

		public ResettableRotationData() : base() { }
	}
}
