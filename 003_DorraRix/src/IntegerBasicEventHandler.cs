/*
 * Callback signature for events carrying IntegerEventArgs, with the sender first.
 */
namespace DorraRix {
	public delegate void IntegerCallback(object sender, IntegerEventArgs args);

}
