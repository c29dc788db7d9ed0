namespace WpsGoWifi
{
    // Pen protocol types. Newtonsoft writes the enums as numbers and the fields under their names.

    public enum Command
    {
        Register,
        Bind,
        GetConnectedClient,
        Message,
        Heatbeat,
    }

    public enum Message
    {
        DeviceInfo,
        Battery,
        SetLanguage,
        SetUiLanguage,
        SetDirection,
        SetAutoShutdown,
        SetAutoSleep,
    }

    public enum ShutdownTime { }

    public enum SleepTime { }

    public enum ResponseCode { }

    public class DeviceInfo { }

    public interface IBody { }

    public class RegisterBody : IBody
    {
        public string uid;
        public int type;
    }

    public class BindBody : IBody
    {
        public string uid;
        public string penid;
    }

    public class GetClientBody : IBody
    {
        public string penid;
    }

    /// <summary>
    /// text is either a string or a MessageText.
    /// </summary>
    public class MessageBody : IBody
    {
        public Message msgType;
        public string fromUid;
        public string toUid;
        public object text;
    }

    public class UsbBody : IBody
    {
        public string content;
    }

    public class MessageText
    {
        public bool direction;
        public int timeType;
    }
}
