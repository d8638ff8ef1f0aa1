/*
 * Plain data for one high-score entry: rank, user, gems, times.
 */
using Godot;

public class HighScoreInfo
{
  public int Rank;
  public int UserID;
  public string Username;
  public int Gems;
  public string TimeElapsed;
  public string AddedOn;
}
