/*
 * Plays one of two bundled notification sounds, or stops the current one, keeping a single
 * MediaPlayer in a field so a later call can stop or replace it.
 */
using Android.Media;
using DorriFen.Driver.DependencyServices;
using DorriFen.Driver.Droid.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(PlaySystemSoundServices))]
namespace DorriFen.Driver.Droid.DependencyServices
{
	public class PlaySystemSoundServices : IPlaySystemSound
	{
		private MediaPlayer player;

		public void PlaySystemSound(int type)
		{
			// Type 0 means stop: a playing sound is stopped and the player reset, but the field
			// keeps the player.
			if (0 == type)
			{
				if (this.player != null && this.player.IsPlaying)
				{
					this.player.Stop();
					this.player.Reset();
				}
			}
			else
			{
				// Stops the current sound before a new one starts. The old player is released
				// before a new one replaces it.
				if (this.player != null && this.player.IsPlaying)
				{
					this.player.Stop();
					this.player.Reset();
				}

				switch (type)
				{
					// Types 1 and 2 pick the raw resource, and MediaPlayer.Create returns a
					// prepared player, so Start can follow directly.
					case 1:
						this.player?.Release();
						this.player = MediaPlayer.Create(Android.App.Application.Context, DorriFen.Driver.Droid.Resource.Raw.Notification_1);
						break;
					case 2:
						this.player?.Release();
						this.player = MediaPlayer.Create(Android.App.Application.Context, DorriFen.Driver.Droid.Resource.Raw.Notification_2);
						break;
				}
				this.player.Start();
			}
		}
	}
}
