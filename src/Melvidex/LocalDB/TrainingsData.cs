/*
 * One training row: Id is assigned on insert, and UserID ties it to a user.
 */
using System;

namespace Melvidex.LocalDB {
	[Serializable]
	public class TrainingsData {
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public int UserID { get; set; }

		public DateTime TimeStamp { get; set; }

		public byte[] Data { get; set; }
	}
}
