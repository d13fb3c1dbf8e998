using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace LordeVan.Utilities.CloudUtils
{
  /// <summary>
  /// Reads the Azure configuration file, a JSON object such as
  /// { "instanceInfo": { "GEN": { "middleTier": "server" } } }.
  /// </summary>
  public class AzureUtilities
  {
    public AzureConfig config;

    public void LoadConfig(string path)
    {
      config = JsonConvert.DeserializeObject<AzureConfig>(File.ReadAllText(path));
    }
  }

  public class AzureConfig
  {
    public Dictionary<string, AzureInstanceInfo> instanceInfo;
  }

  public class AzureInstanceInfo
  {
    /// <summary>
    /// The instance's middle-tier server.
    /// </summary>
    public string middleTier;
  }
}
