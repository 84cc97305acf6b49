/// <summary>
/// a disk as the HP WBEM providers list it in CIM_PhysicalPackage
/// </summary>
public class HDModels
{
    /// <summary>
    /// Plain data holder. Each field stays null until the caller assigns it.
    /// </summary>
    public string Manufacturer;
    public string Model;
    public string SerialNumber;
    public string Tag;
}
