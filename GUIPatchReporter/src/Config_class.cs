using System.Text.RegularExpressions;

/// <summary>
/// The product's settings, kept under HKLM\SOFTWARE\Elvizo\PatchReporter and loaded on first use.
/// </summary>
public class Config_class
{
    /// <summary>
    /// The one shared instance, created by the first getInstance call.
    /// </summary>
    protected static Config_class single = null;
    protected _Registry reg;

    public string callSign;
    public string custContactEmail;
    public string custContactPerson;
    public string custName;
    public string IMO;
    public string vesselName;
    public string TARGETDIR;
    public string User_installer_cloud;
    public string Password_installer_cloud;
    public string XcloudHost;
    public int XcloudPort;
    public string invalidMetadata;

    protected Config_class()
    {
        reg = new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Elvizo\PatchReporter");
        callSign = reg.Read("callSign", "");
        custContactEmail = reg.Read("custContactEmail", "");
        custContactPerson = reg.Read("custContactPerson", "");
        custName = reg.Read("custName", "");
        IMO = reg.Read("IMO", "");
        vesselName = reg.Read("vesselName", "");
        TARGETDIR = reg.Read("TARGETDIR", "");
        User_installer_cloud = reg.Read("User_installer_cloud", "");
        Password_installer_cloud = reg.Read("Password_installer_cloud", "");
        XcloudHost = reg.Read("XcloudHost", "");
        XcloudPort = reg.ReadW("XcloudPort", 22);
        invalidMetadata = "";
    }

    public static Config_class getInstance()
    {
        if (single == null)
        {
            single = new Config_class();
        }
        return single;
    }

    public bool save()
    {
        // Single & instead of && so every write is attempted even after one fails; the result is
        // true only when all six succeed. The other settings are not written here.
        return reg.Write("callSign", callSign) & reg.Write("custContactEmail", custContactEmail)
            & reg.Write("custContactPerson", custContactPerson) & reg.Write("custName", custName)
            & reg.Write("IMO", IMO) & reg.Write("vesselName", vesselName);
    }

    /// <summary>
    /// true when the six required customer settings are filled and the IMO number has its 7 digits
    /// </summary>
    public bool isMetadataValid()
    {
        // Cleared first so messages from an earlier call do not pile up.
        invalidMetadata = "";
        // Names and values are paired by index, so both lists must keep the same order.
        string[] names = { "Call Sign", "Contact Email", "Contact Person", "Customer name", "IMO", "Vessel Name" };
        string[] values = { callSign, custContactEmail, custContactPerson, custName, IMO, vesselName };
        for (int i = 0; i < names.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(values[i]))
                invalidMetadata += names[i] + " is missing.\n";
        }
        // The format is checked only when IMO is present, so a missing IMO gets one message, not
        // two. "123456" or "12345a" fails here.
        if (!string.IsNullOrWhiteSpace(IMO) && !Regex.IsMatch(IMO, @"^\d{7}$"))
            invalidMetadata += "IMO must be a 7 digit number.\n";
        return invalidMetadata.Length == 0;
    }
}
