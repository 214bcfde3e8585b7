/*
 * Holds a signed horizontal speed, negative for left, along with the direction last set;
 * directions other than Left and Right throw. Move overwrites the speed, and Stop clears it and
 * sets Direction to None.
 */
using System;

namespace TelraNix.Bastille.Actors.Kinematics
{
	class InertiaHelper
	{
		int _inertiaX;
		public Directions Direction;

		public InertiaHelper()
		{}

		public int InertiaX
		{
			get { return _inertiaX; }
		}

		public int AbsoluteSpeed
		{
			get { return Math.Abs(_inertiaX); }
		}

		public bool IsMoving
		{
			get { return _inertiaX != 0; }
		}

		/// <summary>
		/// This only raises the speed toward the given side. At -5, SetMinSpeed(Left, 3) keeps
		/// Math.Min(-3, -5) = -5, while SetMinSpeed(Right, 3) gives 3.
		/// </summary>
		public void SetMinSpeed(Directions direction, int speed)
		{
			Direction = direction;
			if (direction == Directions.Left)
			{
				_inertiaX = Math.Min(-speed, _inertiaX);
			}
			else if(direction == Directions.Right)
			{
				_inertiaX = Math.Max(speed, _inertiaX);
			}
			else
			{
				throw new ArgumentException("Direction must be left or right.");
			}
		}

		public void Move(Directions direction, int speed)
		{
			Direction = direction;
			if (direction == Directions.Left)
			{
				_inertiaX = -speed;
			}
			else if (direction == Directions.Right)
			{
				_inertiaX = speed;
			}
			else
			{
				throw new ArgumentException("Cannot set to direction: " + direction);
			}
		}

		public void Stop()
		{
			Direction = Directions.None;
			_inertiaX = 0;
		}
	}
}
