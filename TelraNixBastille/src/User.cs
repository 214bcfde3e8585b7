/*
 * Holds one user's Settings, created in the constructor.
 */
#region Using Statements
#endregion

namespace TelraNix.Bastille
{
	public class User
	{
		public User()
		{
			Settings = new Settings();
		}

		public Settings Settings { get; private set; }
	}
}
