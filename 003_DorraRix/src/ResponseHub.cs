/*
 * Typed hub replies built by ResponseParser.ParseHub, each keeping the raw message alongside the
 * value pulled from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class ResponseHubName : Response
  {
    private string name;

    public ResponseHubName(string response, string name) : base(response)
    {
      this.name = name;
    }

    public string GetName()
    {
      return name;
    }
  }

  public class ResponseHubMotorAddress : Response
  {
    private string address;

    public ResponseHubMotorAddress(string response, string address) : base(response)
    {
      this.address = address;
    }

    public string GetAddress()
    {
      return address;
    }
  }

  public class ResponseHubMotors : Response
  {
    /// <summary>
    /// This list starts empty and is filled only through AddMotor.
    /// </summary>
    public List<string> motors { get; private set; }

    public ResponseHubMotors(string response) : base(response)
    {
      this.motors = new List<string>();
    }

    /// <summary>
    /// Duplicate ids are ignored, so a motor listed twice in one reply appears once, in first-seen
    /// order.
    /// </summary>
    public void AddMotor(string id)
    {
      if (!motors.Contains(id))
      {
        motors.Add(id);
      }
    }
  }

}
