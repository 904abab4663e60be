/*
 * Holds one file download's byte counts. PercentComplete is a 0–1 fraction, not 0–100: 50 of 200
 * bytes gives 0.25.
 */
namespace MelraVia.MT.Android
{
	public class DownloadProgress
	{
	    public DownloadProgress(string fileName, int bytesReceived, int totalBytes)
	    {
            Filename = fileName;
	        BytesReceived = bytesReceived;
	        TotalBytes = totalBytes;
	    }

	    public int TotalBytes { get; private set; }

	    public int BytesReceived { get; private set; }

	    public float PercentComplete => BytesReceived / (float) TotalBytes;
	    public string Filename { get; private set; }
	    public bool IsFinished => BytesReceived == TotalBytes;
	}
}
