/*
 * Holds the fixed byte sequences sent as device commands, as public static arrays grouped by
 * shared leading bytes. Several arrays are other arrays joined together, so editing a shared
 * sub-sequence means editing every array that repeats it. The fields are not readonly, so changing
 * an element changes it for every caller.
 */
namespace Commands
{
	internal class CommandBytes
	{
		/// <summary>
		/// The GsIdType arrays share the prefix 29, 73 and differ only in the third byte, which
		/// equals the number in the name; PrinterIdCmd repeats GsIdType4 byte for byte.
		/// </summary>
		public static byte[] GsIdType1 = new byte[]
		{
			29,
			73,
			1
		};

		public static byte[] GsIdType2 = new byte[]
		{
			29,
			73,
			2
		};

		public static byte[] GsIdType3 = new byte[]
		{
			29,
			73,
			3
		};

		public static byte[] GsIdType4 = new byte[]
		{
			29,
			73,
			4
		};

		public static byte[] GsIdType5 = new byte[]
		{
			29,
			73,
			5
		};

		public static byte[] GsIdType18 = new byte[]
		{
			29,
			73,
			18
		};

		public static byte[] GsIdType65 = new byte[]
		{
			29,
			73,
			65
		};

		public static byte[] GsIdType66 = new byte[]
		{
			29,
			73,
			66
		};

		public static byte[] GsIdType68 = new byte[]
		{
			29,
			73,
			68
		};

		/// <summary>
		/// The GsExtType arrays insert 168 after the shared prefix and end with the number in the
		/// name.
		/// </summary>
		public static byte[] GsExtType12 = new byte[]
		{
			29,
			73,
			168,
			12
		};

		public static byte[] GsExtType1 = new byte[]
		{
			29,
			73,
			168,
			1
		};

		public static byte[] GsExtType2 = new byte[]
		{
			29,
			73,
			168,
			2
		};

		public static byte[] GsExtType3 = new byte[]
		{
			29,
			73,
			168,
			3
		};

		public static byte[] GsExtType4 = new byte[]
		{
			29,
			73,
			168,
			4
		};

		public static byte[] GsExtType5 = new byte[]
		{
			29,
			73,
			168,
			5
		};

		public static byte[] GsExtType8 = new byte[]
		{
			29,
			73,
			168,
			8
		};

		/// <summary>
		/// The GsExtSubType arrays extend the 168 group with a fixed 7 and then the subtype number,
		/// five bytes each.
		/// </summary>
		public static byte[] GsExtSubType1 = new byte[]
		{
			29,
			73,
			168,
			7,
			1
		};

		public static byte[] GsExtSubType2 = new byte[]
		{
			29,
			73,
			168,
			7,
			2
		};

		public static byte[] GsExtSubType3 = new byte[]
		{
			29,
			73,
			168,
			7,
			3
		};

		public static byte[] GsExtSubType4 = new byte[]
		{
			29,
			73,
			168,
			7,
			4
		};

		/// <summary>
		/// The LabelCmd arrays are fourteen bytes that match except for the last byte, which is the
		/// digit in the name.
		/// </summary>
		public static byte[] LabelCmd0 = new byte[]
		{
			29,
			72,
			76,
			65,
			66,
			65,
			85,
			32,
			108,
			97,
			98,
			97,
			117,
			0
		};

		public static byte[] LabelCmd1 = new byte[]
		{
			29,
			72,
			76,
			65,
			66,
			65,
			85,
			32,
			108,
			97,
			98,
			97,
			117,
			1
		};

		public static byte[] LabelCmd3 = new byte[]
		{
			29,
			72,
			76,
			65,
			66,
			65,
			85,
			32,
			108,
			97,
			98,
			97,
			117,
			3
		};

		public static byte[] LabelCmd2 = new byte[]
		{
			29,
			72,
			76,
			65,
			66,
			65,
			85,
			32,
			108,
			97,
			98,
			97,
			117,
			2
		};

		public static byte[] LabelCmd5 = new byte[]
		{
			29,
			72,
			76,
			65,
			66,
			65,
			85,
			32,
			108,
			97,
			98,
			97,
			117,
			5
		};

