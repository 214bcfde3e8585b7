/*
 * Elevator turns its desired direction into push forces along a rail. Every side is set to the
 * immobile force, then the forward and rear push forces apply wherever the rail allows movement.
 * StoppingElevator travels along the rail one way while Activated and back while not, and stops
 * when the rail turns back on itself. It plays start and stop sounds and reports a looping
 * machinery sound while its body has any velocity.
 */
using TelraNix.Bastille.Actors.Kinematics;
using TelraNix.Bastille.Audio;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	internal class StoppingElevator : Elevator, ILoopingSoundEmitter
	{
		private Sprite _activeDecal;
		private Sprite _inactiveDecal;
		
		public StoppingElevator(int groupID, Directions moveDirection, MoveSpeeds speed, 
		                        SwitchModes switchMode, bool weak, GadgetStyles style)
			: base(groupID, moveDirection, speed, style)
		{
			if (weak)
			{
				// Weak elevators swap in the weaker forward and rear push forces.
				PushForceForward = Constants.WeakElevatorPushForceForward;
				PushForceRear = Constants.WeakElevatorPushForceRear;
			}
			if (this.Style == GadgetStyles.Hidden)
				this.Sprite = GraphicsProvider.CreateRegionTile(8, 0);
			else if (this.Style == GadgetStyles.NoDecal)
				this.Sprite = GraphicsProvider.CreateRegionTile(13, 1);
			else if (this.Style == GadgetStyles.FullDecal)
				this.Sprite = GraphicsProvider.CreateRegionTile(10, 1);

			this.Sprite.Layer = SpriteLayers.EnvironmentMovingThings;
			
			this._activeDecal = GraphicsProvider.CreateSprite(new TileIndex(12, 5, 4, 8));
			this._inactiveDecal = GraphicsProvider.CreateSprite(new TileIndex(14, 5));
			
			this.SetDecal(this._inactiveDecal);
		}

		protected override void OnMove()
		{
			SoundEffects.ElevatorStart.Play();
		}

		/// <summary>
		/// Along the rail, forward when powered and back when not; none at the rail's end.
		/// </summary>
		protected override Directions GetDesiredDirection()
		{
			// The rail is asked about the facing direction when Activated and its opposite when
			// not. For example, when Activated and facing Right, a reply of Right means keep
			// going, while a reply of Left means the rail ends and the result is None.
			Directions queryDirection = Activated ? _facingDirection : _facingDirection.Opposite();
			Directions next = RailProvider.GetNextDirection(this, queryDirection);
			AtEndOfRail = next == queryDirection.Opposite();
			return AtEndOfRail ? Directions.None : next;
		}

		protected override void MakeNextMove()
		{
			if (_desiredDirection != Directions.None)
				_facingDirection = Activated ? _desiredDirection : _desiredDirection.Opposite();
			base.MakeNextMove();
		}

		protected override void OnStopMoving()
		{
			SoundEffects.ElevatorStop.Play();
		}

		#region ILoopingSoundEmitter implementation

		public bool IsMakingSound
		{
			get
			{
				return KinematicBody.VelocityX != 0 || KinematicBody.VelocityY != 0;
			}
		}
		
		public Audio.Sfx EmitterSound
		{
			get
			{
				return Sounds.Instance[SoundEffects.Machinery_LP];
			}
		}

		#endregion
	}

	abstract class Elevator : PusherBase, IRailConsumer
	{
		protected Directions _facingDirection;
		
		public Elevator(int groupID, Directions moveDirection, MoveSpeeds speed, GadgetStyles style)
			: base(groupID, moveDirection, speed, style)
		{
			this.Body.Name = "Elevator";
			_facingDirection = moveDirection;
		}
		
		#region IRailConsumer implementation

		public IRailSystem RailProvider { get; set; }
		
		protected bool AtEndOfRail { get; set; }

		#endregion

		protected override void SetPushForces()
		{
			KinematicBody.ForceCompass.SetAllForces(Constants.ImmobilePushForce);
			// With no desired direction the elevator stays immobile on every side.
			if (_desiredDirection == Directions.None)
				return;
			if (RailProvider.CanMove(this, _desiredDirection))
				KinematicBody.ForceCompass[_desiredDirection] = PushForceForward;
			if (RailProvider.CanMove(this, _desiredDirection.Opposite()))
				KinematicBody.ForceCompass[_desiredDirection.Opposite()] = PushForceRear;
		}
		
		public Point GridPosition
		{
			get { return this.KinematicBody.GridPosition; }
		}
	}
}
