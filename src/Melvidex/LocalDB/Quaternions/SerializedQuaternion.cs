/*
 * Copies a Unity Quaternion's four components into plain fields so it can be serialized, and back
 * unchanged.
 */
using System;
using UnityEngine;

namespace Melvidex.LocalDB.Quaternions {
	[Serializable]
	public struct SerializedQuaternion {
		public float x, y, z, w;

		public SerializedQuaternion(Quaternion quaternion) {
			x = quaternion.x;
			y = quaternion.y;
			z = quaternion.z;
			w = quaternion.w;
		}

		public Quaternion ToQuaternion() {
			return new Quaternion(x, y, z, w);
		}
	}
}
