namespace M3DToolBox.Extensions;

public static class StreamExtensions
{
    public static byte[] ToArray(this Stream input)
    {
        var buffer = new byte[input.Length];
        _ = input.Seek(0, SeekOrigin.Begin);

        _ = input.Read(buffer, 0, buffer.Length);

        return buffer;
    }
}
