namespace MideVio.Neo.QueueMessage
{
    /// <summary>
    /// Bir emrin durumunu soran info isteği
    /// </summary>
    public class NeoAbortInfoMessage
    {
        public RequestOwnerType RequestOwner;
    }

    /// <summary>
    /// Info isteğine dönülen cevap mesajı
    /// </summary>
    public class NeoResponseMessage
    {
        public DataFileType DataFile;
        public DecsType Description;
        public MessageInfoType MessageInfo;
        public RequestOwnerType RequestOwner;
        public ResponseTypes ResponseStatus;
        public string Version;
    }

    public class DataFileType
    {
        public string name;
    }

    public class DecsType
    {
        public string text;
    }

    public class MessageInfoType
    {
        public MessageType type;
        /// <summary>XmlSerializer writes type only when this is true.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool typeSpecified;
    }

    public enum MessageType
    {
        RESPONSE
    }

    public class RequestOwnerType
    {
        public string locationName;
        public string locationNo;
        public string name;
    }

    public class ResponseTypes
    {
        public ResponseType value;
        /// <summary>XmlSerializer writes value only when this is true.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool valueSpecified;
    }

    public enum ResponseType
    {
        Waiting,
        Processing,
        Processed,
        Unknown
    }
}
