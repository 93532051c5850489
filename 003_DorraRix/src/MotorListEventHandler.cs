/*
 * Handler signature for events that deliver MotorListEventArgs with their sender.
 */
namespace DorraRix {
	public delegate void MotorListEventHandler(
		object sender,
		MotorListEventArgs args);

}
