/*
 * Handler signature for events that deliver MotorIdListEventArgs with their sender.
 */
namespace DorraRix {
	public delegate void MotorIdListEventHandler(
		object sender,
		MotorIdListEventArgs args);

}
