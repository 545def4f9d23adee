namespace Kernel.Domain.DTO.Configuration.Trackings
{
    /// <summary>
    /// Generic response with a code, a message and a status.
    /// Execute sets message to one text and status to a state name; InitTracking sets status to a
    /// success flag, message to a list of texts and data to a payload, so message and status are
    /// untyped. ListBySend answers in value with the success, error and authorization flags.
    /// </summary>
    public class ResponseViewModel
    {
        #region PROPERTIES
        public int code { get; set; }
        public dynamic message { get; set; }
        public object status { get; set; }
        public object data { get; set; }
        public object value { get; set; }
        public bool success { get; set; }
        public bool error { get; set; }
        public bool authorization { get; set; }
        #endregion
    }
}
