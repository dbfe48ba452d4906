namespace MelraRa.WebSocketHelper
{
	/// <summary>
	/// CRC-16/CCITT (polynomial 0x1021, init 0xFFFF, not reflected, no final xor). A frame followed by
	/// its CRC written big-endian checks to 0.
	/// </summary>
	public static class Crc16
	{
		private const ushort Polynomial = 0x1021;

		public static ushort ComputeChecksum(byte[] bytes)
		{
			ushort crc = 0xFFFF;
			foreach (var b in bytes)
			{
				crc ^= (ushort)(b << 8);
				for (var i = 0; i < 8; i++)
					crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
			}
			return crc;
		}
	}
}
