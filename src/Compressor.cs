using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Gzips a save file next to itself (filePath + ".gz") for upload, and gunzips a downloaded one.
/// The instance form runs on a worker thread: set filePathToWork, then start DoCompress or
/// DoDecompress as the thread's body.
/// </summary>
public class Compressor
{
    public const string EXTENSION = ".gz";

    public string filePathToWork;

    public void DoCompress()
    {
        Compress(filePathToWork);
    }

    public void DoDecompress()
    {
        Decompress(filePathToWork);
    }

    /// <summary>
    /// Writes filePath + ".gz", replacing an older one. The save file itself stays.
    /// </summary>
    public static void Compress(string filePath)
    {
        try
        {
            using (FileStream input = File.OpenRead(filePath))
            using (FileStream output = File.Create(filePath + EXTENSION))
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
            {
                input.CopyTo(gzip);
            }
        }
        catch (Exception e)
        {
            PhoenixDebug.LogError("[Compressor] Compress " + filePath + " failed: " + e.Message);
        }
    }

    /// <summary>
    /// Unpacks a gzip file. "x.sav.gz" is unpacked to "x.sav"; any other name is unpacked in
    /// place. A file that is not gzip data is left as it is.
    /// </summary>
    public static void Decompress(string filePath)
    {
        try
        {
            byte[] packed = File.ReadAllBytes(filePath);
            // Every gzip file starts with the bytes 1f 8b.
            if (packed.Length < 2 || packed[0] != 0x1f || packed[1] != 0x8b)
            {
                PhoenixDebug.Log("[Compressor] " + filePath + " is not gzip data, left as it is");
                return;
            }
            byte[] data;
            using (MemoryStream input = new MemoryStream(packed))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gzip.CopyTo(output);
                data = output.ToArray();
            }
            string target = filePath.EndsWith(EXTENSION, StringComparison.OrdinalIgnoreCase)
                ? filePath.Substring(0, filePath.Length - EXTENSION.Length)
                : filePath;
            File.WriteAllBytes(target, data);
        }
        catch (Exception e)
        {
            PhoenixDebug.LogError("[Compressor] Decompress " + filePath + " failed: " + e.Message);
        }
    }
}
