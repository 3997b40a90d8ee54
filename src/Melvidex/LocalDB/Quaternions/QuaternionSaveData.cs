/*
 * Holds one rotation for each tracked joint, eleven finger joints plus the wrist, generic over how
 * each rotation is represented. QuaternionSaveData uses Unity quaternions while the app works with
 * them. The serializable SerializedQuaternionSaveData is the form that RotationData turns into
 * bytes. Its constructor and ToQuaternionSaveData convert between the two forms field by field.
 */
using System;
using UnityEngine;

namespace Melvidex.LocalDB.Quaternions {
	[Serializable]
	public class GenericQuaternionSaveData<T> {
		/// <summary>
		/// Only the thumb has a top joint here. A new field must also be added to both conversions
		/// below and to GetRotations in RotationDataManager, or it is never stored.
		/// </summary>
		public T thumbBase, thumbCenter, thumbTop, indexBase, indexCenter, middleBase, middleCenter, ringBase, ringCenter, pinkyBase, pinkyCenter, wrist;
	}
	public class QuaternionSaveData : GenericQuaternionSaveData<Quaternion> { }

	[Serializable]
	public class SerializedQuaternionSaveData : GenericQuaternionSaveData<SerializedQuaternion> {
		public SerializedQuaternionSaveData(QuaternionSaveData quaternionSaveData)
		{
			thumbBase = new SerializedQuaternion(quaternionSaveData.thumbBase);
			thumbCenter = new SerializedQuaternion(quaternionSaveData.thumbCenter);
			thumbTop = new SerializedQuaternion(quaternionSaveData.thumbTop);
			indexBase = new SerializedQuaternion(quaternionSaveData.indexBase);
			indexCenter = new SerializedQuaternion(quaternionSaveData.indexCenter);
			middleBase = new SerializedQuaternion(quaternionSaveData.middleBase);
			middleCenter = new SerializedQuaternion(quaternionSaveData.middleCenter);
			ringBase = new SerializedQuaternion(quaternionSaveData.ringBase);
			ringCenter = new SerializedQuaternion(quaternionSaveData.ringCenter);
			pinkyBase = new SerializedQuaternion(quaternionSaveData.pinkyBase);
			pinkyCenter = new SerializedQuaternion(quaternionSaveData.pinkyCenter);
			wrist = new SerializedQuaternion(quaternionSaveData.wrist);
		}

		/// <summary>
		/// Inverse of the constructor, used when RotationData.GetSaveData reads a stored row back.
		/// </summary>
		public QuaternionSaveData ToQuaternionSaveData() {
			return new QuaternionSaveData {
				thumbBase = thumbBase.ToQuaternion(),
				thumbCenter = thumbCenter.ToQuaternion(),
				thumbTop = thumbTop.ToQuaternion(),
				indexBase = indexBase.ToQuaternion(),
				indexCenter = indexCenter.ToQuaternion(),
				middleBase = middleBase.ToQuaternion(),
				middleCenter = middleCenter.ToQuaternion(),
				ringBase = ringBase.ToQuaternion(),
				ringCenter = ringCenter.ToQuaternion(),
				pinkyBase = pinkyBase.ToQuaternion(),
				pinkyCenter = pinkyCenter.ToQuaternion(),
				wrist = wrist.ToQuaternion()
			};
		}
	}
}
