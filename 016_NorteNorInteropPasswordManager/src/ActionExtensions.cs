using System;
using System.Threading.Tasks;

namespace NorteNor.Interop.PasswordManager
{
	/// <summary>
	/// Provide functionality to start agent or mini dashboard with additional information about instance provided by type extensions.
	/// </summary>
	/// <version>2.0.0</version>
	public static class ActionExtensions
	{
		private static Func<Profile, Task> launchAction;
		private static Action<Field, bool> highlightFieldAction;

		/// <summary>
		/// Set by PasswordManagerProvider; a null value makes Launch throw until it is set again.
		/// </summary>
		internal static void SetLaunchAction(Func<Profile, Task> launch)
		{
			launchAction = launch;
		}

		internal static void SetHighlightFieldAction(Action<Field, bool> highlightField)
		{
			highlightFieldAction = highlightField;
		}

		/// <summary>
		/// Ensures authenticated and launch profile.
		/// </summary>
		/// <param name="profile">Profile.</param>
		/// <returns>Asynchronous task.</returns>
		public static Task Launch(this Profile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException(nameof(profile));
			}

			// CanLaunch is checked before the action, so an unlaunchable profile throws even when
			// no action is set.
			if (!profile.CanLaunch)
			{
				throw new InvalidOperationException("Can not launch this profile. See CanLaunch property.");
			}

			if (launchAction == null)
			{
				throw new InvalidOperationException("Can not launch this profile. Sets launch action.");
			}

			return launchAction(profile);
		}

		/// <summary>
		/// Highlights Field on the web page.
		/// </summary>
		/// <param name="field">Field.</param>
		/// <param name="isHighlighted">Highlight/no highlight.</param>
		public static void Highlight(this Field field, bool isHighlighted)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			// Without a highlight action, highlighting silently does nothing, unlike Launch, which
			// throws.
			if (highlightFieldAction == null)
			{
				return;
			}

			highlightFieldAction(field, isHighlighted);
		}
	}
}
