/*
 * Pairs an outgoing frame with its sender and with the token that identifies the reply meant for
 * it.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class Request
  {
    public IMainProcess sender;
    public string message;
    public bool isPassthrough;
    private string _response;

    public Request(IMainProcess sender, string message, string response)
    {
      this.sender = sender;
      this.message = message;
      this.isPassthrough = false;
      this._response = response;
    }

    public Request(IMainProcess sender, string message, string response, bool isPassthrough)
    {
      this.sender = sender;
      this.message = message;
      this.isPassthrough = isPassthrough;
      this._response = response;
    }

    public bool isMyResponse(string response)
    {
      if (string.IsNullOrEmpty(response))
      {
        return false;
      }
      else if (response.Contains("Enl"))
      {
        // Any reply containing "Enl" is accepted by every request, whatever that request asked
        // for.
        return true;
      }
      else
      {
        // This is a substring test, not an exact match: token "r" accepts any reply containing
        // that letter, and an empty token accepts every non-empty reply.
        return response.Contains(_response);
      }
    }
  }
}
