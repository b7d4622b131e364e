using System;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  /// <summary>
  /// The environment a test runs in, as shown to the user (id and label).
  /// </summary>
  public class TypeTest
  {
    public TypeTest(long id, string name)
    {
      Id = id;
      Name = name;
    }

    public long Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Maps the server's test "type" text (1 Live, 2 Simulation, 4 Project, 6 Project V2, or the
    /// run type's name) to the displayed type and the run type. Anything else is a mixed
    /// environment (id 3) with run type None.
    /// </summary>
    public static void FromServerType(string typeText, out TypeTest type, out ETestRunType runType)
    {
      ETestRunType parsed;
      if (typeText == null || !Enum.TryParse(typeText.Trim(), true, out parsed))
        parsed = ETestRunType.None;

      switch (parsed)
      {
        case ETestRunType.Live:
          type = new TypeTest((long)ETestRunType.Live, "Live environment");
          runType = ETestRunType.Live;
          break;
        case ETestRunType.Simulation:
          type = new TypeTest((long)ETestRunType.Simulation, "Simulation environment");
          runType = ETestRunType.Simulation;
          break;
        case ETestRunType.Project:
          type = new TypeTest((long)ETestRunType.Project, "Project environment");
          runType = ETestRunType.Project;
          break;
        case ETestRunType.Project2:
          type = new TypeTest((long)ETestRunType.Project2, "Project environment V2");
          runType = ETestRunType.Project2;
          break;
        default:
          type = new TypeTest(3L, "Mixed environment");
          runType = ETestRunType.None;
          break;
      }
    }
  }
}
