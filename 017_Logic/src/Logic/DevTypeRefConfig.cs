/*
 * Settings for where built-in and user device type files are found. The built-in folder name is
 * fixed.
 */
namespace Add.DevTypeRef.Logic
{
  using System.ComponentModel;

  [System.Serializable]
  public class DevTypeRefConfig
  {
    private const string _devTypePath = "DevTypes";

    private string _userDevTypePath = "UserDevTypes";

    [Description("Path to Device Type Description Files")]
    public string DevTypePath { get { return _devTypePath; } }

    [Description("Path to User Device Type Description Files")]
    public string UserDevTypePath
    {
      get { return _userDevTypePath; }
      // A value equal to "DevTypes" is ignored, so the user path never equals the built-in path;
      // the comparison is case-sensitive.
      set { if (value != _devTypePath) _userDevTypePath = value; }
    }
  }
}
