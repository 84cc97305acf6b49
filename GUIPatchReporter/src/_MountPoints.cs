/// <summary>
/// Plain holder of three public string fields with an empty constructor.
/// </summary>
public class _MountPoints {
	
	public string LocalName;
	public string Provider;
	public string RemoteName;
	
	public  _MountPoints() {
	}
}
