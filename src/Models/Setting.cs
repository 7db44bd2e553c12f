namespace Dormeto.Models
{
    /// <summary>
    /// Address and port of the server on the PC.
    /// </summary>
    public class Setting
    {
        public string IPAddress { get; set; }
        public string Port { get; set; }
    }
}
