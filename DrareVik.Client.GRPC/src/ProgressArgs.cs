/*
 * Holds progress values that file uploads update and pass to progress handlers.
 */
namespace DrareVik.Client.GRPC;

public class ProgressArgs
{
    public long fileSzie;

    public long progress;

    public int files;

    public bool close;
}
