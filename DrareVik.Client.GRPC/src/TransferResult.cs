/*
 * Pairs a transfer's success flag and message with a typed payload in Tag.
 */
namespace DrareVik.Client.GRPC;

public class TransferResult<T>
{
    public bool IsSuccessful { get; set; }

    public string Message { get; set; }

    public T Tag { get; set; } = default(T);
}
