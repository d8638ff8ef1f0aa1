/*
 * Holds one level's listing details as plain fields; Tags starts as an empty list.
 */
using System.Collections.Generic;

public class LevelInfo {

	public int LevelID;
	public int Rank;
	public string Title;
	public List<string> Tags;
	public string Creator;
	public string Added;
	public string Updated;
	public bool Public;

	public LevelInfo() {
		Tags = new List<string>();
	}
}
