namespace ChartboostSDK
{
	/// <summary>
	/// Enumeration describing types of level progression event.
	/// </summary>
	public enum CBLevelType {
		
		/// <summary>
		/// <para>Some games, like Tetris, do not have discrete levels. For these games, and others
		/// that have multiple measures of progression, CBLevelTypeHighestLevelReached may be used.
		/// For example, for tracking additional progression in a game that does have levels, like
		/// Angry Birds, CBLevelTypeHighestLevelReached could be used to track the player's best
		/// score.</para>
		/// 
		/// <para>This level type corresponds to achievement integration on Android.</para>
		/// </summary>
		HIGHEST_LEVEL_REACHED = 1,
		
		/// <summary>
		/// <para>For games that do not have discrete levels, but do have discrete areas within
		/// the game world, it may be appropriate to use CBLevelTypeCurrentArea. For example,
		/// in Doodle Jump, CBLevelTypeCurrentArea could be used to track progress in the ascent
		/// through the cumulus, stratus, and cirrus clouds.</para>
		/// 
		/// <para>This level type corresponds to achievement integration on Android.</para>
		/// </summary>
		CURRENT_AREA = 2,
		
		/// <summary>
		/// For games that have a notion of character progression independent of game levels.
		/// For example, a fantasy game might track CBLevelTypeCharacterLevel independent of
		/// the player's progression through discrete areas in the game.
		/// </summary>
		CHARACTER_LEVEL = 3,
		
		/// <summary>
		/// <para>For games that have levels that may be attained sequentially, provides a more
		/// specific notion of progression than CBLevelTypeHighestLevelReached.</para>
		/// 
		/// <para>This level type corresponds to achievement integration on Android.</para>
		/// </summary>
		OTHER_SEQUENTIAL = 4,
		
		/// <summary>
		/// <para>For games that have levels which may be attained non-sequentially.</para>
		/// 
		/// <para>This level type corresponds to event-style analytics.</para>
		/// </summary>
		OTHER_NONSEQUENTIAL = 5,
	}
}
