/*
 * A base reply that holds the raw message text, plus a subtype that signals an absent motor.
 */
using Crestron.SimplSharp;

namespace DorraRix
{
  // Default response class
  public class Response
  {
    public string message;

    public Response(string message)
    {
      this.message = message;
    }
  }

  public class ResponseMotorNotPresent : Response
  {
    public ResponseMotorNotPresent(string response) : base(response) { }
  }

}
