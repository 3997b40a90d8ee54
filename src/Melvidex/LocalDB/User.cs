/*
 * One SQLite row per account; Name is unique and stored upper-cased, and Password holds the string
 * HashPassword produces.
 */
using SqliteForUnity3D;
using UnityEngine;

using System;

namespace Melvidex.LocalDB  {
	[Serializable]
	public class User
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }



		[Unique]
		public String Name { get; set; }

		public String Password { get; set; }

		public String Email { get; set; }
		public bool HideWelcomeScreen { get; set; }

		public User() { }
	}
}
