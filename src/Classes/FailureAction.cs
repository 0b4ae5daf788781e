/*
 * Pairs a recovery action kind with a delay; the parameterless constructor leaves Type at None and
 * Delay at zero.
 */
namespace AlphaControlAgent.Classes
{
	public enum RecoverAction
	{
		None = 0,
		Restart = 1,
		Reboot = 2,
		RunCommand = 3
	}

	public class FailureAction
	{
		public RecoverAction Type { get; set; } = RecoverAction.None;

		public FailureAction()
		{
		}

		public FailureAction(RecoverAction actionType, int actionDelay)
		{
			Type = actionType;
			Delay = actionDelay;
		}


		public int Delay { get; set; }
	}
}
