/*
 * Typed motor replies that turn raw fields into usable values: a type code with a version, and a
 * voltage with an optional signal strength that is mapped to charge and Wi-Fi levels.
 */
using System;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class ResponseMotorTypeVersion : Response
  {
    private MotorTypeMap type;
    private string version;

    public ResponseMotorTypeVersion(string response, MotorTypeMap type, string version) : base(response)
    {
      this.type = type;
      // The first two characters become major and minor, so "21" becomes "2.1". A version shorter
      // than two characters throws here.
      this.version = string.Format("{0}.{1}", version.Substring(0, 1), version.Substring(1, 1));
    }

    public MotorTypeMap GetMotorType()
    {
      return type;
    }

    public string GetVersion()
    {
      return version;
    }

  }

  public class ResponseMotorVoltage : Response
  {
    private string voltage;
    private float voltageValue;
    private string rssi;
    private WifiSignalMap wifiStrength;
    private BatteryChargeMap batteryCharge;

    public ResponseMotorVoltage(string response, string voltage, string rssi) : base(response)
    {
      this.voltage = voltage;
      this.voltageValue = 0;
      this.rssi = rssi;
      this.wifiStrength = WifiSignalMap.UNKNOWN;
      this.batteryCharge = BatteryChargeMap.UNKNOWN;

      // Any parse failure leaves the remaining fields at their defaults, so a bad voltage keeps 0
      // and leaves both levels UNKNOWN.
      try
      {
        // Voltage arrives in hundredths, so "1250" becomes 12.5.
        this.voltageValue = float.Parse(this.voltage) / 100;

        if (!string.IsNullOrEmpty(rssi))
        {
          int rssi_value = int.Parse(rssi, System.Globalization.NumberStyles.HexNumber);
          double d_rssi_value = double.Parse(rssi_value.ToString());
          // The hex RSSI is halved and offset by 134 to get dBm: "50" is 80, which gives -94, and
          // WifiSignalMap rates that as Good.
          double dbm = (d_rssi_value / 2) - 134;
          wifiStrength = WifiSignalMap.Parse(dbm);
        }

        batteryCharge = BatteryChargeMap.Parse(voltageValue);
      }
      catch (Exception e)
      {
        // do nothing
      }
    }

    public string GetVoltage()
    {
      return voltage;
    }

    public float GetVoltageValue()
    {
      return voltageValue;
    }

    public string GetRssi()
    {
      return rssi;
    }

    public WifiSignalMap GetWifiStrength()
    {
      return wifiStrength;
    }

    public BatteryChargeMap GetBatteryCharge()
    {
      return batteryCharge;
    }
  }
}
