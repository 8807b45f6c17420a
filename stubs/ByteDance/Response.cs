// Stand-in for the response base of SKIT.FlurlHttpClient (not served). The platform's answers are
// made in process by DouyinMicroAppClient, so the status is always 200; an error answer carries a
// non-zero ErrorNumber and an ErrorMessage.
namespace SKIT.FlurlHttpClient;

public abstract class ResponseBase
{
    internal byte[] RawBytes = Array.Empty<byte>();

    public int ErrorNumber { get; set; }

    public string? ErrorMessage { get; set; }

    public string? RawText { get; set; }

    public int GetRawStatus() => 200;

    public byte[] GetRawBytes() => RawBytes;

    public bool IsSuccessful() => GetRawStatus() == 200 && ErrorNumber == 0;
}
