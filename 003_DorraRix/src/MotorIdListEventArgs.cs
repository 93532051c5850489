/*
 * Event arguments that carry a list of motor id strings; the parameterless constructor starts with
 * an empty list.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class MotorIdListEventArgs : EventArgs
  {
    public List<string> payload { get; set; }

    public MotorIdListEventArgs() { payload = new List<string>(); }
    public MotorIdListEventArgs(List<string> payload) { this.payload = payload; }

  }
}
