/*
 * Helpers for reading single bits of a byte and printing byte arrays as strings of 0s and 1s.
 */
using System.Text;

public class NetworkUtility{
	public NetworkUtility(){

	}

	public static bool GetBit(byte b, int bitNumber) {
		// bitNumber counts from 1 at the least significant bit, since subtraction binds tighter
		// than the shift: bitNumber 1 tests mask 1 and bitNumber 8 tests mask 128.
		return (b & (1 << bitNumber - 1)) != 0;
	}

	/// <summary>
	/// Bits are written least significant first, eight per byte, so byte 6 becomes "01100000"; an
	/// empty array gives an empty string.
	/// </summary>
	public static string byteArrayToString(byte[] byteArray){
		StringBuilder sb = new StringBuilder();

		foreach (byte b in byteArray){
			for(int i = 0; i < 8; i++){
				bool bit = NetworkUtility.GetBit(b, i + 1);
				int output = 0;
				if(bit){
					output = 1;
				}
				sb.Append(output);
			}
		}

		return sb.ToString();
	}

	public static string byteArrayToSeparatedLineString(byte[] byteArray){
		StringBuilder sb = new StringBuilder();
		
		foreach (byte b in byteArray){
			for(int i = 0; i < 8; i++){
				bool bit = NetworkUtility.GetBit(b, i + 1);
				int output = 0;
				if(bit){
					output = 1;
				}
				sb.Append(output);
			}
			// A newline follows every byte, including the last.
			sb.Append("\n");
		}
		return sb.ToString();
	}

	
}
