/*
 * Plain data holders: a connection type code with its text, and a radio's hardware and software
 * states with text.
 */
namespace Brilerel.WirelessConfiguration.Models
{
	public class ConnectStatus
	{
		public int ConnectType;
		public string ConnectString;
	}

	public class RadioStatus
	{
		public DCRadioState HardwareStatus;
		public DCRadioState SoftwareStatus;
		public string RadioText;
	}
}
