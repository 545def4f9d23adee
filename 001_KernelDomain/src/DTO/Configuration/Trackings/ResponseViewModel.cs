namespace Kernel.Domain.DTO.Configuration.Trackings
{
    /// <summary>
    /// Generic response with a code, a message and a status.
    /// </summary>
    public class ResponseViewModel
    {
        #region PROPERTIES
        public int code { get; set; }
        public string message { get; set; }
        public string status { get; set; }
        #endregion
    }
}
