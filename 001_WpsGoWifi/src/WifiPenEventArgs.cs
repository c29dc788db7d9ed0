/*
 * Event-argument types that carry pen and device data from the code that raises events to its
 * subscribers. Each constructor copies its parameters into public fields, with no validation,
 * defaults or shared state.
 */
using System;
using System.Linq;

namespace WpsGoWifi
{
    /// <summary>
    /// Groups device details with the message kind and the ConnectType, so one handler can tell
    /// events apart by their origin.
    /// </summary>
    public class DeviceInfoEventArgs : EventArgs
    {
        public Message MsgType;
        public DeviceInfo Info;
        public ConnectType From;

        public DeviceInfoEventArgs(DeviceInfo info, Message type, ConnectType from)
        {
            this.Info = info;
            this.MsgType = type;
            this.From = from;
        }
    }
    /// <summary>
    /// Pairs the Command with the ResponseCode returned for it, plus the connection it came
    /// through.
    /// </summary>
    public class PenErrorEventArgs : EventArgs
    {

        public Command Cmd;

        public ResponseCode Code;

        public ConnectType From;

        public PenErrorEventArgs(Command cmd, ResponseCode code, ConnectType from)
        {
            this.Cmd = cmd;
            this.Code = code;
            this.From = from;
        }
    }

    public class ButtonEventArgs : EventArgs
    {
        public int ButtonId;

        public ButtonEventArgs(int buttonId)
        {
            this.ButtonId = buttonId;
        }
    }
    public class BatteryEventArgs : EventArgs
    {
        /// <summary>
        /// Stored unchecked; out-of-range values pass through unchanged.
        /// </summary>
        public int Percentage;

        public BatteryEventArgs(int percentage)
        {
            this.Percentage = percentage;
        }
    }
    

    public class LanguageSetEventArgs: EventArgs
    {
        public int LanguageId;

        public LanguageSetEventArgs(int langId)
        {
            this.LanguageId = langId;
        }
    }

    public class ScanEventArgs: EventArgs
    {
        /// <summary>
        /// Null or empty text is kept as given.
        /// </summary>
        public string Text;

        public ScanEventArgs(string text)
        {
            this.Text = text;
        }
    }

    public class BoolEventArgs: EventArgs
    {
        public bool Value;

        public BoolEventArgs(bool value)
        {
            this.Value = value;
        }
    }    
}
