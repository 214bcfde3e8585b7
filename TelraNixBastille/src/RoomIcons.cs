using TelraNix.Bastille.Actors;
  
namespace TelraNix.Bastille
{
	/// <summary>
	/// An icon that can be shown for a room.
	/// </summary>
	public enum RoomIcons
	{
		/// <summary> No icon. </summary>
		None,

		/// <summary>
		/// Values are numbered by position from None = 0, so inserting an entry shifts every later
		/// number.
		/// </summary>
		Circle,
		/// <summary> The goat icon, which denotes a goat's camera lock. </summary>
		Goat,
		/// <summary> The sheep icon, which denotes a sheep's camera lock. </summary>
		Sheep,
		/// <summary> The item icon. </summary>
		Item,
		/// <summary> The exit icon, like when a goat rides the tram. </summary>
		Exit,
		/// <summary> The entrance icon when a user starts the game by entering from a main menu. </summary>
		Entrance,
		/// <summary> The closed entrance icon, like when a sheep enters a cave. </summary>
		ClosedEntrance
	}
}