		/// <summary>
		/// The Cut arrays use 169 where the GsExt arrays use 168; CutCmd12 has no trailing byte,
		/// CutCmd1 to CutCmd5 end in one zero and CutCmd8 ends in three.
		/// </summary>
		public static byte[] CutCmd12 = new byte[]
		{
			29,
			73,
			169,
			12
		};

		public static byte[] CutCmd1 = new byte[]
		{
			29,
			73,
			169,
			1,
			0
		};

		public static byte[] CutCmd2 = new byte[]
		{
			29,
			73,
			169,
			2,
			0
		};

		public static byte[] CutCmd3 = new byte[]
		{
			29,
			73,
			169,
			3,
			0
		};

		public static byte[] CutCmd4 = new byte[]
		{
			29,
			73,
			169,
			4,
			0
		};

		public static byte[] CutCmd5 = new byte[]
		{
			29,
			73,
			169,
			5,
			0
		};

		public static byte[] CutCmd8 = new byte[]
		{
			29,
			73,
			169,
			8,
			0,
			0,
			0
		};

		/// <summary>
		/// CutSubCmd1 stops at the subtype byte, while each CutSubCmdFeed variant adds one zero
		/// after it.
		/// </summary>
		public static byte[] CutSubCmd1 = new byte[]
		{
			29,
			73,
			169,
			7,
			1
		};

		public static byte[] CutSubCmd1Feed = new byte[]
		{
			29,
			73,
			169,
			7,
			1,
			0
		};

		public static byte[] CutSubCmd2Feed = new byte[]
		{
			29,
			73,
			169,
			7,
			2,
			0
		};

		public static byte[] CutSubCmd3Feed = new byte[]
		{
			29,
			73,
			169,
			7,
			3,
			0
		};

		public static byte[] CutSubCmd4Feed = new byte[]
		{
			29,
			73,
			169,
			7,
			4,
			0
		};

		/// <summary>
		/// LabelInitCmd, LabelEndCmd, LabelSpecialCmd and LabelPageCmd end in the same ten bytes
		/// and differ only in their leading bytes; only LabelInitCmd has a zero before that tail.
		/// </summary>
		public static byte[] LabelInitCmd = new byte[]
		{
			29,
			73,
			161,
			0,
			76,
			65,
			66,
			65,
			85,
			76,
			65,
			66,
			65,
			85
		};

		public static byte[] InitCmd = new byte[]
		{
			27,
			64
		};

		public static byte[] LabelEndCmd = new byte[]
		{
			29,
			73,
			192,
			76,
			65,
			66,
			65,
			85,
			76,
			65,
			66,
			65,
			85
		};

		public static byte[] StatusCmd = new byte[]
		{
			29,
			73,
			112
		};

		/// <summary>
		/// 170 is also the default reply byte that SerialConnection.SendAndExpectAcks and
		/// SendAndCheckReply compare against.
		/// </summary>
		public static byte[] AckCmd = new byte[]
		{
			170
		};

		public static byte[] FeedCmd = new byte[]
		{
			11
		};

		/// <summary>
		/// OpenDrawerCmd2 and ImageEscCmd hold the same two bytes.
		/// </summary>
		public static byte[] OpenDrawerCmd1 = new byte[]
		{
			27,
			236
		};

		public static byte[] OpenDrawerCmd2 = new byte[]
		{
			27,
			238
		};

		/// <summary>
		/// MultiFeedCmd is FeedCmd1, FeedCmd2 and FeedCmd31 joined in that order.
		/// </summary>
		public static byte[] MultiFeedCmd = new byte[]
		{
			29,
			73,
			21,
			1,
			29,
			73,
			21,
			2,
			29,
			73,
			21,
			31
		};

		/// <summary>
		/// PaddedMultiFeedCmd is MultiFeedCmd with two zero bytes before each of its three feed
		/// commands, eighteen bytes in all.
		/// </summary>
		public static byte[] PaddedMultiFeedCmd = new byte[]
		{
			0,
			0,
			29,
			73,
			21,
			1,
			0,
			0,
			29,
			73,
			21,
			2,
			0,
			0,
			29,
			73,
			21,
			31
		};

