/*
 * Contract for components that queue Request objects, optionally with a priority, and report debug
 * text and setup state.
 */
namespace DorraRix {
	public interface IComponentListener {

		ushort listenerID { get; }

		bool RegistrationFinished { get; }

		void Enqueue(Request request);

		void Enqueue(Request request, ushort priority);

		void Debug(string msg);

		bool InSetupMode();

	}

}
