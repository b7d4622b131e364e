namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  /// <summary>
  /// A test clock value as the server sends it (hrs, min, sec); not a TimeSpan.
  /// </summary>
  public class TestTime
  {
    public TestTime(int h, int m, int s)
    {
      Hours = h;
      Minutes = m;
      Seconds = s;
    }

    public int Hours { get; set; }
    public int Minutes { get; set; }
    public int Seconds { get; set; }

    public override string ToString()
    {
      return string.Format("{0}:{1:00}:{2:00}", Hours, Minutes, Seconds);
    }
  }
}
