/// <summary>
/// Counts blocks created for one StageBlockCreateConfig. Create succeeds freely below Min, then
/// only by spending canCreateNum credits, and never at or past Max. OnStepChange counts steps and
/// grants Num credits each time the count reaches Space, restarting it. A null config disables
/// both. The copy constructor shares the same config.
/// </summary>
public class BlockCreateState
{
	public StageBlockCreateConfig createConfig;
	public int currentNum;
	public int currentStep;
	public int canCreateNum;

	public BlockCreateState(StageBlockCreateConfig createConfig)
	{
		this.createConfig = createConfig;
	}

	public BlockCreateState(BlockCreateState copy)
	{
		this.createConfig = copy.createConfig;
		this.currentNum = copy.currentNum;
		this.currentStep = copy.currentStep;
		this.canCreateNum = copy.canCreateNum;
	}

	public bool Create()
	{
		if (this.createConfig == null)
		{
			return false;
		}
		if (this.currentNum >= this.createConfig.Max)
		{
			return false;
		}
		if (this.currentNum < this.createConfig.Min)
		{
			this.currentNum++;
			return true;
		}
		if (this.canCreateNum > 0)
		{
			this.currentNum++;
			this.canCreateNum--;
			return true;
		}
		return false;
	}

	public void OnStepChange()
	{
		if (this.createConfig == null)
		{
			return;
		}
		this.currentStep++;
		if (this.currentStep == this.createConfig.Space)
		{
			this.currentStep = 0;
			this.canCreateNum += this.createConfig.Num;
		}
	}
}
