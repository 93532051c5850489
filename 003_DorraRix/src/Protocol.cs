/*
 * Holds the string tokens of the hub's text protocol: framing characters, the hub address, hub and
 * motor query codes, motor movement codes and error codes.
 */
namespace DorraRix
{
    public class Protocol
    {
        public const string CMD_HEADER = "!";
        public const string CMD_QUERY = "?";
        public const string CMD_DELIM = ";";

        public const string CMD_HUB_ADDRESS = "000";
        public const string CMD_HUB_NAME = "NAME";
        public const string CMD_HUB_MAC = "MAC";
        /// <summary>
        /// The motor and hub name codes share the text "NAME", and the rotation query and rotate-to
        /// codes share "b", so the text alone does not tell them apart.
        /// </summary>
        public const string CMD_MOTOR_NAME = "NAME";
        public const string CMD_MOTOR_ROOM = "ROOM";
        public const string CMD_MOTOR_TYPE_VERSION = "v";
        public const string CMD_MOTOR_VOLTAGE = "pVc";
        public const string CMD_MOTOR_POSITION = "r";
        public const string CMD_MOTOR_ROTATION = "b";

        /// <summary>
        /// DataReceived tests "Enl" and "Ebz" as literals rather than through these constants, so
        /// editing a value here does not change that filter.
        /// </summary>
        public const string CMD_MOTOR_NO_BATTERY = "Enl";
        public const string CMD_MOTOR_NOT_PRESENT_1 = "EUC";
        public const string CMD_MOTOR_NOT_PRESENT_2 = "Enp";

        public const string CMD_MOTOR_MOVE_UP = "o";
        public const string CMD_MOTOR_MOVE_DOWN = "c";
        public const string CMD_MOTOR_JOG_UP = "oA";
        public const string CMD_MOTOR_JOG_DOWN = "cA";
        public const string CMD_MOTOR_STOP = "s";
        public const string CMD_MOTOR_MOVE_TO = "m";
        public const string CMD_MOTOR_ROTATE_TO = "b";
    }
}
