/*
 * Plain data holder with seven byte fields, a digit count and an option string that starts as
 * "default".
 */
namespace MelraRa.WebSocketHelper
{
	public class ColorsEA
	{
		public byte LP1;
		public byte LP2;
		public byte LN1;
		public byte LN2;
		public byte LB1;
		public byte LB2;
		public byte LD;
		
		public int digits;
		
		public string option = "default";

		public ColorsEA()
		{
		}

		public ColorsEA(int digits)
		{
			this.digits = digits;
		}
	}
}
