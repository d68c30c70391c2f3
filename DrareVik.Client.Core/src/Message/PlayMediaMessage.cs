/*
 * Empty class with no data, so any meaning comes only from its type.
 */
namespace DrareVik.Client.Core.Message
{
    public class PlayMediaMessage
    {
    }
}
