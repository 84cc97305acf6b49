/// <summary>
/// Pairs a version name with an integer client id, nothing more.
/// </summary>
internal class _ClientId
{
    public string versionName;
    public int clientId;
}
