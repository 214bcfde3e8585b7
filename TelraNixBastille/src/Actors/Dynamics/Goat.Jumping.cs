namespace TelraNix.Bastille.Actors.Dynamics
{
    partial class Goat
    {
        /// <summary>
        /// Jumps if the button was let go since the last jump and a jump is left (two: one from
        /// the ground and one in the air).
        /// </summary>
        private void JumpBegin()
        {
            // Holding the button gives one jump only. It must be released in between, and CanMove
            // must also allow it.
            if (!_jumpButtonReleased || !CanMove || _jumpsLeftCounter <= 0)
                return;

            Pose = CreaturePoses.Jumping;
            DynamicBody.SupportingBody = null;
            Body.SetMinimumVelocity(Directions.Up, JumpVelocity);
            SoundEffects.Jump.Play();
            _jumpsLeftCounter--;
            _jumpButtonReleased = false;
        }
    }
}
