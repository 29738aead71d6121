/*
 * Supplies the program's fixed strings from one byte array, which DamageIndicator uses as paths,
 * settings keys, sound names and a message prefix. The static constructor restores the array once
 * by XOR-ing each byte with its index and 170. Each GetStringN method then decodes a fixed UTF-8
 * slice of that array on its first call and keeps the result in cachedStrings[N]. The nineteen
 * slices lie end to end, from offset 0 up to the 205-byte end of the array.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Resources {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class StringTable {
		/// <summary>
		/// Holds the restored bytes after the static constructor runs, and LoadString reads from
		/// it.
		/// </summary>
		internal static byte[] encodedBytes;
		/// <summary>
		/// One slot per getter, which stays null until that getter first runs.
		/// </summary>
		internal static string[] cachedStrings;
		static StringTable() {
			// The size 19 must match the number of GetStringN methods.
			cachedStrings = new string[19];
			byte[] data = new byte[] {
				194,
				194,
				220,
				193,
				221,
				220,
				207,
				223,
				203,
				211,
				212,
				210,
				226,
				198,
				201,
				196,
				221,
				222,
				241,
				215,
				218,
				214,
				223,
				220,
				198,
				220,
				194,
				231,
				152,
				222,
				218,
				220,
				169,
				164,
				167,
				180,
				237,
				224,
				224,
				226,
				240,
				220,
				232,
				228,
				231,
				227,
				231,
				234,
				246,
				244,
				234,
				198,
				250,
				250,
				253,
				249,
				241,
				252,
				252,
				254,
				228,
				200,
				245,
				231,
				135,
				132,
				154,
				138,
				129,
				131,
				131,
				159,
				189,
				139,
				133,
				128,
				138,
				147,
				140,
				131,
				149,
				149,
				140,
				166,
				147,
				150,
				146,
				155,
				157,
				157,
				132,
				174,
				155,
				150,
				140,
				157,
				163,
				191,
				151,
				186,
				161,
				186,
				162,
				169,
				157,
				162,
				163,
				181,
				175,
				177,
				161,
				187,
				168,
				165,
				156,
				184,
				179,
				190,
				187,
				184,
				155,
				189,
				180,
				184,
				181,
				182,
				160,
				186,
				88,
				11,
				97,
				103,
				103,
				15,
				64,
				66,
				67,
				71,
				0,
				68,
				84,
				85,
				75,
				87,
				0,
				69,
				75,
				71,
				30,
				82,
				76,
				81,
				87,
				82,
				84,
				84,
				68,
				85,
				91,
				84,
				120,
				111,
				100,
				108,
				111,
				107,
				105,
				127,
				96,
				108,
				97,
				115,
				98,
				88,
				96,
				96,
				123,
				111,
				112,
				106,
				65,
				118,
				127,
				114,
				124,
				87,
				113,
				124,
				119,
				112,
				113,
				92,
				4,
				15,
				1,
				10,
				15,
				27,
				3,
				31,
				52,
				77,
				23,
				0,
				16
			};
			// XOR with the index and the constant 170 is its own inverse, so one pass over the
			// stored table yields the bytes the getters slice.
			for (int index = 0; index < data.Length; index++)
				data[index] = (byte) (data[index]^index^170);
			encodedBytes = data;
		}

		/// <summary>
		/// Decodes length bytes starting at offset as UTF-8, so length counts bytes rather than
		/// characters. The result is stored in its slot before being returned.
		/// </summary>
		private static string LoadString(int slot, int offset, int length) {
			string value = Encoding.UTF8.GetString(encodedBytes, offset, length);
			cachedStrings[slot] = value;
			return value;
		}

		/// <summary>
		/// Each getter uses ?? so its slice is decoded only while the slot is still null. The cache
		/// has no lock, so concurrent first calls may each decode and store the same value.
		/// </summary>
		public static string GetString0() {
			return cachedStrings[0] ?? LoadString(0, 0, 3);
		}

		public static string GetString1() {
			return cachedStrings[1] ?? LoadString(1, 3, 2);
		}

		public static string GetString2() {
			return cachedStrings[2] ?? LoadString(2, 5, 7);
		}

		public static string GetString3() {
			return cachedStrings[3] ?? LoadString(3, 12, 20);
		}

		public static string GetString4() {
			return cachedStrings[4] ?? LoadString(4, 32, 1);
		}

		public static string GetString5() {
			return cachedStrings[5] ?? LoadString(5, 33, 2);
		}

		public static string GetString6() {
			return cachedStrings[6] ?? LoadString(6, 35, 1);
		}

		public static string GetString7() {
			return cachedStrings[7] ?? LoadString(7, 36, 10);
		}

		public static string GetString8() {
			return cachedStrings[8] ?? LoadString(8, 46, 10);
		}

		public static string GetString9() {
			return cachedStrings[9] ?? LoadString(9, 56, 11);
		}

		public static string GetString10() {
			return cachedStrings[10] ?? LoadString(10, 67, 12);
		}

		public static string GetString11() {
			return cachedStrings[11] ?? LoadString(11, 79, 8);
		}

		public static string GetString12() {
			return cachedStrings[12] ?? LoadString(12, 87, 8);
		}

		public static string GetString13() {
			return cachedStrings[13] ?? LoadString(13, 95, 16);
		}

		public static string GetString14() {
			return cachedStrings[14] ?? LoadString(14, 111, 38);
		}

		public static string GetString15() {
			return cachedStrings[15] ?? LoadString(15, 149, 13);
		}

		public static string GetString16() {
			return cachedStrings[16] ?? LoadString(16, 162, 23);
		}

		public static string GetString17() {
			return cachedStrings[17] ?? LoadString(17, 185, 16);
		}

		public static string GetString18() {
			return cachedStrings[18] ?? LoadString(18, 201, 4);
		}
	}

}
