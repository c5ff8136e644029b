namespace TalsaFen.Core.FileIO;

/// <summary>
/// Unpacks the zipped content packets the server sends.
/// </summary>
public interface IFileManager
{
    /// <summary>
    /// Returns the bytes of the first file in the zip, or an empty array when there is none.
    /// </summary>
    byte[] ExtractZipFile(byte[] zipFile);

    string ReadTextFromBytes(byte[] bytes);
}
