using System.IO;

using UnityEngine.Networking;

/// <summary>
/// a helper DownloadHandler class for the PTXPCrossPromoDownloader to use and download assets asynchronously.
/// In essence, we get given chunks of downloaded data, which we append to our allocate file at the target path.
/// </summary>
class PTXPCrossPromoDownloader : DownloadHandlerScript
{
    private string m_targetFilePath;
    private Stream m_fileStream;

	/// <summary>
	/// The 4096-byte array is handed to the base handler as its reusable buffer, so data arrives
	/// here in chunks of at most that size.
	/// </summary>
	public PTXPCrossPromoDownloader(string targetFilePath) : base(new byte[4096])
	{
        m_targetFilePath = targetFilePath;
	}

    protected override void ReceiveContentLength(int contentLength)
    {
        base.ReceiveContentLength(contentLength);
    }

    protected override float GetProgress()
    {
        return base.GetProgress();
    }

    /// <summary>
    /// The file is opened on the first chunk rather than in the constructor, so a response with no
    /// body never creates it; an older file at the path is emptied first. Returning true tells the
    /// request to keep receiving.
    /// </summary>
    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (m_fileStream == null)
        {
            m_fileStream = File.Create(m_targetFilePath);
        }

        m_fileStream.Write(data, 0, dataLength);
        return true;
    }

    protected override void CompleteContent()
    {
        // Only a stream opened by at least one chunk is closed.
        if (m_fileStream != null)
        {
		    m_fileStream.Close();
        }
    }

    /// <summary>
    /// A request that failed or was aborted never completes its content, so the file is closed here.
    /// </summary>
    public override void Dispose()
    {
        CompleteContent();
        base.Dispose();
    }
}
