/// <summary>
/// Pairs a file name with an int size and holds no logic.
/// </summary>
internal class _fileZ
{
    public string filename;
    public int size;
}
