/*
 * Extracts the first file stored in a zip archive's bytes and decodes bytes as UTF-8 text. Null,
 * empty or non-zip input, or an archive with only folders, yields an empty array rather than an
 * exception.
 */
using System.IO.Compression;
using System.Text;

namespace TalsaFen.Core.FileIO;

public class FileManager : IFileManager
{
    public byte[] ExtractZipFile(byte[] zipFile)
    {
        if (zipFile == null || zipFile.Length == 0)
        {
            return [];
        }

        try
        {
            using var archive = new ZipArchive(new MemoryStream(zipFile), ZipArchiveMode.Read);
            // Folder entries have an empty Name, so this picks the first real file. Any later
            // files are ignored.
            var entry = archive.Entries.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name));
            if (entry == null)
            {
                return [];
            }

            using var entryStream = entry.Open();
            using var output = new MemoryStream();
            entryStream.CopyTo(output);
            return output.ToArray();
        }
        catch (InvalidDataException)
        {
            // Not a zip archive: nothing to install.
            return [];
        }
    }

    public string ReadTextFromBytes(byte[] bytes)
    {
        // The reader drops a byte order mark, which the JSON parser would reject.
        using var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true);
        return reader.ReadToEnd();
    }
}
