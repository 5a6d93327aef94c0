/*
 * Numbers the reasons a data broker exception is reported, starting at 1.
 */
namespace ZENLELIX.Tools.LoggerNet.ServerInterface
{
    public enum DataBrokerExceptionCode
    {
        TransDoesNotExist = 1,
        TransDoesNotUnderstand = 2,
        SecurityViolation = 3,
        UnsupportedMessage = 4,
        UnreadableMessage = 5
    }
}
