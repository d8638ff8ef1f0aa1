/*
 * Turns sampled button states into one movement, nudge or dynamite decision per physics cycle.
 * Each action has 12 sample slots. Update marks the slots whose action is held, and Fill clears
 * the carry-over flags and samples all 12 slots at once. FinishCycle runs Analyze, keeps the last
 * slot of each action as its "continued" flag for the next cycle, and clears the buffers. Analyze
 * counts the held slots to tell a fresh press from a key still held from the last cycle.
 */
using Godot;

public class PlayerControls : Node
{
	/// <summary>
	/// Each buffer has one slot per sample in a cycle, and slot 11 is the last.
	/// </summary>
	public bool[] UpBuffer;
	public bool[] DownBuffer;
	public bool[] LeftBuffer;
	public bool[] RightBuffer;
	public bool[] NudgeBuffer;
	public bool[] DynamiteBuffer;
	/// <summary>
	/// True when the action was held in the last slot of the previous cycle.
	/// </summary>
	public bool UpContinued;
	public bool DownContinued;
	public bool LeftContinued;
	public bool RightContinued;
	public bool NudgeContinued;
	public bool DynamiteContinued;

	public int MoveX;
	public int MoveY;
	public int NudgeX;
	public int NudgeY;
	public bool Dynamite;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// The size 12 must match the loop bounds and the index 11 used elsewhere.
		UpBuffer = new bool[12];
		DownBuffer = new bool[12];
		LeftBuffer = new bool[12];
		RightBuffer = new bool[12];
		NudgeBuffer = new bool[12];
		DynamiteBuffer = new bool[12];
	}

	// Reset control buffers and copy real inputs in every physics frame
	public void Fill()
	{
		// With the carry-over cleared, the next analysis treats any held action as a new press.
		UpContinued = false;
		DownContinued = false;
		LeftContinued = false;
		RightContinued = false;
		NudgeContinued = false;
		DynamiteContinued = false;

		ResetBuffers();
		for (int frame = 0; frame < 12; frame++)
		{
			Update(frame);
		}
	}

	public void ResetBuffers()
	{
		for (int frame = 0; frame < 12; frame++)
		{
			UpBuffer[frame] = false;
			DownBuffer[frame] = false;
			LeftBuffer[frame] = false;
			RightBuffer[frame] = false;
			NudgeBuffer[frame] = false;
			DynamiteBuffer[frame] = false;
		}
	}

	public void Update(int Frame)
	{
		if (Input.IsActionPressed("up"))
		{
			UpBuffer[Frame] = true;
		}
		if (Input.IsActionPressed("down"))
		{
			DownBuffer[Frame] = true;
		}
		if (Input.IsActionPressed("left"))
		{
			LeftBuffer[Frame] = true;
		}
		if (Input.IsActionPressed("right"))
		{
			RightBuffer[Frame] = true;
		}
		if (Input.IsActionPressed("nudge"))
		{
			NudgeBuffer[Frame] = true;
		}
		if (Input.IsActionPressed("dynamite"))
		{
			DynamiteBuffer[Frame] = true;
		}
	}

	// Call at the end of every physics cycle after player reads the controls
	public void FinishCycle()
	{
		Analyze();

		// This must come after Analyze, which reads the previous cycle's flags.
		UpContinued = UpBuffer[11];
		DownContinued = DownBuffer[11];
		LeftContinued = LeftBuffer[11];
		RightContinued = RightBuffer[11];
		NudgeContinued = NudgeBuffer[11];
		DynamiteContinued = DynamiteBuffer[11];

		ResetBuffers();
	}

	public void Analyze()
	{
		int ButtonUpCount = 0;
		int ButtonDownCount = 0;
		int ButtonLeftCount = 0;
		int ButtonRightCount = 0;
		int ButtonNudgeCount = 0;
		int ButtonDynamiteCount = 0;

		for (int frame = 0; frame < 12; frame++)
		{
			if (UpBuffer[frame]) { ButtonUpCount++; }
			if (DownBuffer[frame]) { ButtonDownCount++; }
			if (LeftBuffer[frame]) { ButtonLeftCount++; }
			if (RightBuffer[frame]) { ButtonRightCount++; }
			if (NudgeBuffer[frame]) { ButtonNudgeCount++; }
			if (DynamiteBuffer[frame]) { ButtonDynamiteCount++; }
		}

		// The result is written to either Move or Nudge below.
		var DirectionX = 0;
		var DirectionY = 0;

		// A direction fires if it was held in some slots and was not carried over, or if it was
		// held in all 12. For example, up held from slot 5 on gives a count of 7 and moves up. In
		// the next cycle, up held through all 12 slots moves up again. If up is released after
		// slot 2, the count is 3 with UpContinued set, so there is no move. Up wins over down,
		// left and right.
		if ((ButtonUpCount > 0 && ButtonUpCount < 12 && !UpContinued) || ButtonUpCount == 12)
		{ DirectionX = 0; DirectionY = -1; }
		else if ((ButtonDownCount > 0 && ButtonDownCount < 12 && !DownContinued) || ButtonDownCount == 12)
		{ DirectionX = 0; DirectionY = 1; }
		else if ((ButtonLeftCount > 0 && ButtonLeftCount < 12 && !LeftContinued) || ButtonLeftCount == 12)
		{ DirectionX = -1; DirectionY = 0; }
		else if ((ButtonRightCount > 0 && ButtonRightCount < 12 && !RightContinued) || ButtonRightCount == 12)
		{ DirectionX = 1; DirectionY = 0; }

		// Dynamite uses the same rule as the directions, separate from them.
		if ((ButtonDynamiteCount > 0 && ButtonDynamiteCount < 12 && !DynamiteContinued) || ButtonDynamiteCount == 12)
		{
			Dynamite = true;
		}
		else
		{
			Dynamite = false;
		}

		// Nudge is looser: any press that was not carried over, or at least 6 of 12 slots while
		// carried over. The chosen direction then goes to Nudge instead of Move, and a nudge with
		// no direction leaves both at zero.
		if ((ButtonNudgeCount > 0 && !NudgeContinued) || (ButtonNudgeCount >= 6 && NudgeContinued))
		{
			NudgeX = DirectionX;
			NudgeY = DirectionY;
			MoveX = 0;
			MoveY = 0;
		}
		else
		{
			MoveX = DirectionX;
			MoveY = DirectionY;
			NudgeX = 0;
			NudgeY = 0;
		}
	}
}
