/*
 * Declares a parameterless signal and a command that initializes the injected social service
 * unless it is missing or already initialized.
 */
namespace BelnoRix
{
	using strange.extensions.signal.impl;

	using UnityLibrary.SocialService;

	public class InitSocialServiceSignal : Signal
	{
	}

	public class InitSocialServiceCommand : strange.extensions.command.impl.Command
	{
		[Inject]
		public IGuiSocialService SocialService { get; set; }

		public override void Execute()
		{
			if (SocialService == null || SocialService.IsInitialized)
			{
				return;
			}

			SocialService.Init();
		}
	}
}
