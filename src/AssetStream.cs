/*
 * Reports success with a zero offset and zero expected length for any file path and movie name.
 */
using UnityEngine;


public class AssetStream
{
    public static bool getTexturePath(string OBBFilePath, string movieName, out long thePos, out long expectedLength)
    {
        thePos = 0;
        expectedLength = 0;
        return true;
    }
}
