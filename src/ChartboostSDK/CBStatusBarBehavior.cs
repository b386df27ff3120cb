namespace ChartboostSDK
{
	/// <summary>
	/// Enumeration describing the way the Chartboost interacts with a developer's status bar.
	/// </summary>
	public enum CBStatusBarBehavior {
		
		/// <summary>
		/// Any Chartboost interstitial will ignore the status bar completely.
		/// </summary>
		Ignore = 0,
		
		/// <summary>
		/// Any Chartboost interstitial will display behind or over the status bar as appropriate
		/// and respect any buttons and other visible UI.
		/// 
		/// <para>
		/// On Android, this behavior ignores notifications hints, and unless the user has
		/// deliberately invoked the notifications bar, may be stricter than necessary.
		/// </para>
		/// </summary>
		RespectButtons = 1,
		
		/// <summary>
		/// Any Chartboost interstitial will display behind or over the status bar as appropriate,
		/// respecting all system hints.
		/// 
		/// <para>
		/// On Android, this behavior respects notifications hints, and some notifications will
		/// continue to be displayed over the Chartboost interstitial. May be useful in certain
		/// Honeycomb+ games for Android where the developer wants to be notified of certain
		/// notifications.
		/// </para>
		/// </summary>
		Respect = 2
	}
}
