/*
 * Passes the battery string and an empty third argument to ResponseMotorVoltage; GetBattery simply
 * returns GetVoltage().
 */
namespace DorraRix {
	public class ResponseMotorNoBattery :
		ResponseMotorVoltage {

		public ResponseMotorNoBattery(string response, string battery) : base(response, battery, string.Empty) {

		}

		public string GetBattery() {
			return GetVoltage();
		}
	}
}
