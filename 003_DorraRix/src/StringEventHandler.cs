/*
 * Callback signature for events carrying StringEventArgs, with the sender first.
 */
namespace DorraRix {
	public delegate void StringCallback(object sender, StringEventArgs args);

}
