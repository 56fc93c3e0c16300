/*
 * Header and data pair sent as JSON in both pipe directions.
 */
namespace IPCommunicator.Models
{
    public class MessageInfo
    {
        public string Data { get; set; }
        public string Header { get; set; }
    }
}
