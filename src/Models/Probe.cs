namespace Manager.Models
{
    public enum ProbeError
    {
        None,
        NotConnected,
        NoReply,
        BadReply,
        ExceptionReply,
    }

    /// <summary>
    /// The state of the link to the probe after the last transaction.
    /// </summary>
    public static class Probe
    {
        public static bool MsgRxd { get; set; }
        public static ProbeError ActiveError { get; set; }
        public static RegisterAccess Access { get; set; }
    }
}