		/// <summary>
		/// ItemCodeCmd is two zeros, FeedCmd1, two zeros, FeedCmd3, an eleven-byte payload, three
		/// zeros and FeedCmd31, thirty bytes in all.
		/// </summary>
		public static byte[] ItemCodeCmd = new byte[]
		{
			0,
			0,
			29,
			73,
			21,
			1,
			0,
			0,
			29,
			73,
			21,
			3,
			51,
			48,
			48,
			56,
			100,
			49,
			48,
			48,
			48,
			48,
			48,
			0,
			0,
			0,
			29,
			73,
			21,
			31
		};

		/// <summary>
		/// FeedTypeCmd is FeedCmd1 followed by FeedCmd3.
		/// </summary>
		public static byte[] FeedTypeCmd = new byte[]
		{
			29,
			73,
			21,
			1,
			29,
			73,
			21,
			3
		};

		public static byte[] FeedCmd1 = new byte[]
		{
			29,
			73,
			21,
			1
		};

		public static byte[] FeedCmd2 = new byte[]
		{
			29,
			73,
			21,
			2
		};

		public static byte[] FeedCmd3 = new byte[]
		{
			29,
			73,
			21,
			3
		};

		public static byte[] FeedCmd31 = new byte[]
		{
			29,
			73,
			21,
			31
		};

		public static byte[] PrintDensityCmd = new byte[]
		{
			28,
			204
		};

		public static byte[] PrintModeCmd = new byte[]
		{
			29,
			73,
			16,
			0
		};

		/// <summary>
		/// ImageCmd and ImageScaleCmd differ only in the last byte, 1 against 0; CodePageCmd and
		/// CodePageSelectCmd pair up the same way.
		/// </summary>
		public static byte[] ImageCmd = new byte[]
		{
			31,
			114,
			1
		};

		public static byte[] ImageScaleCmd = new byte[]
		{
			31,
			114,
			0
		};

		public static byte[] ImageEscCmd = new byte[]
		{
			27,
			238
		};

		public static byte[] PrinterIdCmd = new byte[]
		{
			29,
			73,
			4
		};

		public static byte[] BarcodeCmd1 = new byte[]
		{
			31,
			40,
			66,
			2,
			0,
			48,
			65
		};

		public static byte[] BarcodeCmd2 = new byte[]
		{
			31,
			40,
			66,
			2,
			0,
			48,
			66
		};

		public static byte[] CodePageCmd = new byte[]
		{
			31,
			67,
			0
		};

		public static byte[] CodePageSelectCmd = new byte[]
		{
			31,
			67,
			1
		};

		/// <summary>
		/// The Pulse arrays all end in 85, 170; only the first byte differs: 2, 5, 1 and 0 for
		/// PulseCmd1 to PulseCmd4.
		/// </summary>
		public static byte[] PulseCmd1 = new byte[]
		{
			2,
			85,
			170
		};

		public static byte[] LabelSpecialCmd = new byte[]
		{
			29,
			73,
			128,
			76,
			65,
			66,
			65,
			85,
			76,
			65,
			66,
			65,
			85
		};

		public static byte[] PulseCmd2 = new byte[]
		{
			5,
			85,
			170
		};

		public static byte[] PulseCmd3 = new byte[]
		{
			1,
			85,
			170
		};

		public static byte[] PulseCmd4 = new byte[]
		{
			0,
			85,
			170
		};

		public static byte[] LabelPageCmd = new byte[]
		{
			27,
			234,
			76,
			65,
			66,
			65,
			85,
			76,
			65,
			66,
			65,
			85
		};

		public static byte[] FsSelectCmd = new byte[]
		{
			28,
			62,
			3
		};

		public static byte[] FontCmd1 = new byte[]
		{
			27,
			116,
			0
		};

		public static byte[] FontCmd2 = new byte[]
		{
			27,
			82,
			0
		};

		public static byte[] KanjiCmd1 = new byte[]
		{
			28,
			46
		};

		public static byte[] KanjiCmd2 = new byte[]
		{
			28,
			55
		};
	}
}
