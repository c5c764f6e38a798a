/*
 * Reads a whole file into memory, or returns null when the path does not exist.
 */
using System.IO;

public static class BytesUtil
{
    public static byte[] ReadFile(string filePath)
    {
        if (File.Exists(filePath))
        {
            return File.ReadAllBytes(filePath);
        }
        return null;
    }
}
