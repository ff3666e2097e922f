/*
 * Implements ILogMessaging with members that do nothing; CancelRequest always returns false, so
 * callers never see a cancel request.
 */
namespace ValriRen.NVR.Logging
{
    public class LogMessagingShim : ILogMessaging
    {
        public void Message(string message)
        {
            
        }

        public bool CancelRequest()
        {
            return false;
        }

        public void Message( LoggingBase.LogActivityType activity_type, string section, string message )
        {

        }

        public void UIMessage(string message)
        {

        }

        public void UIMessage(int deviceid, string message)
        {

        }

        public void Message(LoggingBase.LogActivityType activity_type, string category, string section, string message)
        {

        }
    }
}
