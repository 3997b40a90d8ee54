/*
 * Round-trips any object through DataContractSerializer XML bytes; ConvertToObject needs the same
 * type T the bytes were written with, or reading fails.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Melvidex.LocalDB {
	public static class ByteConversion {
		public static byte[] ConvertToByteArray<T>(T obj) {
			using (var stream = new MemoryStream()) {
				new DataContractSerializer(typeof(T)).WriteObject(stream, obj);
				return stream.ToArray();
			}
		}

		public static T ConvertToObject<T>(byte[] data) {
			using (var stream = new MemoryStream(data)) {
				return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
			}
		}
	}
}
