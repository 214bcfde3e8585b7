using System.Xml.Serialization;

namespace TelraNix.Bastille
{
	/// <summary>
	/// A simple flag that distinguishes different kinds of walls, inside the <see cref="Room"/>'s
	/// <see cref="WallBitmap"/>.
	/// </summary>
	enum WallTypes
	{
		/// <summary> An existing wall. </summary>
		Normal = 0x00,
		/// <summary> A wall that looks like a wall, but goats, etc can pass through. </summary>
		Fake = 0x01,
		/// <summary> A wall that a goat or his clones can pass through, but sheep cannot. </summary>
		Invisible = 0x02
	}
}
