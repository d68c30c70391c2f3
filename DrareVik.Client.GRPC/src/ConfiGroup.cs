/*
 * Exposes one shared configuration group key, the string Priority.
 */
namespace DrareVik.Client.GRPC;

public class ConfiGroup
{
    public static string Priority = "Priority";
}
