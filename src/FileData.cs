/*
 * Serializable pair of a cache file name and its download URL.
 */
using System;

[Serializable]
public class FileData
{
    public string name;
    public string URL;
}
