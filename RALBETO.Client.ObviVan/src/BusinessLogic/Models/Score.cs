/*
 * Turns a count of correct points out of a total into a per-mille score, a whole percentage and a
 * pass flag. All three are computed once in the constructor from the readonly counts, so later
 * changes to MinPoints leave Status as it was.
 */
using RALBETO.Client.Models;
using RALBETO.Client.Models.Enum;
using RALBETO.Client.Models.Interfaces;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
  public class Score
  {
    #region Constructors & Private Member Variables

    public Score(long totPnts, long correctPnts, long minPnts)
    {
      MinPoints = minPnts;

      _correctPoints = correctPnts;
      _totalPoints = totPnts;

      OnRate();
    }

    #endregion

    #region Private Members

    private readonly long _correctPoints;
    private readonly long _totalPoints;

    private long _percent;

    #endregion

    #region Private methods

    /// <summary>
    /// Integer division throughout: 30 correct of 40 gives 30000 / 40 = 750 points and 750 * 100 /
    /// 1000 = 75 percent, and with MinPoints 600 Status becomes 1. A zero total leaves all three at
    /// 0.
    /// </summary>
    private void OnRate()
    {
      Points = 0;
      _percent = 0;

      Status = 0;

      if (_totalPoints == 0)
        return;

      if (_correctPoints > 0)
        Points = _correctPoints * 1000 / _totalPoints;

      if (Points > 0)
        _percent = Points * 100 / 1000;

      if (Points >= MinPoints)
        Status = 1;
    }

    #endregion

    public override string ToString()
    {
      return string.Format("{0} - {1}", StrPoints, Percent);
    }

    #region Public properties

    public int Status { get; set; }

    public long Points { get; set; }
    public long MinPoints { get; set; }
    public string StrPoints {get { return string.Format("{0}pts.", Points); } }
    public string StrMinPoints {get { return string.Format("{0}pts.", MinPoints); } }
    public string Percent { get { return string.Format("{0}%", _percent); } }
    #endregion
  }
}
