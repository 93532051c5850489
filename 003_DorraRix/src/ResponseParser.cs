/*
 * Turns raw reply text into typed Response objects, with one parser for hub replies and one for a
 * given motor address. Each parser tries its patterns in a fixed order and returns the first
 * match. The patterns are unanchored, so they can match anywhere in the message. When nothing
 * matches, or any step throws, the result is a plain Response with an empty message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class ResponseParser
  {

    public static Response ParseHub(Response response)
    {
      try
      {
        string message = response.message;
        Match pMatch = null;

        // Motor List
        pMatch = Regex.Match(message, @"!(?<id>[0-9A-Z]{3})v");
        // This check runs first, so any message holding a "!XXXv" entry is treated as a motor list
        // even if it also carries other replies.
        if (pMatch.Success)
        {
          ResponseHubMotors newResponse = new ResponseHubMotors(message);

          // Every entry is collected: "!ABCvD22;!DEFvC21;" yields ABC and DEF. Ids are three
          // uppercase letters or digits.
          foreach (Match motorMatch in new Regex(@"!(?<id>[0-9A-Z]{3})v").Matches(message))
          {
            newResponse.AddMotor(motorMatch.Groups["id"].Value);
          }

          return newResponse;
        }

        // Motor Address
        pMatch = Regex.Match(message, @"!(?<address>[0-9A-Z]{3})r");
        if (pMatch.Success)
        {
          return new ResponseHubMotorAddress(message, pMatch.Groups["address"].Value);
        }

        // Hub name
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<name>.+){3}", "!", "000", "NAME", ";"));
        if (pMatch.Success)
        {
          // The name pattern is greedy, so it captures everything up to the last ";" in the
          // message.
          return new ResponseHubName(message, pMatch.Groups["name"].Value);
        }

        // Hub mac address
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<name>.+){3}", "!", "000", "MAC", ";"));
        if (pMatch.Success)
        {
          return new ResponseHubMac(message, pMatch.Groups["name"].Value);
        }

        // No match
        return new Response(string.Empty);
      }
      catch (Exception e)
      {
        return new Response(string.Empty);
      }
    }

    public static Response ParseMotor(string address, Response response)
    {
      try
      {
        string message = response.message;
        Match pMatch = null;

        // Motor Not Present
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}", "!", "EUC", ";"));
        if (pMatch.Success)
        {
          return new ResponseMotorNotPresent(message);
        }
        // "!EUC;" above matches for any address, but this not-present form must carry the queried
        // address.
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}{3}", "!", address, "Enp", ";"));
        if (pMatch.Success)
        {
          return new ResponseMotorNotPresent(message);
        }

        // Name
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<name>.+){3}", "!", address, "NAME", ";"));
        if (pMatch.Success)
        {
          return new ResponseMotorName(message, pMatch.Groups["name"].Value);
        }

        // Room
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<room>.+){3}", "!", address, "ROOM", ";"));
        if (pMatch.Success)
        {
          return new ResponseMotorRoom(message, pMatch.Groups["room"].Value);
        }

        // Type and Version
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<type>[a-zA-Z])(?<version>[0-9]+){3}", "!", address, "v", ";"));
        if (pMatch.Success)
        {
          // The type letter is uppercased before lookup, and unknown letters map to
          // MotorTypeMap.UNKNOWN.
          return new ResponseMotorTypeVersion(message, MotorTypeMap.Find(pMatch.Groups["type"].Value.ToUpper()), pMatch.Groups["version"].Value);
        }

        // Voltage and RSSI
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<voltage>[0-9]+)(?:,R(?<rssi>.+))?{3}", "!", address, "pVc", ";"));
        if (pMatch.Success)
        {
          // The ",R" suffix is optional. Without it the rssi group is empty and the Wi-Fi level
          // stays UNKNOWN.
          return new ResponseMotorVoltage(message, pMatch.Groups["voltage"].Value, pMatch.Groups["rssi"].Value);
        }

        // No battery
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}{3}", "!", address, "Enl", ";"));
        if (pMatch.Success)
        {
          return new ResponseMotorNoBattery(message, "Out of range");
        }

        // Position and Rotation
        pMatch = Regex.Match(message, string.Format("{0}{1}{2}(?<position>[0-9]+){3}(?<rotation>[0-9]+)(.+)?{4}", "!", address, "r", "b", ";"));
        // The pattern expects "r" then digits, then "b" then digits, so "!ABCr050b180;" gives
        // position 50 and rotation 180. Extra text before ";" is allowed.
        if (pMatch.Success)
        {
          ushort position = 0;
          ushort rotation = 0;

          try
          {
            // If a value overflows ushort, the value that failed and any after it stay 0, and the
            // match is still returned.
            position = ushort.Parse(pMatch.Groups["position"].Value);
            rotation = ushort.Parse(pMatch.Groups["rotation"].Value);
          }
          catch (Exception e)
          {
          }

          return new ResponseMotorPositionRotation(message, position, rotation);
        }

        // No match
        return new Response(string.Empty);
      }
      catch (Exception e)
      {
        return new Response(string.Empty);
      }
    }

  }
}
