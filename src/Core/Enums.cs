/*
 * Declares a parameterless PlayerRevivedEventHandler delegate and small enums. Polarities holds
 * -1, 0 and 1, which MovingPlatform multiplies speeds by.
 */
namespace MelviNor.NinjaWorm.Core
{
    public delegate void PlayerRevivedEventHandler();
}

namespace MelviNor.NinjaWorm.Utils
{
    public enum PlayerController { Touchpad = 1, Arrows }
    public enum Polarities { Negative = -1, Neutral, Positive }
    public enum StrapMovingDirection { Left = 1, Right }
    public enum CharacterSfx { Movement = 1, JumpUp, JumpDown, Collect, Died }
}
