/*
 * Receives each request paired with its response, or a notice that a response failed.
 */
namespace DorraRix
{
    public interface IMainProcess
    {
        void ProcessResponse(Request request, Response response);
        void FailedResponse();
    }
}
