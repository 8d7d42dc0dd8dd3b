using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.MessageCenter
{
    /// <summary>
    /// Keeps the messages that the account server pushes; the Shell shows them from GlobalStates.Messages.
    /// </summary>
    public class MessageCenterService : IMessageCenterService
    {
        public void AddMessage(Message msg)
        {
            GlobalStates.Messages.Add(msg);
        }
    }
}
